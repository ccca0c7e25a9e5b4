/*
 * Simulates a noise generator board in memory, so the IInstrumentGng2 contract can be served
 * without hardware. Each per-channel setting lives in its own dictionary keyed by channel ID.
 * Setters write through the indexer, so a repeated call replaces the earlier value, and getters
 * read back what was set. Getters either throw ArgumentException for a channel never set or fall
 * back to a fixed default. Reset clears every dictionary listed in dictionaries but leaves the
 * covariance matrix, the connected flag and Address as they are, and the status registers and two
 * question-register reads throw NotSupportedException.
 */
using Keysight.Uxm.Platform.Boards.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Numerics;

namespace Keysight.Uxm.Platform.Services.Instruments.Bootstrap.Stubs
{
    internal class StubGngInstrument : IInstrumentGng2
    {
        /// <summary>
        /// Only Connect and Disconnect change this flag, and no other member reads it, so every
        /// call behaves the same whether connected or not.
        /// </summary>
        bool                                      connected;
        /// <summary>
        /// Returned as it stands by GetAdjustPowerQuestRegEvent.
        /// </summary>
        int                                       AdjustPowerQuestRegEvent;
        /// <summary>
        /// Holds the caller's array reference itself. It stays null until SetCovarianceMatrix runs,
        /// and Reset does not clear it.
        /// </summary>
        Complex[,]                                covariance;
        Dictionary<int, double>                   rfPsd;
        Dictionary<int, double>                   currentBandwidth;
        Dictionary<int, double>                   frequencyOffset;
        Dictionary<int, GngType>                  channelType;
        Dictionary<int, int>                      mapping;
        Dictionary<int, double>                   maxBandwidth;
        Dictionary<int, double>                   minBandwidth;
        Dictionary<int, double>                   maxFrequencyOffset;
        Dictionary<int, double>                   minFrequencyOffset;
        Dictionary<int, double>                   maxRfPsd;
        Dictionary<int, double>                   minRfPsd;
        Dictionary<int, int>                      pNoiseCDelay;
        Dictionary<int, long>                     pNoiseSystemTime;
        Dictionary<int, int>                      restartPeriod;
        Dictionary<int, double>                   rfFrequency;
        Dictionary<int, bool>                     state;
        /// <summary>
        /// period backs SetTPeriod and GetTPeriod, and pNoiseTechnologyTimer backs the PNoise timer
        /// pair. The two are independent, so setting one leaves the other unchanged.
        /// </summary>
        Dictionary<int, Period>                   period;
        Dictionary<int, Period>                   pNoiseTechnologyTimer;
        /// <summary>
        /// Reset clears exactly the dictionaries registered here. A dictionary added to the class
        /// but not to this list keeps its values across Reset.
        /// </summary>
        List<IDictionary>                         dictionaries;

        /// <summary>
        /// Creates every dictionary empty, so each channel starts unconfigured and the throwing
        /// getters fail until their setter has run.
        /// </summary>
        public StubGngInstrument(string address)
        {
            this.Address = address;
            this.dictionaries = new List<IDictionary>();
            this.rfPsd = new Dictionary<int, double>();
            this.currentBandwidth = new Dictionary<int, double>();
            this.frequencyOffset = new Dictionary<int, double>();
            this.channelType = new Dictionary<int, GngType>();
            this.mapping = new Dictionary<int, int>();
            this.maxBandwidth = new Dictionary<int, double>();
            this.minBandwidth = new Dictionary<int, double>();
            this.maxFrequencyOffset = new Dictionary<int, double>();
            this.minFrequencyOffset = new Dictionary<int, double>();
            this.maxRfPsd = new Dictionary<int, double>();
            this.minRfPsd = new Dictionary<int, double>();
            this.pNoiseCDelay = new Dictionary<int, int>();
            this.pNoiseSystemTime = new Dictionary<int, long>();
            this.restartPeriod = new Dictionary<int, int>();
            this.rfFrequency = new Dictionary<int, double>();
            this.state = new Dictionary<int, bool>();
            this.period = new Dictionary<int, Period>();
            this.pNoiseTechnologyTimer = new Dictionary<int, Period>();

            // Registration order does not matter, because Reset clears each entry on its own.
            this.dictionaries.Add(rfPsd);
            this.dictionaries.Add(currentBandwidth);
            this.dictionaries.Add(frequencyOffset);
            this.dictionaries.Add(channelType);
            this.dictionaries.Add(mapping);
            this.dictionaries.Add(maxBandwidth);
            this.dictionaries.Add(minBandwidth);
            this.dictionaries.Add(maxFrequencyOffset);
            this.dictionaries.Add(minFrequencyOffset);
            this.dictionaries.Add(maxRfPsd);
            this.dictionaries.Add(minRfPsd);
            this.dictionaries.Add(pNoiseCDelay);
            this.dictionaries.Add(pNoiseSystemTime);
            this.dictionaries.Add(restartPeriod);
            this.dictionaries.Add(rfFrequency);
            this.dictionaries.Add(state);
            this.dictionaries.Add(period);
            this.dictionaries.Add(pNoiseTechnologyTimer);
        }

