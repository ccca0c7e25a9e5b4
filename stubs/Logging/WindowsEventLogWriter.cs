// Stands in for the Windows event log writer (no Windows event log here): entries go to the
// "EventLog" trace source, so they reach the console with the rest of the service log.
using System.Diagnostics;

namespace Keysight.Uxm.Platform.Logging
{
    public class WindowsEventLogWriter : ILogWriter
    {
        private static readonly TraceSource Log = TraceManager.Create("EventLog");

        public void WriteEntry(string message, EventLogEntryType type, int eventId)
        {
            var traceType = type == EventLogEntryType.Error || type == EventLogEntryType.FailureAudit ? TraceEventType.Error
                : type == EventLogEntryType.Warning ? TraceEventType.Warning
                : TraceEventType.Information;
            Log.TraceEvent(traceType, eventId, message);
        }
    }
}
