// Replaces the SCPI parser library's error types (Keysight.Ccl.Api): the SCPI status numbers that
// the error queue reports and InstrumentException, an exception carrying one of them. Also the
// library's enum namespace Keysight.CCL.API.Common.Enums (the accuracy kinds of data elements).
using System;

namespace Keysight.CCL.API.Common.Enums
{
    /// <summary>How an Accuracy rounds a parsed value.</summary>
    public enum AccuracyType
    {
        /// <summary>Keeps a number of significant digits.</summary>
        Relative,
        /// <summary>Rounds to a multiple of a step.</summary>
        Absolute,
    }
}

namespace Keysight.Ccl.Api
{
    /// <summary>
    /// SCPI error numbers (negative: SCPI standard, positive: device specific).
    /// </summary>
    public enum ScpiStatusNumber
    {
        NoError = 0,
        CommandError = -100,
        SyntaxError = -102,
        DataTypeError = -104,
        ParameterNotAllowed = -108,
        MissingParameter = -109,
        UndefinedHeader = -113,
        HeaderSuffixOutOfRange = -114,
        InvalidSuffix = -131,
        ExecutionError = -200,
        SettingsConflict = -221,
        DataOutOfRange = -222,
        IllegalParameterValue = -224,
        FirmwareHardwareError = -240,
        SystemError = -310,
        QueueOverflow = -350,
        TimeoutError = -365,
        PowerOutOfRange = 201,
        NotImplemented = 202,
        DeviceNotCompatible = 203,
    }

    /// <summary>
    /// An error reported to a SCPI client: its code (a ScpiStatusNumber) and the cause.
    /// </summary>
    public class InstrumentException : Exception
    {
        public InstrumentException(Enum code, Exception innerException)
            : base(Describe(code) + (innerException == null ? "" : ";" + innerException.Message), innerException)
        {
            Code = code ?? ScpiStatusNumber.SystemError;
        }

        public InstrumentException(Enum code, string detail)
            : base(Describe(code) + (string.IsNullOrEmpty(detail) ? "" : ";" + detail))
        {
            Code = code ?? ScpiStatusNumber.SystemError;
        }

        /// <summary>The status code (normally a ScpiStatusNumber).</summary>
        public Enum Code { get; }

        /// <summary>The error number written in the error queue.</summary>
        public int Number => Convert.ToInt32(Code);

        /// <summary>The standard text of a status code, e.g. "Undefined header" for -113.</summary>
        public static string Describe(Enum code)
        {
            if (!(code is ScpiStatusNumber number))
            {
                return code?.ToString() ?? "System error";
            }

            switch (number)
            {
                case ScpiStatusNumber.NoError: return "No error";
                case ScpiStatusNumber.CommandError: return "Command error";
                case ScpiStatusNumber.SyntaxError: return "Syntax error";
                case ScpiStatusNumber.DataTypeError: return "Data type error";
                case ScpiStatusNumber.ParameterNotAllowed: return "Parameter not allowed";
                case ScpiStatusNumber.MissingParameter: return "Missing parameter";
                case ScpiStatusNumber.UndefinedHeader: return "Undefined header";
                case ScpiStatusNumber.HeaderSuffixOutOfRange: return "Header suffix out of range";
                case ScpiStatusNumber.InvalidSuffix: return "Invalid suffix";
                case ScpiStatusNumber.ExecutionError: return "Execution error";
                case ScpiStatusNumber.SettingsConflict: return "Settings conflict";
                case ScpiStatusNumber.DataOutOfRange: return "Data out of range";
                case ScpiStatusNumber.IllegalParameterValue: return "Illegal parameter value";
                case ScpiStatusNumber.FirmwareHardwareError: return "Hardware error";
                case ScpiStatusNumber.QueueOverflow: return "Queue overflow";
                case ScpiStatusNumber.TimeoutError: return "Time out error";
                case ScpiStatusNumber.PowerOutOfRange: return "Power out of range";
                case ScpiStatusNumber.NotImplemented: return "Not implemented";
                case ScpiStatusNumber.DeviceNotCompatible: return "Device not compatible";
                default: return "System error";
            }
        }
    }
}
