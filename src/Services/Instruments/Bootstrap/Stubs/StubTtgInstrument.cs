/*
 * Simulates a TTG trigger board in memory. Most trigger settings go through the private Set and
 * Get pair into one string-keyed dictionary, whose key is the setting name followed by the
 * connector number; keys never set read as the type's default. SetTime and GetTime split each
 * counter-based trigger time into a counter-type entry and a packed 64-bit counter entry. Trigger
 * on/off state and protocol configurations have their own int-keyed dictionaries. The constructor
 * puts every dictionary in one list so Reset clears them all, while the connected flag is left as
 * it is.
 */
using Keysight.Uxm.Platform.Boards.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections;

namespace Keysight.Uxm.Platform.Services.Instruments.Bootstrap.Stubs
{
    class StubTtgInstrument : IInstrumentTtg2
    {
        /// <summary>
        /// Holds protocol trigger settings per connector; the getters read the values kept by name.
        /// </summary>
        private class Protocol
        {
            public int delay;
            public int width;
            private bool polarity;

            /// <summary>
            /// Copies the three values given; nothing checks the range of delay or width.
            /// </summary>
            public Protocol(int delay, int width, bool polarity)
            {
                this.delay = delay;
                this.width = width;
                this.polarity = polarity;
            }

        }

        /// <summary>
        /// False until Connect runs. Reset does not change it.
        /// </summary>
        private bool connected = false;
        /// <summary>
        /// Per-connector values keyed by connector id. Each one is registered in dictionaries so
        /// Reset clears it.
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
        /// On/off per connector, read by GetTriggerState. It is kept outside values, so an unset
        /// connector reads false through TryGetValue.
        /// </summary>
        private Dictionary<int, bool> triggerState;
        /// <summary>
        /// Last protocol configuration per connector. SetProtocolTriggerConfiguration also writes
        /// the same values into values, and those named values are what the getters read.
        /// </summary>
        private Dictionary<int, Protocol> protocol;

        /// <summary>
        /// Trigger settings by name and connector (e.g. "TIM:PER3"); one never set reads as the
        /// default value, as the board answers "0".
        /// </summary>
        private Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// Every dictionary Reset clears, values included. They are typed as IDictionary so their
        /// different key and value types share one list.
        /// </summary>
        private List<IDictionary> dictionaries;

        /// <summary>
        /// Address is stored as given, and all stores start empty, so every getter returns its
        /// default until a setter runs.
        /// </summary>
        public StubTtgInstrument(string address)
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
            this.triggerState = new Dictionary<int, bool>();
            this.protocol = new Dictionary<int, Protocol>();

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
            this.dictionaries.Add(this.triggerState);
            this.dictionaries.Add(this.protocol);
            // Registering values here makes Reset drop every named setting, including trigger
            // times and technology periods.
            this.dictionaries.Add(this.values);
        }

        #region IInstrumentBase

        /// <summary>
        /// Adddress of instrument backend
        /// </summary>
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

        /// <summary>
        /// Event for Pow adjust processing done.
        /// </summary>
        public event EventHandler<int> PowerAdjusted;

        /// <summary>
        /// Event for board disconnection processing done.
        /// </summary>
        public event EventHandler BoardDisconnected;

        /// <summary>
        /// Event for trigger processing done.
        /// </summary>
        public event EventHandler<int> TriggerGenerated;

        /// <summary>
        /// Gets the instrument connection status.
        /// </summary>
        public bool Connected
        {
            get
            {
                return this.connected;
            }
        }

        /// <summary>
        /// Connects the instrument.
        /// </summary>
        public void Connect()
        {
            // Only sets the flag; it can be repeated and does not use Address.
            this.connected = true;
        }

        /// <summary>
        /// Disconnects the instrument.
        /// </summary>
        public void Disconnect()
        {
            throw new System.NotImplementedException();
        }

        public void Dispose()
        {
            throw new System.NotImplementedException();
        }

        public int GetFirstTriggerEventRegister()
        {
            throw new System.NotImplementedException();
        }

        public int GetFirstTriggerOperCondRegister()
        {
            throw new System.NotImplementedException();
        }

        public int GetGSignalDelay(int connector)
        {
            return Get<int>("GSIG:ODEL", connector);
        }

        public bool[] GetGSignalPattern(int connector)
        {
            // A missing pattern reads as an empty array instead of null, so callers can take its
            // Length without a null check.
            return Get<bool[]>("GSIG:PATT", connector) ?? new bool[0];
        }

        public void GetGSignalTriggerTime(int connector, out CounterType counterType, out ulong counter)
        {
            GetTime("GSIG:TIME", connector, out counterType, out counter);
        }

        public string GetIDN()
        {
            throw new System.NotImplementedException();
        }

        public int GetMtInChannel(int connector)
        {
            return Get<int>("MTIN:CCH", connector);
        }

        public int GetMtOutChannel(int connector)
        {
            return Get<int>("MTO:CCH", connector);
        }

