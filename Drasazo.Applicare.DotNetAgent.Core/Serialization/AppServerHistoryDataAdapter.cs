/*
 * Turns ManagementInfoData samples into a protobuf AppServerHistoryDataList, one record per
 * sample, in input order. Each record takes CPU usage, errors, busy threads and throughput from
 * threadRuntimeInfo, and used heap from managementInfo.memory.
 */
using System;
using System.Collections.Generic;
using Drasazo.Applicare.DotNetAgent.Core.Extensions;
using Drasazo.Applicare.DotNetAgent.Core.Model;

namespace Drasazo.Applicare.DotNetAgent.Core.Serialization
{
    public class AppServerHistoryDataAdapter
    {
        public static com.drasazo.aop.proto.AppServerHistoryDataList convertToProto(List<ManagementInfoData> details)
        {
            com.drasazo.aop.proto.AppServerHistoryDataList protoList = new com.drasazo.aop.proto.AppServerHistoryDataList();


            foreach (ManagementInfoData data in details)
            {
                var protoRec = convertToData(data);
                protoList.AppServerHistoryDatas.Add(protoRec);
            }

            return protoList;
        }

        /// <summary>
        /// art, heap_free and waiters_count are always written as 0. dt is the time of conversion
        /// (DateTime.Now via To1970TimeSpan, in whole milliseconds), not the time the sample was
        /// taken, so records from one call can differ by a few milliseconds.
        /// </summary>
        private static com.drasazo.aop.proto.AppServerHistoryData convertToData(ManagementInfoData data)
        {
            com.drasazo.aop.proto.AppServerHistoryData protoRec = new com.drasazo.aop.proto.AppServerHistoryData()
            {
                art = 0,
                cpuuserpercent = data.threadRuntimeInfo.cpuUsage,
                errors_count = data.threadRuntimeInfo.errors,
                heap_used = data.managementInfo.memory.heapUsage.used,
                queue_size = data.threadRuntimeInfo.busyThread,
                heap_free = 0,
                waiters_count =0,
                throughput = (long)data.threadRuntimeInfo.throughput,
                dt = (long)DateTime.Now.To1970TimeSpan().TotalMilliseconds
            };
            return protoRec;
        }
    }
}
