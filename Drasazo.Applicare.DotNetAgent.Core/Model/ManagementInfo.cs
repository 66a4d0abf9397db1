/*
 * Defines the XML shape of a management snapshot for XmlSerializer: ManagementInfoData holds a
 * ManagementInfo, with environment, memory and thread details, and a ThreadRuntimeInfo. Element
 * and attribute names come from the XmlElement, XmlAttribute, XmlArray and XmlType settings, not
 * from the C# property names. Renaming a property therefore leaves the XML unchanged, while
 * editing a name string changes it. Constructors pre-create nested parts, so those parts are
 * written even when left empty. [Serializable] also lets these objects pass through runtime
 * serialization.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Drasazo.Applicare.DotNetAgent.Core.Model
{
    
    /// <summary>
    /// XmlRoot names the element when this type is the document root; XmlType names it when it is
    /// nested inside another element.
    /// </summary>
    [Serializable]
    [XmlType("data")]
    [XmlRoot("data")]
    public class ManagementInfoData
    {
        /// <summary>
        /// Only threadRuntimeInfo is pre-created; managementInfo stays null until set, and
        /// XmlSerializer writes no management-info element for a null value.
        /// </summary>
        public ManagementInfoData()
        {
            threadRuntimeInfo = new ThreadRuntimeInfo();
        }

        [XmlElement("management-info")]
        public ManagementInfo managementInfo { get; set; }

        [XmlElement("treadpool-runtime-info")]
        public ThreadRuntimeInfo threadRuntimeInfo { get; set; }
    }

    [Serializable]
    [XmlRoot("management-info")]
    [XmlType("management-info")]
    public class ManagementInfo
    {
        /// <summary>
        /// Pre-creates all three parts, so a snapshot always serializes environment, memory and
        /// threads elements, even empty ones.
        /// </summary>
        public ManagementInfo()
        {
            managementEvironment = new ManagementEvironment();
            memory = new Memory();
            threadInfo = new ThreadsInfo();
        }

        [XmlElement("environment")]
        public ManagementEvironment managementEvironment { get; set; }
        [XmlElement("memory")]
        public Memory memory { get; set; }
        [XmlElement("threads")]
        public ThreadsInfo threadInfo { get; set; }
    }

    [Serializable]
    [XmlType("threads")]
    [XmlRoot("threads")]
    public class ThreadsInfo
    {
        /// <summary>
        /// An empty list gives callers something to add to, so no null check is needed before
        /// filling in threads.
        /// </summary>
        public ThreadsInfo()
        {
            threadsInfo = new List<ThreadInfo>();
        }

        [XmlAttribute("thread-count")]
        public int threadcount { get; set; }

        [XmlAttribute("total-started-thread-count")]
        public int totalStarted { get; set; }

        [XmlAttribute("daemon-thread-count")]
        public int daemonCount { get; set; }

        [XmlAttribute("peak-thread-count")]
        public int peakCount { get; set; }

        /// <summary>
        /// CPU and user time appear both in nanoseconds and in milliseconds; nothing here keeps
        /// each pair consistent, so whoever fills them must set both.
        /// </summary>
        [XmlAttribute("total-cpu-time-nano")]
        public long totalCpuNano { get; set; }

        [XmlAttribute("total-user-time-nano")]
        public long userTimeNano { get; set; }

        [XmlAttribute("total-cpu-time-ms")]
        public long totalCpuMs { get; set; }

        [XmlAttribute("total-user-time-ms")]
        public long totalUserMs { get; set; }

        [XmlAttribute("uptime")]
        public long uptime { get; set; }

        [XmlAttribute("total-cpu-percent")]
        public float totalCpuPercent { get; set; }

        [XmlAttribute("total-user-percent")]
        public float totalUserPercent { get; set; }

        /// <summary>
        /// XmlArray wraps the list in one element named thread, and each ThreadInfo is written
        /// inside it under its XmlType name, so the XML has a thread element holding thread
        /// elements.
        /// </summary>
        [XmlArray("thread")]
        public List<ThreadInfo> threadsInfo { get; set; }

    }

    [Serializable]
    [XmlRoot("thread")]
    [XmlType("thread")]
    public class ThreadInfo
    {
        /// <summary>
        /// Each attribute is one figure for a single thread; zeros are still written, since
        /// XmlSerializer always emits value-type attributes.
        /// </summary>
        [XmlAttribute("id")]
        public int id { get; set; }

        [XmlAttribute("name")]
        public string name { get; set; }

        [XmlAttribute("state")]
        public string state { get; set; }

        [XmlAttribute("cpu-time-ms")]
        public long cpuTimeMs { get; set; }

        [XmlAttribute("user-time-ms")]
        public long userTimeMs { get; set; }

        [XmlAttribute("blocked-count")]
        public int blockedCount { get; set; }

        [XmlAttribute("blocked-time")]
        public long blockedTime { get; set; }

        [XmlAttribute("waited-count")]
        public int waitedCount { get; set; }

        [XmlAttribute("waited-time")]
        public int waitedTime { get; set; }

    }

    [Serializable]
    [XmlType("environment")]
    [XmlRoot("environment")]
    public class ManagementEvironment
    {
        /// <summary>
        /// Creates both parts, so the environment element always carries operating-system and
        /// runtime-system children.
        /// </summary>
        public ManagementEvironment()
        {
            operatingSystem = new OperatingSystem();
            runtimeSystem = new RuntimeSystem();
        }

        [XmlElement("operating-system")]
        public OperatingSystem operatingSystem { get; set; }

        [XmlElement("runtime-system")]
        public RuntimeSystem runtimeSystem { get; set; }
    }

    [Serializable]
    [XmlRoot("operating-system")]
    [XmlType("operating-system")]
    public class OperatingSystem
    {
        /// <summary>
        /// A bare XmlAttribute uses the property name, so this writes an attribute named
        /// architecture.
        /// </summary>
        [XmlAttribute] public string architecture { get; set; }
        [XmlAttribute] public string name { get; set; }
        [XmlAttribute] public string version { get; set; }
        [XmlAttribute("available-processors")]
        public int availableProcessors { get; set; }

    }

    [Serializable]
    [XmlType("runtime-system")]
    [XmlRoot("runtime-system")]
    public class RuntimeSystem
    {
        /// <summary>
        /// String attributes left null are omitted from the XML, unlike the long times below, which
        /// are always written.
        /// </summary>
        [XmlAttribute] public string name { get; set; }

        [XmlAttribute("spec-name")]
        public string specName { get; set; }

        [XmlAttribute("spec-vendor")]
        public string specVendor { get; set; }

        [XmlAttribute("spec-version")]
        public string specVersion { get; set; }

        [XmlAttribute("vm-name")]
        public string vmName { get; set; }

        [XmlAttribute("vm-vendor")]
        public string vmVendor { get; set; }

        [XmlAttribute("vm-version")]
        public string vmVersion { get; set; }

        [XmlAttribute("management-spec-version")]
        public string managementSpecVersion { get; set; }

        /// <summary>
        /// The XML attribute is start-time, whatever the property is called.
        /// </summary>
        [XmlAttribute("start-time")]
        public long starTime { get; set; }

        [XmlAttribute("current-time")]
        public long currentTime { get; set; }

        [XmlAttribute("class-path")]
        public string classPath { get; set; }

        [XmlAttribute("boot-class-path")]
        public string bootClassPath { get; set; }

        [XmlAttribute("library-path")]
        public string libraryPath { get; set; }



    }

    [Serializable]
    [XmlRoot("memory")]
    [XmlType("memory")]
    public class Memory
    {
        /// <summary>
        /// All four members start non-null, so the memory element always has heap-usage and
        /// non-heap-usage, and an element for each of the two lists.
        /// </summary>
        public Memory()
        {
            garbageCollectors = new List<GarbageCollector>();
            heapUsage = new MemUsage();
            nonHeapUsage = new MemUsage();
            memoryPools = new List<MemoryPool>();
        }
        /// <summary>
        /// With no XML attribute, this list is written under the element name garbageCollectors.
        /// </summary>
        public  List<GarbageCollector> garbageCollectors { get; set; }
        [XmlElement("heap-usage")]
        public MemUsage heapUsage { get; set; }
        [XmlElement("non-heap-usage")]
        public MemUsage nonHeapUsage { get; set; }
        [XmlArray("memory-pools")]
        public List<MemoryPool> memoryPools { get; set; }
    }

    /// <summary>
    /// A named list type whose XmlRoot lets a list of collectors be serialized as its own
    /// garbage-collectors document.
    /// </summary>
    [Serializable]
    [XmlRoot("garbage-collectors")]
    [XmlType("garbage-collectors")]
    public class GarbageCollectors : List<GarbageCollector>
    {
        
    }

    [Serializable]
    [XmlType("garbage-collector")]
    [XmlRoot("garbage-collector")]
    public class GarbageCollector
    {
        [XmlAttribute] public string name { get; set; }
        [XmlAttribute("collection-count")]
        public long collectionCount { get; set; }
        [XmlAttribute("collection-time")]
        public long collectionTime { get; set; }

        /// <summary>
        /// XmlElement on a list drops the wrapper, so each MemoryPool is written directly as a
        /// memory-pools element, unlike Memory.memoryPools, which uses XmlArray. It starts null, so
        /// no such elements appear until it is set.
        /// </summary>
        [XmlElement("memory-pools")]
        public MemoryPools memoryPools { get; set; }
    }


    /// <summary>
    /// Has no XmlType or XmlRoot, so its element name comes from the property that holds it, such
    /// as heap-usage or peak-usage.
    /// </summary>
    [Serializable]
    public class MemUsage
    {
        [XmlAttribute] public long init { get; set; }

        [XmlAttribute] public long used { get; set; }

        [XmlAttribute] public long committed { get; set; }

        [XmlAttribute] public long max { get; set; }


    }

    [Serializable]
    [XmlRoot("memory-pools")]
    [XmlType("memory-pools")]
    public class MemoryPools : List<MemoryPool>
    {
        
    }

    [Serializable]
    [XmlRoot("memory-pool")]
    [XmlType("memory-pool")]
    public class MemoryPool
    {
        /// <summary>
        /// XmlSerializer calls this parameterless constructor when reading, so pools read from XML
        /// start with all three usages.
        /// </summary>
        public MemoryPool()
        {
            memUsage = new MemUsage();
            collectionUsage = new MemUsage();
            peakUsage = new MemUsage();
        }

        /// <summary>
        /// Sets only name; the three usages stay null and are left out of the XML until assigned.
        /// </summary>
        public MemoryPool(string name)
        {
            this.name = name;
        }
        [XmlAttribute] public string name { get; set; }

        [XmlAttribute] public string type { get; set; }

        [XmlElement("usage")] public MemUsage memUsage { get; set; }
        [XmlElement("collection-usage")] public MemUsage collectionUsage { get; set; }
        [XmlElement("peak-usage")] public MemUsage peakUsage { get; set; }
    }

    [Serializable]
    [XmlRoot("memory-manager")]
    [XmlType("memory-manager")]
    public class MemoryManager
    {
        [XmlAttribute] public string name { get; set; }
    }

    /// <summary>
    /// Thread-pool figures, each written as an attribute on the treadpool-runtime-info element;
    /// that spelling is part of the XML, so changing it changes the output.
    /// </summary>
    [Serializable]
    [XmlType("treadpool-runtime-info")]
    [XmlRoot("treadpool-runtime-info")]
    public class ThreadRuntimeInfo
    {
        [XmlAttribute("busy-threads")]
        public int busyThread { get; set; }

        [XmlAttribute("throughput")]
        public float throughput { get; set; }

        [XmlAttribute("cpu-usage")]
        public int cpuUsage { get; set; }

        [XmlAttribute("art")]
        public float art { get; set; }

        [XmlAttribute("errors")]
        public int errors { get; set; }
    }
}
