/*
 * Keeps an in-memory model of fading channel groups and converts it to and from a line-based text
 * stream. Each group holds channels, and each channel links one input stream to one output stream
 * with a profile file and a Doppler rate. SMUManager hands out input, output and channel ids from
 * three sorted AvailableResources pools, and CreateChannelGroup builds a cell's grid of
 * ChannelData from them. ConfigureChannelGroup then gives each channel a profile file, picked by
 * correlation index from a folder under Utils.FadingFolder. Apply checks the licenses stored in
 * every profile before writing all channel sections into SMUStream, and ReadAndLoad resets
 * everything and rebuilds groups from such a stream.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.InstrumentServices.Common;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Fading
{
    public class SMUManager
    {
        /// <summary>
        /// Static, so every SMUManager instance writes to the same trace source.
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("SMUData");
        /// <summary>
        /// ReadAndLoad, Apply and Reset replace this stream rather than rewrite it, so a caller
        /// holding an earlier reference keeps the old content.
        /// </summary>
        public Stream SMUStream { get; private set; }
        public string FadingFolderPath { get; private set; }
        /// <summary>
        /// Keyed by cell id, which is also the group's Id; channel ids are unique across all groups
        /// only as long as they come from the Channels pool.
        /// </summary>
        Dictionary<int, ChannelGroupData> ChannelGroups;
        AvailableResources Inputs;
        AvailableResources Outputs;
        AvailableResources Channels;
        ILicenseHandler LicenseStatus;

        /// <summary>
        /// All three pools start full, so ids are handed out lowest first from the start.
        /// </summary>
        public SMUManager(ILicenseHandler licenseStatus)
        {
            Inputs = new AvailableResources(startIndex: 1, capacity: 16); // id: (1, 16)
            Outputs = new AvailableResources(startIndex: 1, capacity: 16); // id: (1, 16)
            Channels = new AvailableResources(startIndex: 0, capacity: 64); // id: (0, 63)
            ChannelGroups = new Dictionary<int, ChannelGroupData>();
            SMUStream = new MemoryStream();
            LicenseStatus = licenseStatus;
        }

        /// <summary>
        /// Static and takes the manager to fill; the stream becomes the manager's SMUStream and
        /// stays open after parsing because the reader is created with leaveOpen set.
        /// </summary>
        public static void ReadAndLoad(SMUManager data, MemoryStream stream, IEnumerable<OutputCell> definedCells)
        {
            //Reset old configuration and reload from stream
            data.Reset();
            data.SMUStream = stream;

            // These indexes carry state between lines: a group header sets ChannelGroupIndex, and
            // a channel header sets ChannelIndex for the Input, Output, rate and profile lines
            // that follow it.
            int ChannelGroupIndex = -1;
            int ChannelIndex = -1;
            try
            {
                // Read the stream
                using (var reader = new StreamReader(stream, Encoding.UTF8, false, 1024, true))
                {
                    // Rewinds because the caller may hand over a stream already positioned at its
                    // end after writing.
                    stream.Position = 0;
                    string line;

                    while ((line = reader.ReadLine()) != null)
                    {
                        // Parse stream
                        // Channel Groups
                        if (TryParseLine(new Regex(@"Channel Group (\d)"), line, out int[] groupIndexArray))
                        {
                            ChannelGroupIndex = groupIndexArray[0] + 1; // +1 to modififcate the id (UXM5G Shared Folder), but to the channel group id will be the index of the StreamReader parse

                            // Single throws unless exactly one defined cell maps to this group id;
                            // the exception is then wrapped below as a format error.
                            var cell = definedCells.Where(x => Utils.GetUXMCompensatedIndex(Utils.GetInternalIndex(x.Id), 8) == ChannelGroupIndex).Single();
                            data.ChannelGroups[ChannelGroupIndex] = new ChannelGroupData(ChannelGroupIndex) { L1Streams = cell.Streams.Select(x => (int)x.Id).ToList() };
                            // Reads the next line directly, so the Channels list must come right
                            // after the group header; that line is never tested against the other
                            // patterns.
                            if (TryParseLine(new Regex(@"^Channels = ([0-9 _ ,]*$)"), reader.ReadLine(), out int[] channels))
                            {
                                foreach (int channel in channels)
                                    data.ChannelGroups[ChannelGroupIndex].Channels.Add(new ChannelData(channel));
                            }
                        }

                        // Channels
                        if (TryParseLine(new Regex(@"Channel (\d+)"), line, out int[] indexArray))
                            ChannelIndex = indexArray[0];

                        // Inputs
                        if (TryParseLine(new Regex(@"Input = (\d+)"), line, out int[] inputArray))
                            data.GetChannelGroup(ChannelIndex).Channels.Where(x => x.Id == ChannelIndex).First().InputStream = inputArray[0] - 1; // -1 to modificate Id -> index for internal platform use only.

                        // Outpus
                        if (TryParseLine(new Regex(@"Output = (\d+)"), line, out int[] outputArray))
                            data.GetChannelGroup(ChannelIndex).Channels.Where(x => x.Id == ChannelIndex).First().OutputStream = outputArray[0] - 1; // -1 to modificate Id -> index for internal platform use only.

                        // Rate
                        if (TryParseLine(new Regex(@"CirUpdateRate = (\d+.\d+)"), line, out double[] DopplerFrequency))
                            data.GetChannel(ChannelIndex).DopplerFrequency = DopplerFrequency[0];

                        // Profiles
                        if (TryParseLine(new Regex(@"CirControlFile = (.+)"), line, out string profilePath))
                            data.GetChannel(ChannelIndex).ProfilePath = Path.GetFileName(profilePath);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Reset has already run, so on failure the manager keeps only what was parsed
                // before the bad line.
                throw new FileFormatException(@"Parsing SMU file failed. The file is not in the correct format.", ex);
            }
        }

        // Check profiles and license that has been requested
        public void Apply()
        {
            // Each channel's profile must be readable as a SIM file, because its license list is
            // read before the channel is written.
            Logger.Debug("Aplying SMU:");
            string stream = String.Empty;
            foreach (var channel in ChannelGroups.Values.SelectMany(x => x.Channels))
            {
                foreach(var license in DecryptSIM(channel.ProfilePath))
                {
                    // Every license listed in the profile is checked at version "1.000"; the first
                    // missing one throws and leaves SMUStream unchanged.
                    if (!LicenseStatus.IsLicenseAvailable(license,"1.000"))
                        throw new LicenseException(typeof(string), Path.GetFileName(channel.ProfilePath), "License for feature " + Path.GetFileName(channel.ProfilePath) + " does not exist");
                }
                // String concatenation calls ChannelData.ToString, so the output holds only
                // [Channel n] sections in dictionary enumeration order, with no group or Channels
                // lines.
                stream += channel;
            }
            Logger.Debug(stream);

            SMUStream.Flush();
            SMUStream = new MemoryStream(Encoding.UTF8.GetBytes(stream));
        }
        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException when CreateChannelGroup has not run
        /// for this cell.
        /// </summary>
        public void ConfigureChannelGroup(int cellId, IEnumerable<int> L1Streams)
        {
            Logger.Debug($"Configuring Channel Group [{cellId}], L1Streams: {Utils.ArrayToString(L1Streams)}");

            ChannelGroups[cellId].L1Streams = L1Streams.ToList();
        }
        /// <summary>
        /// Unknown cell ids are ignored, so calling this twice is harmless.
        /// </summary>
        public void DestroyChannelGroup(int cellId)
        {
            if (ChannelGroups.TryGetValue(cellId, out var value))
            {
                Logger.Debug($"Destroying Channel Group [{cellId}]");
                Channels.Restore(value.Channels.Select(x => x.Id));
                // Back from the channels' indexes to the pools' ids, undoing CreateChannelGroup's -1 and +8.
                Inputs.Restore(value.Channels.Select(x => x.InputStream + 1));
                // Worked example: pool output 9 is stored as 16 by CreateChannelGroup, and 16 - 7
                // gives back 9; pool output 3 is stored as 2, and 2 + 1 gives back 3.
                Outputs.Restore(value.Channels.Select(x => x.OutputStream > 8 ? x.OutputStream - 7 : x.OutputStream + 1));
                ChannelGroups.Remove(cellId);
            }
        }

        /// <summary>
        /// Does nothing if the cell already has a group, even when m or n differ; call
        /// DestroyChannelGroup first to resize.
        /// </summary>
        public void CreateChannelGroup(int cellId, int m, int n)
        {
            // Check if exist
            if (!ChannelGroups.ContainsKey(cellId))
            {
                Logger.Debug($"Creating Channel Group [{cellId}], {m}x{n}");
                ChannelGroups[cellId] = new ChannelGroupData(cellId);

                // Grab the lowest available elements in Inputs
                var inputStreams = Inputs.Take(n);
                // Take(n) throws when the pool holds fewer than the requested ids.
                var outputStreams = Outputs.Take(m);

                // Channels are created input by input. On a fresh manager a 2x2 group gets channel
                // 0 (in 0, out 0), 1 (in 0, out 1), 2 (in 1, out 0) and 3 (in 1, out 1).
                for (int i = 0; i < n; i++)
                {
                    int _in = inputStreams[i];
                    for (int j = 0; j < m; j++)
                    {
                        int _out = outputStreams[j];
                        // Throws once all 64 channel ids are in use.
                        var channel = Channels.Take(); // 0 - 63
                        Logger.Debug($"Adding Channel [{channel}], In:{_in}; Out:{_out}");

                        // Set destination stream
                        if (_out > 8) // Add 8 if internal out stream is above 8
                            _out = _out + 8;

                        // -1 to convert indexes to ids
                        ChannelGroups[cellId].Channels.Add(new ChannelData(id: channel,inputStream: _in - 1, outputStream: _out - 1));

                    }
                }
            }
        }
        /// <summary>
        /// Unlike CreateChannelGroup, m here counts distinct input streams and n distinct output
        /// streams, and both are passed to CorrelationMatrix in that order.
        /// </summary>
        public void ConfigureChannelGroup(int cellId, string profile, string correlation)
        {
            Logger.Debug($"Configuring Channel Group [{cellId}], {profile}, {correlation}");
            if (!ChannelGroups.TryGetValue(cellId, out var chGroup))
                throw new ArgumentException($"Cell {cellId} is not defined");

            int m = chGroup.Channels.Select(x => x.InputStream).Distinct().Count();
            int n = chGroup.Channels.Select(x => x.OutputStream).Distinct().Count();
            var correlationMap = new CorrelationMatrix(correlation, m, n);

            // Generate per channel correlation from correlation matrix
            var correlationList = new List<int>();
            // Each input/output pair yields one index, src * 4 + dst; for example src 1 and dst 2
            // give 6. The list order must match the order in which the channels were created,
            // because it is used positionally below.
            foreach (var src in correlationMap.Inputs)
                foreach (var dst in correlationMap.Outputs)
                    correlationList.Add((src * 4) + dst);

            // Load channel settings
            if (correlationList.Count != chGroup.Channels.Count)
                throw new FormatException($"BadFormat: MxN = {m}x{n} = {correlationList.Count} != Defined channels {chGroup.Channels.Count} ");

            int i = 0;
            // The folder name joins profile and correlation with an underscore, and the check
            // below rejects names whose relative parts lead outside the fading folder.
            var fadingFolderPath = Path.Combine(Utils.FadingFolder, profile + "_" + correlation);
            if (!IsInsideFolder(Utils.FadingFolder, fadingFolderPath))
                throw new ArgumentException($"Profile {profile}_{correlation} is not located in the UXM5G Shared Folder");
            // Set before any profile file is looked up, so it stays changed even if a file is
            // missing.
            FadingFolderPath = fadingFolderPath;
            foreach (var channel in chGroup.Channels)
            {
                channel.DopplerFrequency = AppSettings.GetDouble("PredefinedDopplerFreq");

                // For group id 1 and correlation index 6 the name is "0_c6".
                string fileName = $"{chGroup.Id - 1}_c{correlationList[i]}";
                if (fileName != "STATIC.sim")
                {
                    // A non-digit before and the extension after, so group 0 does not take a 10_c file
                    // and correlation 1 does not take a c12 file.
                    Regex reg = new Regex(@".+?\D" + fileName + @"\.");
                    // When several files match, the first one returned by Directory.GetFiles is
                    // taken.
                    var filePath = Directory.GetFiles(FadingFolderPath, "*.sim").
                        Where(path => reg.IsMatch(path)).
                        FirstOrDefault();
                    channel.ProfilePath = filePath ?? throw new FileNotFoundException("File " + fileName + "*.sim" + " does not exists in the UXM5G Shared Folder");
                }
                i++;
            }
        }

        public List<ChannelGroupData> GetConfiguredChannelGroup()
        {
            return ChannelGroups.Values.ToList();
        }

        /// <summary>
        /// Keeps the groups and their streams and only clears profiles to an empty path; note that
        /// a new ChannelData defaults to "STATIC.sim", not "".
        /// </summary>
        public void ResetConfiguration()
        {
            foreach (var channel in ChannelGroups.Values.SelectMany(x => x.Channels))
            {
                channel.ProfilePath = "";
                channel.DopplerFrequency = AppSettings.GetDouble("PredefinedDopplerFreq");
            }
        }

        /// <summary>
        /// FadingFolderPath is not cleared here.
        /// </summary>
        public void Reset()
        {
            //Reset Streams and Channel
            Inputs.Reset();
            Outputs.Reset();
            Channels.Reset();
            ChannelGroups.Clear();

            SMUStream = new MemoryStream(); //Clear stream
        }
        /// <summary>
        /// Both lookups search every group for the channel id; Single throws when no group holds it
        /// or more than one does.
        /// </summary>
        private ChannelGroupData GetChannelGroup(int channelInsideTheGroup) => ChannelGroups.Values.SelectMany(value => value.Channels, (value, c) => new { value, c }).Where(a => a.c.Id == channelInsideTheGroup).Select(a => a.value).Single();
        private ChannelData GetChannel(int channelInsideTheGroup) => ChannelGroups.Values.SelectMany(value => value.Channels, (value, c) => new { value, c }).Where(a => a.c.Id == channelInsideTheGroup).Select(a => a.c).Single();

        /// <summary>
        /// Appending the separator to the root keeps "C:\Fading2\x" from passing as inside
        /// "C:\Fading". The root folder itself also fails, because "C:\Fading" does not start with
        /// "C:\Fading\". Comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns capture group 1 of the first match, or an empty string when the line does not
        /// match.
        /// </summary>
        private static bool TryParseLine(Regex regex, string line, out string value)
        {
            var matchList = regex.Match(line);
            value = string.Empty;

            if (matchList.Success)
                value = matchList.Groups[1].Value;

            return matchList.Success;
        }
        private static bool TryParseLine(Regex regex, string line, out int[] value) => TryParseLine(regex, line, Utils.StringToInt, out value);
        private static bool TryParseLine(Regex regex, string line, out double[] value) => TryParseLine(regex, line, Utils.StringToDouble, out value);
        /// <summary>
        /// Converts capture group 1 through Utils.StringToArray with the given converter; on no
        /// match the result is an empty array, never null.
        /// </summary>
        private static bool TryParseLine<T>(Regex regex, string line, Converter<string, T> converter, out T[] value)
        {
            var matchList = regex.Match(line);
            value = new T[] { };

            if (matchList.Success)
                value = Utils.StringToArray<T>(matchList.Groups[1].Value, converter).ToArray();

            return matchList.Success;
        }
        /// <summary>
        /// The layout is a 4-byte offset at the file start, then a 2-byte length at offset + 2,
        /// then that many bytes of license text. Both numbers are read in the machine's byte order.
        /// </summary>
        private static IEnumerable<string> DecryptSIM(string profPath)
        {
            List<string> licenses = new List<string>();
            // Read the binary file ( encrypted SIM )
            using (var inputFile = new System.IO.FileStream(profPath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                //read the first 4-bytes: license list ofsset
                byte[] array1 = new byte[4];
                byte[] array2 = new byte[2];
                inputFile.Read(array1, 0, array1.Length);
                //move the read pointer to the offset + 2
                inputFile.Position = System.BitConverter.ToUInt32(array1, 0) + 2;
                inputFile.Read(array2, 0, array2.Length);

                ushort num = System.BitConverter.ToUInt16(array2, 0);
                byte[] array3 = new byte[num];
                inputFile.Read(array3, 0, num);

                // Splitting on both " " and "L:" and removing empty entries turns text like "L:A
                // L:B" into "A" and "B".
                licenses = DecryptLicenses(array3).Split(new string[] {" ","L:"}, StringSplitOptions.RemoveEmptyEntries).ToList();

            }
            return licenses;
        }

        private static string DecryptLicenses(byte[] buffer)
        {
            // The output is one byte shorter than the input, so the last buffer byte is never
            // decoded. An empty buffer makes the length -1, and the allocation throws.
            byte[] outputBuffer = new byte[buffer.Length - 1];
            byte[] key = { 0x00, 0x00, 0x00, 0x00 };

            // Decrypt
            for (int i = 0; i < buffer.Length - 1; i++)
                outputBuffer[i] = (byte)(buffer[i] ^ key[i % key.Length]);
          
            // The key repeats every four bytes by the i % key.Length index.
            return Encoding.UTF8.GetString(outputBuffer);
        }
    }

    public class ChannelGroupData
    {
        public ChannelGroupData(int id)
        {
            Id = id;
            L1Streams = new List<int>();
            Channels = new List<ChannelData>();
        }
        public int Id { get; }
        public List<int> L1Streams { get; set; }
        public List<ChannelData> Channels { get; set; }

        internal void RemoveMIMO() 
        {
            foreach(var channel in Channels)
            {
            }
        }
        /// <summary>
        /// Clears the channel list only; ids go back to the pools only through
        /// SMUManager.DestroyChannelGroup.
        /// </summary>
        internal void Restore()
        {
            Channels.Clear();
        }
    }
    public class ChannelData
    {
        public ChannelData(int id, int inputStream, int outputStream):this (id)
        {
            InputStream = inputStream;
            OutputStream = outputStream;
        }
        public ChannelData(int id)
        {
            Id = id;
            // Used as the profile until ConfigureChannelGroup or ReadAndLoad sets one.
            ProfilePath = "STATIC.sim";
        }
        public int Id { get; }
        public int InputStream { get; set; }
        public int OutputStream { get; set; }
        public double DopplerFrequency { get; set; }
        public string ProfilePath { get; set; }

        public MemoryStream ToStream() => new MemoryStream(Encoding.UTF8.GetBytes(ToString()));

        /// <summary>
        /// Writes one INI-style section that ReadAndLoad's Channel, Input, Output, CirUpdateRate
        /// and CirControlFile patterns recognise; only the file name of the profile is written.
        /// </summary>
        public override string ToString()
        {
            return
                $"[Channel {Id}]" + Environment.NewLine +
                $"Input = {InputStream}" + Environment.NewLine +
                $"Output = {OutputStream}" + Environment.NewLine +
                FormattableString.Invariant($"CirUpdateRate = {DopplerFrequency}") + Environment.NewLine +
                $"CirControlFile = {Path.GetFileName(ProfilePath)}" + Environment.NewLine;
        }
    }
    /// <summary>
    /// A sorted pool of free ids, from startIndex to startIndex + capacity - 1. Takes always come
    /// from the low end, and restores re-sort the list.
    /// </summary>
    internal class AvailableResources
    {
        List<int> AvailableStreams;
        private readonly int Capacity;
        private readonly int StartIndex;

        /// <summary>
        /// Default pool holds ids 0 to 15.
        /// </summary>
        public AvailableResources() : this(0, 16) { }
        public AvailableResources(int startIndex, int capacity)
        {
            Capacity = capacity;
            StartIndex = startIndex; 
            AvailableStreams = new List<int>();
            Initialize(startIndex);
        }
        public int Take()
        {
            // First throws InvalidOperationException when the pool is empty.
            var first = AvailableStreams.First();
            AvailableStreams.RemoveAt(0);
            return first;
        }
        public int[] Take(int n)
        {
            var first = AvailableStreams.Take(n).ToArray();
            // RemoveRange throws ArgumentException when fewer than n ids remain; the list is left
            // as it was.
            AvailableStreams.RemoveRange(0, n);
            return first;
        }
        public void Reset()
        {
            AvailableStreams.Clear();
            Initialize(StartIndex);
        }
        private void Initialize(int startIndex)
        {
            for (int i = startIndex; i < (Capacity + startIndex); i++)
                AvailableStreams.Add(i);
        }
        /// <summary>
        /// Unlike the overload below, this one does not remove duplicates, so restoring a free id
        /// twice lets it be taken twice.
        /// </summary>
        internal void Restore(int value)
        {
            AvailableStreams.Add(value);
            AvailableStreams = AvailableStreams.OrderBy(x => x).ToList();
        }
        internal void Restore(IEnumerable<int> values)
        {
            AvailableStreams.AddRange(values);
            // Distinct after sorting keeps the list ascending and drops ids restored more than
            // once.
            AvailableStreams = AvailableStreams.OrderBy(x => x).Distinct().ToList();
        }
    }
}
