// Replaces the exceptions of the instrument-services common library
// (Keysight.InstrumentServices.Common.Exceptions) that this build raises.
using System;
using System.Configuration;

namespace Keysight.InstrumentServices.Common.Exceptions
{
    /// <summary>A setting of the program's appSettings is missing or has a value of the wrong kind.</summary>
    public class AppSettingException : ConfigurationErrorsException
    {
        public AppSettingException(string key, string message, Exception inner = null) : base(message, inner)
        {
            Key = key;
        }

        public string Key { get; }
    }
}
