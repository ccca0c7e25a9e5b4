// Replaces the HiSLIP client library's exceptions (Keysight.HiSlip.Client.Exceptions and
// Keysight.HiSlip.Client.Scpi): HiSlipException for a session that cannot be opened,
// SCPIException for a SCPI message that failed, with its reason and the board's error code.
using System;

namespace Keysight.HiSlip.Client.Exceptions
{
    public class HiSlipException : Exception
    {
        public HiSlipException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }
}

namespace Keysight.HiSlip.Client.Scpi
{
    using Keysight.HiSlip.Client.Exceptions;

    /// <summary>Why a SCPI message failed.</summary>
    public enum SCPIDriverError
    {
        /// <summary>The board reported an error (ErrorCode holds its SCPI error number).</summary>
        InstrumentError,
        /// <summary>The HiSLIP session could not reach the board.</summary>
        CommunicationError,
        /// <summary>A legacy (non HiSLIP) session could not reach the board.</summary>
        LegacyConnectionError,
        /// <summary>A running query was cut short, e.g. by a device clear from another session.</summary>
        QueryInterrupted
    }

    public class SCPIException : HiSlipException
    {
        public SCPIException(SCPIDriverError reason, int errorCode, string message) : base(message)
        {
            Reason = reason;
            ErrorCode = errorCode;
        }

        public SCPIDriverError Reason { get; }

        /// <summary>The SCPI error number the board reported; 0 when the board was not reached.</summary>
        public int ErrorCode { get; }
    }
}
