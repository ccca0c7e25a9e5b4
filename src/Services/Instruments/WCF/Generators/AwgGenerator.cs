/*
 * Drives an arbitrary waveform generator board for one unit by turning channel-level requests into
 * calls on an IInstrumentAWG2 instance. Every public channel number goes through
 * Utils.GetUXMCompensatedIndex with a group size of 8 before it reaches the instrument, and values
 * read back are shifted by UnitId * 8. Changes to play mode, stream mode and sample frequency
 * switch the channel output off around the write and back on afterwards. Trigger requests become
 * either output or timer triggers; timer triggers also write a time counter that is decoded from,
 * and encoded into, packed 64-bit values.
 */
using System;
using System.Diagnostics;
using System.IO;
using Keysight.HiSlip.Client.Exceptions;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Boards.Interfaces;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals;
using AwgMode = Keysight.Uxm.Platform.Services.Instruments.Model.Interface.AwgMode;
using ConnectorId = Keysight.InstrumentServices.Common.Domain.ConnectorId;

namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Generators
{
    /// <summary>
    /// Generator for one unit: the base class is built from the constructor's second argument, and
    /// UnitId, which comes from the base, sets the offset used for connectors and power events.
    /// </summary>
    internal class AwgGenerator : GeneratorBase<AwgTxSignal>, IAwgGen
    {
        internal IInstrumentAWG2 Instrument;

        /// <summary>
        /// Static, so every instance writes to the same "AWG" trace source.
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("AWG");

        public AwgGenerator(IInstrumentAWG2 instrument, int rol) : base(rol)
        {
            // A null instrument fails at construction, so the methods below never check it.
            Instrument = instrument ?? throw new ArgumentNullException(nameof(instrument));
        }

        public override void SetConfiguration(AwgTxSignal signal)
        {
            // Each setting is sent only if its changed flag is set and, for numeric values, it is
            // not NaN. State goes last, so output is switched only after offset, power and
            // frequency are written.
            var liChannel = Utils.GetUXMCompensatedIndex(signal.Channel, 8);

            if (signal.FrequencyOffsetChanged && !double.IsNaN(signal.FrequencyOffset))
                Instrument.SetFrequencyOffset(liChannel, signal.FrequencyOffset);

            if (signal.PowerChanged && !double.IsNaN(signal.SourcePower))
                Instrument.SetPower(liChannel, signal.SourcePower);

            if (signal.FrequencyChanged && !double.IsNaN(signal.SourceFrequency))
                Instrument.SetRfFrequency(liChannel, signal.SourceFrequency);

            if (signal.StateChanged)
                Instrument.SetState(liChannel, signal.State);
        }

        public void SetMapping(Signal txSignal)
        {
            // Any Signal that is not an AwgTxSignal throws InvalidCastException here, before
            // anything is sent.
            var sig = (AwgTxSignal)txSignal;
            Utils.UpdateFrequency(sig);
            int liChannel = Utils.GetUXMCompensatedIndex(sig.Channel, 8);

            int liConnector = Utils.GetUXMCompensatedConnector(sig.SourceConnector.Id);
            Instrument.SetMapping(liChannel, new[] { liConnector });
        }

        public ConnectorId GetMapping(int channel)
        {
            // The board's connector index is moved into this unit's range: for example, index 3 on
            // UnitId 2 gives ConnectorId 19.
            return (ConnectorId)(Instrument.GetMapping(Utils.GetUXMCompensatedIndex(channel, 8)) + UnitId * 8);
        }

        public bool GetState(int channel)
        {
            return Instrument.GetState(Utils.GetUXMCompensatedIndex(channel, 8));
        }

        public AwgSignal GetAwgSignalConfiguration(int channel)
        {
            var liChannel = Utils.GetUXMCompensatedIndex(channel, 8);

            var signalResult = new AwgSignal()
            {
                Channel = (ChannelId)channel,
                FrequencyOffset = Instrument.GetFrequencyOffset(liChannel),
                PowerDbm = Instrument.GetPower(liChannel),
                RfFrequency = Instrument.GetRfFrequency(liChannel),
                PlayMode = (PlayMode)Instrument.GetPlayMode(liChannel),
                Backoff = Instrument.GetBackoff(liChannel),
                Fs = (SamplingFrequency)Instrument.GetSampleFrequency(liChannel),
                Mode = (AwgMode)Instrument.GetMode(liChannel)
            };

            return signalResult;
        }

        public void Reset()
        {
            Instrument.Reset();
        }

        /// <summary>
        /// The AWG board reports no frequency offset range.
        /// </summary>
        public override Range<double> GetFrequencyRange(int channel)
        {
            throw new NotSupportedException("The AWG board reports no frequency offset range.");
        }

        public override Range<double> GetPowerRange(int channel)
        {
            // Fixed range in dBm, the same for every channel.
            return new Range<double>(-110, -10);
        }

        public void LoadSignal(int channel, MemoryStream signalToLoad)
        {
            if (signalToLoad == null)
            {
                throw new ArgumentNullException(nameof(signalToLoad));
            }

            var liChannel = Utils.GetUXMCompensatedIndex(channel, 8);
            // The file name depends only on the compensated channel, so loading channel 3 again
            // reuses "AwgSignal_3.wfm". The name returned by the copy is what the instrument
            // loads.
            var fileName = Utils.CopyToFtp(Path.Combine(Utils.PlatformSharedFolder, $"AwgSignal_{liChannel}.wfm"), signalToLoad);
            Instrument.LoadSignal(liChannel, fileName);
        }

        public void UnloadSignal(int channel)
        {
            Instrument.UnloadSignal(Utils.GetUXMCompensatedIndex(channel, 8));
        }

        /// <summary>
        /// When state is true, the output is switched off while the play mode is written and is on
        /// when the method returns. When it is false, the output state is left as it is.
        /// </summary>
        public void SetPlaymode(int channel, Model.Interface.PlayMode setplaymode, bool state)
        {
            var liChannel = Utils.GetUXMCompensatedIndex(channel, 8);

            if (state)
            {
                Instrument.SetState(liChannel, false);
            }

            Instrument.SetPlayMode(liChannel, (AwgPlayMode)setplaymode);

            if (state)
            {
                Instrument.SetState(liChannel, true);
            }
        }

        public void SetBackOff(int channel, double backoff)
        {
            Instrument.SetBackoff(Utils.GetUXMCompensatedIndex(channel, 8), backoff);
        }

        public void SetFrequencyOffset(int channel, double freqOffset)
        {
            Instrument.SetFrequencyOffset(Utils.GetUXMCompensatedIndex(channel, 8), freqOffset);

        }

        public void SetSampleFrequency(int channel, SamplingFrequency fs)
        {
            
            // Here the output state is read from the instrument instead of being passed in, so the
            // output is restored only if it was already on.
            var state = GetState(channel);
            if (state)
            {
                Instrument.SetState(Utils.GetUXMCompensatedIndex(channel, 8), false);
            }

            Instrument.SetSampleFrequency(Utils.GetUXMCompensatedIndex(channel, 8), (AwgSamplingFrequency)fs);

            if (state)
            {
                Instrument.SetState(Utils.GetUXMCompensatedIndex(channel, 8), true);
            }
        }


        /// <summary>
        /// Uses the same off, write, on pattern as SetPlaymode, driven by the caller's state flag.
        /// </summary>
        public void SetAwgMode(int channel, AwgMode mode, bool state)
        {
            var liChannel = Utils.GetUXMCompensatedIndex(channel, 8);

            if (state)
            {
                Instrument.SetState(liChannel, false);
            }

            Instrument.SetMode(liChannel, (AwgStreamMode)mode);

            if (state)
            {
                Instrument.SetState(liChannel, true);
            }
        }

        public void SetAwgState(int channel, bool state)
        {
            var liChannel = Utils.GetUXMCompensatedIndex(channel, 8);
            Instrument.SetState(liChannel, state);
        }

        public void SetAwgTrigger(AwgTrigger trigger)
        {
            // Any trigger that is not a TimerTrigger is sent as an output trigger. The trigger
            // names its channel by ChannelId (101-108 on unit 1), not by internal channel.
            var sourceTrigger = trigger is TimerTrigger ? TrigSource.TIM : TrigSource.OUTP;

            // The trigger's ChannelId is turned into an internal index and then compensated,
            // unlike the other methods, which compensate a plain channel number.
            Instrument.SetTriggerSource(Utils.GetUXMCompensatedIndex(Utils.GetInternalIndex((int)trigger.Channel, 8), 8), sourceTrigger);

            // For a timer trigger, the timer counter is written after the source is set.
            ConfigureProfile(trigger);
        }

        public void SetTechnologyPacketSamplePeriod(int channel, int packetPeriod, int samplePeriod)
        {
            var liChannel = Utils.GetUXMCompensatedIndex(channel, 8);

            Instrument.SetTechnologyPeriod(liChannel, packetPeriod, samplePeriod);
        }

        public void GetTechnologyPacketSamplePeriod(int channel, out int packetPeriod, out int samplePeriod)
        {
            var liChannel = Utils.GetUXMCompensatedIndex(channel, 8);

            Instrument.GetTechnologyPeriod(liChannel, out packetPeriod, out samplePeriod);
        }

        public AwgTrigger GetAwgTrigger(int channel)
        {
            var liChannel = Utils.GetUXMCompensatedIndex(channel, 8);

            // Returns whatever CreateTrigger builds; a source other than OUTP or TIM makes it
            // throw.
            var type = Instrument.GetTriggerSource(liChannel);
            var result = CreateTrigger(channel, type);
            return result;
        }

        public void ChangeTriggerMode(int channel, TrigSource type)
        {
            var trigger = GetAwgTrigger(channel);
            // Nothing is written if the current trigger already has the requested kind. Switching
            // to TIM reads the timer configuration stored on the board and writes it back.
            if (trigger == null || (trigger is OutputTrigger && type == TrigSource.TIM)
                || (trigger is TimerTrigger && type == TrigSource.OUTP))
            {
                var updatedTrigger = CreateTrigger(channel, type);
                Instrument.SetTriggerSource(Utils.GetUXMCompensatedIndex(channel, 8), type);
                ConfigureProfile(updatedTrigger);
            }
        }

        public void ChangeTriggerTimer(int channel, TimeCounter time)
        {
            // The channel is compensated here, and ChangeTimeConfiguration passes it through
            // unchanged.
            ChangeTimeConfiguration(Utils.GetUXMCompensatedIndex(channel, 8), time);
        }

        public TimeCounter GetTimerConfiguration(int channel)
        {
            var parameters = Instrument.GetTriggerTimer(Utils.GetUXMCompensatedIndex(channel, 8));
            var timeCounter = new TimeCounter();
            // A single value is taken as a system counter. Two values are a number plus a tag that
            // says how to unpack it. Any other count, or an unknown tag, gives an empty
            // TimeCounter.
            if (parameters.Length == 1)
            {
                timeCounter.SystemCounter = Convert.ToUInt64(parameters[0]);

            }
            else if (parameters.Length == 2)
            {
                switch (parameters[1])
                {
                    case "PSAM":
                        // PSAM keeps bits 32-47 as the packet and the low 32 bits as the sample:
                        // 0x0000000300000010 gives Packet 3 and Sample 16.
                        timeCounter.Packet = (uint)((Convert.ToUInt64(parameters[0]) >> 32) & 0xffff);
                        timeCounter.Sample = (uint)(Convert.ToUInt64(parameters[0]) & 0xffffffff);
                        break;
                    case "SAMP":
                        timeCounter.Sample = (uint)(Convert.ToUInt64(parameters[0]) & 0xffffffff);
                        break;
                    case "PSP":
                        // PSP adds bits 48 and above as the partition size: 0x0002000300000010
                        // gives PartitionSize 2, Packet 3 and Sample 16.
                        timeCounter.PsPartition = new PsPartition()
                        {
                            Sample = (uint)(Convert.ToInt64(parameters[0]) & 0xffffffff),
                            Packet = (UInt16)((Convert.ToInt64(parameters[0]) >> 32) & 0xffff),
                            PartitionSize = (UInt16)(Convert.ToInt64(parameters[0]) >> 48)
                        };
                        break;
                }
            }

            return timeCounter;
        }

        public void SubscribesToPowerAdjustedChange()
        {
            // Subscribing twice adds the handler twice, so each adjustment is then raised twice
            // until it is unsubscribed as many times.
            Instrument.PowerAdjusted += Instrument_PowerAdjusted;
        }

        public void UnsubscribesToPowerAdjustedChange()
        {
            Instrument.PowerAdjusted -= Instrument_PowerAdjusted;
        }

        private void Instrument_PowerAdjusted(object sender, int e)
        {
            // The board's channel index is moved into this unit's range, the same way as
            // GetMapping: channel 2 on UnitId 1 is reported as 10.
            PowerChanged?.Invoke(this, e + (UnitId * 8));
        }

        public event EventHandler<int> PowerChanged;

        /// <summary>
        /// Builds the trigger object that matches the instrument's source. For TIM it also reads
        /// the timer counter from the board, so it costs one more instrument query.
        /// </summary>
        private AwgTrigger CreateTrigger(int channel, TrigSource type)
        {
            AwgTrigger trigger;

            switch (type)
            {
                case TrigSource.OUTP:
                    trigger = new OutputTrigger()
                    {
                        Channel = (ChannelId)Utils.FromInternalIndex(channel, 8)
                    };
                    break;
                case TrigSource.TIM:
                    var timeCounter = GetTimerConfiguration(channel);
                    trigger = new TimerTrigger
                    {
                        Channel = (ChannelId)Utils.FromInternalIndex(channel, 8),
                        TimeCounter = timeCounter
                    };
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, @"Trigger source not supported");
            }

            return trigger;
        }

        private void ConfigureProfile(AwgTrigger awgTriggers)
        {
            switch (awgTriggers)
            {
                // An output trigger needs nothing beyond the source set by the caller.
                case OutputTrigger _:
                    break;
                case TimerTrigger timer:
                    ChangeTimeConfiguration(Utils.GetUXMCompensatedIndex(Utils.GetInternalIndex((int)timer.Channel, 8), 8), timer.TimeCounter);
                    break;
            }
        }

        private void ChangeTimeConfiguration(int intChan, TimeCounter timeCounter)
        {
            // Only the first matching case is written, in this order: sample plus packet, sample
            // alone, PS partition, system counter. If none is set, nothing is sent.
            if (timeCounter.Sample != null && timeCounter.Packet != null)
            {
                Instrument.SetTriggerSamplePacketCounters(intChan, timeCounter.Sample.Value, timeCounter.Packet.Value);
            }
            else if (timeCounter.Sample != null)
            {
                Instrument.SetTriggerSampleCounters(intChan, timeCounter.Sample.Value);
            }
            else if (timeCounter.PsPartition != null)
            {
                Instrument.SetTriggerPsPartitionCounters(intChan, timeCounter.PsPartition.PartitionSize, timeCounter.PsPartition.Packet, timeCounter.PsPartition.Sample);
            }
            else if (timeCounter.SystemCounter != null)
            {
                Instrument.SetTriggerSystemCounter(intChan, timeCounter.SystemCounter.Value);
            }
        }

        private void TryConnect()
        {
            // Connects on a background task, so the caller does not wait. Only HiSlipException is
            // caught and logged; any other exception stays inside the task.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    this.Instrument.Connect();
                    Logger.Debug($"AwgGenerator UnitId:{this.UnitId} connected successfully.");
                }
                catch (HiSlipException e)
                {
                    Logger.Warning($"AwgGenerator UnitId:{this.UnitId} cannot be connected to board. {e}");
                }
            });
        }

        private void onDisconnected()
        {
            // Notifies the base class first, then starts a new connection attempt, which returns
            // at once.
            this.OnBoardDisconected();
            this.TryConnect();
        }


    }
}
