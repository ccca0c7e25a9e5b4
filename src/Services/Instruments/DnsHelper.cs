using Keysight.Uxm.Platform.Logging;
using System.Diagnostics;
using System.Net;

namespace Keysight.Uxm.Platform.Services.Instruments
{
    /// <summary>
    /// This class provides utilities to the user regarding Dns
    /// </summary>
    internal static class DnsHelper
    {
        private static TraceSource Logger = TraceManager.Create("DNS");

        /// <summary>
        /// This function performs a Dns check by dns name.
        /// The exception of the last attempt is rethrown.
        /// </summary>
        public static IPHostEntry GetHostEntry(string hostNameOrAddress)
        {
            // Add retry mechanism for flaky servers
            int loopCount = 2;
            // This value is replaced on success; the loop ends only by break or by an exception.
            IPHostEntry entry = new IPHostEntry();
            while (loopCount > 0)
            {
                try
                {
                    entry = Dns.GetHostEntry(hostNameOrAddress);
                    break;
                }
                catch (System.Exception ex) when (--loopCount > 0)
                {
                    Logger.Warning($"Exception {ex.GetType()} while getting host entry. Retrying {loopCount}");
                }
            }

            return entry;
        }
    }
}