        public int GetMtOutDelay()
        {
            // Uses connector 0 as a fixed key suffix ("MTO:DEL0"), so this value is board-wide
            // rather than per connector.
            return Get<int>("MTO:DEL", 0);
        }

        public int GetMtOutMode(int connector)
        {
            // SetMtOutMode stores the mode as a bool and it is converted here: true gives 1, while
            // false or unset gives 0.
            return Get<bool>("MTO:CMOD", connector) ? 1 : 0;
        }

        public int GetMtOutWidth(int connector)
        {
            return Get<int>("MTO:WIDT", connector);
        }

        public int GetTimedDelay(int connector)
        {
            return Get<int>("TIM:ODEL", connector);
        }

        public int GetTimedPeriod(int connector)
        {
            return Get<int>("TIM:PER", connector);
        }

        public void GetTimedTriggerTime(int connector, out CounterType counterType, out ulong counter)
        {
            GetTime("TIM:TIME", connector, out counterType, out counter);
        }

        public int GetTimedWidth(int connector)
        {
            return Get<int>("TIM:WIDT", connector);
        }

        public int GetTriggerDelay(int connector)
        {
            return Get<int>("PTO:DEL", connector);
        }

        public int GetTriggerExtraWidth(int connector)
        {
            return Get<int>("PTO:EWID", connector);
        }

        public bool GetTriggerPolarity(int connector)
        {
            // "POL" is also written by SetProtocolTriggerConfiguration, so this returns the
            // polarity from whichever ran last: that call or SetTriggerPolarity.
            return Get<bool>("POL", connector);
        }

        /// <summary>
        /// A connector whose state was never set, or was cleared by Reset, is off.
        /// </summary>
        public bool GetTriggerState(int connector)
        {
            bool retVal;
            // TryGetValue leaves retVal false when the key is missing, so its own return value can
            // be ignored.
            this.triggerState.TryGetValue(connector, out retVal);
            return retVal;
        }

        public TrigType GetTriggerType(int connector)
        {
            // An unset connector returns default(TrigType), the enum's zero value.
            return Get<TrigType>("TYPE", connector);
        }

        public void Reset()
        {
            // Clears all dictionaries, including values and triggerState. No event is raised for
            // triggers that go off this way.
            foreach (var dic in this.dictionaries)
            {
                dic.Clear();
            }
        }

        public int SetFirstTriggerOperationMask(int mask)
        {
            throw new System.NotImplementedException();
        }

        public void SetGSignalDelay(int connector, int delay)
        {
            Set("GSIG:ODEL", connector, delay);
        }

        public void SetGSignalPattern(int connector, bool[] pattern)
        {
            Set("GSIG:PATT", connector, pattern);
        }

        public void SetGSignalTriggerPacketCounter(int connector, uint packet, uint sample)
        {
            // Packs the packet number into the upper 32 bits and the sample into the lower 32. For
            // example, packet 2 and sample 5 give 0x0000000200000005, stored with type PSAM under
            // "GSIG:TIME".
            SetTime("GSIG:TIME", connector, CounterType.PSAM, ((ulong)packet << 32) | sample);
        }

        public void SetGSignalTriggerPsPartitionCounter(int connector, ushort packet, ushort partitionSize, uint sample)
        {
            // Three fields share one ulong: partitionSize in bits 48 to 63, packet in bits 32 to
            // 47 (as a ushort it leaves bit 48 and up clear) and sample in bits 0 to 31. For
            // example, partitionSize 1, packet 2 and sample 3 give 0x0001000200000003.
            SetTime("GSIG:TIME", connector, CounterType.PSP, ((ulong)partitionSize << 48) | ((ulong)packet << 32) | sample);
        }

        public void SetGSignalTriggerSampleCounter(int connector, uint sample)
        {
            // The uint sample widens to ulong unchanged, so the upper 32 bits of the stored
            // counter are zero.
            SetTime("GSIG:TIME", connector, CounterType.SAMP, sample);
        }

        public void SetGSignalTriggerSystemCounter(int connector, ulong counter)
        {
            SetTime("GSIG:TIME", connector, CounterType.SYST, counter);
        }

        /// <summary>
        /// Accepts the flag and stores nothing; Connected is not affected.
        /// </summary>
        public void SetInstrumentState(bool b)
        {
        }

        public void SetMtInChannel(int connector, int captureChannel)
        {
            Set("MTIN:CCH", connector, captureChannel);
        }

        public void SetMtOutChannel(int connector, int captureChannel)
        {
            Set("MTO:CCH", connector, captureChannel);
        }

        public void SetMtOutMode(int connector, bool mode)
        {
            Set("MTO:CMOD", connector, mode);
        }

        public void SetMtOutWidth(int connector, int width)
        {
            Set("MTO:WIDT", connector, width);
        }

