using System;

namespace Drasazo.Applicare.DotNetAgent.Core.Model
{
    /// <summary>
    /// One OS sample. The CPUUsage holders are created here, since PerformanceStats fills their
    /// slots right after construction.
    /// </summary>
    [Serializable]
    public class OSHistoryDetail
    {
        public OSHistoryDetail()
        {
            cpuUsage = new CPUUsage();
            diskTransfers = new CPUUsage();
            processesQuelueLength = new CPUUsage();
        }

        public long sessionId { get; set; }
        public bool isWindows { get; set; }
        public int pageFileUsage { get; set; }
        public int physicalMemoryFree { get; set; }
        public CPUUsage diskTransfers { get; set; }
        public int contextSwitches { get; set; }
        public CPUUsage processesQuelueLength { get; set; }
        public CPUUsage cpuUsage { get; set; }
        public int processes { get; set; }
        public int tcpConnections { get; set; }
    }
}
