/*
 * Turns SCPI trigger-generator commands and queries into calls on a shared TtgModel. Commands pick
 * the per-unit, per-dcb object through the model's two-key indexer and call one setter. Queries
 * read the trigger's stored configuration, check its runtime class, and return one property,
 * throwing ArgumentException when the trigger holds a different kind of configuration. TypeCmd is
 * the only method here that replaces a trigger's configuration object, so it decides which of the
 * typed queries can succeed. Each mapping string numbers its placeholders in the same order as the
 * method parameters, and packed 64-bit time values are split by one static helper.
 */
using System;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.InstrumentServices.Common.ScpiService;
using Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.Model.TTG;
using ConnectorId = Keysight.InstrumentServices.Common.Domain.ConnectorId;
using Trigger = Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Trigger;

namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    /// <summary>
    /// CeuDrivers TTG system class.
    /// </summary>
    public class TTGSubSystem : ITTGSubsystem
    {
        /// <summary>
        /// Data model
        /// </summary>
        private readonly TtgModel model;

        /// <summary>
        /// Initializes a new instance of the <see cref="TTGSubSystem"/> class.
        /// </summary>
        /// <param name="model"></param>
        public TTGSubSystem(TtgModel model)
        {
            // Every method dereferences the model, so a null argument is rejected here at
            // construction rather than on the first SCPI call.
            this.model = model ?? throw new ArgumentNullException("model");
        }

        /// <inheritdoc cref="ITTGSubsystem.BlankingConnectorStateCmd"/>
        public void BlankingConnectorStateCmd(SCPIConnectors connector, int state)
        {
            // Connector-addressed blanking goes through FromConnectorId instead of the unit/dcb
            // indexer. Any nonzero state enables blanking, so 2 or -1 both mean on.
            this.model.FromConnectorId(connector).SetConnectorBlankingState(connector, state != 0);
        }

        /// <inheritdoc cref="ITTGSubsystem.BlankingStateCmd"/>
        public void BlankingStateCmd(int connector, int state)
        {
            // The raw int is cast to ConnectorId with no range check, so values outside the enum
            // still reach the model unchanged.
            this.model.FromConnectorId((ConnectorId)connector).SetConnectorBlankingState((ConnectorId)connector, state != 0 ? true : false);
        }


        /// <inheritdoc cref="ITTGSubsystem.GSignalODelayCmd"/>
        [ScpiNodeMapping("TTG:TRG{0}:GSIGnal:ODELay {1}, {2}, {3}")]
        public void GSignalODelayCmd(int trigger, int delay, int unit, int dcb)
        {
            // The indexer selects the per-unit, per-dcb object whose trigger number the delay is
            // stored against.
            this.model[unit, dcb].SetGSignalDelay(trigger, delay);
        }

        /// <inheritdoc cref="ITTGSubsystem.GSignalODelayQuery"/>
        [ScpiNodeMapping("TTG:TRG{0}:GSIGnal:ODELay? {1}, {2}")]
        public int GSignalODelayQuery(int trigger, int unit, int dcb)
        {
            // GetConfiguration returns the trigger's current configuration, whose class depends on
            // the last type set for that trigger.
            var config = this.model[unit, dcb].GetConfiguration(trigger);

            if (config is GSignalTrigger)
            {
                // Delay is passed through Convert.ToInt32 to match the int return type of the
                // query.
                return Convert.ToInt32(((GSignalTrigger)config).Delay);
            }

            // The message names the configuration class actually stored, which shows which TYPe
            // the trigger currently has.
            throw new ArgumentException($"Current trigger is {config.GetType()}");
        }

        /// <inheritdoc cref="ITTGSubsystem.GSignalTimeCmd"/>
        [ScpiNodeMapping("TTG:TRG{0}:GSIGnal:TIMe {1}, {2}, {3}, {4}")]
        public void GSignalTimeCmd(int trigger, TrigTimerCounterType type, long time, int unit, int dcb)
        {
            // The packed time argument is decoded by ConvertToTimeCounter before reaching the
            // model; an unknown counter type throws there, so the model is left untouched.
            var counter = ConvertToTimeCounter(type, time);
            this.model[unit, dcb].SetGSignalTimeCounters(trigger, counter);
        }

        /// <inheritdoc cref="ITTGSubsystem.GSignalTimeQuery"/>
        [ScpiNodeMapping("TTG:TRG{0}:GSIGnal:TIMe? {1}, {2}")]
        public string GSignalTimeQuery(int trigger, int unit, int dcb)
        {
            var config = this.model[unit, dcb].GetConfiguration(trigger);

            if (config is GSignalTrigger)
            {
                // The reply is whatever the Time property's ToString produces, not a re-packed
                // 64-bit number.
                return ((GSignalTrigger)config).Time.ToString();
            }

            throw new ArgumentException($"Current trigger is {config.GetType()}");
        }

        /// <inheritdoc cref="ITTGSubsystem.GSignalPatternCmd"/>
        [ScpiNodeMapping("TTG:TRG{0}:GSIGnal:PATTern {1}, {2}, {3}")]
        public void GSignalPatternCmd(int trigger, string pattern, int unit, int dcb)
        {
            this.model[unit, dcb].SetGSignalPattern(trigger, pattern);
        }

        /// <inheritdoc cref="ITTGSubsystem.GSignalPatternQuery"/>
        [ScpiNodeMapping("TTG:TRG{0}:GSIGnal:PATTern? {1}, {2}")]
        public string GSignalPatternQuery(int trigger, int unit, int dcb)
        {
            var config = this.model[unit, dcb].GetConfiguration(trigger);

            if (config is GSignalTrigger)
            {
                // Starting from an empty string means an empty pattern is returned as "" rather
                // than failing.
                var result = string.Empty;
                foreach (var bit in ((GSignalTrigger)config).Pattern)
                {
                    // One character per bit in enumeration order, e.g. a pattern of true, false,
                    // true becomes "101".
                    result += bit ? "1" : "0";
                }

                return result;
            }

            throw new ArgumentException($"Current trigger is {config.GetType()}");
        }

        /// <inheritdoc cref="ITTGSubsystem.MeasOutCModeCmd"/>
        [ScpiNodeMapping("TTG:TRG{0}:MTOut:CMODe {1}, {2}, {3}")]
        public void MeasOutCModeCmd(int trigger, int state, int unit, int dcb)
        {
            // Any nonzero state turns continuous mode on; only 0 turns it off.
            this.model[unit, dcb].SetMtOutMode(trigger, state != 0);
        }

        /// <inheritdoc cref="ITTGSubsystem.MeasOutCModeQuery"/>
        [ScpiNodeMapping("TTG:TRG{0}:MTOut:CMODe? {1}, {2}")]
        public int MeasOutCModeQuery(int trigger, int unit, int dcb)
        {
            var config = this.model[unit, dcb].GetConfiguration(trigger);

            if (config is MeasurementOutTrigger)
            {
                // The boolean mode comes back as 1 or 0.
                return Convert.ToInt32(((MeasurementOutTrigger)config).ContinuousMode);
            }

            throw new ArgumentException($"Current trigger is {config.GetType()}");
        }

        /// <inheritdoc cref="ITTGSubsystem.MeasOutDelayQuery"/>
        [ScpiNodeMapping("TTG:MTOut:DELay? {0}, {1}")]
        public int MeasOutDelayQuery(int unit, int dcb)
        {
            // This query takes no trigger parameter and its mapping has no TRG placeholder, so it
            // always reads trigger 3 of the selected unit and dcb.
            var config = this.model[unit, dcb].GetConfiguration(3);

            if (config is MeasurementOutTrigger)
            {
                // Fails with the same ArgumentException as the other queries if trigger 3 is not a
                // measurement-out trigger.
                return ((MeasurementOutTrigger)config).Delay;
            }

            throw new ArgumentException($"Current trigger is {config.GetType()}");
        }

        /// <inheritdoc cref="ITTGSubsystem.MeasOutWidthCmd"/>
        [ScpiNodeMapping("TTG:TRG{0}:MTOut:WIDTh {1}, {2}, {3}")]
        public void MeasOutWidthCmd(int trigger, int width, int unit, int dcb)
        {
            this.model[unit, dcb].SetMtOutWidth(trigger, width);
        }

        /// <inheritdoc cref="ITTGSubsystem.MeasOutWidthQuery"/>
        [ScpiNodeMapping("TTG:TRG{0}:MTOut:WIDTh? {1}, {2}")]
        public int MeasOutWidthQuery(int trigger, int unit, int dcb)
        {
            var config = this.model[unit, dcb].GetConfiguration(trigger);

            if (config is MeasurementOutTrigger)
            {
                // Returns the Width property of the measurement-out configuration.
                return ((MeasurementOutTrigger)config).Width;
            }

            throw new ArgumentException($"Current trigger is {config.GetType()}");
        }

        /// <inheritdoc cref="ITTGSubsystem.ProtocolDelayCmd"/>
        [ScpiNodeMapping("TTG:TRG{0}:PTOut:DELay {1}, {2}, {3}")]
        public void ProtocolDelayCmd(int trigger, int delay, int unit, int dcb)
        {
            // Protocol-out delay is set per trigger number on the selected unit and dcb.
            this.model[unit, dcb].SetProtocolDelay(trigger, delay);
        }

        /// <inheritdoc cref="ITTGSubsystem.ProtocolDelayQuery"/>
        [ScpiNodeMapping("TTG:TRG{0}:PTOut:DELay? {1}, {2}")]
        public int ProtocolDelayQuery(int trigger, int unit, int dcb)
        {
            var config = this.model[unit, dcb].GetConfiguration(trigger);

            if (config is ProtocolOutTrigger)
            {
                // Returns the Delay property of the protocol-out configuration.
                return ((ProtocolOutTrigger)config).Delay;
            }

            throw new ArgumentException($"Current trigger is {config.GetType()}");
        }

        /// <inheritdoc cref="ITTGSubsystem.ProtocolWidthCmd"/>
        [ScpiNodeMapping("TTG:TRG{0}:PTOut:WIDTh {1}, {2}, {3}")]
        public void ProtocolWidthCmd(int trigger, int width, int unit, int dcb)
        {
            // The width command passes the value to SetProtocolWidth, but the matching query below
            // reads a property named ExtraWidth.
            this.model[unit, dcb].SetProtocolWidth(trigger, width);
        }

        /// <inheritdoc cref="ITTGSubsystem.ProtocolWidthQuery"/>
        [ScpiNodeMapping("TTG:TRG{0}:PTOut:WIDTh? {1}, {2}")]
        public int ProtocolWidthQuery(int trigger, int unit, int dcb)
        {
            var config = this.model[unit, dcb].GetConfiguration(trigger);

            if (config is ProtocolOutTrigger)
            {
                // Returns the ExtraWidth property, not a property named Width.
                return ((ProtocolOutTrigger)config).ExtraWidth;
            }

            throw new ArgumentException($"Current trigger is {config.GetType()}");
        }

        /// <inheritdoc cref="ITTGSubsystem.StateCmd"/>
        [ScpiNodeMapping("TTG:TRG{0}:STATe {1}, {2}, {3}")]
        public void StateCmd(int trigger, int state, int unit, int dcb)
        {
            // Only 0 disables the trigger; every other value, negatives included, enables it.
            if (state == 0)
            {
                this.model[unit, dcb].SetState(trigger, false);
            }
            else
            {
                this.model[unit, dcb].SetState(trigger, true);
            }
        }

        /// <inheritdoc cref="ITTGSubsystem.StateQuery"/>
        [ScpiNodeMapping("TTG:TRG{0}:STATe? {1}, {2}")]
        public int StateQuery(int trigger, int unit, int dcb)
        {
            // The boolean state comes back as 1 or 0.
            return Convert.ToInt32(this.model[unit, dcb].GetState(trigger));
        }

        /// <inheritdoc cref="ITTGSubsystem.TimedDelayCmd"/>
        [ScpiNodeMapping("TTG:TRG{0}:TIMed:ODELay {1}, {2}, {3}")]
        public void TimedDelayCmd(int trigger, int delay, int unit, int dcb)
        {
            this.model[unit, dcb].SetTimedDelay(trigger, delay);
        }

        /// <inheritdoc cref="ITTGSubsystem.TimedDelayQuery"/>
        [ScpiNodeMapping("TTG:TRG{0}:TIMed:ODELay? {1}, {2}")]
        public int TimedDelayQuery(int trigger, int unit, int dcb)
        {
            var config = this.model[unit, dcb].GetConfiguration(trigger);

            if (config is TimeTrigger)
            {
                // Returns the Delay property of the timer configuration.
                return ((TimeTrigger)config).Delay;
            }

            throw new ArgumentException($"Current trigger is {config.GetType()}");
        }

        /// <inheritdoc cref="ITTGSubsystem.TimedPeriodCmd"/>
        [ScpiNodeMapping("TTG:TRG{0}:TIMed:PERiod {1}, {2}, {3}")]
        public void TimedPeriodCmd(int trigger, int period, int unit, int dcb)
        {
            this.model[unit, dcb].SetTimedPeriod(trigger, period);
        }

        /// <inheritdoc cref="ITTGSubsystem.TimedPeriodQuery"/>
        [ScpiNodeMapping("TTG:TRG{0}:TIMed:PERiod? {1}, {2}")]
        public int TimedPeriodQuery(int trigger, int unit, int dcb)
        {
            var config = this.model[unit, dcb].GetConfiguration(trigger);

            if (config is TimeTrigger)
            {
                // Returns the Period property of the timer configuration.
                return ((TimeTrigger)config).Period;
            }

            throw new ArgumentException($"Current trigger is {config.GetType()}");
        }

        /// <inheritdoc cref="ITTGSubsystem.TimedTimeCmd"/>
        [ScpiNodeMapping("TTG:TRG{0}:TIMed:TIMe {1}, {2}, {3}, {4}")]
        public void TimedTimeCmd(int trigger, TrigTimerCounterType type, long counter, int unit, int dcb)
        {
            var timeCounter = ConvertToTimeCounter(type, counter);
            // Timer triggers use SetTimeCounters, while gate triggers go through
            // SetGSignalTimeCounters, though both decode the argument with the same helper.
            this.model[unit, dcb].SetTimeCounters(trigger, timeCounter);
        }

        /// <inheritdoc cref="ITTGSubsystem.TimedTimeQuery"/>
        [ScpiNodeMapping("TTG:TRG{0}:TIMed:TIMe? {1}, {2}")]
        public string TimedTimeQuery(int trigger, int unit, int dcb)
        {
            var config = this.model[unit, dcb].GetConfiguration(trigger);

            if (config is TimeTrigger)
            {
                // As with the gate query, the reply is the Time property's ToString output.
                return ((TimeTrigger)config).Time.ToString();
            }

            throw new ArgumentException($"Current trigger is {config.GetType()}");
        }

        /// <inheritdoc cref="ITTGSubsystem.TimedWidthCmd"/>
        [ScpiNodeMapping("TTG:TRG{0}:TIMed:WIDTh {1}, {2}, {3}")]
        public void TimedWidthCmd(int trigger, int width, int unit, int dcb)
        {
            this.model[unit, dcb].SetTimedWidth(trigger, width);
        }

        /// <inheritdoc cref="ITTGSubsystem.TimedWidthQuery"/>
        [ScpiNodeMapping("TTG:TRG{0}:TIMed:WIDTh? {1}, {2}")]
        public int TimedWidthQuery(int trigger, int unit, int dcb)
        {
            var config = this.model[unit, dcb].GetConfiguration(trigger);

            if (config is TimeTrigger)
            {
                // Returns the Width property of the timer configuration.
                return ((TimeTrigger)config).Width;
            }

            throw new ArgumentException($"Current trigger is {config.GetType()}");
        }

        /// <inheritdoc cref="ITTGSubsystem.TypeCmd"/>
        [ScpiNodeMapping("TTG:TRG{0}:TYPe {1}, {2}, {3}")]
        public void TypeCmd(int trigger, TrigType type, int unit, int dcb)
        {
            Trigger config;
            // The current configuration is read first so that it can be compared by class with the
            // newly built one below.
            var current = this.model[unit, dcb].GetConfiguration(trigger);
            switch (type)
            {
                case TrigType.Gate:
                    config = new GSignalTrigger();
                    break;
                case TrigType.InMeas:
                    config = new MeasurementInTrigger();
                    break;
                case TrigType.OutMeas:
                    // A new measurement-out configuration starts on Channel0; the other kinds use
                    // their defaults.
                    config = new MeasurementOutTrigger() { Channel = RxChannelId.Channel0 };
                    break;
                case TrigType.OutProtocol:
                    config = new ProtocolOutTrigger();
                    break;
                case TrigType.Timer:
                    config = new TimeTrigger();
                    break;
                default:
                    // An unknown type throws before anything is written, so the stored
                    // configuration stays as it was.
                    throw new ArgumentException($"Unknown type of trigger {type}");
            }

            // prevent reset if type not changed.
            if (current.GetType() == config.GetType()) return;

            // This line is reached only when the class changes. The new object gets the trigger
            // number as its connector and then replaces the stored configuration, so settings made
            // under the previous type are not carried over.
            config.Connector = (TrigConnector)trigger;
            this.model[unit, dcb].SetTriggerConfiguration(config);
        }

        /// <inheritdoc cref="ITTGSubsystem.TypeQuery"/>
        [ScpiNodeMapping("TTG:TRG{0}:TYPe? {1}, {2}")]
        public TrigType TypeQuery(int trigger, int unit, int dcb)
        {
            // Each configuration class maps back to the TrigType that TypeCmd uses to create it,
            // so TYPe? returns the value last set by TYPe.
            var config = this.model[unit, dcb].GetConfiguration(trigger);

            if (config is GSignalTrigger)
            {
                return TrigType.Gate;
            }

            if (config is MeasurementOutTrigger)
            {
                return TrigType.OutMeas;
            }

            if (config is MeasurementInTrigger)
            {
                return TrigType.InMeas;
            }

            if (config is TimeTrigger)
            {
                return TrigType.Timer;
            }

            if (config is ProtocolOutTrigger)
            {
                return TrigType.OutProtocol;
            }

            // A configuration class outside the five known kinds cannot be reported, so the query
            // throws.
            throw new ArgumentException($"Unknown type of trigger {config.GetType()}");
        }

        /// <inheritdoc cref="ITTGSubsystem.Reset"/>
        [ScpiNodeMapping("SYST:TTG:RES {0}, {1}")]
        public void Reset(int unit, int dcb)
        {
            // Only unit is passed to the model's Reset; the dcb argument is accepted so the
            // parameters match the mapping, but it is not used.
            this.model.Reset(unit);
        }

        /// <inheritdoc cref="ITTGSubsystem.TPeriodCmd"/>
        [ScpiNodeMapping("TTG:TRG{0}:TPERiod {1}, {2}, {3}, {4}")]
        public void TPeriodCmd(int trigger, int packet, int sample, int unit, int dcb)
        {
            // Packet and sample are passed to the model as separate ints, not as one packed value.
            this.model[unit, dcb].SetTriggerTechnologies(trigger, packet, sample);
        }

        /// <inheritdoc cref="ITTGSubsystem.TPeriodQuery"/>
        [ScpiNodeMapping("TTG:TRG{0}:TPERiod? {1}, {2}")]
        public string TPeriodQuery(int trigger, int unit, int dcb)
        {
            // The reply string is built by the model and returned unchanged.
            return this.model[unit, dcb].GetTriggerTechnologies(trigger);
        }

        /// <summary>
        /// Converts the SCPI type identify value and long value to a Time Counter class.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="counter"></param>
        /// <returns></returns>
        private static TimeCounter ConvertToTimeCounter(TrigTimerCounterType type, long counter)
        {
            // Fields that the chosen branch does not set keep the defaults of a new TimeCounter.
            var timeCounter = new TimeCounter();
            if (type == TrigTimerCounterType.PacketAndSample)
            {
                // The low 32 bits are the sample and the high 32 bits the packet, e.g.
                // 0x0000000500000010 gives packet 5 and sample 16. Because counter is signed, >>
                // 32 is arithmetic, so a negative input such as -1 yields packet -1, which the
                // uint cast turns into 0xFFFFFFFF.
                var sample = Convert.ToInt64(counter) & 0x00000000FFFFFFFF;
                var packet = Convert.ToInt64(counter) >> 32;
                timeCounter.Packet = (uint)packet;
                timeCounter.Sample = (uint)sample;
            }
            else if (type == TrigTimerCounterType.Sample)
            {
                // Only the sample field is filled; the cast keeps the low 32 bits when the
                // conversion is unchecked.
                timeCounter.Sample = (uint)counter;
            }
            else if (type == TrigTimerCounterType.SystemCounter)
            {
                // A negative long becomes a large ulong value through this cast rather than being
                // rejected.
                timeCounter.SystemCounter = (ulong)counter;
            }
            else if (type == TrigTimerCounterType.Ps)
            {
                // The partitioned form is split into three fields: bits 0–31 hold the sample, bits
                // 32–47 the packet and bits 48–63 the partition size. For example,
                // 0x0002000300000004 gives partition size 2, packet 3 and sample 4.
                var sample = Convert.ToInt64(counter) & 0x00000000FFFFFFFF;
                var packet = (Convert.ToInt64(counter) >> 32) & 0x000000000000FFFF;
                // The arithmetic shift leaves sign bits above bit 15 for negative inputs, but the
                // ushort cast below keeps only the low 16 bits.
                var partitionSixe = Convert.ToInt64(counter) >> 48;
                timeCounter.PsPartition = new PsPartition()
                {
                    PartitionSize = (ushort)partitionSixe,
                    Packet = (ushort)packet,
                    Sample = (uint)sample
                };
            }
            else
            {
                // Counter types other than the four handled here throw, so callers never get a
                // half-filled TimeCounter.
                throw new ArgumentException($"Unknown type of Trigger Timer Counter <{type}>");
            }

            return timeCounter;
        }
    }
}
