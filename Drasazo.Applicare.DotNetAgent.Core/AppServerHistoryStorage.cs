/*
 * Keeps an in-memory list of ManagementInfoData that several threads can add to, copy out and
 * clear. Deriving from MarshalByRefObject lets code in another application domain reach this same
 * instance through a remoting proxy instead of a copy.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using Drasazo.Applicare.DotNetAgent.Core.Model;

namespace Drasazo.Applicare.DotNetAgent.Core
{
    public class AppServerHistoryStorage : MarshalByRefObject
    {
        private List<ManagementInfoData> managementInfos;
        /// <summary>
        /// Used only as the monitor for lock; add, getAll and clear all take it, so no two of them
        /// run at once.
        /// </summary>
        private readonly object _lock;

        public AppServerHistoryStorage()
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

        public List<ManagementInfoData> getAll()
        {
            lock (_lock)
            {
                // A copy, so callers can enumerate it while add and clear go on.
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
