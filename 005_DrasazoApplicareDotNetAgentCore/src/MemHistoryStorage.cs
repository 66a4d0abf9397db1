using System;
using System.Collections.Generic;
using Drasazo.Applicare.DotNetAgent.Core.Model;

namespace Drasazo.Applicare.DotNetAgent.Core
{
    /// <summary>
    /// MarshalByRefObject lets other AppDomains call this storage through a proxy instead of a
    /// copy.
    /// </summary>
    public class MemHistoryStorage : MarshalByRefObject
    {
        private List<ManagementInfoData> managementInfos;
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
        /// Returns the live list, not a copy. The lock covers only the return, so callers that
        /// enumerate it can race add and clear, and a later clear empties what they hold.
        /// </summary>
        public List<ManagementInfoData> getAll()
        {
            lock (_lock)
            {
                return managementInfos;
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
