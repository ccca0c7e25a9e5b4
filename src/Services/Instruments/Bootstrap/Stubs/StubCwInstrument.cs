/*
 * Simulates a CW board by keeping each per-channel setting in its own dictionary keyed by channel
 * number. Setters overwrite any earlier value for that channel without a range check. The lookup
 * getters throw ArgumentException for a channel never set. Every settings dictionary is also
 * listed in one shared collection so Reset can clear all of them in a single pass. Connect only
 * raises a flag that Connected reports, and the frequency offset limits are constants rather than
 * stored values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Keysight.Uxm.Platform.Boards.Interfaces;

namespace Keysight.Uxm.Platform.Services.Instruments.Bootstrap.Stubs
{
    class StubCwInstrument : IInstrumentCw2, IInstrumentStatus
    {
        #region IInstrumentCw Members
        public string Address { get; set; }

        /// <summary>
        /// Only Connect changes this flag. Reset leaves it as it is.
        /// </summary>
        bool connected = false;

        public bool Connected
        {
            get { return connected; }
        }

        public uint StatusOperCond
        {
            get { throw new NotImplementedException(); }
        }

        public uint StatusQuesCond
        {
            get { throw new NotImplementedException(); }
        }

        private Dictionary<int, double> frequencyOffset;
        private Dictionary<int, int[]> mapping;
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
        /// Holds the same dictionary instances as the typed fields, seen through the non-generic
        /// IDictionary interface, so Reset can clear them without naming each one. A settings
        /// dictionary added as a field must also be added here to be cleared.
        /// </summary>
        private List<System.Collections.IDictionary> dictionaries;

        public StubCwInstrument(string address)
        {
            this.Address = address;
            this.dictionaries = new List<System.Collections.IDictionary>();
            this.frequencyOffset = new Dictionary<int, double>();
            this.mapping = new Dictionary<int, int[]>();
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

        public void Connect()
        {
            this.connected = true;
        }

        public void Disconnect()
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }
               
        public double GetActualPower(int channel)
        {
            throw new NotImplementedException();
        }

        public int GetAdjustPowerQuestRegCond()
        {
            throw new NotImplementedException();
        }

        public int GetAdjustPowerQuestRegEnable()
        {
            throw new NotImplementedException();
        }

        public int GetAdjustPowerQuestRegEvent()
        {
            throw new NotImplementedException();
        }

        public double GetFrequencyOffset(int channel)
        {
            double value;
            // TryGetValue tells a channel that was never configured apart from one set to 0. Only
            // the unconfigured case throws, naming the channel parameter.
            if (!frequencyOffset.TryGetValue(channel, out value)) throw new ArgumentException("Not configured!", "channel");
            return value;
        }
               
        public string GetIDN()
        {
            throw new NotImplementedException();
        }

        public int GetMapping(int channel)
        {
            int[] value;
            if (!mapping.TryGetValue(channel, out value)) throw new ArgumentException("Not configured!", "channel");
            // Returns only the first connector of the stored array. SetMapping keeps the caller's
            // array itself, so later changes to that array show up here. An empty array makes
            // First throw InvalidOperationException, and a null array makes it throw
            // ArgumentNullException.
            return value.First();
        }

        /// <summary>
        /// The simulated board's frequency offset range: half its 200 MHz band on either side.
        /// </summary>
        private const double OffsetLimit = 100e6;

        public double GetMaxFrequencyOffset(int channel)
        {
            // The same for every channel, configured or not, so unlike the lookup getters this
            // never throws and ignores SetFrequencyOffset.
            return OffsetLimit;
        }

        public double GetMaxPower(int channel)
        {
            throw new NotImplementedException();
        }

        public double GetMinFrequencyOffset(int channel)
        {
            // Mirrors GetMaxFrequencyOffset, giving -100e6 for any channel.
            return -OffsetLimit;
        }

        public double GetMinPower(int channel)
        {
            throw new NotImplementedException();
        }

        public double GetPower(int channel)
        {
            double value;
            if (!power.TryGetValue(channel, out value)) throw new ArgumentException("Not configured!", "channel");
            return value;
        }

        public double GetRfFrequency(int channel)
        {
            double value;
            if (!rfFrequency.TryGetValue(channel, out value)) throw new ArgumentException("Not configured!", "channel");
            return value;
        }

        public bool GetState(int channel)
        {
            bool value;
            if (!state.TryGetValue(channel, out value)) throw new ArgumentException("Not configured!", "channel");
            return value;
        }

        public event EventHandler<int> PowerAdjusted;
               
        public event EventHandler BoardDisconnected;
              
        public void Reset()
        {
            // Clears the settings of all channels, so the lookup getters throw again until each
            // value is set anew. Connected is unchanged and no event is raised.
            foreach (var dict in dictionaries)
            {
                dict.Clear();
            }
        }

        public void SetAdjustPowerQuestRegEnable(int mask)
        {
            throw new NotImplementedException();
        }

        public void SetFrequencyOffset(int channel, double freq)
        {
            // A value outside the range that the min and max getters report is still stored and
            // returned.
            frequencyOffset[channel] = freq;
        }

        public void SetMapping(int channel, int[] antennaConnector)
        {
            // The array reference is kept as passed, not copied.
            mapping[channel] = antennaConnector;
        }

        /// <summary>
        /// Setting a channel twice keeps only the last value; no range is checked. The board
        /// reports the channel whose output power it adjusted.
        /// </summary>
        public void SetPower(int channel, double power)
        {
            this.power[channel] = power;
            // Raised after the new value is stored, so a handler that calls GetPower for this
            // channel already sees it. With no subscriber, the null-conditional call does nothing.
            PowerAdjusted?.Invoke(this, channel);
        }

        public void SetRfFrequency(int channel, double RfFrequency)
        {
            this.rfFrequency[channel] = RfFrequency;
        }

        public void SetState(int channel, bool b)
        {
            this.state[channel] = b;
        }
        #endregion
    }
}
