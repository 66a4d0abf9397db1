/*
 * Runs the agent as one console process: it refuses to start if another process with the same name
 * is running, then opens the connection channel and registers and starts a profiler manager on it.
 * The static constructor wires console control events to Stop before Main runs. Start and Stop
 * share a lock. Main polls a flag that Stop sets last, so the process exits only after cleanup.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Drasazo.Applicare.DotNetAgent.Core;
using Drasazo.Applicare.DotNetAgent.Core.Communication;
using Drasazo.Applicare.DotNetAgent.Core.Logging;

namespace Drasazo.Applicare.DotNetAgent.Console
{
    public class Program
    {
        private static ConnectionChannel _connectionChannel;
        private static ProfilerManager _profilerManager;
        private static ConsoleEvents _consoleEvents;
        private static object _lock;
        /// <summary>
        /// Written by Stop, which runs from the console control callback, and read by Main's
        /// polling loop.
        /// </summary>
        private static volatile bool _isStopped;

        static Program()
        {
            _lock = new object();

            _consoleEvents = new ConsoleEvents();
            _consoleEvents.ConsoleClosed += OnConsoleClosed;

            _connectionChannel = new ConnectionChannel();
            LoggerWrapper.Initialize("Drasazo ASP.NET Profiler Console Server");
        }

        private static bool IsSingleton()
        {
            Process currentProcess = Process.GetCurrentProcess();
            // The count includes this process, so one running copy plus this one gives 2, which is
            // greater than 1, and the check fails.
            if (Process.GetProcessesByName(currentProcess.ProcessName).Length > 1)
                return false;

            return true;
        }

        private static void OnConsoleClosed(object sender, EventArgs e)
        {
            Stop();
        }

        private static void Main(string[] args)
        {
            if (!IsSingleton())
            {
                // Set so that a later console event reaching Stop returns early instead of closing
                // a channel that was never opened.
                _isStopped = true;
                System.Console.WriteLine("Error: [Applicare .NET Agent] already started");
                System.Console.ReadLine();
                return;
            }

            Start();

            // Start does not block, so this loop keeps the process alive until Stop sets the flag,
            // checking every 100 ms.
            while (!_isStopped)
            {
                Thread.Sleep(100);
            }
        }

        private static void Start()
        {
            lock (_lock)
            {
                System.Console.WriteLine("Starting [Applicare .NET Agent]...");

                try
                {
                    _connectionChannel.Open();

                    _profilerManager = new ProfilerManager();
                    _connectionChannel.RegisterInstance(_profilerManager);
                    _profilerManager.Start();

                    _profilerManager.updateProfilingConfig();
                    _profilerManager.updateSessionId();

                    System.Console.WriteLine("[Applicare .NET Agent] started");
                }
                catch (Exception exception)
                {
                    // The exception is logged and not rethrown, so Main still waits for a console
                    // event to stop.
                    LoggerWrapper.Instance.LogException(exception, EventLogEntryType.Error);
                }
            }
        }

        private static void Stop()
        {
            lock (_lock)
            {
                if (_isStopped)
                    return;

                System.Console.WriteLine("Stopping [Applicare .NET Agent]...");
                try
                {
                    // The control handler is removed first, so later console events no longer
                    // reach Stop.
                    _consoleEvents.Dispose();
                    // A failed Start may have left no manager; the channel is closed all the same.
                    _profilerManager?.Stop();
                    _profilerManager?.Dispose();
                    _connectionChannel.Close();
                }
                catch (Exception exception)
                {
                    LoggerWrapper.Instance.LogException(exception, EventLogEntryType.Error);
                }
                System.Console.WriteLine("[Applicare .NET Agent] is stopped");

                // Set last, inside the lock, so Main exits only after cleanup, and any further
                // Stop call returns at the check above.
                _isStopped = true;
            }
        }
    }
}
