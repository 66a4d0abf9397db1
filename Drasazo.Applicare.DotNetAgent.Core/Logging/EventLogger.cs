/*
 * Writes messages to the Windows Application event log under the source name stored by Initialize,
 * which must be called first. The source is registered on the first write if it does not yet
 * exist, and exceptions are written as their full ToString text.
 */
using System;
using System.Diagnostics;

namespace Drasazo.Applicare.DotNetAgent.Core.Logging
{
    public class EventLogger : ILogger
    {
        private const string LogName = "Application";
        private string _applicationName;

        public void LogException(Exception exception, EventLogEntryType category)
        {
            LogError(exception.ToString(), category);
        }

        public void Initialize(string target)
        {
            _applicationName = target;
        }

        public void LogError(string message, EventLogEntryType category)
        {
            if (!EventLog.SourceExists(_applicationName))
            {
                EventLog.CreateEventSource(_applicationName, LogName);
            }

            EventLog.WriteEntry(_applicationName, message, category);
        }
    }
}
