/*
 * Static helpers for the instrument services, grouped by task. Some convert between instrument
 * text and numbers. Others translate cell, stream, channel and connector numbers between the
 * external numbering, where each further block starts 100 higher, and a contiguous internal
 * numbering, and check that a cell and its streams or connectors sit on the same side, A or B.
 * Typed overloads cast enums through EnumToIntArr or int casts and then call the int forms of
 * GetInternalIndex, GetUXMCompensatedIndex or CheckCompatibility with the block width for that
 * kind (4, 6, 8, 16 or 32). The class also maps AWGN bandwidths to MHz values, picks connectors
 * and generators for a cell or channel, finds processes that loaded a file and publishes signal
 * files over FTP, with the shared folder settings read once from AppSettings when the class is
 * first used.
 */
using AutoMapper;
using Keysight.InstrumentServices.Common;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Connector = Keysight.InstrumentServices.Common.Domain.Connector;
using ConnectorId = Keysight.InstrumentServices.Common.Domain.ConnectorId;
using Direction = Keysight.InstrumentServices.Common.Domain.Direction;

namespace Keysight.Uxm.Platform.Services.Instruments
{
    #region Test Planner
    internal static class Utils
    {
        /// <summary>
        /// CopyToFtp removes this folder followed by a backslash from file paths to build the FTP
        /// path.
        /// </summary>
        public static readonly string PlatformSharedFolder = AppSettings.GetString("PlatformSharedFolder");
        public static readonly string FadingFolder = AppSettings.GetString("FadingFolder");

        /// <summary>
        /// Joins the elements, formatted with the invariant culture, with commas and no spaces. An
        /// empty sequence gives an empty string, and a null element gives an empty entry.
        /// </summary>
        internal static string ArrayToString<T>(IEnumerable<T> array)
        {
            var list = new List<string>();

            foreach (var element in array)
            {
                list.Add(Convert.ToString(element, CultureInfo.InvariantCulture));
            }

            return string.Join(",", list.ToArray());
        }

