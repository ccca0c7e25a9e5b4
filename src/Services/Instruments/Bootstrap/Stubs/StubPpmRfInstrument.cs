using System;
using System.Collections.Generic;
using Keysight.Uxm.Platform.Boards.Interfaces;

namespace Keysight.Uxm.Platform.Services.Instruments.Bootstrap.Stubs
{
    /// <summary>
    /// Settings dictionaries are created but no member reads or writes them; everything except
    /// Connect, AGC_DisableSystem and Address throws NotImplementedException.
    /// </summary>
    class StubPpmRfInstrument : IInstrumentPpmRF
    {
        /// <summary>
        /// Set by Connect, but the class exposes no Connected property and Disconnect throws, so
        /// nothing can read or clear it.
        /// </summary>
        bool connected = false;

        private Dictionary<int, double> frequencyOffset;
        /// <summary>
        /// Unlike StubCwInstrument, a channel maps to one connector number here rather than an
        /// array.
        /// </summary>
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
        /// Nothing iterates this list in this class, so it only keeps the dictionaries alive.
        /// </summary>
        private List<System.Collections.IDictionary> dictionaries;
    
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
            throw new NotImplementedException();
        }

        public void AGC_DisableCell(int cellId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Does nothing and does not throw, so disabling AGC succeeds while enabling it or reading
        /// its state fails.
        /// </summary>
        public void AGC_DisableSystem()
        {
        }

        public void AGC_EnableCell(int cellId)
        {
            throw new NotImplementedException();
        }

        public void AGC_EnableSystem()
        {
            throw new NotImplementedException();
        }

        public bool AGC_GetCellState(int cellId)
        {
            throw new NotImplementedException();
        }

        public bool AGC_GetSystemState()
        {
            throw new NotImplementedException();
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

        /// <summary>
        /// Dispose throws, so disposing this board during shutdown raises NotImplementedException.
        /// </summary>
        public void Dispose()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
