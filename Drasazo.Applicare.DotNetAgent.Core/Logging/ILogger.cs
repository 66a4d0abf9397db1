/*
 * Defines a logging contract in which each message or exception carries an EventLogEntryType
 * severity.
 */
using System;
using System.Diagnostics;

namespace Drasazo.Applicare.DotNetAgent.Core.Logging
{
    public interface ILogger
    {
        void LogException(Exception exception, EventLogEntryType category);
        void Initialize(string target);
        void LogError(string message, EventLogEntryType category);
    }
}
