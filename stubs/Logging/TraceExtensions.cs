// Replaces the platform logging library's TraceSource extension methods: one per event type, the
// arguments (when given) formatted into the message with string.Format.
using System.Diagnostics;

namespace Keysight.Uxm.Platform.Logging
{
    public static class TraceExtensions
    {
        public static void Debug(this TraceSource source, string message, params object[] args) => Write(source, TraceEventType.Verbose, message, args);
        public static void Info(this TraceSource source, string message, params object[] args) => Write(source, TraceEventType.Information, message, args);
        public static void Warning(this TraceSource source, string message, params object[] args) => Write(source, TraceEventType.Warning, message, args);
        public static void Error(this TraceSource source, string message, params object[] args) => Write(source, TraceEventType.Error, message, args);
        public static void Error(this TraceSource source, System.Exception exception) => Write(source, TraceEventType.Error, exception.ToString(), null);

        /// <summary>Traces the start of an activity, such as an intercepted call with its arguments.</summary>
        public static void Start(this TraceSource source, string message, params object[] args) => Write(source, TraceEventType.Start, message, args);

        /// <summary>Traces the end of an activity, such as an intercepted call with its result.</summary>
        public static void Stop(this TraceSource source, string message, params object[] args) => Write(source, TraceEventType.Stop, message, args);

        private static void Write(TraceSource source, TraceEventType type, string message, object[] args)
        {
            // Messages without arguments are written as they are: they may hold braces.
            if (source.Switch.ShouldTrace(type))
                source.TraceEvent(type, 0, args != null && args.Length > 0 ? string.Format(message, args) : message);
        }
    }
}
