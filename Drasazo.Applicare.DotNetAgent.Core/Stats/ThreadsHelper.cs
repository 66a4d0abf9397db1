/*
 * Samples the threads of every process named w3wp that this process can see, either counting the
 * ones in the Running state or building a record per thread with its state and CPU times plus
 * totals. One lazily created instance is shared through getInstance, and each Process object is
 * disposed after its threads are read.
 */
using Drasazo.Applicare.DotNetAgent.Core.Model;
using System;
using System.Diagnostics;

namespace Drasazo.Applicare.DotNetAgent.Core.Stats
{
  
    class ThreadsHelper
    {
        private static ThreadsHelper threadsHelper;

        public static ThreadsHelper getInstance()
        {
            if(threadsHelper == null)
            {
                threadsHelper = new ThreadsHelper();
            }

            return threadsHelper;
        }

        public int getBusyThreads()
        {
            int busyThreadsCount = 0;
            Process[] processes = Process.GetProcessesByName("w3wp");
            foreach (Process p in processes)
            using (p)
            {
                ProcessThreadCollection allThreads = p.Threads;
                foreach (ProcessThread thread in allThreads)
                {
                    // Only the Running state counts; Ready, Standby and Wait threads do not.
                    if (thread.ThreadState.Equals(System.Diagnostics.ThreadState.Running))
                    {
                        busyThreadsCount++;
                    }
                }
            }
           
            return busyThreadsCount;
        }

        public ThreadsInfo getThreadsInfo()
        {
            ThreadsInfo threadsInfo = new ThreadsInfo();
            threadsInfo.threadcount = 0;
            threadsInfo.totalUserMs = 0;
            Process[] processes = Process.GetProcessesByName("w3wp");
            foreach (Process p in processes)
            using (p)
            {
                ProcessThreadCollection allThreads = p.Threads;
                foreach (ProcessThread thread in allThreads)
                {
                    threadsInfo.threadcount ++;
                    Model.ThreadInfo ti = new Model.ThreadInfo();
                    ti.id = thread.Id;
                    // The name is built from the id, so thread 1234 becomes "Thread - 1234".
                    ti.name = "Thread - " + thread.Id;
                    // The default label is the enum name in upper case, so Terminated gives
                    // TERMINATED; the switch below replaces three states with RUNNABLE, IDLE and
                    // WAITING.
                    ti.state = thread.ThreadState.ToString().ToUpper();
                    switch (thread.ThreadState)
                    {
                        case System.Diagnostics.ThreadState.Running:
                            // peakCount ends as the number of Running threads in this one sample.
                            threadsInfo.peakCount++;
                            ti.state = "RUNNABLE";
                            break;
                        case System.Diagnostics.ThreadState.Standby:
                            ti.state = "IDLE";
                            break;
                        case System.Diagnostics.ThreadState.Wait:
                            ti.state = "WAITING";
                            break;
                    }

                    // Whole milliseconds of the full time: 2.5 s of CPU gives 2500.
                    ti.userTimeMs = (long)thread.UserProcessorTime.TotalMilliseconds;
                    ti.cpuTimeMs = (long)thread.TotalProcessorTime.TotalMilliseconds;

                    // Totals add up across all w3wp processes, not per process.
                    threadsInfo.totalUserMs += ti.userTimeMs;
                    threadsInfo.totalCpuMs += ti.cpuTimeMs;

                    threadsInfo.threadsInfo.Add(ti);
                }
            }
            return threadsInfo;
        }
    }
    }
