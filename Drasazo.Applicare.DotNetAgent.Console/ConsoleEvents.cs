using System;
using System.Runtime.InteropServices;

namespace Drasazo.Applicare.DotNetAgent.Console
{
    /// <summary>
    /// Values follow the Win32 control codes; 3 and 4 are unused, so logoff and shutdown start
    /// again at 5 and 6.
    /// </summary>
    public enum CtrlTypes
    {
        CTRL_C_EVENT = 0,
        CTRL_BREAK_EVENT,
        CTRL_CLOSE_EVENT,
        CTRL_LOGOFF_EVENT = 5,
        CTRL_SHUTDOWN_EVENT
    }

    public class ConsoleEvents : IDisposable
    {
        public delegate bool HandlerRoutine(CtrlTypes ctrlType);

        // Called when some event (defined in CtrlTypes) is raised in console
        public event EventHandler ConsoleClosed;

        [DllImport("Kernel32")]
        public static extern bool SetConsoleCtrlHandler(HandlerRoutine handler, bool add);

        // Hold on here, don't let HandlerRoutine delegate got garbage-collected.
        private readonly HandlerRoutine _handler;

        public ConsoleEvents()
        {
            // Notice: here we must hold a delegate pointer on corresponding funciton:
            _handler = new HandlerRoutine(ConsoleCtrlCheck);

            // Registers the handler; returning true from it marks the signal as handled, so the
            // default process termination does not run.
            SetConsoleCtrlHandler(_handler, true);
        }

        private void InvokeConsoleClosed()
        {
            EventHandler handler = ConsoleClosed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs on a thread the system creates, not the main thread, so ConsoleClosed subscribers
        /// must be thread-safe.
        /// </summary>
        private bool ConsoleCtrlCheck(CtrlTypes ctrlType)
        {
            // Every listed signal raises ConsoleClosed; unknown codes are ignored but still
            // reported as handled.
            switch (ctrlType)
            {
                case CtrlTypes.CTRL_C_EVENT:
                    InvokeConsoleClosed();
                    break;
                case CtrlTypes.CTRL_BREAK_EVENT:
                    InvokeConsoleClosed();
                    break;
                case CtrlTypes.CTRL_CLOSE_EVENT:
                    InvokeConsoleClosed();
                    break;
                case CtrlTypes.CTRL_LOGOFF_EVENT:
                case CtrlTypes.CTRL_SHUTDOWN_EVENT:
                    InvokeConsoleClosed();
                    break;
                default:
                    break;
            }

            return true;
        }

        #region IDisposable Members

        /// <summary>
        /// Unregisters the handler so the system stops calling into the delegate; it does not clear
        /// ConsoleClosed subscribers.
        /// </summary>
        public void Dispose()
        {
            // Let the delegate got garbage-collected when the class instance died.
            SetConsoleCtrlHandler(_handler, false);
        }

        #endregion IDisposable Members
    }
}
