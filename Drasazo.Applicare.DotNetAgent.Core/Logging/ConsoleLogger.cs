/*
 * Writes every entry to standard output as category, local time and message. Exceptions go through
 * LogError as their full ToString text.
 */
using System;

namespace Drasazo.Applicare.DotNetAgent.Core.Logging
{
    public class ConsoleLogger : ILogger
    {
        const string LogName = "Application";

        string _applicationName;

        public void LogException(System.Exception exception, System.Diagnostics.EventLogEntryType category)
        {
            LogError(exception.ToString(), category);
        }

        public void Initialize(string target)
        {
            _applicationName = target;
        }

        public void LogError(string message, System.Diagnostics.EventLogEntryType category)
        {
            Console.WriteLine("{0}-{1}: {2}", category, DateTime.Now, message);
        }
    }

}
