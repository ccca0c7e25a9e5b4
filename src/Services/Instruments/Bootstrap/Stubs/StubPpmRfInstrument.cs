/*
 * Simulates a PPM RF board as far as automatic gain control goes, holding a system flag plus
 * per-cell flags and connector sets in memory. System and cell states are independent: enabling or
 * disabling the system touches no cell entry, so AGC_GetCellState reports a cell's own flag
 * whatever the system state is. Calls may come in any order, for instance configuring or enabling
 * a cell before the system. Repeated calls for one cell overwrite its entry, so only the last
 * enable or disable and the last connector configuration count.
 */
using System;
using System.Collections.Generic;
using Keysight.Uxm.Platform.Boards.Interfaces;

namespace Keysight.Uxm.Platform.Services.Instruments.Bootstrap.Stubs
{
    /// <summary>
    /// Settings dictionaries are created but no member reads or writes them; the AGC members keep
    /// the system state, cell states and connector configuration they are given, and everything
    /// else except Connect and Address throws NotImplementedException.
    /// </summary>
    class StubPpmRfInstrument : IInstrumentPpmRF
    {
        bool connected = false;

        private Dictionary<int, double> frequencyOffset;
        private Dictionary<int, int> mapping;
        private Dictionary<int, double> backoff;
        private Dictionary<int, double> maxFrequencyOffset;
        private Dictionary<int, double> minFrequencyOffset;
        private Dictionary<int, double> rfFrequency;
        private Dictionary<int, bool> state;
        private Dictionary<int, double> power;
        private Dictionary<int, AwgPlayMode> playMode;
        private Dictionary<int, TrigSource> triggerSource;
        private Dictionary<int, string> signalLoaded;
        /// <summary>
        /// AGC as last set: the system state, each cell's state (a cell never enabled is off, as
        /// the board answers "0") and each cell's connector configuration (EIP max, EIP min,
        /// connectors, EIPs).
        /// </summary>
        private bool agcSystemState;
        private Dictionary<int, bool> agcCellState = new Dictionary<int, bool>();
        private Dictionary<int, Tuple<double, double, int[], double[]>> agcConnectors = new Dictionary<int, Tuple<double, double, int[], double[]>>();
        private List<System.Collections.IDictionary> dictionaries;
    
        /// <summary>
        /// Creates each settings dictionary and lists it in dictionaries; the AGC dictionaries are
        /// initialised at their declarations instead.
        /// </summary>
        public StubPpmRfInstrument(string address)
        {
            this.Address = address;
            this.dictionaries = new List<System.Collections.IDictionary>();
            this.frequencyOffset = new Dictionary<int, double>();
            this.mapping = new Dictionary<int, int>();
            this.maxFrequencyOffset = new Dictionary<int, double>();
            this.minFrequencyOffset = new Dictionary<int, double>();
            this.rfFrequency = new Dictionary<int, double>();
            this.state = new Dictionary<int, bool>();
            this.backoff = new Dictionary<int, double>();
            this.power = new Dictionary<int, double>();
            this.playMode = new Dictionary<int, AwgPlayMode>();
            this.triggerSource = new Dictionary<int, TrigSource>();
            this.signalLoaded = new Dictionary<int, string>();

            dictionaries.Add(frequencyOffset);
            dictionaries.Add(mapping);
            dictionaries.Add(maxFrequencyOffset);
            dictionaries.Add(minFrequencyOffset);
            dictionaries.Add(rfFrequency);
            dictionaries.Add(state);
            dictionaries.Add(backoff);
            dictionaries.Add(playMode);
            dictionaries.Add(power);
            dictionaries.Add(triggerSource);
            dictionaries.Add(signalLoaded);
        }

        #region IInstrumentPpmRF Members

        public string Address { get; set; }

        public event Action<int> PowerAdjusted;

        public event Action BoardDisconnected;

        public event Action<int> TriggerGenerated;

        public uint StatusOperCond { get { throw new NotImplementedException(); } }

        public uint StatusQuesCond { get { throw new NotImplementedException(); } }

        public bool OscillatorStatus { get { throw new NotImplementedException(); } }

        public RfmHardwareVersion RfVersion { get { throw new NotImplementedException(); } }

        public void AGC_ConfigureConnector(int cellId, double EIPMax, double EIPMin, int[] connectors, double[] EIPs)
        {
            // Stores the caller's connector and EIP arrays by reference, in one tuple per cell. A
            // second call for the same cell replaces the whole tuple, so a later call with fewer
            // connectors leaves nothing of the first.
            this.agcConnectors[cellId] = Tuple.Create(EIPMax, EIPMin, connectors, EIPs);
        }

        public void AGC_DisableCell(int cellId)
        {
            // Writes an explicit false, so a disabled cell and a never-enabled cell read the same
            // from AGC_GetCellState.
            this.agcCellState[cellId] = false;
        }

        public void AGC_DisableSystem()
        {
            this.agcSystemState = false;
        }

        public void AGC_EnableCell(int cellId)
        {
            this.agcCellState[cellId] = true;
        }

        public void AGC_EnableSystem()
        {
            this.agcSystemState = true;
        }

        public bool AGC_GetCellState(int cellId)
        {
            bool enabled;
            // When the cell has no entry, TryGetValue leaves enabled at false, so an unknown cell
            // id reports disabled instead of throwing. Its boolean result is not needed because
            // that default already gives the answer.
            this.agcCellState.TryGetValue(cellId, out enabled);
            return enabled;
        }

        public bool AGC_GetSystemState()
        {
            return this.agcSystemState;
        }

        public void Connect()
        {
            this.connected = true;
        }

        public void DisableRFTransceivers()
        {
            throw new NotImplementedException();
        }

        public void Disconnect()
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
