/*
 * Simulates an RF front end in memory. It keeps connect state, a board-wide spectrum-inversion
 * flag, per-connector spectrum inversion and the PLL power state. Per-connector settings live in
 * int-keyed dictionaries that the constructor registers in one list, so Reset can empty them
 * together. The plain bool fields sit outside that list and survive Reset. Per-connector inversion
 * must be set before it is read, while the board-wide flag and PLL state start false and can be
 * read at once.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Keysight.Uxm.Platform.Boards.Interfaces;

namespace Keysight.Uxm.Platform.Services.Instruments.Bootstrap.Stubs
{
    /// <summary>
    /// In-memory RF front end. Only connection state, spectrum inversion and the PLL state hold values;
    /// most other members throw NotImplementedException, and callers that reach them will fail.
    /// </summary>
    class StubRfInstrument : IInstrumentRf2
    {
        /// <summary>
        /// Starts false and only Connect sets it, so Connected reads false until Connect has run.
        /// Reset does not touch it.
        /// </summary>
        private bool connected = false;
        /// <summary>
        /// Board-wide inversion flag, separate from the per-connector spectrumInversion dictionary.
        /// The parameterless GetSpectrumInversion and SetSpectrumInversion(bool) use only this
        /// field.
        /// </summary>
        private bool spectrumInverted = false;
        /// <summary>
        /// Per-connector values keyed by connector id. Each one is registered in dictionaries in
        /// the constructor, so Reset clears it along with the others.
        /// </summary>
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
        /// Per-connector inversion. A connector with no entry makes GetSpectrumInversion(int) throw
        /// rather than return a default.
        /// </summary>
        private Dictionary<int, bool> spectrumInversion;
        /// <summary>
        /// All per-connector dictionaries, typed as the non-generic IDictionary so that their
        /// differing value types fit one list for the clearing loop in Reset.
        /// </summary>
        private List<IDictionary> dictionaries;

        /// <summary>
        /// Address is stored as given and every dictionary starts empty, so no connector is
        /// configured until a setter runs for it.
        /// </summary>
        public StubRfInstrument(string address)
        {
            this.Address = address;
            this.dictionaries = new List<IDictionary>();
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
            this.spectrumInversion = new Dictionary<int, bool>();

            // The order of registration does not matter; the list only drives the clearing loop in
            // Reset. A dictionary created above but not added here would keep its entries across
            // Reset.
            this.dictionaries.Add(this.frequencyOffset);
            this.dictionaries.Add(this.mapping);
            this.dictionaries.Add(this.maxFrequencyOffset);
            this.dictionaries.Add(this.minFrequencyOffset);
            this.dictionaries.Add(this.rfFrequency);
            this.dictionaries.Add(this.state);
            this.dictionaries.Add(this.backoff);
            this.dictionaries.Add(this.playMode);
            this.dictionaries.Add(this.power);
            this.dictionaries.Add(this.triggerSource);
            this.dictionaries.Add(this.signalLoaded);
            this.dictionaries.Add(this.spectrumInversion);
        }
        #region IInstrumentBase

        public string Address { get; set; }

        public uint StatusOperCond
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public uint StatusQuesCond
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public bool OscillatorStatus
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public RfmHardwareVersion RfVersion
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public event Action<int> PowerAdjusted;
        public event Action BoardDisconnected;
        public event Action<int> TriggerGenerated;

        /// <summary>
        /// Read-only view of the connected field. There is no setter, so Connect is the only way to
        /// change it.
        /// </summary>
        public bool Connected
        {
            get
            {
                return this.connected;
            }
        }

        /// <summary>
        /// Only sets the flag. It can be called any number of times and does not use Address.
        /// </summary>
        public void Connect()
        {
            this.connected = true;
        }

        public void DisableRFTransceivers()
        {
            throw new System.NotImplementedException();
        }

        public void Disconnect()
        {
            throw new System.NotImplementedException();
        }

        public void Dispose()
        {
            throw new System.NotImplementedException();
        }

        public double GetExpectedInputPower(uint adcId)
        {
            throw new System.NotImplementedException();
        }

        public double GetGain(Antenna antenna)
        {
            throw new System.NotImplementedException();
        }

        public string GetIDN()
        {
            throw new System.NotImplementedException();
        }

        public void GetInputFrequency(uint adcId, out double freq)
        {
            throw new System.NotImplementedException();
        }

        public void GetInputRfbConfig(uint connId, out double att, out Bandwidth bw, out FrequencyPath path)
        {
            throw new System.NotImplementedException();
        }

        public bool GetInputRfioConnectorConfig(uint connectorId)
        {
            throw new System.NotImplementedException();
        }

        public bool GetInputRfioConnectorMode(uint connectorId)
        {
            throw new System.NotImplementedException();
        }

        public void GetInputRfioFrontEndConfig(uint rxFrontEndId, out PowerPath path, out double att1, out double att2, out double att3)
        {
            throw new System.NotImplementedException();
        }

        public bool GetOuputRfbAmplifierStatus(uint dacId)
        {
            throw new System.NotImplementedException();
        }

        public double GetOutputDigitalGain(uint dacId)
        {
            throw new System.NotImplementedException();
        }

        public void GetOutputFreq(uint connId, out double freq)
        {
            throw new System.NotImplementedException();
        }

        public double GetOutputGain(uint connId)
        {
            throw new System.NotImplementedException();
        }

        public void GetOutputRfbConfig(uint dacId, out double att1, out double att2, out double att3, out FrequencyPath path)
        {
            throw new System.NotImplementedException();
        }

        public AntennaMode GetOutputRfioAntennaDlConfig(uint connectorId)
        {
            throw new System.NotImplementedException();
        }

        public void GetOutputRfioFeConfig(uint frontEndId, out TxFrontEndOutputMode mode, out PowerPath p1, out PowerPath p2)
        {
            throw new System.NotImplementedException();
        }

        public string GetRadioServiceState()
        {
            throw new System.NotImplementedException();
        }

        public string GetRadioStatus()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Returns the last value passed to SetSpectrumInversion(bool), or false if it was never
        /// set. Reset does not affect it.
        /// </summary>
        public bool GetSpectrumInversion()
        {
            return this.spectrumInverted;
        }

        /// <summary>
        /// TryGetValue separates a stored false from a missing entry. For example, after
        /// SetSpectrumInversion(2, false), connector 2 reads false, but connector 3 throws
        /// ArgumentException naming connId. After Reset, every connector throws until it is set
        /// again.
        /// </summary>
        public bool GetSpectrumInversion(int connId)
        {
            if (!this.spectrumInversion.TryGetValue(connId, out bool inverted))
            {
                throw new ArgumentException("Not configured!", "connId");
            }

            return inverted;
        }

        /// <summary>
        /// Returns without doing anything; no per-port reservation state is kept.
        /// </summary>
        public void ReleaseAllInputPorts()
        {
        }

        public void ReleaseAllOutputPorts()
        {
        }

        public void ReleaseInputPort(int connectorId, double freq)
        {
            throw new System.NotImplementedException();
        }

        public void ReleaseOutputPort(int connectorId, double freq)
        {
            throw new System.NotImplementedException();
        }

        public void ReserveInputPort(int connectorId, double freq)
        {
            throw new System.NotImplementedException();
        }

        public void ReserveOutputPort(int connectorId, double freq)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Empties every dictionary in the list, which drops all per-connector spectrum inversion
        /// entries. The connected, spectrumInverted and pllsState fields are not in the list and
        /// keep their values.
        /// </summary>
        public void Reset()
        {
            foreach (var dic in this.dictionaries)
            {
                dic.Clear();
            }
        }

        public void SetBW(int p)
        {
            throw new System.NotImplementedException();
        }

        public void SetConfigMode(Antenna antenna, ConfMode confMode)
        {
            throw new System.NotImplementedException();
        }

        public void SetEIP(Antenna antenna, double power)
        {
            throw new System.NotImplementedException();
        }

        public void SetExpectedInputPower(uint adcId, double value)
        {
            throw new System.NotImplementedException();
        }

        public void SetInputFreqRaw(uint connId, double freq, FrequencyPath path)
        {
            throw new System.NotImplementedException();
        }

        public void SetInputFrequencyRaw(uint adcId, double freq, FrequencyPath path)
        {
            throw new System.NotImplementedException();
        }

        public void SetInputRfbConfig(uint connId, double att, Bandwidth bw, FrequencyPath path)
        {
            throw new System.NotImplementedException();
        }

        public void SetInputRfioConnectorConfig(uint connectorId, bool b)
        {
            throw new System.NotImplementedException();
        }

        public void SetInputRfioConnectorMode(uint connectorId, bool value)
        {
            throw new System.NotImplementedException();
        }

        public void SetInputRfioFrontEndConfig(uint rxFrontEndId, PowerPath path, double att1, double att2, double att3 = 0.0)
        {
            throw new System.NotImplementedException();
        }

        public void SetOuputFreqRaw(uint connId, double Freq, FrequencyPath path)
        {
            throw new System.NotImplementedException();
        }

        public void SetOutputDigitalGain(uint dacId, double value)
        {
            throw new System.NotImplementedException();
        }

        public void SetOutputGain(uint connId, double value)
        {
            throw new System.NotImplementedException();
        }

        public void SetOutputRfbConfig(uint dacId, double att1, double att2, double att3, FrequencyPath path)
        {
            throw new System.NotImplementedException();
        }

        public void SetOutputRfioAntennaDlConfig(uint connectorId, AntennaMode mode)
        {
            throw new System.NotImplementedException();
        }

        public void SetOutputRfioFeConfig(uint frontEndId, TxFrontEndOutputMode mode, PowerPath p1, PowerPath p2)
        {
            throw new System.NotImplementedException();
        }

        public void SetRxFreq(double freq)
        {
            throw new System.NotImplementedException();
        }

        public void SetRxMuteState(bool p)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Changes only the board-wide flag. Entries set with the per-connector overload are
        /// untouched, and neither setting affects the other.
        /// </summary>
        public void SetSpectrumInversion(bool inversion)
        {
            this.spectrumInverted = inversion;
        }

        /// <summary>
        /// Indexer assignment adds a new connector or overwrites an existing one, so repeated calls
        /// keep only the last value.
        /// </summary>
        public void SetSpectrumInversion(int connId, bool inversion)
        {
            this.spectrumInversion[connId] = inversion;
        }

        public void SetTxFreq(double freq)
        {
            throw new System.NotImplementedException();
        }

        public void SetTxMuteState(bool p)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Last value given to SetPllsPowerState. It is false until set and is not cleared by
        /// Reset.
        /// </summary>
        private bool pllsState;

        /// <summary>
        /// Stores the flag only; no other member reacts to the change.
        /// </summary>
        public void SetPllsPowerState(bool state)
        {
            pllsState = state;
        }

        /// <summary>
        /// The simulated board gives no frequency limit for its PLLs (0 Hz), as the board
        /// stand-in does for a value never set.
        /// </summary>
        public void GetPllsPowerState(out uint frequency, out bool state)
        {
            frequency = 0;
            // The state echoes the last SetPllsPowerState call. For example, after
            // SetPllsPowerState(true) this yields frequency 0 and state true.
            state = pllsState;
        }
        #endregion // IInstrumentBase
    }
}
