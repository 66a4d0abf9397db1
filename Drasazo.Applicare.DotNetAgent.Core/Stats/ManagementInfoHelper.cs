/*
 * Reads .NET CLR memory counters for the _Global_ instance, which aggregates all managed
 * processes, through one shared instance created on first request. The constructor opens each
 * counter read-only in its own try block, so a missing counter leaves only its own field null.
 * Each getter returns the counter's NextValue, or 0 when that counter could not be opened. A
 * returned 0 therefore cannot be told apart from an unavailable counter.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Net.NetworkInformation;

namespace Drasazo.Applicare.DotNetAgent.Core.Stats
{
    class ManagementInfoHelper
    {
        /// <summary>
        /// Any of these fields stays null when its counter failed to open; every getter checks for
        /// null before reading.
        /// </summary>
        private PerformanceCounter heapCounter;
        private PerformanceCounter reservedHeapCounter;
        private PerformanceCounter heapCommittedCounter;
        private PerformanceCounter Gen0HeapSize;
        private PerformanceCounter Gen1HeapSize;
        private PerformanceCounter Gen2HeapSize;
        private PerformanceCounter LOHeapSize;
        public ManagementInfoHelper()
        {

            try
            {
                // The fourth argument true opens the counter read-only. Creation throws when the
                // category or counter is not installed, and the catch turns that into a console
                // line.
                heapCounter = new PerformanceCounter(
                ".NET CLR Memory",
                "# Bytes in all Heaps",
                "_Global_",
                true);

            }
            catch (Exception e)
            {
                // A failure only writes to the console; nothing is logged and the field stays
                // null.
                Console.WriteLine("heap counter failed");
            }

            try
            {
                reservedHeapCounter = new PerformanceCounter(
                    ".NET CLR Memory",
                    "# Total reserved Bytes",
                    "_Global_",
                    true);
            }
            catch (Exception e)
            {
                Console.WriteLine("Reserved heap counter failed");
            }

            try
            {
                heapCommittedCounter = new PerformanceCounter(
                    ".NET CLR Memory",
                    "# Total committed Bytes",
                    "_Global_",
                    true);

            }
            catch (Exception e)
            {
                Console.WriteLine("heap committed counter failed");
            }

            try
            {
                // The three generation counters and the large object counter are opened
                // separately, so any of them can be missing while the others still report.
                Gen0HeapSize = new PerformanceCounter(
                ".NET CLR Memory",
                "Gen 0 heap size",
                "_Global_",
                true);


            }
            catch (Exception e)
            {
                Console.WriteLine("gen0 counter failed");
            }

            try
            {
                Gen1HeapSize = new PerformanceCounter(
                ".NET CLR Memory",
                "Gen 1 heap size",
                "_Global_",
                true);

            }
            catch (Exception e)
            {
                Console.WriteLine("gen1 counter  failed");
            }

            try
            {
                Gen2HeapSize = new PerformanceCounter(
                ".NET CLR Memory",
                "Gen 2 heap size",
                "_Global_",
                true);

         
            }
            catch (Exception e)
            {
                Console.WriteLine("gen2 counter  failed");
            }
            try
            {
                LOHeapSize = new PerformanceCounter(
                ".NET CLR Memory",
                "Large Object Heap size",
                "_Global_",
                true);


            }
            catch (Exception e)
            {
                Console.WriteLine("large object counter failed");
            }

        }

        private static ManagementInfoHelper _instance;

        /// <summary>
        /// Creates the instance on the first call and returns the same one afterwards, so the
        /// counters are opened once per process.
        /// </summary>
        public static ManagementInfoHelper getInstance()
        {
            if (_instance == null)
            {
                _instance = new ManagementInfoHelper();
            }
            return _instance;
        }

        public float getHeapUsed()
        {
            if (heapCounter != null)
            {
                return heapCounter.NextValue();
            }
            else
                return 0;
        }

        public float getReservedHeap()
        {
            if (reservedHeapCounter != null)
            {
                return reservedHeapCounter.NextValue();
            }
            else
                return 0;
        }

        /// <summary>
        /// Same null-to-0 pattern as getHeapUsed; each call takes a fresh sample.
        /// </summary>
        public float getHeapCommitted()
        {
            if (heapCommittedCounter != null)
            {
                return heapCommittedCounter.NextValue();
            }
            else
                return 0;
        }
        public float getGen0HeapSize()
        {
            if (Gen0HeapSize != null)
            {
                return Gen0HeapSize.NextValue();
            }
            else
                return 0;
        }
        public float getGen1HeapSize()
        {
            if (Gen1HeapSize != null)
            {
                return Gen1HeapSize.NextValue();
            }
            else
                return 0;
        }
        public float getGen2HeapSize()
        {
            if (Gen2HeapSize != null)
            {
                return Gen2HeapSize.NextValue();
            }
            else
                return 0;
        }
        public float getLOHeapSize()
        {
            if (LOHeapSize != null)
            {
                return LOHeapSize.NextValue();
            }
            else
                return 0;
        }
        public static String getArchitecture()
        {
            // Always returns the fixed string "x86"; nothing about the running process or machine
            // is inspected.
            return "x86";
        }
    }
}
