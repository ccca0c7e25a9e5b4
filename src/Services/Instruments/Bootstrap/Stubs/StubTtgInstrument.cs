using Keysight.Uxm.Platform.Boards.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections;

namespace Keysight.Uxm.Platform.Services.Instruments.Bootstrap.Stubs
{
    class StubTtgInstrument : IInstrumentTtg2
    {
        /// <summary>
        /// Holds protocol trigger settings per connector. No getter reads them back.
        /// </summary>
        private class Protocol
        {
            public int delay;
            public int width;
            private bool polarity;

            public Protocol(int delay, int width, bool polarity)
            {
                this.delay = delay;
                this.width = width;
                this.polarity = polarity;
            }

        }

        private bool connected = false;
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
        private Dictionary<int, bool> triggerState;
        private Dictionary<int, Protocol> protocol;

        /// <summary>
        /// Reset clears only the dictionaries added here; the connection flag stays as it is.
        /// </summary>
        private List<IDictionary> dictionaries;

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
            throw new System.NotImplementedException();
        }

        public bool[] GetGSignalPattern(int connector)
        {
            throw new System.NotImplementedException();
        }

        public void GetGSignalTriggerTime(int connector, out CounterType counterType, out ulong counter)
        {
            throw new System.NotImplementedException();
        }

        public string GetIDN()
        {
            throw new System.NotImplementedException();
        }

        public int GetMtInChannel(int connector)
        {
            throw new System.NotImplementedException();
        }

        public int GetMtOutChannel(int connector)
        {
            throw new System.NotImplementedException();
        }

        public int GetMtOutDelay()
        {
            throw new System.NotImplementedException();
        }

        public int GetMtOutMode(int connector)
        {
            throw new System.NotImplementedException();
        }

        public int GetMtOutWidth(int connector)
        {
            throw new System.NotImplementedException();
        }

        public int GetTimedDelay(int connector)
        {
            throw new System.NotImplementedException();
        }

        public int GetTimedPeriod(int connector)
        {
            throw new System.NotImplementedException();
        }

        public void GetTimedTriggerTime(int connector, out CounterType counterType, out ulong counter)
        {
            throw new System.NotImplementedException();
        }

        public int GetTimedWidth(int connector)
        {
            throw new System.NotImplementedException();
        }

        public int GetTriggerDelay(int connector)
        {
            throw new System.NotImplementedException();
        }

        public int GetTriggerExtraWidth(int connector)
        {
            throw new System.NotImplementedException();
        }

        public bool GetTriggerPolarity(int connector)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// A connector whose state was never set, or was cleared by Reset, throws ArgumentException
        /// instead of returning false.
        /// </summary>
        public bool GetTriggerState(int connector)
        {
            bool retVal;

            if (!this.triggerState.TryGetValue(connector, out retVal))
            {
                throw new ArgumentException("Not configured!", "connector");
            }

            return retVal;
        }

        public TrigType GetTriggerType(int connector)
        {
            throw new System.NotImplementedException();
        }

        public void Reset()
        {
            foreach (var dic in this.dictionaries)
            {
                dic.Clear();
            }
        }

        public int SetFirstTriggerOperationMask(int mask)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Setters with empty bodies accept any arguments and store nothing, so the matching
        /// getters still throw.
        /// </summary>
        public void SetGSignalDelay(int connector, int delay)
        {
        }

        public void SetGSignalPattern(int connector, bool[] pattern)
        {
        }

        public void SetGSignalTriggerPacketCounter(int connector, uint packet, uint sample)
        {
        }

        public void SetGSignalTriggerPsPartitionCounter(int connector, ushort packet, ushort partitionSize, uint sample)
        {
        }

        public void SetGSignalTriggerSampleCounter(int connector, uint sample)
        {
        }

        public void SetGSignalTriggerSystemCounter(int connector, ulong counter)
        {
        }

        public void SetInstrumentState(bool b)
        {
        }

        public void SetMtInChannel(int connector, int captureChannel)
        {
        }

        public void SetMtOutChannel(int connector, int captureChannel)
        {
        }

        public void SetMtOutMode(int connector, bool mode)
        {
        }

        public void SetMtOutWidth(int connector, int width)
        {
        }

        /// <summary>
        /// A later call for the same connector replaces the earlier configuration.
        /// </summary>
        public void SetProtocolTriggerConfiguration(int connector, int delay, int ewidth, bool polarity)
        {
            this.protocol[connector] = new Protocol(delay, ewidth, polarity); ;
        }

        public void SetTimedDelay(int connector, int delay)
        {
        }

        public void SetTimedPeriod(int connector, int period)
        {
        }

        public void SetTimedTriggerPacketCounter(int connector, uint packet, uint sample)
        {
        }

        public void SetTimedTriggerPsPartitionCounter(int connector, ushort packet, ushort partitionSize, uint sample)
        {
        }

        public void SetTimedTriggerSampleCounter(int connector, uint sample)
        {
        }

        public void SetTimedTriggerSystemCounter(int connector, ulong counter)
        {
        }

        public void SetTimedWidth(int connector, int width)
        {
        }

        public void SetTriggerDelay(int connector, int delay)
        {
        }

        public void SetTriggerExtraWidth(int connector, int width)
        {
        }

        public void SetTriggerPolarity(int connector, bool polarity)
        {
        }

        /// <summary>
        /// Stores the state read back by GetTriggerState; setting it again overwrites the earlier
        /// value.
        /// </summary>
        public void SetTriggerState(int connector, bool state)
        {
            this.triggerState[connector] = state;
        }

        public void SetTriggerType(int connector, TrigType type)
        {
        }

        /// <summary>
        /// Values are not stored; GetTriggerTechnologies throws.
        /// </summary>
        public void SetTriggerTechnologies(int connInt, int technologyPacketPeriod, int technologySamplePeriod)
        {
        }

        public string GetTriggerTechnologies(int connInt)
        {
            throw new NotImplementedException();
        }
        #endregion // IInstrumentBase
    }
}