        public string Address
        {
            get; set;
        }

        public bool Connected
        {
            get { return connected; }
        }

        public uint StatusOperCond
        {
            // Both status condition registers throw NotSupportedException on any read.
            get { throw new NotSupportedException(); }
        }

        public uint StatusQuesCond
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Raised by SetRfPsd, as the board reports a power adjustment.
        /// </summary>
        public event EventHandler<int> PowerAdjusted;
        public event EventHandler BoardDisconnected;

        public void Connect()
        {
            this.connected = true;
        }

        public void Disconnect()
        {
            this.connected = false;
        }

        public double GetActualRfPsd(int channel)
        {
            double value;
            // Reads the same rfPsd entry as GetRfPsd, so configured and actual PSD always agree.
            // For example, after SetRfPsd(3, -80) both return -80, and for a channel never set
            // both throw ArgumentException naming channel.
            if (!rfPsd.TryGetValue(channel, out value))
                throw new ArgumentException("Not configured!", "channel");
            return value;
        }

        public int GetAdjustPowerQuestRegCond()
        {
            throw new NotSupportedException();
        }

        public int GetAdjustPowerQuestRegEnable()
        {
            throw new NotSupportedException();
        }

        public int GetAdjustPowerQuestRegEvent()
        {
            // Returns the stored field, while the Cond and Enable reads throw.
            return AdjustPowerQuestRegEvent;
        }

        public Complex[,] GetCovarianceMatrix()
        {
            // Returns the same array passed to SetCovarianceMatrix, or null if none was set.
            return covariance;
        }

        public double GetCurrentBandwidth(int channel)
        {
            double value;
            if (!currentBandwidth.TryGetValue(channel, out value))
                throw new ArgumentException("Not configured!", "channel");
            return value;
        }

        public double GetFrequencyOffset(int channel)
        {
            double value;
            if (!frequencyOffset.TryGetValue(channel, out value))
                throw new ArgumentException("Not configured!", "channel");
            return value;
        }

        public GngType GetGngChannelType(int channel)
        {
            GngType type;
            if (!channelType.TryGetValue(channel, out type))
                throw new ArgumentException("Not configured!", "channel");
            return type;
        }

        public string GetIDN()
        {
            // Fixed identification string that does not depend on Address.
            return "GNG Stub";
        }

        public int GetMapping(int channel)
        {
            int value;
            if (!mapping.TryGetValue(channel, out value))
                throw new ArgumentException("Not configured!", "channel");
            return value;
        }

        /// <summary>
        /// Nothing in this class writes the max/min limit dictionaries, so the bandwidth (MHz) and
        /// frequency offset (Hz) getters give the simulated board's own limits.
        /// </summary>
        public double GetMaxBandwidth(int channel)
        {
            double value;
            if (!maxBandwidth.TryGetValue(channel, out value))
                return 400;
            return value;
        }

        public double GetMaxFrequencyOffset(int channel)
        {
            double value;
            if (!maxFrequencyOffset.TryGetValue(channel, out value))
                return 100e6;
            return value;
        }

        public double GetMaxRfPsd(int channel)
        {
            double value;
            // The PSD limits have no default, unlike the bandwidth and offset limits, and throw
            // ArgumentException for a channel without an entry.
            if (!maxRfPsd.TryGetValue(channel, out value))
                throw new ArgumentException("Not configured!", "channel");
            return value;
        }

        public double GetMinBandwidth(int channel)
        {
            double value;
            if (!minBandwidth.TryGetValue(channel, out value))
                return 1.08;
            return value;
        }

        public double GetMinFrequencyOffset(int channel)
        {
            double value;
            if (!minFrequencyOffset.TryGetValue(channel, out value))
                return -100e6;
            return value;
        }

        public double GetMinRfPsd(int channel)
        {
            double value;
            if (!minRfPsd.TryGetValue(channel, out value))
                throw new ArgumentException("Not configured!", "channel");
            return value;
        }

        public int GetPNoiseCDelay(int channel)
        {
            int value;
            if (!pNoiseCDelay.TryGetValue(channel, out value))
                throw new ArgumentException("Not configured!", "channel");
            return value;
        }

        public long GetPNoiseSystemTime(int channel)
        {
            long value;
            if (!pNoiseSystemTime.TryGetValue(channel, out value))
                throw new ArgumentException("Not configured!", "channel");
            return value;
        }

