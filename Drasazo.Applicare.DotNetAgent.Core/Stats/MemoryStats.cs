/*
 * Collects CLR heap, generation, thread and request figures into ManagementInfoData objects that
 * are created once and then refreshed in place. getInstance hands out a shared instance.
 * getCurrentManagementInfoData must run before calcMemoryData, because it builds the
 * ManagementInfo tree and the four pools that calcMemoryData indexes; getManagementInfoData does
 * both in order. Each calc method takes _lock and returns the object it just updated, so a caller
 * holding an earlier result sees later calls change it. Raw figures come from
 * ManagementInfoHelper, ThreadsHelper and PerformanceStats.
 */
namespace Drasazo.Applicare.DotNetAgent.Core.Stats
{
    using System;
    using System.Collections.Generic;

    using Drasazo.Applicare.DotNetAgent.Core.Model;
    using Drasazo.Applicare.DotNetAgent.Core.Extensions;

    using OperatingSystem = Drasazo.Applicare.DotNetAgent.Core.Model.OperatingSystem;
    using Microsoft.Win32;

	public class MemoryStats
	{
        private static MemoryStats _instance;
        private static readonly object _instanceLock = new object();
        /// <summary>
        /// Shared by calcMemoryData, calcAppServerData and getCurrentManagementInfoData. Its
        /// managementInfo stays null until getCurrentManagementInfoData builds it.
        /// </summary>
        private ManagementInfoData memoryManagementInfoData;
        /// <summary>
        /// Kept apart from memoryManagementInfoData, so a thread report carries no memory or
        /// environment data.
        /// </summary>
        private ManagementInfoData threadsData;
        private readonly object _lock;

        /// <summary>
        /// Public, so instances besides the one from getInstance can exist, each with its own data
        /// and lock.
        /// </summary>
        public MemoryStats()
        {
            _lock = new object();
			memoryManagementInfoData = new ManagementInfoData();
            threadsData = new ManagementInfoData();
        }

		public static MemoryStats getInstance()
		{
			lock (_instanceLock)
			{
				if (_instance == null)
				{
					_instance = new MemoryStats();
				}
				return _instance;
			}
		}

        /// <summary>
        /// Throws if managementInfo is still null or has fewer than four memory pools. Indexes 0 to
        /// 3 are Gen 0, Gen 1, Gen 2 and the large object heap, as laid out in
        /// getCurrentManagementInfoData and read back by MemHistoryDataAdapter.
        /// </summary>
        public ManagementInfoData calcMemoryData()
        {
            lock (_lock)
            {
                memoryManagementInfoData.managementInfo.memory.heapUsage.used = (int)ManagementInfoHelper.getInstance().getHeapUsed();
                memoryManagementInfoData.managementInfo.memory.heapUsage.max = (int)ManagementInfoHelper.getInstance().getReservedHeap();
                memoryManagementInfoData.managementInfo.memory.heapUsage.committed = (int)ManagementInfoHelper.getInstance().getHeapCommitted();

                memoryManagementInfoData.managementInfo.memory.memoryPools[0].memUsage.used = (int)ManagementInfoHelper.getInstance().getGen0HeapSize();
                // Every pool copies heapUsage.committed from the lines above.
                memoryManagementInfoData.managementInfo.memory.memoryPools[0].memUsage.committed = memoryManagementInfoData.managementInfo.memory.heapUsage.committed;

                memoryManagementInfoData.managementInfo.memory.memoryPools[1].memUsage.used = (int)ManagementInfoHelper.getInstance().getGen1HeapSize();
                memoryManagementInfoData.managementInfo.memory.memoryPools[1].memUsage.committed = memoryManagementInfoData.managementInfo.memory.heapUsage.committed;

                memoryManagementInfoData.managementInfo.memory.memoryPools[2].memUsage.used = (int)ManagementInfoHelper.getInstance().getGen2HeapSize();
                memoryManagementInfoData.managementInfo.memory.memoryPools[2].memUsage.committed = memoryManagementInfoData.managementInfo.memory.heapUsage.committed;

                memoryManagementInfoData.managementInfo.memory.memoryPools[3].memUsage.used = (int)ManagementInfoHelper.getInstance().getLOHeapSize();
                memoryManagementInfoData.managementInfo.memory.memoryPools[3].memUsage.committed = memoryManagementInfoData.managementInfo.memory.heapUsage.committed;

                // Re-reads committed after the pool sizes, so heapUsage.committed holds a newer
                // sample than the one copied into the pools.
                memoryManagementInfoData.managementInfo.memory.heapUsage.committed = (int)ManagementInfoHelper.getInstance().getHeapCommitted();
                return memoryManagementInfoData;
            }
        }

