/*
 * Keeps management snapshots in memory as a list guarded by one lock, so add, getAll and clear may
 * run from different threads. As a MarshalByRefObject, callers in another AppDomain reach this one
 * instance through a proxy.
 */
using System;
using System.Collections.Generic;
using Drasazo.Applicare.DotNetAgent.Core.Model;

namespace Drasazo.Applicare.DotNetAgent.Core
{
    public class MemHistoryStorage : MarshalByRefObject
    {
        private List<ManagementInfoData> managementInfos;
        /// <summary>
        /// Every access to managementInfos takes this lock, and any new member that touches the
        /// list must take it too.
        /// </summary>
        private readonly object _lock;

        public MemHistoryStorage()
        {
            _lock = new object();
            managementInfos = new List<ManagementInfoData>();
        }

        public void add(ManagementInfoData info)
        {
            lock (_lock)
            {
                managementInfos.Add(info);
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while add and clear go
        /// on.
        /// </summary>
        public List<ManagementInfoData> getAll()
        {
            lock (_lock)
            {
                return new List<ManagementInfoData>(managementInfos);
            }
        }

        public void clear()
        {
            lock (_lock)
            {
                managementInfos.Clear();
            }
        }
    }
}
