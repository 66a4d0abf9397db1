/*
 * Converts ManagementInfoData memory snapshots into a DotNetMemHistoryDataList, one entry per
 * snapshot, stamping each with the caller's session id.
 */
using System;
using System.Collections.Generic;
using Drasazo.Applicare.DotNetAgent.Core.Extensions;
namespace Drasazo.Applicare.DotNetAgent.Core.Serialization
{
    using com.drasazo.aop.proto;
    using Drasazo.Applicare.DotNetAgent.Core.Model;
    public class MemHistoryDataAdapter
    {
        public static DotNetMemHistoryDataList convertToProto(List<ManagementInfoData> details, long sessionId)
        {
            DotNetMemHistoryDataList list = new DotNetMemHistoryDataList();
            DotNetMemHistoryData data;
            foreach (ManagementInfoData detail in details)
            {
                data = convertToData(detail);
                data.sessionId = sessionId;
                list.DotNetMemHistoryDatas.Add(data);
            }
            return list;
        }

        /// <summary>
        /// Pools are read by position: 0 to 3 must be Gen 0, Gen 1, Gen 2 and the large object
        /// heap, the order MemoryStats builds and fills. A snapshot with fewer than four pools
        /// throws. dt records conversion time, not sampling time, so every entry in one call gets
        /// nearly the same stamp.
        /// </summary>
        static private DotNetMemHistoryData convertToData(ManagementInfoData detail)
        {
            DotNetMemHistoryData data = new DotNetMemHistoryData();
            data.heap = detail.managementInfo.memory.heapUsage.used;
            data.gen0 = detail.managementInfo.memory.memoryPools[0].memUsage.used;
            data.gen1 = detail.managementInfo.memory.memoryPools[1].memUsage.used;
            data.gen2 = detail.managementInfo.memory.memoryPools[2].memUsage.used;
            data.largeObject = detail.managementInfo.memory.memoryPools[3].memUsage.used;
            data.promoted0 = 0;
            data.promoted1 = 0;
            data.dt = (long)DateTime.Now.To1970TimeSpan().TotalMilliseconds;
            return data;
        }
    }
}