        /// <summary>
        /// Builds the thread report's ManagementInfo on the first call only, with memory,
        /// environment and runtime info left null. Later calls replace just threadInfo.
        /// </summary>
        public ManagementInfoData calcThreadsData()
        {
            lock (_lock)
            {
                if (threadsData.managementInfo == null)
                {
                    threadsData.managementInfo = new ManagementInfo();
                    threadsData.managementInfo.memory = null;
                    threadsData.threadRuntimeInfo = null;
                    threadsData.managementInfo.managementEvironment = null;
                }
                threadsData.managementInfo.threadInfo = ThreadsHelper.getInstance().getThreadsInfo();
                return threadsData;
            }
        }

        /// <summary>
        /// Updates only the app-server figures and heap used, keeping the rest from the last
        /// calcMemoryData. Needs threadRuntimeInfo and managementInfo.memory to exist already.
        /// cpuUsage sums the user and privileged percentages before truncating: 12.7 + 3.6 gives
        /// 16.
        /// </summary>
        public ManagementInfoData calcAppServerData()
        {
            lock (_lock)
            {
                memoryManagementInfoData.threadRuntimeInfo.cpuUsage = (int)(PerformanceStats.getInstance().getUserTime() + PerformanceStats.getInstance().getSystemTime());

                memoryManagementInfoData.threadRuntimeInfo.busyThread = ThreadsHelper.getInstance().getBusyThreads();

                memoryManagementInfoData.managementInfo.memory.heapUsage.used = (int)ManagementInfoHelper.getInstance().getHeapUsed();

                memoryManagementInfoData.threadRuntimeInfo.throughput = (float)PerformanceStats.getInstance().getThroughPut();

                memoryManagementInfoData.threadRuntimeInfo.art = (float)PerformanceStats.getInstance().getArt();
                return memoryManagementInfoData;
            }
        }

        /// <summary>
        /// Returns "" when the path is missing or on any exception, including a non-string value
        /// failing the cast. A missing value name makes GetValue return null, and that null is
        /// passed through.
        /// </summary>
        public static string HKLM_GetString(string path, string key)
        {
            try
            {
                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(path))
                {
                    if (rk == null) return "";
                    return (string)rk.GetValue(key);
                }
            }
            catch { return ""; }
        }

