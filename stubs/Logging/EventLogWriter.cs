// Replaces the platform logging library's event log writer: a process-wide EventLogWriter.Instance
// whose LogWriter (the Windows event log on the real platform) receives the service's events.
using System.Diagnostics;

namespace Keysight.Uxm.Platform.Logging
{
    /// <summary>A destination for event log entries.</summary>
    public interface ILogWriter
    {
        void WriteEntry(string message, EventLogEntryType type, int eventId);
    }

    public sealed class EventLogWriter
    {
        public static EventLogWriter Instance { get; } = new EventLogWriter();

        private EventLogWriter() { }

        /// <summary>Where entries go; senders write nothing while it is null.</summary>
        public ILogWriter LogWriter { get; set; }
    }
}
