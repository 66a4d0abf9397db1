/*
 * Plain settings holder that pairs an enabled flag with an interval for disk, process and network
 * snapshots; it has no behavior of its own.
 */
namespace Drasazo.Applicare.DotNetAgent.Core.Model
{
    public class SnapsInfo
    {
        public bool diskMonitorSnapsEnabled { get; set; }
        public int diskMonitorSnapsInterval { get; set; }
        public bool processesSnapsEnabled { get; set; }
        public int processesSnapsInterval { get; set; }
        public bool netconnectionSnapsEnabled { get; set; }
        public int networkSnapsInterval { get; set; }
        
    }
}
