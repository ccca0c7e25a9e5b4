/*
 * Keeps path-compensation state for each port in memory and mirrors changes to XML files under one
 * persistent data folder. That folder holds System.xml for the global on/off flag and a P<port>
 * subfolder per port, each with Profile.xml plus one XML file per correction set. The constructor
 * runs three steps in order: load or default the system flag, build empty tables for ports 1 to
 * 1099, then overlay whatever port folders exist on disk. Public methods read and change two
 * port-keyed dictionaries, one of correction-set data and one of profile files, and the set-level
 * mutators write the affected files before calling the abstract CorrectionSetChanged hook. When an
 * enabled set changes, the profile is rewritten first with the set disabled and then again with it
 * enabled.
 */
namespace Keysight.Uxm.Platform.Services.Instruments.Model.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.IO;
    using System.Text.RegularExpressions;
    using Interfaces.PathCorrectionData;
    using Model.Interface;
    using AutoMapper;
    using Logging;

    /// <summary>
    /// A subclass supplies the subscription methods and CorrectionSetChanged, which the set-level
    /// mutators call after persisting their changes.
    /// </summary>
    public abstract class BaseCompensation
    {
        #region Internals
        /// <summary>
        /// Configuration file
        /// </summary>
        private const string SYSTEM_SETTINGS_FILE = "System.xml";
        /// <summary>
        /// Name of the per-port profile file stored inside each P&lt;port&gt; folder and read back
        /// by ReadPersistentData.
        /// </summary>
        private const string PROFILE_SETTINGS_FILE = "Profile.xml";
        /// <summary>
        /// Root for all persisted data; the constructor creates it if missing, and it is combined
        /// with P&lt;port&gt; to form every per-port path.
        /// </summary>
        private string _persistentDataFolder;

        protected static TraceSource Logger = TraceManager.Create("Compensation");

        /// <summary>
        /// Port limit shared by InititateMemory's loop and the folder-name regex in
        /// ReadPersistentData.
        /// </summary>
        private const int MAX_PORT = 1100;
        
        /// <summary>
        ///  List of correction set per port
        /// </summary>
        private Dictionary<uint, List<CompensationSetData>> _corrSetListPerPort;
        /// <summary>
        /// Cached global switch; InitiateSystemSettings loads it at construction and SetSystemState
        /// keeps it in step with System.xml.
        /// </summary>
        private bool _isCompensationSystemActive = false;
        /// <summary>
        /// Per-port profile state: the port's direction plus its Input and/or Output profile
        /// entries, persisted as Profile.xml.
        /// </summary>
        private Dictionary<uint, ProfileFile> _profileListPerPort;
        #endregion
        
        public abstract void SubscribesToCorrectionSetChange();
        public abstract void UnsubscribesToCorrectionSetChange();

        /// <summary>Tells the subscribed clients that a correction set of the port changed.</summary>
        protected abstract void CorrectionSetChanged(uint port, CSetDirection direction);
        

        public bool IsSystemActivated
        {
            get
            {
                return _isCompensationSystemActive;
            }
        }


        /// <summary>
        /// The folder is created first because Directory.EnumerateDirectories in ReadPersistentData
        /// throws on a missing directory. InititateMemory must run before ReadPersistentData, which
        /// only replaces entries for ports that have folders on disk.
        /// </summary>
        public BaseCompensation(string persistentDataFolder)
        {
            _persistentDataFolder = persistentDataFolder;
            
            if (!Directory.Exists(_persistentDataFolder))
            {
                Directory.CreateDirectory(_persistentDataFolder);
            }

            InitiateSystemSettings();
            
            InititateMemory();
            
            ReadPersistentData();
        }
        
        public bool GetSystemState()
        {
            return IsSystemActivated;
        }

        public void SystemActivate()
        {
            SetSystemState(true);
        }

        public void SystemDeactivate()
        {
            SetSystemState(false);
        }
        

        /// <summary>
        /// Deletes every port folder but leaves System.xml in place, so the global on/off state
        /// survives. The tables are rebuilt to defaults, and no CorrectionSetChanged is raised.
        /// </summary>
        public void SystemReset()
        {
            foreach (var dirPath in Directory.GetDirectories(_persistentDataFolder))
            {
                Directory.Delete(dirPath, true);
            }

            _corrSetListPerPort.Clear();
            _profileListPerPort.Clear();
            InititateMemory();
        }

        public List<uint> PortsDefinedCSetsGet()
        {
            // A port is listed when it has at least one defined set, whether enabled or not.
            var result = _corrSetListPerPort.Keys.Where(port => _corrSetListPerPort[port].Count > 0).ToList();
            
            return result;
        }

        public List<uint> PortsActiveCSetsGet()
        {
            // Produces one (port, set) pair per set before filtering, so a port appears once for
            // each enabled set: a port with two enabled sets shows up twice in the result.
            var result = (_corrSetListPerPort.Keys.SelectMany(port => _corrSetListPerPort[port], (port, correctionSetInfo) => new {port, correctionSetInfo})
                .Where(a => a.correctionSetInfo.Properties.Enable)
                .Select(a => a.port)).ToList();

            return result;
        }

        /// <summary>
        /// A port set to Output rejects Input requests with ArgumentException, and vice versa.
        /// Otherwise the first profile with the matching direction is returned, or null from
        /// List.Find if there is none. Any other direction value returns the first profile, and
        /// First throws on an empty list. A port missing from the table throws
        /// KeyNotFoundException.
        /// </summary>
        public ProfileData GetProfileData(uint port, PortDirection direction)
        {
            if (direction == PortDirection.Input)
            {
                if (_profileListPerPort[port].Direction == PortDirection.Output)
                {
                    throw new ArgumentException(string.Format("There is not profile data for the port {0} with direction {1}",port, direction));
                }
                return _profileListPerPort[port].Profiles.Find(p => p.Properties.Direction == PortDirection.Input);
            }

            if (direction == PortDirection.Output)
            {
                if (_profileListPerPort[port].Direction == PortDirection.Input)
                {
                    throw new ArgumentException(string.Format("There is not profile data for the port {0} with direction {1}", port, direction));
                }
                return _profileListPerPort[port].Profiles.Find(p => p.Properties.Direction == PortDirection.Output);
            }
            return _profileListPerPort[port].Profiles.First();
        }

        /// <summary>
        /// GetFilteredDirectory returns an empty string when no folder exists, and Directory.Exists
        /// reports false for it, so nothing is deleted. The set list is emptied and the profile
        /// reset to Both in memory only: Profile.xml is not rewritten and no CorrectionSetChanged
        /// is raised.
        /// </summary>
        public void PortReset(uint port)
        {
            string subDirToDelete = GetFilteredDirectory(port);

            if (Directory.Exists(subDirToDelete))
            {
                Directory.Delete(subDirToDelete, true);
            }
            
            _corrSetListPerPort[port].Clear();
            ResetProfileListPerPort(port);
        }

        /// <summary>
        /// Setting the current direction does nothing. The enabled-set check runs before any
        /// change, so a refused call leaves profiles and files untouched. Because no set can be
        /// enabled past that check, the CSetReset calls below only delete set files and raise
        /// CorrectionSetChanged; none of them rewrites the profile.
        /// </summary>
        public void PortDirectionSet(uint port, PortDirection direction)
        {
            if (PortDirectionGet(port) == direction)
            {
                return;
            }

            if (PortActiveCSetsGet(port).Any())
            {
                throw new InvalidOperationException(string.Format("{0} direction cannot be changed because it has active correction set(s).", port));
            }

            ProfileData profileToDelete;

            // Input: drop the Output profile and every Output set, then make sure an Input profile
            // exists.
            if (direction == PortDirection.Input)
            {
                profileToDelete = _profileListPerPort[port].Profiles.Find(p => p.Properties.Direction == PortDirection.Output);
                if (profileToDelete != null)
                {
                    _profileListPerPort[port].Profiles.Remove(profileToDelete);
                }

                // CSetReset deletes each set's file and removes the set from the list, so a copy
                // of the list is iterated; RemoveAll below clears whatever remains.
                foreach (var correctionSetInfo in _corrSetListPerPort[port].ToList())
                {
                    if (correctionSetInfo.Properties.Direction == CSetDirection.Output)
                    {
                        CSetReset(port, correctionSetInfo.Properties.CorrectionSet);
                    }
                }

                _corrSetListPerPort[port].RemoveAll(c => c.Properties.Direction == CSetDirection.Output);
                if (!_profileListPerPort[port].Profiles.Exists(p => p.Properties.Direction == PortDirection.Input))
                {
                    _profileListPerPort[port].Profiles.Add(new ProfileData(PortDirection.Input));
                }
            }
            else if (direction == PortDirection.Output)
            {
                // Mirror of the Input branch with the roles of Input and Output swapped.
                profileToDelete = _profileListPerPort[port].Profiles.Find(p => p.Properties.Direction == PortDirection.Input);
                if (profileToDelete != null)
                {
                    _profileListPerPort[port].Profiles.Remove(profileToDelete);
                }
                
                foreach (var correctionSetInfo in _corrSetListPerPort[port].ToList())
                {
                    if (correctionSetInfo.Properties.Direction == CSetDirection.Input)
                    {
                        CSetReset(port, correctionSetInfo.Properties.CorrectionSet);
                    }
                }

                _corrSetListPerPort[port].RemoveAll(c => c.Properties.Direction == CSetDirection.Input);
                if (!_profileListPerPort[port].Profiles.Exists(p => p.Properties.Direction == PortDirection.Output))
                {
                    _profileListPerPort[port].Profiles.Add(new ProfileData(PortDirection.Output));
                }
            }
            else
            {
                // Both keeps all existing sets and only adds whichever profile is missing.
                if (!_profileListPerPort[port].Profiles.Exists(p => p.Properties.Direction == PortDirection.Input))
                {
                    _profileListPerPort[port].Profiles.Add(new ProfileData(PortDirection.Input));
                }
                if (!_profileListPerPort[port].Profiles.Exists(p => p.Properties.Direction == PortDirection.Output))
                {
                    _profileListPerPort[port].Profiles.Add(new ProfileData(PortDirection.Output));
                }
            }

            // Direction is stored, and the whole profile file written, only after the lists are
            // updated, so Profile.xml holds the final state.
            _profileListPerPort[port].Direction = direction;
            ProfileFile.Write(_profileListPerPort[port], GetProfilePath(port));
        }

        /// <summary>
        /// Throws KeyNotFoundException for a port not in the table, such as 0.
        /// </summary>
        public PortDirection PortDirectionGet(uint port)
        {
            return _profileListPerPort[port].Direction;
        }
        
        public List<CorrectionSet> PortDefinedCSetsGet(uint port)
        {
            var result = _corrSetListPerPort[port].Select(x => x.Properties.CorrectionSet).ToList() ?? new List<CorrectionSet>();
            
            return result;
        }

        /// <summary>
        /// PortDirectionSet and CSetDirectionSet use this as their test for whether anything on the
        /// port is enabled.
        /// </summary>
        public List<CorrectionSet> PortActiveCSetsGet(uint port)
        {
            var result = _corrSetListPerPort[port].Where(c => c.Properties.Enable).Select(c => c.Properties.CorrectionSet).ToList() ?? new List<CorrectionSet>();
            
            return result;
        }

        public void PortEnableAllCSets(uint port)
        {
            SetStateAllCSets(port, true);
        }

        public void PortDisableAllCSets(uint port)
        {
            SetStateAllCSets(port, false);
        }

        /// <summary>
        /// An undefined set returns quietly. The set file is deleted, an enabled set is switched
        /// off in the profile, the set leaves memory, and clients are told using the set's own
        /// direction.
        /// </summary>
        public void CSetReset(uint port, CorrectionSet cset)
        {
            if(!IsCSetDefined(port, cset))
            {
                return;
            }
            
            var persistentCSetFilePath = GetCorrectionSetPath(port, cset);
            if (File.Exists(persistentCSetFilePath))
            {
                File.Delete(persistentCSetFilePath);
            }

            var csetToDelete = _corrSetListPerPort[port].Find(c => c.Properties.CorrectionSet == cset);

            if (csetToDelete != null)
            {
                if(csetToDelete.Properties.Enable)
                {
                    // This set is active
                    // It must be disable on the data file
                    // The following call will delete the 'cset line'
                    csetToDelete.Properties.Enable = false;
                    _profileListPerPort[port] = ProfileFile.UpdateAndWrite(_profileListPerPort[port], csetToDelete, GetProfilePath(port));
                }
                
                _corrSetListPerPort[port].Remove(csetToDelete);
                CorrectionSetChanged(port, csetToDelete.Properties.Direction);
            }
        }

        /// <summary>
        /// Incompatible directions are logged by CheckPortCompatibility and ignored. A new set is
        /// added with the requested direction. An existing set changes only if its direction
        /// differs; when enabled, it is disabled in the profile, switched, then re-enabled so its
        /// profile entry moves to the new direction. If the direction already matches, nothing is
        /// written and no change is signalled.
        /// </summary>
        public void CSetDirectionSet(uint port, CorrectionSet cset, CSetDirection direction)
        {
            if (!CheckPortCompatibility(PortDirectionGet(port), direction))
            {
                return;
            }
            CompensationSetData correctionSetInfo = null;
            if (!IsCSetDefined(port, cset))
            {
                _corrSetListPerPort[port].Add(new CompensationSetData(cset));
                // Single throws if the list holds more than one entry for this set.
                correctionSetInfo = _corrSetListPerPort[port].Where(x => x.Properties.CorrectionSet.Equals(cset)).Single();
                correctionSetInfo.Properties.Direction = direction;
            }
            else if (CSetDirectionGet(port, cset) != direction)
            {
                correctionSetInfo = _corrSetListPerPort[port].Where(x => x.Properties.CorrectionSet.Equals(cset)).Single();
                if (PortActiveCSetsGet(port).Contains(cset))
                {
                    correctionSetInfo.Properties.Enable = false;
                    ProfileFile.UpdateAndWrite(_profileListPerPort[port], correctionSetInfo, GetProfilePath(port));
                    correctionSetInfo.Properties.Direction = direction;
                    correctionSetInfo.Properties.Enable = true;
                    ProfileFile.UpdateAndWrite(_profileListPerPort[port], correctionSetInfo, GetProfilePath(port));
                }
                else
                {
                    correctionSetInfo.Properties.Direction = direction;
                }
            }
            // Creates a new Xml
            if (correctionSetInfo != null)
            {
                // Reached only when something changed; correctionSetInfo stays null when an
                // existing set already had the requested direction.
                CompensationSetData.Write(correctionSetInfo, GetCorrectionSetPath(port, cset));
                CorrectionSetChanged(port, direction);
            }
        }

        /// <summary>
        /// Throws ArgumentException for an undefined set instead of returning a default direction.
        /// </summary>
        public CSetDirection CSetDirectionGet(uint port, CorrectionSet cset)
        {
            if (!IsCSetDefined(port, cset))
            {
                throw new ArgumentException(string.Format("Correction set {0} is not defined for the port {1}", cset, port));
            }

            return _corrSetListPerPort[port].Where(c => c.Properties.CorrectionSet == cset).Select(c => c.Properties.Direction).Single();
        }

        public void CSetEnable(uint port, CorrectionSet cset)
        {
            SetStateCSet(port, cset, true);
        }

        public void CSetDisable(uint port, CorrectionSet cset)
        {
            SetStateCSet(port, cset, false);
        }

        /// <summary>
        /// Defines the set on first use without any port-direction check, keeping whatever
        /// direction the CompensationSetData constructor gives it. For an enabled set the profile
        /// is written twice: with Enable false before the new measures to drop the old entry, then
        /// with Enable true afterwards to add the updated one. The flag is restored in between so
        /// the second write sees the set as enabled.
        /// </summary>
        public void CSetCorrectionDataSet(uint port, CorrectionSet cset, List<CorrectionData> corrData)
        {
            CompensationSetData correctionSetInfo;
            if (!PortDefinedCSetsGet(port).Contains(cset))
            {
                correctionSetInfo = new CompensationSetData(cset);
                _corrSetListPerPort[port].Add(correctionSetInfo);
            }
            else
            {
                correctionSetInfo = _corrSetListPerPort[port].Where(c => c.Properties.CorrectionSet == cset).Single();

                if(correctionSetInfo.Properties.Enable)
                {
                    // Set to false. This will delete the cset line on profile xml data file
                    correctionSetInfo.Properties.Enable = false;
                    _profileListPerPort[port] = ProfileFile.UpdateAndWrite(_profileListPerPort[port], correctionSetInfo, GetProfilePath(port));
                    correctionSetInfo.Properties.Enable = true;
                }
            }

            // AutoMapper converts the caller's CorrectionData list into stored
            // PathCorrectionElement entries, so a mapping between these types must be configured.
            correctionSetInfo.PathCorrectionData.Measures = Mapper.Map<List<PathCorrectionElement>>(corrData);

            // Only enabled sets get a profile entry; a disabled set skips this write and only its
            // own XML file is updated.
            if (correctionSetInfo.Properties.Enable)
            {
                _profileListPerPort[port] = ProfileFile.UpdateAndWrite(_profileListPerPort[port], correctionSetInfo, GetProfilePath(port));    
            }
            
            CompensationSetData.Write(correctionSetInfo, GetCorrectionSetPath(port, cset));
            CorrectionSetChanged(port, correctionSetInfo.Properties.Direction);
        }

        public List<CorrectionData> CSetCorrectionDataGet(uint port, CorrectionSet cset)
        {
            // Finds the stored measures and maps them back to CorrectionData. An undefined set
            // gives null from SingleOrDefault, and the caller receives an empty list; a duplicated
            // set makes SingleOrDefault throw.
            return Mapper.Map<List<CorrectionData>>(_corrSetListPerPort[port].Where(c => c.Properties.CorrectionSet == cset).Select(c => c.PathCorrectionData.Measures).SingleOrDefault()) ?? new List<CorrectionData>();
        }

        #region Private Methods

        private void ReadPersistentData()
        {
            // Only folders whose names end in P followed by a port number from 1 to MAX_PORT are
            // loaded. InititateMemory made keys 1 to MAX_PORT - 1; for MAX_PORT the indexer
            // assignment adds a new entry.
            var dirNames = new Regex(string.Format(@"P([1-9]|[1-9][0-9]|[1-9][0-9][0-9]|10[0-9][0-9]|{0})$", MAX_PORT));
            uint port;
            // Each matching folder replaces the port's empty set list. For ports 1 to 1099, a
            // folder without Profile.xml keeps the default profile made by InititateMemory.
            foreach (var dirPath in Directory.EnumerateDirectories(_persistentDataFolder).Where(dir => dirNames.IsMatch(dir)).ToArray())
            {
                var di = new DirectoryInfo(dirPath);
                // A folder named P12 becomes port 12 by trimming the leading P.
                port = UInt32.Parse(di.Name.TrimStart(new char[]{'P'}));

                Logger.Debug(string.Format("Reading persistent correction data for port {0} ...", port));
                _corrSetListPerPort[port] = ReadCorrectionSetXml(di.GetFiles());

                // Profile XML file
                var fileInfo = di.GetFiles(PROFILE_SETTINGS_FILE).FirstOrDefault();
                if (fileInfo != null)
                {
                    _profileListPerPort[port] = ProfileFile.Read(fileInfo.FullName);

                    foreach (var prof in _profileListPerPort[port].Profiles)
                    {
                        Logger.Debug(string.Format("{0}", prof));
                    }
                }

            }
        }

        /// <summary>
        /// Reads only files whose names contain CSET, a digit from 1 to 8, any one character, then
        /// xml, because the dot in the pattern is a wildcard and the pattern is unanchored.
        /// Profile.xml and other files are skipped.
        /// </summary>
        private List<CompensationSetData> ReadCorrectionSetXml(FileInfo[] fileInfo)
        {
            var rex = new Regex(@"CSET[1-8].xml");
            var compensationsSetData = new List<CompensationSetData>();
            CompensationSetData correctionSetInfo = null;

            foreach (var info in fileInfo)
            {
                if (rex.IsMatch(info.Name))
                {
                    correctionSetInfo = CompensationSetData.Read(info.FullName);
                    Logger.Debug(string.Format("{0}", correctionSetInfo));
                    compensationsSetData.Add(correctionSetInfo);
                }
            }

            return compensationsSetData;
        }

        /// <summary>
        /// A port set to Both accepts any set direction. Otherwise the two enums are compared by
        /// their integer values, so corresponding members must share numbers. A mismatch logs a
        /// warning and returns false.
        /// </summary>
        private bool CheckPortCompatibility(PortDirection portDirection, CSetDirection direction)
        {
            if ((portDirection != PortDirection.Both) && ((int)portDirection != (int)direction))
            {
                Logger.Warning(string.Format("Port direction {0} is incompatible with correction set direction {1}", portDirection, direction));
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Enumerating the live list works because SetStateCSet changes only flags and files, never
        /// list membership. Each set whose state actually changes raises its own
        /// CorrectionSetChanged.
        /// </summary>
        private void SetStateAllCSets(uint port, bool state)
        {
            foreach (var cSetInfo in _corrSetListPerPort[port])
            {
                SetStateCSet(port, cSetInfo.Properties.CorrectionSet, state);
            }
        }
        /// <summary>
        /// Built from the port number, so the path matches the P&lt;port&gt; folders that
        /// ReadPersistentData scans.
        /// </summary>
        private string GetProfilePath(uint port)
        {
            return Path.Combine(_persistentDataFolder, string.Format("P{0}", port), PROFILE_SETTINGS_FILE);
        }

        /// <summary>
        /// The file is named after the set's ToString value plus .xml; ReadCorrectionSetXml loads
        /// it back only if that name fits its CSET pattern.
        /// </summary>
        private string GetCorrectionSetPath(uint port, CorrectionSet setId)
        {
            return Path.Combine(_persistentDataFolder, string.Format("P{0}", port), setId.ToString()+".xml");
        }

        /// <summary>
        /// Get the path of the directory hosting the xml files containing the correction sets of a port.
        /// </summary>
        private string GetCorrectionSetDirectory(uint port)
        {
            return Path.Combine(_persistentDataFolder, string.Format("P{0}", port));
        }

        /// <summary>
        /// Returns the first existing folder whose path ends in P&lt;port&gt;, or an empty string
        /// when there is none.
        /// </summary>
        private string GetFilteredDirectory(uint port)
        {
            var dirNames = new Regex(string.Format(@"(P{0})$", port));
            return Directory.EnumerateDirectories(_persistentDataFolder).Where(dir => dirNames.IsMatch(dir)).FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// Logs at debug level and returns false rather than throwing, so callers can quietly
        /// ignore unknown sets.
        /// </summary>
        private bool IsCSetDefined(uint port, CorrectionSet cset)
        {
            if (!PortDefinedCSetsGet(port).Contains(cset))
            {
                Logger.Debug(string.Format("Correction set {0} is not defined for the port {1}", cset,port));
                return false;
            }
            return true;
        }
        /// <summary>
        /// Unknown sets and unchanged states return early without writing anything. Otherwise
        /// exactly one profile write happens. Turning a set off writes with Enable false in the
        /// first block. Turning a set on skips that block and writes after Enable is set to true.
        /// In both cases the set's XML is rewritten and clients are notified.
        /// </summary>
        private void SetStateCSet(uint port, CorrectionSet cset, bool state)
        {
            if (!IsCSetDefined(port, cset))
            {
                return;
            }
            
            var correctionSetInfo = _corrSetListPerPort[port].Where(c => c.Properties.CorrectionSet == cset).Single();

            if (correctionSetInfo.Properties.Enable == state)
            {
                return;
            }

            if (correctionSetInfo.Properties.Enable)
            {
                correctionSetInfo.Properties.Enable = false;
                _profileListPerPort[port] = ProfileFile.UpdateAndWrite(_profileListPerPort[port], correctionSetInfo, GetProfilePath(port));
            }
            
            correctionSetInfo.Properties.Enable = state;

            if (correctionSetInfo.Properties.Enable)
            {
                _profileListPerPort[port] = ProfileFile.UpdateAndWrite(_profileListPerPort[port], correctionSetInfo, GetProfilePath(port));
            }

            // Write the corresponding xml File
            CompensationSetData.Write(correctionSetInfo, GetCorrectionSetPath(port, cset));
            CorrectionSetChanged(port, correctionSetInfo.Properties.Direction);
        }

        /// <summary>
        /// Creates fresh dictionaries rather than clearing the old ones. Each port from 1 to 1099
        /// starts with no sets and a profile holding one Input and one Output entry. The profile's
        /// Direction is left at ProfileFile's default.
        /// </summary>
        private void InititateMemory()
        {
            _corrSetListPerPort = new Dictionary<uint, List<CompensationSetData>>();
            _profileListPerPort = new Dictionary<uint, ProfileFile>();

            for (uint port = 1; port < MAX_PORT; port++)
            {
                _corrSetListPerPort.Add(port, new List<CompensationSetData>());
                _profileListPerPort.Add(port, new ProfileFile());

                _profileListPerPort[port].Profiles.Add(new ProfileData(PortDirection.Input));
                _profileListPerPort[port].Profiles.Add(new ProfileData(PortDirection.Output));
            }
        }

        /// <summary>
        /// Writes System.xml on every call, even when the value does not change.
        /// </summary>
        private void SetSystemState(bool state)
        {
            _isCompensationSystemActive = state;

            var systemData = new SystemData{Enable = state};
            SystemData.Write(systemData, Path.Combine(_persistentDataFolder, SYSTEM_SETTINGS_FILE));
        }

        /// <summary>
        /// Only a missing System.xml falls back to the default: SystemDeactivate writes a file with
        /// Enable false, which the next start reads. Any other read error propagates out of the
        /// constructor.
        /// </summary>
        private void InitiateSystemSettings()
        {
            try
            {
                var systemData = SystemData.Read(Path.Combine(_persistentDataFolder, SYSTEM_SETTINGS_FILE));
                _isCompensationSystemActive = systemData.Enable;
                Logger.Debug(String.Format("Compensation system initiated '{0}' from persistent data", IsSystemActivated));
            }
            catch (FileNotFoundException)
            {
                SystemDeactivate();
                Logger.Debug(String.Format("Compensation system initiated '{0}' by default", IsSystemActivated));
            }
        }

        /// <summary>
        /// Puts the port in Both with fresh Input and Output profiles, in memory only; Profile.xml
        /// is not touched here.
        /// </summary>
        private void ResetProfileListPerPort(uint port)
        {
            _profileListPerPort[port].Direction = PortDirection.Both;
            _profileListPerPort[port].Profiles.Clear();
            _profileListPerPort[port].Profiles.Add(new ProfileData(PortDirection.Input));
            _profileListPerPort[port].Profiles.Add(new ProfileData(PortDirection.Output));
        }
        #endregion
    }
}
