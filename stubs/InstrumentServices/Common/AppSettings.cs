// Replaces the settings reader of the instrument-services common library
// (Keysight.InstrumentServices.Common.AppSettings): the program's App.config appSettings.
using System;
using System.Configuration;
using System.Globalization;
using Keysight.InstrumentServices.Common.Exceptions;

namespace Keysight.InstrumentServices.Common
{
    public static class AppSettings
    {
        /// <summary>The value of an appSettings key; a missing key throws.</summary>
        public static string GetString(string key)
        {
            var value = ConfigurationManager.AppSettings[key];
            if (value == null)
            {
                throw new AppSettingException(key, $"The setting '{key}' is missing from the appSettings of the program's configuration file.");
            }

            return value;
        }

        public static int GetInt(string key) => Parse(key, v => int.Parse(v, NumberStyles.Integer, CultureInfo.InvariantCulture));

        public static uint GetUInt(string key) => Parse(key, v => uint.Parse(v, NumberStyles.Integer, CultureInfo.InvariantCulture));

        public static double GetDouble(string key) => Parse(key, v => double.Parse(v, NumberStyles.Float, CultureInfo.InvariantCulture));

        private static T Parse<T>(string key, Func<string, T> parse)
        {
            var value = GetString(key);
            try
            {
                return parse(value.Trim());
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                throw new AppSettingException(key, $"The setting '{key}' = '{value}' is not a valid {typeof(T).Name}.", ex);
            }
        }
    }
}
