// Replaces the platform messages library's event logger: assertion events (a code and its state)
// sent as entries through EventLogWriter.Instance.LogWriter.
using System.Diagnostics;
using Keysight.Uxm.Platform.Logging;

namespace Keysight.Uxm.Platform.Messages
{
    /// <summary>Conditions the service asserts to the platform; the value is the event id.</summary>
    public enum AssertionEventCode
    {
        SwServiceRunningAssertion = 1,
    }

    /// <summary>State of an asserted condition.</summary>
    public enum AssertState
    {
        NoneOrUnknown = 0,
        AssertTrue = 1,
    }

    public static class EventLogger
    {
        /// <summary>
        /// Sends the state of an assertion; an unknown state is written as a warning.
        /// Nothing is sent while no LogWriter is set.
        /// </summary>
        public static void SendAssertEventMsg(AssertionEventCode code, AssertState state)
        {
            var writer = EventLogWriter.Instance.LogWriter;
            if (writer == null)
                return;
            var type = state == AssertState.AssertTrue ? EventLogEntryType.Information : EventLogEntryType.Warning;
            writer.WriteEntry($"Assertion {code}: {state}", type, (int)code);
        }
    }
}
