/*
 * Wraps Windows performance counters for system, processor, memory, disk, TCP, CLR lock and
 * ASP.NET categories behind one shared instance. Each counter is created in its own try block, so
 * a missing category or instance leaves only that field null, and its getter returns 0. Rate
 * values from NextValue are computed against the previous read by any caller. Readers such as
 * MemoryStats and getCurrentDetails therefore share one sampling window, and the first read of a
 * rate counter gives 0. getCurrentDetails, getCpuUsageDetails and getProcessQueueLength take
 * _lock, while the plain getters do not.
 */
using System;
namespace Drasazo.Applicare.DotNetAgent.Core.Stats
{
	using System.Diagnostics;
	using Drasazo.Applicare.DotNetAgent.Core.Model;

	public class PerformanceStats
	{
        private static PerformanceStats _instance;
        private static readonly object _instanceLock = new object();
		private PerformanceCounter switchesCounter;
		private PerformanceCounter processQueue;
		private PerformanceCounter pagingFileUsage;
		private PerformanceCounter diskTransfers;
		private PerformanceCounter freeMemory;
		private PerformanceCounter systemTime;
		private PerformanceCounter userTime;
		private PerformanceCounter tcpConnections;
		private PerformanceCounter queueLength;
		private PerformanceCounter httpErrorPerSecond;
		private PerformanceCounter throughPut;
        private PerformanceCounter art;
        private PerformanceCounter cpuCounter;
		private readonly object _lock;
		private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(PerformanceStats));

		/// <summary>
		/// Private, so instances come only from getInstance. A failed creation prints a note to the
		/// console and leaves that field null.
		/// </summary>
		private PerformanceStats()
		{
			_lock = new object();
			try
			{
				switchesCounter = new PerformanceCounter("System", "Context Switches/sec", true);
			}
			catch (System.Exception) 
			{
				System.Console.Write(" context switches creation failed");	
			}

			try
			{
				processQueue = new PerformanceCounter("System", "Processor Queue Length", true); 
			}
			catch (System.Exception) 
			{
				System.Console.Write(" process queue creation failed");
			}

			try
			{
				pagingFileUsage = new PerformanceCounter("Paging File", "% Usage", "_Total", true);
			}
			catch (System.Exception) 
			{
				System.Console.Write(" paging file creation failed");
			}

			try
			{
				diskTransfers = new PerformanceCounter("PhysicalDisk", "Disk Transfers/sec", "_Total", true);
			}
			catch (System.Exception) 
			{
				System.Console.Write(" physical disk counter creation failed");
			}

			try
			{
				freeMemory = new PerformanceCounter("Memory", "Available Mbytes", true);
			}
			catch (System.Exception) 
			{
				System.Console.Write(" Memory countercreation failed");
			}

			try
			{
				systemTime = new PerformanceCounter("Processor", "% Privileged Time", "_Total", true);
			}
			catch (System.Exception) 
			{
				System.Console.Write(" Processor time counter creation failed");
			}

			try
			{
				userTime = new PerformanceCounter("Processor", "% User Time", "_Total", true);
			}
			catch (System.Exception) 
			{
				System.Console.Write(" Processor time counter creation failed");
			}

            try
            {
                // Read only by getCpuUsageDetails, which catches a failure instead of testing for
                // null.
                cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
            }
            catch (System.Exception)
            {
                System.Console.Write(" Processor time counter creation failed");
            }

			try
			{
				tcpConnections = new PerformanceCounter("TCPv4", "Connections Established", true);
			}
			catch (System.Exception) 
			{
				System.Console.Write(" tcp connections counter creation failed");
			}

			try
			{
				queueLength = new PerformanceCounter(".NET CLR LocksAndThreads", "Current Queue Length", "_Global_", true);
			}
			catch (System.Exception) 
			{
				System.Console.Write(" lock and thread creation failed");
			}

			try
			{
				httpErrorPerSecond = new PerformanceCounter("ASP.NET Applications", "Errors Total/sec", "__Total__", true);
			}
			catch (System.Exception) 
			{
				System.Console.Write(" total requests creation failed");
			}

			try
			{
				throughPut = new PerformanceCounter("ASP.NET Applications", "Requests/Sec", "__Total__", true);
			}
			catch (System.Exception) 
			{
				System.Console.Write(" req/s creation failed");
			}

			try
			{
				art = new PerformanceCounter("ASP.NET Applications", "Request Execution Time", "__Total__", true);
			}
			catch (System.Exception) 
			{
				System.Console.Write(" req/s creation failed");
			}
		}

