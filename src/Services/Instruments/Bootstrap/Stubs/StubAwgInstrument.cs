/*
 * Implements IInstrumentAWG2 in memory, keeping each channel setting in its own dictionary keyed
 * by channel number, so a Set call stores a value that the matching Get call later returns. Most
 * getters throw ArgumentException for a channel that was never set, while GetState,
 * GetTriggerSource and GetTriggerTimer fall back to a default. Reset clears every dictionary
 * through the shared dictionaries list, but leaves the connection flag and Address as they are.
 * Status, power-limit and power-register members throw NotSupportedException, and PowerAdjusted is
 * raised only from SetPower.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Keysight.Uxm.Platform.Boards.Interfaces;

namespace Keysight.Uxm.Platform.Services.Instruments.Bootstrap.Stubs
{
    internal class StubAwgInstrument : IInstrumentAWG2
    {
        bool connected;

        /// <summary>
        /// Each dictionary below holds one setting per channel number. A new one must also be
        /// registered in dictionaries in the constructor, or Reset will not clear it.
        /// </summary>
        Dictionary<int, double> frequencyOffset;
        Dictionary<int, int> mapping;
        Dictionary<int, double> backoff;
        Dictionary<int, double> maxFrequencyOffset;
        Dictionary<int, double> minFrequencyOffset;
        Dictionary<int, double> rfFrequency;
        Dictionary<int, bool> state;
        Dictionary<int, double> power;
        Dictionary<int, AwgPlayMode> playMode;
        Dictionary<int, AwgStreamMode> awgMode;
        Dictionary<int, TrigSource> triggerSource;
        Dictionary<int, string> signalLoaded;
        Dictionary<int, Period> period;
        /// <summary>
        /// Trigger timer counters as the board answers them: the packed value and its kind (PSAM,
        /// SAMP, PSP), or a system counter alone.
        /// </summary>
        Dictionary<int, string[]> counter;
        Dictionary<int, AwgSamplingFrequency> sampling;


        /// <summary>
        /// Packet and sample period pair. SetTechnologyPeriod stores it, and GetTechnologyPeriod
        /// splits it back into two out values.
        /// </summary>
        private class Period
        {
            public int packet;
            public int sample;

            public Period(int packet, int sample)
            {
                this.packet = packet;
                this.sample = sample;
            }
        }


        /// <summary>
        /// Every channel dictionary, seen through the non-generic IDictionary so that Reset can
        /// clear all of them in one loop whatever their value types.
        /// </summary>
        List<IDictionary> dictionaries;

        /// <summary>
        /// Starts disconnected with every setting empty, so each throwing getter throws until its
        /// setter has been called for that channel.
        /// </summary>
        public StubAwgInstrument(string address)
        {
            Address = address;

            dictionaries = new List<IDictionary>();

            frequencyOffset = new Dictionary<int, double>();
            mapping = new Dictionary<int, int>();
            maxFrequencyOffset = new Dictionary<int, double>();
            minFrequencyOffset = new Dictionary<int, double>();
            rfFrequency = new Dictionary<int, double>();
            state = new Dictionary<int, bool>();
            backoff = new Dictionary<int, double>();
            power = new Dictionary<int, double>();
            playMode = new Dictionary<int, AwgPlayMode>();
            awgMode = new Dictionary<int, AwgStreamMode>();
            triggerSource = new Dictionary<int, TrigSource>();
            signalLoaded = new Dictionary<int, string>();
            period = new Dictionary<int, Period>();
            counter= new Dictionary<int, string[]>();
            sampling = new Dictionary<int, AwgSamplingFrequency>();

            // Registration order has no effect. What matters is that all fifteen dictionaries
            // declared above are listed.
            dictionaries.Add(frequencyOffset);
            dictionaries.Add(mapping);
            dictionaries.Add(maxFrequencyOffset);
            dictionaries.Add(minFrequencyOffset);
            dictionaries.Add(rfFrequency);
            dictionaries.Add(state);
            dictionaries.Add(backoff);
            dictionaries.Add(playMode);
            dictionaries.Add(awgMode);
            dictionaries.Add(power);
            dictionaries.Add(triggerSource);
            dictionaries.Add(signalLoaded);
            dictionaries.Add(period);
            dictionaries.Add(counter);
            dictionaries.Add(sampling);
        }

        public string Address { get; set; }
        /// <summary>
        /// Status registers are not simulated, so reading either property throws.
        /// </summary>
        public uint StatusOperCond
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public uint StatusQuesCond
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// PowerAdjusted is raised by SetPower. BoardDisconnected is never raised by this class.
        /// </summary>
        public event EventHandler<int> PowerAdjusted;
        public event EventHandler BoardDisconnected;

        public bool Connected
        {
            get
            {
                return connected;
            }
        }

        /// <summary>
        /// Only flips the flag. No getter or setter checks it, so settings can be read and written
        /// while disconnected.
        /// </summary>
        public void Connect()
        {
            connected = true;
        }

        public void Disconnect()
        {
            connected = false;
        }

        public void Dispose()
        {
            
        }

        public double GetActualPower(int channel)
        {
            throw new NotSupportedException();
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
            throw new NotSupportedException();
        }

        /// <summary>
        /// The getters below share one pattern: TryGetValue on that setting's dictionary, and an
        /// ArgumentException naming the parameter when nothing is stored. For example,
        /// GetBackoff(2) throws if SetBackoff(2, ...) was never called.
        /// </summary>
        public double GetBackoff(int channel)
        {
            double backoff;
            if (!this.backoff.TryGetValue(channel, out backoff))
            {
                throw new ArgumentException("Not configured!", "channel");
            }
            return backoff;
        }

        public double GetFrequencyOffset(int channel)
        {
            double frequencyOffset;
            if (!this.frequencyOffset.TryGetValue(channel, out frequencyOffset))
            {
                throw new ArgumentException("Not configured!", "channel");
            }
            return frequencyOffset;
        }

        /// <summary>
        /// Built from Address. An Address of "slot1" gives "AWG slot1 Stub".
        /// </summary>
        public string GetIDN()
        {
            return "AWG " + Address + " Stub";
        }

        public int GetMapping(int channel)
        {
            int connector;
            if (!mapping.TryGetValue(channel, out connector))
            {
                throw new ArgumentException("Not configured!", "channel");
            }
            return connector;
        }

        public double GetMaxPower(int channel)
        {
            throw new NotSupportedException();
        }

        public double GetMinPower(int channel)
        {
            throw new NotSupportedException();
        }

        public AwgPlayMode GetPlayMode(int channel)
        {
            AwgPlayMode playMode;
            if (!this.playMode.TryGetValue(channel, out playMode))
            {
                throw new ArgumentException("Not configured!", "channel");
            }
            return playMode;
        }

        public AwgStreamMode GetMode(int channel)
        {
            AwgStreamMode mode;
            if (!awgMode.TryGetValue(channel, out mode))
            {
                throw new ArgumentException("Not configured!", "channel");
            }
            return mode;
        }

        public double GetPower(int channel)
        {
            double power;
            if (!this.power.TryGetValue(channel, out power))
            {
                throw new ArgumentException("Not configured!", "channel");
            }
            return power;
        }

        public double GetRfFrequency(int channel)
        {
            double frequency;
            if (!this.rfFrequency.TryGetValue(channel, out frequency))
            {
                throw new ArgumentException("Not configured!", "channel");
            }
            return frequency;
        }

        public AwgSamplingFrequency GetSampleFrequency(int channel)
        {
            AwgSamplingFrequency frequency;
            if (!sampling.TryGetValue(channel, out frequency))
            {
                throw new ArgumentException("Not configured!", "channel");
            }
            return frequency;
        }

        public string GetSignalLoadedFile(int channel)
        {
            string signalFile;
            if (!signalLoaded.TryGetValue(channel, out signalFile))
            {
                throw new ArgumentException("Not configured!", "channel");
            }
            return signalFile;
        }

        /// <summary>
        /// Unlike most getters, a channel that was never set reads false instead of throwing, so an
        /// unconfigured channel looks switched off.
        /// </summary>
        public bool GetState(int channel)
        {
            bool state;
            if (!this.state.TryGetValue(channel, out state))
            {
                state = false;
            }
            return state;
        }

        public void GetTechnologyPeriod(int channel, out int packetPeriod, out int samplePeriod)
        {
            Period period;
            if (!this.period.TryGetValue(channel, out period))
            {
                throw new ArgumentException("Not configured!", "channel");
            }
            packetPeriod = period.packet;
            samplePeriod = period.sample;
        }

        /// <summary>
        /// A channel whose source was never set, or was cleared by Reset, reads OUTP, as the board
        /// answers "0" after reset.
        /// </summary>
        public TrigSource GetTriggerSource(int channel)
        {
            TrigSource triggerSource;
            // The bool result is ignored: on a miss the out value is default(TrigSource).
            this.triggerSource.TryGetValue(channel, out triggerSource);
            return triggerSource;
        }

        /// <summary>
        /// A channel whose counters were never set, or were cleared by Reset, reads system counter
        /// 0, as the board answers "0" after reset.
        /// </summary>
        public string[] GetTriggerTimer(int channel)
        {
            string[] timer;
            if (!counter.TryGetValue(channel, out timer))
            {
                // A new single-element array is built on every miss, so callers never share it.
                timer = new[] { "0" };
            }
            // On a hit the stored array itself is returned, so changing its elements changes what
            // later calls see.
            return timer;
        }

        /// <summary>
        /// True while a signal loaded by LoadSignal has not been unloaded.
        /// </summary>
        public bool isSignalLoaded(int channel)
        {
            if (this.signalLoaded.ContainsKey(channel))
                return true;

            return false;
        }

        /// <summary>
        /// Overwrites any earlier file for the channel. Both isSignalLoaded and GetSignalLoadedFile
        /// read this entry.
        /// </summary>
        public void LoadSignal(int channel, string fileUri)
        {
            signalLoaded[channel] = fileUri;
        }

        /// <summary>
        /// Clearing every registered dictionary also unloads all signals and restores the fallbacks
        /// of GetState, GetTriggerSource and GetTriggerTimer.
        /// </summary>
        public void Reset()
        {
            foreach (var dico in dictionaries)
            {
                dico.Clear();
            }
        }

        public void SetAdjustPowerQuestRegEnable(int mask)
        {
            throw new NotSupportedException();
        }

        public void SetBackoff(int channel, double backoff)
        {
            this.backoff[channel] = backoff;
        }

        public void SetFrequencyOffset(int channel, double frequency)
        {
            this.frequencyOffset[channel] = frequency;
        }

        /// <summary>
        /// Only the first connector is kept, so {3, 4} reads back as 3 from GetMapping. An empty
        /// array throws IndexOutOfRangeException.
        /// </summary>
        public void SetMapping(int channel, int[] connector)
        {
            this.mapping[channel] = connector[0];
        }

        public void SetPlayMode(int channel, AwgPlayMode mode)
        {
            this.playMode[channel] = mode;
        }

        public void SetMode(int channel, AwgStreamMode mode)
        {
            this.awgMode[channel] = mode;
        }
        
        /// <summary>
        /// The board reports the channel whose output power it adjusted.
        /// </summary>
        public void SetPower(int channel, double power)
        {
            // The value is stored before the event fires, so a handler calling GetPower(channel)
            // reads the new power.
            this.power[channel] = power;
            PowerAdjusted?.Invoke(this, channel);
        }

        public void SetRfFrequency(int channel, double rfFrequency)
        {
            this.rfFrequency[channel] = rfFrequency;
        }

        public void SetSampleFrequency(int channel, AwgSamplingFrequency fs)
        {
            sampling[channel] = fs;
        }

        public void SetState(int channel, bool state)
        {
            this.state[channel] = state;
        }

        public void SetTechnologyPeriod(int channel, int packetPeriod, int samplePeriod)
        {
            period[channel] = new Period(packetPeriod, samplePeriod);
        }

        /// <summary>
        /// Packed as the board packs it: partition size from bit 48, packet from bit 32, sample in
        /// the low 32 bits.
        /// </summary>
        public void SetTriggerPsPartitionCounters(int channel, uint partitionSize, uint packet, uint sample)
        {
            // Example: partitionSize 1, packet 2 and sample 3 give 281474976710656 + 8589934592 +
            // 3, stored as "281483566645251" with kind "PSP". All four trigger-counter setters
            // write the same entry, so the last one called wins.
            counter[channel] = new[] { ((long)partitionSize << 48 | (long)packet << 32 | sample).ToString(), "PSP" };
        }

        public void SetTriggerSampleCounters(int channel, uint sampleCounter)
        {
            // Stored unpacked. For example, 500 becomes {"500", "SAMP"}.
            counter[channel] = new[] { sampleCounter.ToString(), "SAMP" };
        }

        /// <summary>
        /// Packed as the board packs it: packet in the upper 32 bits, sample in the lower 32.
        /// </summary>
        public void SetTriggerSamplePacketCounters(int channel, uint sampleCounter, uint packetCounter)
        {
            // Example: sample 5 and packet 1 give 4294967296 + 5, stored as "4294967301" with kind
            // "PSAM".
            counter[channel] = new[] { ((long)packetCounter << 32 | sampleCounter).ToString(), "PSAM" };
        }

        public void SetTriggerSource(int channel, TrigSource trigSource)
        {
            this.triggerSource[channel] = trigSource;
        }

        public void SetTriggerSystemCounter(int channel, ulong systemCounter)
        {
            // No kind element is added, so the array has length one, for example {"123"}. This is
            // the same shape as the fallback in GetTriggerTimer.
            counter[channel] = new[] { systemCounter.ToString() };
        }

        /// <summary>
        /// Does nothing for a channel with no loaded signal. Afterwards GetSignalLoadedFile throws
        /// for that channel and isSignalLoaded returns false.
        /// </summary>
        public void UnloadSignal(int channel)
        {
            signalLoaded.Remove(channel);
        }
    }
}
