/*
 * Copies OS counter samples from OSHistoryDetails into an OSHistoryDataList, one OSHistoryData per
 * detail, adding session id, machine name and the conversion time.
 */
using System;
using Drasazo.Applicare.DotNetAgent.Core.Extensions;
namespace Drasazo.Applicare.DotNetAgent.Core.Serialization
{
    using com.drasazo.aop.proto;
    using Drasazo.Applicare.DotNetAgent.Core.Model;
    public class OSHistoryDataAdapter
    {
        /// <summary>
        /// sessionId is written onto each input detail before conversion, so the caller's objects
        /// change too.
        /// </summary>
        public static OSHistoryDataList convertToProto(OSHistoryDetails details, long sessionId)
        {
            OSHistoryDataList list = new OSHistoryDataList();
            OSHistoryData data;
            foreach (OSHistoryDetail detail in details)
            {
                detail.sessionId = sessionId;
                data = convertToData(detail);
                list.oSHistoryDatas.Add(data);
            }
            return list;
        }

        static private OSHistoryData convertToData(OSHistoryDetail detail)
        {
            OSHistoryData data = new OSHistoryData();
            data.cpuusage = convertToCpuUsage(detail.cpuUsage);
            data.contextSwitches = detail.contextSwitches;
            // Only the first slot of diskTransfers and of processesQuelueLength is sent, so each
            // must hold at least one value.
            data.diskTransfers = detail.diskTransfers.values[0];
            data.dt = (long)DateTime.Now.To1970TimeSpan().TotalMilliseconds;
            data.isWindows = true;
            data.physicalMemoryFree = detail.physicalMemoryFree;
            data.processes = detail.processes;
            data.processesQuelueLength = detail.processesQuelueLength.values[0];
            data.tcpConnections = detail.tcpConnections;
            data.pageFileUsage = detail.pageFileUsage;
            data.server = MachineNameProvider.MachineName;
            data.sessionId = detail.sessionId;
            return data;
        }

        /// <summary>
        /// Positions are fixed: values[0] is user time, [1] system time and [2] io.
        /// PerformanceStats.getCurrentDetails fills the first two in that order.
        /// </summary>
        static private com.drasazo.aop.proto.CPUUsage convertToCpuUsage(Model.CPUUsage cPUUsage)
        {
            com.drasazo.aop.proto.CPUUsage data = new com.drasazo.aop.proto.CPUUsage();
            data.user = cPUUsage.values[0];
            data.system = cPUUsage.values[1];
            data.io = cPUUsage.values[2];
            return data;
        }
    }
}