        /// <summary>
        /// Strips every parenthesis, splits on commas and drops empty pieces, then converts each
        /// piece, so "(1,2),(3)" becomes "1,2,3" and yields three values. The converter runs
        /// eagerly, and an empty string gives an empty array.
        /// </summary>
        internal static IEnumerable<T> StringToArray<T>(string str, Converter<string, T> converter)
        {
            List<T> values = new List<T>();

            str = str.Replace("(", "");
            str = str.Replace(")", "");
            var parts = str.Split(new[] { ',', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string part in parts)
                values.Add(converter(part));

            return values.ToArray();
        }

        /// <summary>
        /// Infinities map to instrument tokens NINF and INF. Other values are rounded to dec places
        /// and formatted with the invariant culture.
        /// </summary>
        internal static string DoubleToString(double power, int dec = 3)
        {
            if (double.IsNegativeInfinity(power))
            {
                return "NINF";
            }
            else if (double.IsPositiveInfinity(power))
            {
                return "INF";
            }

            return Math.Round(power, dec).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Per-element form of DoubleToString with the same INF and NINF tokens and rounding,
        /// joined with commas and no spaces; NaN comes out as "NaN", which StringToDouble reads
        /// back.
        /// </summary>
        internal static string DoubleToString(double[] power, int dec = 3)
        {
            var list = new List<string>();
            foreach (var element in power)
            {
                if (double.IsNegativeInfinity(element))
                {
                    list.Add("NINF");
                }
                else if (double.IsPositiveInfinity(element))
                {
                    list.Add("INF");
                }
                else
                {
                    list.Add(Math.Round(element, dec).ToString(CultureInfo.InvariantCulture));
                }
            }

            return string.Join(",", list);
        }

        internal static double StringToDouble(string str)
        {
            // Remove Possible MHz Suffix
            try
            {
                // Every "MHz" is removed first, case-sensitively, so "2140.5MHz" parses as 2140.5;
                // NINF or -INF, INF and nan are then matched ignoring case before double.Parse
                // runs with the invariant culture.
                str = str.Replace("MHz", "");
                if (string.Equals(str, "NINF", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(str, "-INF", StringComparison.OrdinalIgnoreCase))
                {
                    return double.NegativeInfinity;
                }
                else if (string.Equals(str, "INF", StringComparison.OrdinalIgnoreCase))
                {
                    return double.PositiveInfinity;
                }
                else if (string.Equals(str, "nan", StringComparison.OrdinalIgnoreCase))
                {
                    return double.NaN;
                }

                return double.Parse(str, CultureInfo.InvariantCulture);
            }
            catch (FormatException e)
            {
                // Rethrown with the text in the message, already without MHz, and the parse error
                // kept as the inner exception.
                throw new FormatException(str + " is not in correct format", e);
            }
            catch (OverflowException e)
            {
                throw new OverflowException("'" + str + "' is outside the range of a Double.", e);
            }
        }

        internal static int StringToInt(string str)
        {
            try
            {
                return int.Parse(str, CultureInfo.InvariantCulture);
            }
            catch (FormatException e)
            {
                throw new FormatException(str + " is not in correct Format", e);
            }
            catch (OverflowException e)
            {
                throw new OverflowException("'" + str + "' is outside the range of a int.", e);
            }
        }

        internal static Connector GetConnector(IEnumerable<Connector> sourceConnector, int cellId)
        {
            // Each cell maps to a 16-wide window of connector ids starting at (cellId - 1) / 16 *
            // 8 + 1: cells 1 to 16 accept ids 1 to 16, cells 17 to 32 accept ids 9 to 24. The
            // first connector inside the window, in the source's order, is returned.
            var connector = sourceConnector.FirstOrDefault(c => Enumerable.Range((cellId - 1) / 16 * 8, 16).Contains((int)c.Id - 1));

            if (connector == null)
                throw new ArgumentException(string.Format("Cell Id {0} cannot be mapped to connector {1}.", cellId,
                    string.Join(", ", EnumToIntArr(sourceConnector.Select(x => x.Id)))));

            return connector;
        }

        #region Index Utils

        internal static IEnumerable<int> GetUXMCompensatedConnectors(this IEnumerable<ConnectorId> connectors)
        {
            return GetUXMCompensatedIndex(EnumToIntArr(connectors));
        }

        internal static int GetUXMCompensatedConnector(ConnectorId connector)
        {
            return GetUXMCompensatedIndex((int)connector);
        }

        /// <summary>
        /// Trigger connectors fold every 6, so 8 becomes 2.
        /// </summary>
        internal static int GetUXMCompensatedIndex(TriggerConnector connector)
        {
            return GetUXMCompensatedIndex((int)connector, 6);
        }

        /// <summary>
        /// Output streams fold every 32 and input streams every 16, the same widths
        /// GetInternalIndex uses for them.
        /// </summary>
        internal static IEnumerable<int> GetUXMCompensatedIndex(IEnumerable<OutputStreamId> streamsId)
        {
            return GetUXMCompensatedIndex(EnumToIntArr(streamsId), 32);
        }

        internal static IEnumerable<int> GetUXMCompensatedIndex(IEnumerable<InputStreamId> streamsId)
        {
            return GetUXMCompensatedIndex(EnumToIntArr(streamsId), 16);
        }

        internal static int GetUXMCompensatedIndex(RxChannelId channel)
        {
            return GetUXMCompensatedIndex((int)channel, 4);
        }

        /// <summary>
        /// Lazy: the folding runs only when the result is enumerated.
        /// </summary>
        internal static IEnumerable<int> GetUXMCompensatedIndex(this IEnumerable<int> values, int maxIndex = 8)
        {
            return values.Select(x => GetUXMCompensatedIndex(x, maxIndex));
        }

        /// <summary>
        /// Folds an index into 1 to maxIndex by subtracting maxIndex repeatedly: with the default
        /// 8, 19 becomes 11 and then 3, and 108 becomes 4. Values at or below maxIndex, zero and
        /// negatives included, come back unchanged.
        /// </summary>
        internal static int GetUXMCompensatedIndex(int index, int maxIndex = 8)
        {
            if (index <= maxIndex)
            {
                return index;
            }

            return GetUXMCompensatedIndex(index - maxIndex, maxIndex);
        }

        internal static T GetGenerator<T>(ChannelId channel, IEnumerable<T> generators)
            where T : class, IGenerator
        {
            return GetGenerator((int)channel, generators);
        }

        internal static T GetGenerator<T>(int channel, IEnumerable<T> generators, int max = 8)
            where T : class, IGenerator
        {
            // Unit id is channel / (max + 1) in integer division, so with the default 8, channels
            // 0 to 8 select unit 0 and 9 to 17 unit 1. SingleOrDefault throws
            // InvalidOperationException if two generators share that unit id.
            var generator = generators.SingleOrDefault(x => x.UnitId == channel / (max + 1));

            if (generator == null)
                throw new ArgumentOutOfRangeException("channel", string.Format("Invalid channel {0} conversion", channel));

            return generator;
        }

        internal static int[] EnumToIntArr<T>(this IEnumerable<T> list) where T : struct, IConvertible
        {
            // Each value goes through IConvertible.ToInt32, and the array is built at once, not
            // lazily.
            return list.Select(l => l.ToInt32(null)).ToArray();
        }

        internal static bool IsAndromedaConnector(ConnectorId connector)
        {
            return IsAndromedaConnector((int)connector);
        }

        private static bool IsAndromedaConnector(int connector)
        {
            // Connector numbers 1 to 99 qualify; the connector compatibility checks drop all other
            // numbers before comparing.
            return connector >= 1 && connector < 100;
        }

        internal static bool CheckStreamCompatibility(int cellId, IEnumerable<int> streamsId, Direction direction)
        {
            // Cells use width 16 in both directions; downlink streams use 32 and uplink streams
            // 16. For example, downlink cell 103 with stream 101 gives internal 19 and 33, both on
            // side B, so the result is true.
            switch (direction)
            {
                case Direction.Downlink:
                    //We are mapping various byte streams to a single cell so we need to have the same behaviour as the HW
                    //The HW treats A23 and B23 as the same object and interleaves its streams.
                    return CheckCompatibility(GetInternalIndex((OutputCellId)cellId), GetInternalIndex(streamsId, 32), 32);
                case Direction.Uplink:
                    //In the case of the analyzers, there is a direct correspondence.
                    return CheckCompatibility(GetInternalIndex((InputCellId)cellId), GetInternalIndex(streamsId, 16), 16);
                default:
                    throw new ArgumentException("Invalid direction");
            }
        }

        internal static bool CheckStreamCompatibility(OutputCellId cellId, IEnumerable<OutputStreamId> streamsId)
        {
            return CheckCompatibility(GetInternalIndex(cellId), GetInternalIndex(streamsId), 32);
        }

        internal static bool CheckStreamCompatibility(InputCellId cellId, IEnumerable<InputStreamId> streamsId)
        {
            return CheckCompatibility(GetInternalIndex(cellId), GetInternalIndex(streamsId), 16);
        }

        internal static bool CheckConnectorsCompatibility(OutputCellId cellId, IEnumerable<ConnectorId> connectors)
        {
            // Connectors are compared by raw number against 8 after filtering to 1 to 99, so a
            // side-A cell passes only with connectors 1 to 8 and a side-B cell only with 9 to 99;
            // the same holds for the input-cell and int overloads.
            return CheckCompatibility(GetInternalIndex(cellId), EnumToIntArr(connectors.Where(IsAndromedaConnector)), 8);
        }

        internal static bool CheckConnectorsCompatibility(InputCellId cellId, IEnumerable<ConnectorId> connectors)
        {
            return CheckCompatibility(GetInternalIndex(cellId), EnumToIntArr(connectors.Where(IsAndromedaConnector)), 8);
        }

        internal static bool CheckConnectorsCompatibility(int cellId, IEnumerable<int> connectors)
        {
            // Same rule, but the int cell number is first turned into internal form with width 16.
            return CheckCompatibility(GetInternalIndex(cellId, 16), EnumToIntArr(connectors.Where(IsAndromedaConnector)), 8);
        }

        //Assumes internal indexes - Channel A must be compatible with A, Channel B with B. Mixed internal indexes are considered invalid
        private static bool CheckCompatibility(int cellId, IEnumerable<int> values, int max = 8)
        {
            // The internal cell index picks the side: above 16 is B, which needs every value above
            // max, otherwise A needs every value at or below max. An empty set of values passes on
            // either side.
            if (cellId > 16) //Channel B
                return !values.Any(s => s <= max);

            return !values.Any(s => s > max); //Channel A
        }

        internal static bool CheckCellCompatibility(int cellId, int stream, int max)
        {
            // Expects cell and stream already in internal form; a mismatch throws
            // ArgumentException, so the method never returns false.
            if (!Utils.CheckCompatibility(cellId, new[] { stream }, max))
            {
                throw new ArgumentException(string.Format("Error mapping cell {0} with stream {1}", cellId, stream));
            }

            return true;
        }

        internal static IEnumerable<int> GetInternalIndex(this IEnumerable<OutputStreamId> streamsId)
        {
            return GetInternalIndex(EnumToIntArr(streamsId), 32);
        }

        internal static int GetInternalIndex(OutputStreamId streamsId)
        {
            return GetInternalIndex((int)streamsId, 32);
        }

        internal static int GetInternalIndex(InputStreamId streamsId)
        {
            return GetInternalIndex((int)streamsId, 16);
        }

        internal static IEnumerable<int> GetInternalIndex(this IEnumerable<InputStreamId> streamsId)
        {
            return GetInternalIndex(EnumToIntArr(streamsId), 16);
        }

        internal static IEnumerable<int> GetInternalIndex(IEnumerable<int> values, int maxIndex = 8)
        {
            return values.Select(x => GetInternalIndex(x, maxIndex));
        }

        internal static int GetInternalIndex(RxChannelId channel)
        {
            return GetInternalIndex((int)channel, 4);
        }


        internal static int GetInternalIndex(this InputCellId cellId)
        {
            return GetInternalIndex((int)cellId, 16);
        }

        internal static int GetInternalIndex(this OutputCellId cellId)
        {
            return GetInternalIndex((int)cellId, 16);
        }

        internal static int GetInternalIndex(int index, int max)
        {
            // Each whole 100 above the first block moves the index up one block of max: with max
            // 16, 103 becomes 19 and 205 becomes 5 + 32 = 37. Index 100 itself stays 100 because
            // the loop needs more than 100.
            int baseX = 0;

            //Normalize port index to UXM virtual range
            while (index > 100)
            {
                index = index - 100;
                baseX++;
            }

            //Move to internal index
            index += max * baseX;

            return index;
        }

        internal static IEnumerable<int> FromInternalIndex(IEnumerable<int> internalIndexes, int max)
        {
            var list = new List<int>();
            foreach (var index in internalIndexes)
            {
                list.Add(FromInternalIndex(index, max));
            }

            // Results come back sorted ascending, not in input order.
            list.Sort();
            return list;
        }

        internal static int FromInternalIndex(int internalIndex, int max)
        {
            // Reverse of GetInternalIndex: each whole block of max removed adds 100, so with max
            // 16, 19 becomes 103. An exact multiple stays at the top of its block: 32 becomes 116,
            // which GetInternalIndex maps back to 32.
            int baseX = 0;

            while (internalIndex > max)
            {
                internalIndex -= max;
                baseX++;
            }

            internalIndex += 100 * baseX;

            return internalIndex;
        }

        internal static int GetUnitId(OutputCellId cellId)
        {
            return GetUnitId(GetInternalIndex(cellId), 16);
        }

        internal static int GetUnitId(InputCellId cellId)
        {
            return GetUnitId(GetInternalIndex(cellId), 16);
        }

        internal static int GetUnitId(OutputStreamId streamId)
        {
            return GetUnitId(GetInternalIndex(streamId), 32);
        }

        internal static int GetUnitId(int index, int max)
        {
            // Integer division of an internal index: with max 16, index 16 is unit 0 and 17 to 33
            // are unit 1.
            return index / (max + 1);
        }
        #endregion

        internal static void UpdateFrequency(Signal signal)
        {
            // Only a set (non-NaN) frequency outside the connector's range is changed, to the
            // range start plus half the width rounded to a whole number: 400 to 6000 gives 3200.
            // Math.Round rounds halves to even, so a half-width of 2.5 adds 2.
            if (!double.IsNaN(signal.TargetFrequency) && !signal.TargetConnector.FrequencyRange.IsIn(signal.TargetFrequency))
            {
                signal.TargetFrequency = signal.TargetConnector.FrequencyRange.From +
                                         Math.Round((signal.TargetConnector.FrequencyRange.To -
                                         signal.TargetConnector.FrequencyRange.From) / 2.0);
            }
        }

        internal static string GetHostEntryIp(string hostName)
        {
            // One fixed address literal is returned as given; any other host name is resolved
            // through DnsHelper, and the first address in its list is used.
            return !hostName.Equals("10.168.0.1") ? DnsHelper.GetHostEntry(hostName).AddressList[0].ToString() : hostName;
        }

        public static double AWGNBandwidthToDouble(AWGNBandwidth bandwidth)
        {
            // Twelve cases return fixed MHz values. For the grouped members the result is the
            // enum's integer value divided by 100, so a member stored as 396 gives 3.96. Any other
            // member throws ArgumentException.
            switch (bandwidth)
            {
                case AWGNBandwidth.Bw400Mhz:
                    return 400;
                case AWGNBandwidth.Bw200Mhz:
                    return 200;
                case AWGNBandwidth.Bw100Mhz:
                    return 100;
                case AWGNBandwidth.Bw1_08Mhz:
                    return 1.08;
                case AWGNBandwidth.Bw1_80Mhz:
                    return 1.8;
                case AWGNBandwidth.Bw2_70Mhz:
                    return 2.7;
                case AWGNBandwidth.Bw4_50Mhz:
                    return 4.5;
                case AWGNBandwidth.Bw5_76Mhz:
                    return 5.76;
                case AWGNBandwidth.Bw9_00Mhz:
                    return 9.0;
                case AWGNBandwidth.Bw11_52Mhz:
                    return 11.52;
                case AWGNBandwidth.Bw13_50Mhz:
                    return 13.5;
                case AWGNBandwidth.Bw18_00Mhz:
                    return 18;

                case AWGNBandwidth.Bw3_96Mhz:
                case AWGNBandwidth.Bw7_92Mhz:
                case AWGNBandwidth.Bw8_64Mhz:
                case AWGNBandwidth.Bw9_36Mhz:
                case AWGNBandwidth.Bw12_96Mhz:
                case AWGNBandwidth.Bw13_68Mhz:
                case AWGNBandwidth.Bw14_22Mhz:
                case AWGNBandwidth.Bw17_28Mhz:
                case AWGNBandwidth.Bw18_36Mhz:
                case AWGNBandwidth.Bw19_08Mhz:
                case AWGNBandwidth.Bw22_32Mhz:
                case AWGNBandwidth.Bw23_40Mhz:
                case AWGNBandwidth.Bw23_94Mhz:
                case AWGNBandwidth.Bw27_36Mhz:
                case AWGNBandwidth.Bw28_08Mhz:
                case AWGNBandwidth.Bw28_80Mhz:
                case AWGNBandwidth.Bw36_72Mhz:
                case AWGNBandwidth.Bw38_16Mhz:
                case AWGNBandwidth.Bw38_88Mhz:
                case AWGNBandwidth.Bw46_08Mhz:
                case AWGNBandwidth.Bw46_80Mhz:
                case AWGNBandwidth.Bw47_52Mhz:
                case AWGNBandwidth.Bw47_88Mhz:
                case AWGNBandwidth.Bw48_60Mhz:
                case AWGNBandwidth.Bw56_88Mhz:
                case AWGNBandwidth.Bw58_32Mhz:
                case AWGNBandwidth.Bw66_96Mhz:
                case AWGNBandwidth.Bw68_04Mhz:
                case AWGNBandwidth.Bw77_04Mhz:
                case AWGNBandwidth.Bw78_12Mhz:
                case AWGNBandwidth.Bw87_12Mhz:
                case AWGNBandwidth.Bw88_20Mhz:
                case AWGNBandwidth.Bw95_04Mhz:
                case AWGNBandwidth.Bw97_20Mhz:
                case AWGNBandwidth.Bw98_28Mhz:
                case AWGNBandwidth.Bw190_08Mhz:
                case AWGNBandwidth.Bw380_16Mhz:
                    return ((int)bandwidth) / 100.0;

                default:
                    throw new ArgumentException(string.Format("Unknown type of bandwidth {0}", bandwidth));
            }
        }

        public static AWGNBandwidth DoubleToAWGNBandwidth(double bandwidth)
        {
            // The twelve fixed values match only by exact double equality. Anything else is
            // rounded to two decimals and scaled by 100, and Convert.ToInt32 rounds the product,
            // so 3.96 becomes 396 even if the product is slightly off. The cast yields that number
            // whether or not a member defines it.
            if (bandwidth == 1.08)
            {
                return AWGNBandwidth.Bw1_08Mhz;
            }
            else if (bandwidth == 1.8)
            {
                return AWGNBandwidth.Bw1_80Mhz;
            }
            else if (bandwidth == 2.7)
            {
                return AWGNBandwidth.Bw2_70Mhz;
            }
            else if (bandwidth == 4.5)
            {
                return AWGNBandwidth.Bw4_50Mhz;
            }
            else if (bandwidth == 5.76)
            {
                return AWGNBandwidth.Bw5_76Mhz;
            }
            else if (bandwidth == 9)
            {
                return AWGNBandwidth.Bw9_00Mhz;
            }
            else if (bandwidth == 11.52)
            {
                return AWGNBandwidth.Bw11_52Mhz;
            }
            else if (bandwidth == 13.5)
            {
                return AWGNBandwidth.Bw13_50Mhz;
            }
            else if (bandwidth == 18)
            {
                return AWGNBandwidth.Bw18_00Mhz;
            }
            else if (bandwidth == 100)
            {
                return AWGNBandwidth.Bw100Mhz;
            }
            else if (bandwidth == 200)
            {
                return AWGNBandwidth.Bw200Mhz;
            }
            else if (bandwidth == 400)
            {
                return AWGNBandwidth.Bw400Mhz;
            }

            return (AWGNBandwidth)Convert.ToInt32(Math.Round(bandwidth, 2) * 100);
        }

        /// <summary>
        /// Get Process By File Name.
        /// </summary>
        /// <param name="strFile">File Path</param>
        /// <returns></returns>
        internal static List<Process> GetFileProcesses(string strFile)
        {
            List<Process> myProcessModuleCol = new List<Process>();
            myProcessModuleCol.Clear();
            // Each process is added at most once, when any loaded module's full path equals
            // strFile ignoring case, so strFile must be a full path in the same form; no match
            // gives an empty list.
            Process[] myProcesses = Process.GetProcesses();
            for (int i = 0; i <= myProcesses.GetUpperBound(0); i++)
            {
                Process myProcess = myProcesses[i];
                if (myProcess.Threads.Count > 0)
                {
                    // Reading Modules can throw, for example for a process that has exited or
                    // cannot be opened; any exception skips that process, leaving it out of the
                    // result.
                    try
                    {
                        ProcessModuleCollection modules = myProcess.Modules;
                        for (int j = 0; j <= modules.Count - 1; j++)
                        {
                            if (String.Compare(modules[j].FileName.ToLower(), strFile.ToLower(), StringComparison.Ordinal) == 0)
                            {
                                myProcessModuleCol.Add(myProcess);
                                break;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return myProcessModuleCol;
        }
        /// <summary>
        /// Copies the message body into the file at the specified local path
        /// on the client computer, and returns a shared FTP path to that file.
        /// </summary>
        /// <param name="filePath">The file path (including its name).</param>
        /// <returns>The FTP path of the written file.</returns>
        internal static string CopyToFtp(string filePath, MemoryStream signalToLoad)
        {
            // erase any existing version of the previously loaded signal.  This ensures
            // that the simulator cannot be left in a failure mode if the signal generation
            // later fails.
            if (System.IO.File.Exists(filePath)) System.IO.File.Delete(filePath);

            // write signal to file
            using (FileStream fs = File.Open(filePath, FileMode.Create, FileAccess.Write))
            {
                // Rewinds so the whole stream is written even if it was read or written before;
                // afterwards the source stream is positioned at its end.
                signalToLoad.Seek(0, System.IO.SeekOrigin.Begin);
                signalToLoad.CopyTo(fs);
                fs.Flush();
            }

            // share location on network
            var ipAddress = GetHostEntryIp(AppSettings.GetString("FtpHostAddress"));
            string signalUri = "ftp://" + ipAddress + "/" + filePath.Replace(PlatformSharedFolder + @"\", "").Replace(@"\","/");

            return signalUri;
        }
    }
    #endregion
}
