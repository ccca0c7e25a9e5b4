namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    using System;
    using System.IO;
    using Keysight.InstrumentServices.Common.Domain;
    using Keysight.InstrumentServices.Common.ScpiService;

    using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
    using Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI;
    using Keysight.Uxm.Platform.Services.Instruments.Model.AWG;
    using Keysight.Uxm.Platform.Services.Instruments.SCPI.Common;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Keysight.Uxm.Platform.Logging;
    using TriggerSource = Keysight.Uxm.Platform.Boards.Interfaces.TrigSource;
    using AwgWorkingMode = Keysight.Uxm.Platform.Services.Instruments.Model.Interface.AwgMode;
    using ConnectorId = Keysight.InstrumentServices.Common.Domain.ConnectorId;

    /// <summary>
    /// AWG subsystem SCPI commands implementation
    /// </summary>
    public class AWGSubSystem : IAWGSubsystem
    {
        /// <summary>
        /// nested AWG model
        /// </summary>
        private readonly AwgModel model;

        /// <summary>
        /// the logger
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("AWG");

        /// <summary>
        /// The signal to load on a given channel index.
        /// This saving of the file is here to preserve backward compatibility and
        /// to support called applications which call LOAD and LOAD? on the same process.
        /// </summary>
        private Dictionary<int, string> signalToLoad;

        /// <summary>
        /// Initializes a new instance of the <see cref="AWGSubSystem" /> class.
        /// </summary>
        /// <param name="model">The AWG model.</param>
        /// <exception cref="ArgumentNullException">model</exception>
        public AWGSubSystem(AwgModel model)
        {
            this.model = model ?? throw new ArgumentNullException(nameof(model));
            this.signalToLoad = new Dictionary<int, string>();
        }

        /// <summary>
        /// Defines the SCPI mnemonic for the output state command
        /// </summary>
        /// <param name="channel">The tx channel.</param>
        /// <param name="state">if set to <c>false</c> then disable.</param>
        [ScpiNodeMapping("OUTPut:AWG{0}:STATe {1}")]
        public void StateCmd(int channel, bool state)
        {
            this.model.GetTxChannel<AwgChannel>(channel).Enabled = state;
        }

        /// <summary>
        /// Defines the SCPI mnemonic for the output state query
        /// </summary>
        /// <param name="channel">The tx channel.</param>
        /// <returns>
        /// true if enabled false otherwise.
        /// </returns>
        [ScpiNodeMapping("OUTPut:AWG{0}:STATe?")]
        public bool StateQuery(int channel)
        {
            return this.model.GetTxChannel<AwgChannel>(channel).Enabled;
        }

        /// <summary>
        /// Defines the SCPI mnemonic for the SOURce all command
        /// </summary>
        /// <param name="channel">The tx channel.</param>
        /// <param name="freqOffset">The frequency offset.</param>
        [ScpiNodeMapping("SOURce:AWG{0}:FREQuency {1}")]
        public void FreqOffsetCmd(int channel, double freqOffset)
        {
            this.model.GetTxChannel<AwgChannel>(channel).FrequencyOffset = freqOffset;
        }

        /// <summary>
        /// Defines the SCPI mnemonic for the SOURce all query
        /// </summary>
        /// <param name="channel">The tx channel.</param>
        /// <returns>
        /// The frequency offset.
        /// </returns>
        [ScpiNodeMapping("SOURce:AWG{0}:FREQuency?")]
        public double FreqOffsetQuery(int channel)
        {
            return this.model.GetTxChannel<AwgChannel>(channel).FrequencyOffset;
        }

        /// <summary>
        /// Load playback  signal
        /// </summary>
        /// <param name="channel">The tx channel.</param>
        /// <param name="filename">The filename of the signal containing the waveform to play.</param>
        [ScpiNodeMapping("SOURce:AWG{0}:LOAD {1}")]
        public void LoadCmd(int channel, string filename)
        {
            SCPIUtils.ValidateIndexArgument(channel, 8);

            if (!File.Exists(filename))
            {
                throw new FileNotFoundException($@"File {filename} containing the samples could not be found.", filename);
            }

            var outstream = new MemoryStream();
            using (var fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                fileStream.CopyTo(outstream);
            }

            this.signalToLoad[channel] = filename;
            this.model.GetTxChannel<AwgChannel>(channel).LoadSignal(outstream);
        }

        /// <summary>
        /// Defines the SCPI mnemonic for the source load query
        /// </summary>
        /// <param name="channel">The tx channel.</param>
        /// <returns>
        /// file path
        /// </returns>
        [ScpiNodeMapping("SOURce:AWG{0}:LOAD?")]
        public string LoadQuery(int channel)
        {
            SCPIUtils.ValidateIndexArgument(channel, 8);

            string sigToLoad;
            if (!this.signalToLoad.TryGetValue(channel, out sigToLoad))
            {
                sigToLoad = string.Empty;
            }

            return sigToLoad;
        }

        /// <summary>
        /// Defines the SCPI mnemonic for the output mapping command
        /// </summary>
        /// <param name="channel">The tx channel.</param>
        /// <param name="connector">The connector.</param>
        [ScpiNodeMapping("OUTPut:AWG{0}:MAPping {1}")]
        public void MappingCmd(int channel, int connector)
        {
            this.model.GetTxChannel<AwgChannel>(channel).Connector = (ConnectorId)connector;
        }

        /// <summary>
        /// Defines the SCPI mnemonic for the output mapping query
        /// </summary>
        /// <param name="channel">The tx channel.</param>
        /// <returns>
        /// The connector ID.
        /// </returns>
        [ScpiNodeMapping("OUTPut:AWG{0}:MAPping?")]
        public int MappingQuery(int channel)
        {
            return (int)this.model.GetTxChannel<AwgChannel>(channel).Connector;
        }

        /// <summary>
        /// Defines the SCPI mnemonic for the source PlayMode command
        /// </summary>
        /// <param name="channel">The tx channel.</param>
        /// <param name="playMode">The play mode.</param>
        [ScpiNodeMapping("SOURce:AWG{0}:PlayMode {1}")]
        public void PlayModeCmd(int channel, PlayMode playMode)
        {
            this.model.GetTxChannel<AwgChannel>(channel).PlayMode = playMode;
        }

        /// <summary>
        /// Defines the SCPI mnemonic for the source PlayMode query
        /// </summary>
        /// <param name="channel">The tx channel.</param>
        /// <returns>
        /// The play mode.
        /// </returns>
        [ScpiNodeMapping("SOURce:AWG{0}:PlayMode?")]
        public PlayMode PlayModeQuery(int channel)
        {
            return this.model.GetTxChannel<AwgChannel>(channel).PlayMode;
        }

        /// <summary>
        /// Defines the SCPI mnemonic for the source power actual query
        /// </summary>
        /// <param name="channel">The tx channel.</param>
        /// <returns>
        /// The power.
        /// </returns>
        [ScpiNodeMapping("SOURce:AWG{0}:POWer:Actual?")]
        public double PowerActualQuery(int channel)
        {
            return this.model.GetTxChannel<AwgChannel>(channel).Power;
        }

        /// <summary>
        /// Defines the SCPI mnemonic for the source power command
        /// </summary>
        /// <param name="channel">The tx channel.</param>
        /// <param name="power">The power.</param>
        [ScpiNodeMapping("SOURce:AWG{0}:POWer {1}")]
        public void PowerCmd(int channel, double power)
        {
            this.model.GetTxChannel<AwgChannel>(channel).Power = power;
        }

        /// <summary>
        /// Defines the SCPI mnemonic for the source power max query
        /// </summary>
        /// <param name="channel">The tx channel.</param>
        /// <returns>
        /// The max power.
        /// </returns>
        [ScpiNodeMapping("SOURce:AWG{0}:POWer:MAX?")]
        public double PowerMaxQuery(int channel)
        {
            return this.model.GetTxChannel<AwgChannel>(channel).MaxPower;
        }

        /// <summary>
        /// Defines the SCPI mnemonic for the source power min query
        /// </summary>
        /// <param name="channel">The tx channel.</param>
        /// <returns>
        /// The min power.
        /// </returns>
        [ScpiNodeMapping("SOURce:AWG{0}:POWer:MIN?")]
        public double PowerMinQuery(int channel)
        {
            return this.model.GetTxChannel<AwgChannel>(channel).MinPower;
        }

        /// <summary>
        /// Defines the SCPI mnemonic for the source power query
        /// </summary>
        /// <param name="channel">The tx channel.</param>
        /// <returns>
        /// The power.
        /// </returns>
        [ScpiNodeMapping("SOURce:AWG{0}:POWer?")]
        public double PowerQuery(int channel)
        {
            return this.model.GetTxChannel<AwgChannel>(channel).Power;
        }

        /// <summary>
        /// Defines the SCPI mnemonic for the source RF frequency command
        /// </summary>
        /// <param name="channel">The tx channel.</param>
        /// <param name="frequency">The frequency.</param>
        [ScpiNodeMapping("SOURce:AWG{0}:RFFrequency {1}")]
        public void RFFRequencyCmd(int channel, double frequency)
        {
            this.model.GetTxChannel<AwgChannel>(channel).Frequency = frequency;
        }

        /// <summary>
        /// Defines the SCPI mnemonic for the source RF frequency query
        /// </summary>
        /// <param name="channel">The tx channel.</param>
        /// <returns>
        /// The frequency.
        /// </returns>
        [ScpiNodeMapping("SOURce:AWG{0}:RFFrequency?")]
        public double RFFRequencyQuery(int channel)
        {
            return this.model.GetTxChannel<AwgChannel>(channel).Frequency;
        }

        /// <summary>
        /// Defines the SCPI mnemonic for the source unload command
        /// </summary>
        /// <param name="channel">The tx channel.</param>
        [ScpiNodeMapping("SOURce:AWG{0}:Unload")]
        public void UnloadCmd(int channel)
        {
            this.model.GetTxChannel<AwgChannel>(channel).UnloadSignal();
        }

        /// <summary>
        /// Resets this instance of the AWG module.
        /// </summary>
        [ScpiNodeMapping("SYST:AWG:RES")]
        public void Reset()
        {
            this.model.Reset();
        }

        /// <summary>
        /// Sets the Packet-Period and/or Sample-Period for the Trigger
        /// when working in ModeTriggeringDelay modes: AWG:PSTage/PMTRansient/PMMT.
        /// This Command is ignored in the other modes: pulsed_chirp and dual_port.
        /// </summary>
        /// <param name="channel">The AWG tx channel.</param>
        /// <param name="packetPeriod">The trigger delay from detection of incoming signal to outgoing signal,
        /// based on packet periods. Expressed as a count value in the range [0 - 2147483647]. If no value is given, the previous value will be used.</param>
        /// <param name="samplePeriod">The trigger delay from detection of outgoing packet to start of outgoing signal output,
        /// expressed as a count of sample periods in the range [0 - 2147483647].
        /// If no value is given, the previous value is retained.</param>
        [ScpiNodeMapping("TRIGger:AWG{0}:TPERiod {1}, {2}")]
        public void TriggerPeriodCmd(int channel, int packetPeriod, int samplePeriod)
        {
            this.model.GetTxChannel<AwgChannel>(channel).SetTechnologyPacketSamplePeriod(packetPeriod, samplePeriod);
        }

        /// <summary>
        /// Returns the the Packet-Period and/or Sample-Period for the Trigger
        /// when working in ModeTriggeringDelay modes: AWG:PSTage/PMTRansient/PMMT.
        /// This Command is ignored in the other modes: pulsed_chirp and dual_port.
        /// </summary>
        /// <param name="channel">The AWG tx channel.</param>
        /// <returns>Returns the trigger delay from detection of incoming signal to outgoing signal,
        /// based on packet periods. Expressed as a count value in the range [0 - 2147483647], Returns the Sample-Period for the Trigger
        /// when working in ModeTriggeringDelay modes: AWG:PSTage/PMTRansient/PMMT.</returns>
        [ScpiNodeMapping("TRIGger:AWG{0}:TPERiod?")]
        public string TriggerPeriodQuery(int channel)
        {
            (int packetPeriod, int samplePeriod) = this.model.GetTxChannel<AwgChannel>(channel).GetTechnologyPacketSamplePeriod();
            return $"{packetPeriod}, {samplePeriod}";
        }

        /// <summary>
        /// Defines the SCPI mnemonic for the  trigger source command
        /// </summary>
        /// <param name="channel">The tx channel.</param>
        /// <param name="mode">The mode.</param>
        [ScpiNodeMapping("TRIGger:AWG{0}:SOURce {1}")]
        public void TriggerSourceCmd(int channel, TriggerSource mode)
        {
            this.model.GetTxChannel<AwgChannel>(channel).TrigerSource = mode;
        }

        /// <summary>
        /// Defines the SCPI mnemonic for the trigger source query
        /// </summary>
        /// <param name="channel">The tx channel.</param>
        /// <returns>
        /// The source.
        /// </returns>
        [ScpiNodeMapping("TRIGger:AWG{0}:SOURce?")]
        public TriggerSource TriggerSourceQuery(int channel)
        {
            return this.model.GetTxChannel<AwgChannel>(channel).TrigerSource;
        }

        /// <summary>
        /// Sets the timer counter.
        /// </summary>
        /// <param name="channel">The AWG transmitter channel identifier.</param>
        /// <param name="counter">The timer counter value.</param>
        /// <param name="type">The type of the timer counter to trigger.</param>
        [ScpiNodeMapping("TRIGger:AWG{0}:TIMer {1}, {2}")]
        public void TriggerTimerCmd(int channel, long counter, TrigTimerCounterType type)
        {
            SCPIUtils.ValidateIndexArgument(channel, 8);

            var timeCounter = new TimeCounter();
            if (type == TrigTimerCounterType.PackSamp)
            {
                var sample = Convert.ToInt64(counter) & 0x00000000FFFFFFFF;
                var packet = (Convert.ToInt64(counter) >> 32);
                timeCounter.Packet = (uint?)packet;
                timeCounter.Sample = (uint?)sample;
            }
            else if (type == TrigTimerCounterType.SampleCounter)
            {
                timeCounter.Sample = (uint)counter;
            }
            else if (type == TrigTimerCounterType.SystemCounter)
            {
                timeCounter.SystemCounter = (ulong)counter;
            }
            else if(type == TrigTimerCounterType.PsPartition)
            {
                var sample = (uint)(Convert.ToInt64(counter) & 0xFFFFFFFF);
                var packet = (ushort)((Convert.ToInt64(counter) >> 32) & 0xFFFF);
                var partitionSize = (ushort)((Convert.ToInt64(counter) >> 48));
                timeCounter.PsPartition = new PsPartition() { PartitionSize = partitionSize, Packet = packet, Sample = sample };
            }
            else
            {
                Logger.Warning($@"Unknown type of Trigger Timer Counter <{type}>");
            }

            // Configure the time counter
            var tx = this.model.GetTxChannel<AwgChannel>(channel);

            tx.Trigger = new TimerTrigger()
            {
                Channel = (ChannelId)channel,
                TimeCounter = timeCounter
            };
        }

        /// <summary>
        /// Gets the configured timer counter to be used on the triggering decisions.
        /// </summary>
        /// <param name="channel">The AWG transmitter channel Identifier.</param>
        /// <returns>a counter value expressed as a string.</returns>
        [ScpiNodeMapping("TRIGger:AWG{0}:TIMer?")]
        public string TriggerTimerQuery(int channel)
        {
            SCPIUtils.ValidateIndexArgument(channel, 8);
            var tx = this.model.GetTxChannel<AwgChannel>(channel);
            TimeCounter timeCounter = (tx.Trigger as TimerTrigger)?.TimeCounter;

            if (timeCounter != null)
            {
                if (timeCounter.Sample != null)
                {
                    if (timeCounter.Packet != null)
                    {
                        var sampleLow = timeCounter.Sample.Value & 0x00000000FFFFFFFF;
                        var temp = ((long)timeCounter.Packet.Value << 32 | sampleLow);
                        return $"{temp}";
                    }
                }

                if (timeCounter.Sample != null)
                {
                    return $"{timeCounter.Sample}";
                }

                if (timeCounter.SystemCounter != null)
                {
                    return $"{timeCounter.SystemCounter}";
                }

                if(timeCounter.PsPartition != null)
                {
                    var sample = (ulong)(timeCounter.PsPartition.Sample & 0xFFFFFFFF);
                    var packet = ((ulong)timeCounter.PsPartition.Packet & 0xFFFF) << 32;
                    var partitionSize = (ulong)timeCounter.PsPartition.PartitionSize << 48;
                    return $"{partitionSize | packet | sample}";
                }
            }

            Logger.Warning($"Error getting Trigger Source for AWG Channel {channel}");
            return string.Empty;
        }

        /// <summary>
        /// Set the working mode to the AWG
        /// Set AWG Working Mode: PSTAGE (Periodic Short Triggered AWG), PMTRANSIENT (Periodic Merged Triggered AWG), PMMT (Periodic Merged Multi Transient)
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="mode">The mode.</param>
        [ScpiNodeMapping("OUTPut:AWG{0}:MODe {1}")]
        public void ModeCmd(int channel, AwgWorkingMode mode)
        {
            Logger.Warning($"Changing working mode to {mode}");
            this.model.GetTxChannel<AwgChannel>(channel).Mode = mode;
        }

        /// <summary>
        /// Get current AWG mode
        /// </summary>
        /// <param name="channel">The tx channel.</param>
        /// <returns>The working mode.</returns>
        [ScpiNodeMapping("OUTPut:AWG{0}:MODe?")]
        public AwgWorkingMode ModeQuery(int channel)
        {
            return this.model.GetTxChannel<AwgChannel>(channel).Mode;
        }
    }
}
