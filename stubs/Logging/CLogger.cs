// Replaces the platform logging library's plain logger (Keysight.Uxm.Platform.Logging.Trace):
// CLogger.WriteLog writes a line at a level to the shared "Log" trace source (the console).
using System.Diagnostics;

namespace Keysight.Uxm.Platform.Logging.Trace
{
    /// <summary>Log levels, each the trace event type it is written at.</summary>
    public enum ELogLevel
    {
        Error = TraceEventType.Error,
    }

    public static class CLogger
    {
        private static readonly TraceSource Log = TraceManager.Create("Log");

        public static void WriteLog(ELogLevel level, string message)
        {
            Log.TraceEvent((TraceEventType)level, 0, message);
        }
    }
}