        /// <summary>
        /// A later call for the same connector replaces the earlier configuration; like the board,
        /// it makes the trigger a protocol-out trigger.
        /// </summary>
        public void SetProtocolTriggerConfiguration(int connector, int delay, int ewidth, bool polarity)
        {
            // Writes both the Protocol record and the separate named values. GetTriggerType,
            // GetTriggerDelay, GetTriggerExtraWidth and GetTriggerPolarity read only the named
            // values, so the calls below are what make the new configuration visible.
            this.protocol[connector] = new Protocol(delay, ewidth, polarity); ;
            // Each of these writes is independent. A later direct call such as SetTriggerDelay
            // changes one named value without touching the Protocol record.
            SetTriggerType(connector, TrigType.PTO);
            SetTriggerDelay(connector, delay);
            SetTriggerExtraWidth(connector, ewidth);
            SetTriggerPolarity(connector, polarity);
        }

        public void SetTimedDelay(int connector, int delay)
        {
            Set("TIM:ODEL", connector, delay);
        }

        public void SetTimedPeriod(int connector, int period)
        {
            Set("TIM:PER", connector, period);
        }

        public void SetTimedTriggerPacketCounter(int connector, uint packet, uint sample)
        {
            // Same packing as the G-signal packet variant, stored under "TIM:TIME". For example,
            // packet 1 and sample 0 give 0x0000000100000000.
            SetTime("TIM:TIME", connector, CounterType.PSAM, ((ulong)packet << 32) | sample);
        }

        public void SetTimedTriggerPsPartitionCounter(int connector, ushort packet, ushort partitionSize, uint sample)
        {
            SetTime("TIM:TIME", connector, CounterType.PSP, ((ulong)partitionSize << 48) | ((ulong)packet << 32) | sample);
        }

        public void SetTimedTriggerSampleCounter(int connector, uint sample)
        {
            SetTime("TIM:TIME", connector, CounterType.SAMP, sample);
        }

        public void SetTimedTriggerSystemCounter(int connector, ulong counter)
        {
            SetTime("TIM:TIME", connector, CounterType.SYST, counter);
        }

        public void SetTimedWidth(int connector, int width)
        {
            Set("TIM:WIDT", connector, width);
        }

        public void SetTriggerDelay(int connector, int delay)
        {
            Set("PTO:DEL", connector, delay);
        }

        public void SetTriggerExtraWidth(int connector, int width)
        {
            Set("PTO:EWID", connector, width);
        }

        public void SetTriggerPolarity(int connector, bool polarity)
        {
            Set("POL", connector, polarity);
        }

        /// <summary>
        /// Stores the state read back by GetTriggerState; setting it again overwrites the earlier
        /// value. A trigger switched on is generated at once and reported by TriggerGenerated.
        /// </summary>
        public void SetTriggerState(int connector, bool state)
        {
            this.triggerState[connector] = state;
            // The event fires on every call with true, even if the connector was already on. It
            // passes this as sender and the connector as argument. Setting false raises nothing.
            if (state)
                this.TriggerGenerated?.Invoke(this, connector);
        }

        public void SetTriggerType(int connector, TrigType type)
        {
            Set("TYPE", connector, type);
        }

        /// <summary>
        /// Stored as the board answers them: "packet,sample".
        /// </summary>
        public void SetTriggerTechnologies(int connInt, int technologyPacketPeriod, int technologySamplePeriod)
        {
            // For example, a packet period of 10 and a sample period of 20 store "10,20" under
            // "TPER" followed by the connector number.
            Set("TPER", connInt, technologyPacketPeriod + "," + technologySamplePeriod);
        }

        public string GetTriggerTechnologies(int connInt)
        {
            // An unset connector reads "0" rather than null, because Get<string> returns null for
            // a missing key.
            return Get<string>("TPER", connInt) ?? "0";
        }
        #endregion // IInstrumentBase

        private void Set(string name, int connector, object value)
        {
            // The key is the name with the connector appended. For example, "TIM:PER" and
            // connector 3 give "TIM:PER3". A repeated Set overwrites the earlier value.
            this.values[name + connector] = value;
        }

        private T Get<T>(string name, int connector)
        {
            object value;
            // The cast must match the stored type exactly. A value stored as int read back as
            // another type throws InvalidCastException. A missing key returns default(T): 0, false
            // or null.
            return this.values.TryGetValue(name + connector, out value) ? (T)value : default(T);
        }

        private void GetTime(string name, int connector, out CounterType counterType, out ulong counter)
        {
            // The counter type lives under the name plus "TYPE", for example "TIM:TIMETYPE3" for
            // connector 3. When nothing was set, both outputs are defaults: counter 0 and the
            // enum's zero value.
            counterType = Get<CounterType>(name + "TYPE", connector);
            counter = Get<ulong>(name, connector);
        }

        private void SetTime(string name, int connector, CounterType counterType, ulong counter)
        {
            // Both parts are written in one call, so GetTime reads back a type and counter from
            // the same SetTime. A later SetTime for the same name and connector overwrites both.
            Set(name + "TYPE", connector, counterType);
            Set(name, connector, counter);
        }
    }
}