        public static string FriendlyName()
        {
            return HKLM_GetString("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "ProductName");
        }

        public static string getOsVersion()
        {
            return Environment.OSVersion.VersionString;
        }

        /// <summary>
        /// Builds the environment and memory layout only on the first call; later calls change
        /// nothing. starTime and currentTime are taken once here and are not refreshed afterwards.
        /// Returns this so the call chains into calcMemoryData.
        /// </summary>
        public MemoryStats getCurrentManagementInfoData()
        {
            lock (_lock)
            {
                if (memoryManagementInfoData.managementInfo == null)
                {
                    ManagementInfo managementInfo = new ManagementInfo();
                    managementInfo.managementEvironment = new ManagementEvironment();
                    managementInfo.managementEvironment.operatingSystem = new OperatingSystem();
                    
                    try
                    {
                        // A swallowed exception leaves architecture null.
                        managementInfo.managementEvironment.operatingSystem.architecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
                    }
                    catch { }

                    managementInfo.managementEvironment.operatingSystem.availableProcessors = System.Environment.ProcessorCount;
                    managementInfo.managementEvironment.operatingSystem.name = FriendlyName();
                    managementInfo.managementEvironment.operatingSystem.version = getOsVersion();

                    managementInfo.managementEvironment.runtimeSystem = new RuntimeSystem();
                    managementInfo.managementEvironment.runtimeSystem.name = "CLR";
                    managementInfo.managementEvironment.runtimeSystem.starTime = (long)(System.Diagnostics.Process.GetCurrentProcess()).StartTime.To1970TimeSpan().TotalMilliseconds; 
                    managementInfo.managementEvironment.runtimeSystem.currentTime = (long)DateTime.Now.To1970TimeSpan().TotalMilliseconds;
                    managementInfo.managementEvironment.runtimeSystem.vmName = "Microsoft .NET Framework";
                    managementInfo.managementEvironment.runtimeSystem.vmVersion = System.Environment.Version.ToString();
                    managementInfo.managementEvironment.runtimeSystem.bootClassPath = System.Environment.SystemDirectory;
                    managementInfo.managementEvironment.runtimeSystem.vmVendor = "Microsoft";

                    // heapUsage and nonHeapUsage are written right after, so this relies on Memory
                    // creating them.
                    managementInfo.memory = new Memory();

                    managementInfo.memory.garbageCollectors = new GarbageCollectors();
                    GarbageCollector garbageCollector = new GarbageCollector();
                    garbageCollector.name = "Clr Collector";
                    garbageCollector.collectionCount = 1;
                    garbageCollector.collectionTime = 100;

                    // These pools hang off the collector only; calcMemoryData never reads them.
                    garbageCollector.memoryPools = new MemoryPools();
                    garbageCollector.memoryPools.Add(new MemoryPool("Gen 0 heap size"));
                    garbageCollector.memoryPools.Add(new MemoryPool("Gen 1 heap size"));
                    garbageCollector.memoryPools.Add(new MemoryPool("Gen 2 heap size"));
                    garbageCollector.memoryPools.Add(new MemoryPool("Large Object heap size"));

                    managementInfo.memory.garbageCollectors.Add(garbageCollector);

                    garbageCollector.collectionTime = 123456;
                    managementInfo.memory.heapUsage.init = 1;
                    managementInfo.memory.heapUsage.committed = 1;
                    managementInfo.memory.heapUsage.max = 1;
                    managementInfo.memory.heapUsage.used = 1;

                    managementInfo.memory.nonHeapUsage.init = 2;
                    managementInfo.memory.nonHeapUsage.committed = 2;
                    managementInfo.memory.nonHeapUsage.max = 2;
                    managementInfo.memory.nonHeapUsage.used = 2;

                    // The list that calcMemoryData and MemHistoryDataAdapter index by position.
                    // Adding, removing or reordering pools here changes which generation each
                    // index reports.
                    managementInfo.memory.memoryPools = new List<MemoryPool>();

                    MemoryPool memoryPool = new MemoryPool();
                    memoryPool.name = "Gen 0 heap size";
                    memoryPool.type = "Heap memory";
                    managementInfo.memory.memoryPools.Add(memoryPool);

                    memoryPool = new MemoryPool();
                    memoryPool.name = "Gen 1 heap size";
                    memoryPool.type = "Heap memory";
                    managementInfo.memory.memoryPools.Add(memoryPool);

                    memoryPool = new MemoryPool();
                    memoryPool.name = "Gen 2 heap size";
                    memoryPool.type = "Heap memory";
                    managementInfo.memory.memoryPools.Add(memoryPool);

                    memoryPool = new MemoryPool();
                    memoryPool.name = "Large Object Heap Size";
                    memoryPool.type = "Heap memory";
                    managementInfo.memory.memoryPools.Add(memoryPool);

                    memoryManagementInfoData.managementInfo = managementInfo;
                }
                return this;
            }
        }

        /// <summary>
        /// The two chained calls take _lock separately, not as one atomic step.
        /// </summary>
        public static ManagementInfoData getManagementInfoData()
        {
            return getInstance().getCurrentManagementInfoData().calcMemoryData();
        }
	}
}
