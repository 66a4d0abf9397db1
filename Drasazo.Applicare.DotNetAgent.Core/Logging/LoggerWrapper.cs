/*
 * Process-wide holder of one ILogger. Initialize creates and initializes a ConsoleLogger only on
 * the first call, and later calls ignore their target. Instance throws InvalidOperationException
 * until Initialize has run, and both members share one lock.
 */
using System;

namespace Drasazo.Applicare.DotNetAgent.Core.Logging
{
    public class LoggerWrapper
    {
        private static readonly object Lock = new object();
        private static ILogger _realLogger;

        public static ILogger Instance
        {
            get
            {
                lock (Lock)
                {
                    if (_realLogger == null)
                        throw new InvalidOperationException("Logger is not initialized");
                    return _realLogger;
                }
            }
        }

        public static void Initialize(string target)
        {
            lock (Lock)
            {
                if (_realLogger == null)
                {
                    _realLogger = new ConsoleLogger();
                    _realLogger.Initialize(target);
                }
            }
        }
    }
}