        public void GetPNoiseTechnologyTimer(int channel, out int packet, out int sample)
        {
            Period value;
            // Throws unless SetPNoiseTechnologyTimer ran for this channel. LoadPNoiseTextFile
            // creates no entry.
            if (!this.pNoiseTechnologyTimer.TryGetValue(channel, out value))
                throw new ArgumentException("Not configured!", "channel");
            packet = value.packet;
            sample = value.sample;
        }

        public int GetRestartPeriod(int channel)
        {
            int value;
            if (!restartPeriod.TryGetValue(channel, out value))
                throw new ArgumentException("Not configured!", "channel");
            return value;
        }

        public double GetRfFrequency(int channel)
        {
            double value;
            // An unset RF frequency reads as NaN rather than throwing, so callers must test it
            // with double.IsNaN, because comparing NaN with == is always false.
            if (!rfFrequency.TryGetValue(channel, out value))
                return double.NaN;
            return value;
        }

        public double GetRfPsd(int channel)
        {
            double value;
            if (!rfPsd.TryGetValue(channel, out value))
                throw new ArgumentException("Not configured!", "channel");
            return value;
        }

        public bool GetState(int channel)
        {
            bool value;
            // A channel never switched reads as off (false) instead of throwing.
            if (!state.TryGetValue(channel, out value))
                return false;
            return value;
        }

        public void GetTPeriod(int channel, out int packetPeriod, out int samplePeriod)
        {
            Period value;
            // Reads the packet timer trigger stored by SetTPeriod. For example, SetTPeriod(2, 10,
            // 500) yields packetPeriod 10 and samplePeriod 500.
            if (!this.period.TryGetValue(channel, out value))
                throw new ArgumentException("Not configured!", "channel");
            packetPeriod = value.packet;
            samplePeriod = value.sample;
        }

        /// <summary>
        /// Accepts any channel and URI and stores nothing, so no getter reflects the load.
        /// </summary>
        public void LoadPNoiseTextFile(int channel, string uri)
        {
        }

        public void Reset()
        {
            // The non-generic IDictionary lets one loop clear dictionaries that hold different
            // value types.
            foreach (var d in this.dictionaries)
                d.Clear();
        }

        /// <summary>
        /// Ignores the mask, so GetAdjustPowerQuestRegEnable still throws afterwards.
        /// </summary>
        public void SetAdjustPowerQuestRegEnable(int mask)
        {
        }

        public void SetBandwidth(int channel, double bandwidth)
        {
            // The indexer adds or replaces, so only the last value per channel is kept. No range
            // check against GetMinBandwidth or GetMaxBandwidth is made.
            currentBandwidth[channel] = bandwidth;
        }

        public void SetCovarianceMatrix(Complex[,] correlation)
        {
            // Stores the reference, so later edits the caller makes to the same array show up in
            // GetCovarianceMatrix.
            this.covariance = correlation;
        }

        public void SetFrequencyOffset(int channel, double freq)
        {
            frequencyOffset[channel] = freq;
        }

        public void SetGngChannelType(int channel, GngType type)
        {
            channelType[channel] = type;
        }

        public void SetMapping(int channel, int antennaConnector)
        {
            mapping[channel] = antennaConnector;
        }

        public void SetPNoiseCDelay(int channel, int cDelay)
        {
            pNoiseCDelay[channel] = cDelay;
        }

        public void SetPNoiseRestartPeriod(int channel, int restartPeriod)
        {
            // The this. prefix is needed because the parameter has the same name as the field.
            this.restartPeriod[channel] = restartPeriod;
        }

        public void SetPNoiseSystemCounter(int channel, long systemTime)
        {
            pNoiseSystemTime[channel] = systemTime;
        }

        public void SetPNoiseTechnologyTimer(int channel, int packet, int sample)
        {
            // Packet and sample are stored without range checks.
            pNoiseTechnologyTimer[channel] = new Period(packet, sample);
        }

        public void SetRfFrequency(int channel, double rfFrequency)
        {
            this.rfFrequency[channel] = rfFrequency;
        }

        public void SetRfPsd(int channel, double PsdDbm)
        {
            // The value is stored before the event is raised, so a handler that calls GetRfPsd or
            // GetActualRfPsd already sees the new PSD.
            rfPsd[channel] = PsdDbm;
            // The board reports the channel whose output power it adjusted.
            PowerAdjusted?.Invoke(this, channel);
        }

        public void SetState(int channel, bool b)
        {
            state[channel] = b;
        }

        public void SetTPeriod(int channel, int packet, int sample)
        {
            period[channel] = new Period(packet, sample);
        }

        /// <summary>
        /// Has nothing to release, because all state is managed memory.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Mutable holder for a packet and sample pair. Only the two timer setters create
        /// instances, and each call makes a new one.
        /// </summary>
        private class Period
        {
            public int packet, sample;
            public Period(int packet, int sample)
            {
                this.packet = packet;
                this.sample = sample;
            }
        }
    }
}
