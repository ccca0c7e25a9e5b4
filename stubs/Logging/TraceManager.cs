// Replaces the platform logging library's TraceManager: hands out one System.Diagnostics.TraceSource
// per name, writing to the console (stderr) as a service log would.
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Diagnostics;

namespace Keysight.Uxm.Platform.Logging
{
    public static class TraceManager
    {
        private static readonly ConcurrentDictionary<string, TraceSource> Sources = new ConcurrentDictionary<string, TraceSource>();
        private static readonly TraceListener Console = new ConsoleTraceListener(true) { Name = "Console" };

        /// <summary>
        /// Level of every source: Information unless the UXM_TRACE_LEVEL environment variable or the
        /// TraceLevel appSetting names another SourceLevels value (Verbose, All, Warning...).
        /// </summary>
        private static readonly SourceLevels Level = ReadLevel();

        public static TraceSource Create(string name)
        {
            return Sources.GetOrAdd(name ?? string.Empty, n =>
            {
                var source = new TraceSource(n, Level);
                source.Listeners.Remove("Default");
                source.Listeners.Add(Console);
                return source;
            });
        }

        /// <summary>
        /// Closes the current log segment: flushes every source and marks the roll in the log.
        /// </summary>
        public static void PerformRoll()
        {
            foreach (var source in Sources.Values)
                source.Flush();
            Create("TraceManager").TraceEvent(TraceEventType.Information, 0, $"Logs rolled up at {DateTime.Now:O}");
            Console.Flush();
        }

        private static SourceLevels ReadLevel()
        {
            var text = Environment.GetEnvironmentVariable("UXM_TRACE_LEVEL");
            if (string.IsNullOrEmpty(text))
            {
                try { text = ConfigurationManager.AppSettings["TraceLevel"]; }
                catch (ConfigurationErrorsException) { text = null; }
            }
            return Enum.TryParse(text, true, out SourceLevels level) ? level : SourceLevels.Information;
        }
    }
}