		/// <summary>
		/// Lazy creation under a lock, so two threads calling this for the first time share one
		/// instance.
		/// </summary>
		public static PerformanceStats getInstance()
		{
			lock (_instanceLock)
			{
				if (_instance == null)
				{
					_instance = new PerformanceStats();
				}
				return _instance;
			}
		}

		public double getFreeMemory()
		{
			if (freeMemory != null)
				return  freeMemory.NextValue();
			return 0;
		}

		public double getTcpConnections()
		{
			if (tcpConnections != null)
				return tcpConnections.NextValue();
			return 0;
		}

		public double getContextSwitches()
		{
			if (switchesCounter != null)
				return switchesCounter.NextValue();
			return 0;
		}

		public double getProcessQueue()
		{
			if (processQueue != null)
				return processQueue.NextValue();
			return 0;
		}

		public double getPagingFileUsage()
		{
			if (pagingFileUsage != null)
				return pagingFileUsage.NextValue();
			return 0;
		}

		public double getDiskTransfers()
		{
			if (diskTransfers != null)
				return diskTransfers.NextValue();
			return 0;
		}

		public double getUserTime()
		{
			if (userTime != null)
				return userTime.NextValue();
			return 0;
		}

		public double getSystemTime()
		{
			if (systemTime != null)
				return systemTime.NextValue();
			return 0;
		}

		public double getQueueuLength()
		{
			if (queueLength != null)
				return queueLength.NextValue();
			return 0;
		}

		public double getThroughPut()
		{
			if (throughPut != null)
				return throughPut.NextValue();
			return 0;
		}

		public double getArt()
		{
			if (art != null)
				return art.NextValue();
			return 0;
		}

		/// <summary>
		/// Samples the OS counters into one new OSHistoryDetail and returns it in a one-entry list.
		/// Values are truncated to int, so a page file usage of 37.9 becomes 37. cpuUsage values[0]
		/// and [1] get user and privileged time, the positions OSHistoryDataAdapter reads;
		/// values[2] is not written here. Relies on OSHistoryDetail creating its diskTransfers,
		/// processesQuelueLength and cpuUsage holders.
		/// </summary>
		public OSHistoryDetails getCurrentDetails()
		{
            lock (_lock)
            {
                OSHistoryDetail detail = new OSHistoryDetail();

                detail.isWindows = true;

                detail.pageFileUsage = (int)getPagingFileUsage();
                detail.physicalMemoryFree = (int)getFreeMemory();

                detail.diskTransfers.values[0] = (int)getDiskTransfers();
                detail.contextSwitches = (int)getContextSwitches();
                detail.processesQuelueLength.values[0] = (int)getProcessQueue();
                detail.cpuUsage.values[0] = (int)getUserTime();
                detail.cpuUsage.values[1] = (int)getSystemTime();
                // Counts every process on the machine, not only this one.
                detail.processes = System.Diagnostics.Process.GetProcesses().Length;
                detail.tcpConnections = (int)getTcpConnections();
                
                OSHistoryDetails result = new OSHistoryDetails();
                result.Add(detail);
                return result;
            }
		}

		/// <summary>
		/// A null counter or a failed read is logged and reported as 0.
		/// </summary>
		public int getCpuUsageDetails()
		{
            lock (_lock)
            {
                try
                {
                    return (int)cpuCounter.NextValue();
                }
                catch (System.Exception e)
                {
                    log.Error(e.Message + " : cpu counter failed. " + e.StackTrace);
                }
                return 0;
            }
		}

		/// <summary>
		/// Same reading as getProcessQueue, truncated to int under _lock.
		/// </summary>
		public int getProcessQueueLength()
		{
            lock (_lock)
            {
                return (int)getProcessQueue();
            }
		}
	}
}
