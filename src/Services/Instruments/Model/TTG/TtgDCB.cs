/*
 * Wraps one DCB of a unit's trigger generator. Public calls take a trigger or connector index,
 * pass it through a Utils compensation step with 6, and forward it to the TTG instrument, and for
 * extra width also to the PPM TTG instrument. Trigger configurations are dispatched by their
 * runtime type to per-kind setup methods, while GetConfiguration rebuilds such an object by
 * reading the trigger type and its settings back from the TTG. Format external triggers, allowed
 * only on B1 and B2 of DCB 2, also drive an NR or LTE format instrument. CheckInstrumentConnection
 * creates, swaps and connects that instrument on demand and stores it in FormatInstrument, where
 * SetState and Reset reuse it. Trigger events from the TTG are re-raised through TriggerGenerated
 * once subscribed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Keysight.InstrumentServices.Abstractions;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Boards;
using Keysight.Uxm.Platform.Boards.Interfaces;
using Keysight.Uxm.Platform.Instruments.HiSlipInstrument;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using System.Dynamic;
using Keysight.Uxm.Platform.Instruments;
using ConnectorId = Keysight.InstrumentServices.Common.Domain.ConnectorId;
using Trigger = Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Trigger;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.TTG
{
    /// <summary>
    /// DCB Triggers Class
    /// </summary>
    public class TtgDCB
    {
        /// <summary>
        /// Static, so every TtgDCB instance writes to the same "TTG" trace source.
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("TTG");

        /// <summary>
        /// Ttg reference
        /// </summary>
        private readonly IInstrumentTtg2 InstrumentTtg;

        /// <summary>
        /// TtgPpm reference
        /// </summary>
        private readonly IInstrumentPpmTtg InstrumentPpmTtg;

        /// <summary>
        /// Null until CheckInstrumentConnection first builds an instance. After that it holds
        /// either the NR or the LTE instance, and asking for the other technology disposes it and
        /// replaces it. SetState, Reset and ConfigureFormatExternalTrigger read it only after a
        /// connection check has returned true.
        /// </summary>
        internal IInstrumentPpmL1 FormatInstrument;

        /// <summary>
        /// Read only by ConfigureFormatExternalTrigger, which takes its trigger timing from the
        /// first connector this configuration lists.
        /// </summary>
        private readonly ISystemConfiguration Configuration;

        internal List<FormatExternalTrigger> FormatTriggerConfigured;

        /// <summary>
        /// Gets Unit
        /// </summary>
        public int Unit { get; }

        /// <summary>
        /// Gets DCB
        /// </summary>
        public int DCB { get; }

        /// <summary>
        /// Occurs when a trigger was generated.
        /// </summary>
        public event EventHandler<int> TriggerGenerated;


        /// <summary>
        /// Initializes a new instance of the <see cref="TtgDCB"/> class.
        /// </summary>
        /// <param name="unitId">Unit of the DCB</param>
        /// <param name="dcbId">DCB id</param>
        /// <param name="ttgInstrument">Reference to TTG object</param>
        /// <param name="configuration">Instrument configuration</param>
        public TtgDCB(int unitId, int dcbId, IInstrumentTtg2 ttgInstrument, IInstrumentPpmTtg ppmTtgInstrument, ISystemConfiguration configuration)
        {
            // FormatInstrument is not set here; CheckInstrumentConnection builds it lazily the
            // first time a format technology is needed.
            InstrumentTtg = ttgInstrument;
            InstrumentPpmTtg = ppmTtgInstrument;
            Unit = unitId;
            DCB = dcbId;
            Configuration = configuration;
        }

        /// <summary>
        /// Gets trigger configuration
        /// </summary>
        /// <param name="trigger">trigger id</param>
        /// <returns>Trigger</returns>
        public Trigger GetConfiguration(int trigger)
        {
            // The caller's index is compensated before the hardware read, so the Connector of the
            // returned trigger holds the compensated value cast to TrigConnector, not the value
            // passed in.
            var compensatedTrigger = Utils.GetUXMCompensatedIndex(trigger, 6);
            return GetTriggerConf(compensatedTrigger);
        }

        /// <summary>
        /// Sets the connector blanking state.
        /// </summary>
        /// <param name="connector">Conneector id</param>
        /// <param name="state">Blanking state to be set</param>
        public void SetConnectorBlankingState(ConnectorId connector, bool state)
        {
            // Connectors go through a separate compensation helper from the numeric trigger
            // indices used in the rest of this class.
            int compensatedTrigger = Utils.GetUXMCompensatedConnector(connector);
            InstrumentPpmTtg.SetConnectorBlankingState(compensatedTrigger, state);
        }

        /// <summary>
        /// Sets trigger state
        /// </summary>
        /// <param name="trigger">trigger id</param>
        /// <param name="state">Trigger state</param>
        public void SetState(int trigger, bool state)
        {
            var compensatedTrigger = Utils.GetUXMCompensatedIndex(trigger, 6);

            InstrumentTtg.SetTriggerState(compensatedTrigger, state);
            // Compensated triggers 1 and 2 of DCB 2 can also be driven by the format instrument,
            // so their state is mirrored there. Every other DCB and trigger changes only the TTG.
            if (DCB == 2 && (compensatedTrigger == 1 || compensatedTrigger == 2))
            {
                // The || short-circuits, so LTE is tried only when the NR connection fails. Each
                // check may replace FormatInstrument with a new instance of its own technology.
                if (CheckInstrumentConnection(FormatTechnology.Nr) || CheckInstrumentConnection(FormatTechnology.Lte))
                {
                    // The format instrument is updated only for triggers it reports as configured;
                    // a trigger it does not know about leaves it untouched.
                    if (FormatInstrument.IsExternalTriggerConfigured(compensatedTrigger))
                    {
                        FormatInstrument.SetStateExternalTrigger(compensatedTrigger, state);
                    }
                }
            }
        }

        /// <summary>
        /// Gets trigger state
        /// </summary>
        /// <param name="trigger">trigger id</param>
        /// <returns>trigger state</returns>
        public bool GetState(int trigger)
        {
            var compensatedTrigger = Utils.GetUXMCompensatedIndex(trigger, 6);
            return InstrumentTtg.GetTriggerState(compensatedTrigger);
        }

        /// <summary>
        /// Sets the trigger configuration
        /// </summary>
        /// <param name="trigger">Trigger configuration</param>
        public void SetTriggerConfiguration(Trigger trigger)
        {
            // Dispatch is by runtime type. A Trigger of a kind that Configure does not list is
            // ignored without error.
            Configure(trigger);
        }

        /// <summary>
        /// Resets the DCB configuration to its default state
        /// </summary>
        public void Reset()
        {
            // Each technology is checked and reset in turn. The LTE check disposes the NR instance
            // and opens an LTE one, so after a successful LTE check FormatInstrument refers to the
            // LTE instance.
            if (CheckInstrumentConnection(FormatTechnology.Nr))
            {
                FormatInstrument.Reset();
                Logger.Debug($"Reset {FormatInstrument.Address} NR instrument...");
            }
            if (CheckInstrumentConnection(FormatTechnology.Lte))
            {
                FormatInstrument.Reset();
                Logger.Debug($"Reset {FormatInstrument.Address} LTE instrument...");
            }
            // The TTG is reset last and unconditionally, even when no format instrument could be
            // reached.
            InstrumentTtg.Reset();
            Logger.Debug($"Reset {InstrumentTtg.Address} instrument...");
        }

        /// <summary>
        /// Sets the TTG trigger technology ratio
        /// </summary>
        /// <param name="connector">Connector index</param>
        /// <param name="TechnologyPacketPeriod">Gets or sets the period of the packets, in CC1 nanoseconds.</param>
        /// <param name="TechnologySamplePeriod">Gets or sets the period of the samples, in CC1 nanoseconds.</param>
        public void SetTriggerTechnologies(int connector, int TechnologyPacketPeriod, int TechnologySamplePeriod)
        {
            var compensatedConnector = Utils.GetUXMCompensatedIndex(connector, 6);
            // The packet and sample periods are passed through unchanged; only the connector index
            // is compensated.
            InstrumentTtg.SetTriggerTechnologies(compensatedConnector, TechnologyPacketPeriod, TechnologySamplePeriod);
        }

        /// <summary>
        /// Gets the TTG trigger technology ratio
        /// </summary>
        /// <param name="connector">Connector index</param>
        /// <returns>Trigger technology</returns>
        public string GetTriggerTechnologies(int connector)
        {
            var compensatedConnector = Utils.GetUXMCompensatedIndex(connector, 6);
            return InstrumentTtg.GetTriggerTechnologies(compensatedConnector);
        }

        /// <summary>
        /// Sets Timed trigger delay
        /// </summary>
        /// <param name="connector">Connector index</param>
        /// <param name="delay">Trigger delay</param>
        public void SetTimedDelay(int connector, int delay)
        {
            var compensatedConnector = Utils.GetUXMCompensatedIndex(connector, 6);
            InstrumentTtg.SetTimedDelay(compensatedConnector, delay);
        }

        /// <summary>
        /// Sets Timed trigger period
        /// </summary>
        /// <param name="connector">Connector index</param>
        /// <param name="period">Trigger period</param>
        public void SetTimedPeriod(int connector, int period)
        {
            var compensatedConnector = Utils.GetUXMCompensatedIndex(connector, 6);
            InstrumentTtg.SetTimedPeriod(compensatedConnector, period);
        }

        /// <summary>
        /// Sets Timed trigger width
        /// </summary>
        /// <param name="connector">Connector index</param>
        /// <param name="width">Trigger width</param>
        public void SetTimedWidth(int connector, int width)
        {
            var compensatedConnector = Utils.GetUXMCompensatedIndex(connector, 6);
            InstrumentTtg.SetTimedWidth(compensatedConnector, width);
        }

        /// <summary>
        /// Sets Timed trigger counters
        /// </summary>
        /// <param name="connector">Connector index</param>
        /// <param name="time">Time counter</param>
        public void SetTimeCounters(int connector, TimeCounter time)
        {
            var compensatedConnector = Utils.GetUXMCompensatedIndex(connector, 6);

            // The "TIM" tag selects the timed-trigger counter setters in SetTimerCounters.
            SetTimerCounters(compensatedConnector, time, "TIM");
        }

        /// <summary>
        /// Sets Protocol trigger delay
        /// </summary>
        /// <param name="connector">Connector index</param>
        /// <param name="delay">Trigger delay</param>
        public void SetProtocolDelay(int connector, int delay)
        {
            var compensatedConnector = Utils.GetUXMCompensatedIndex(connector, 6);
            InstrumentTtg.SetTriggerDelay(compensatedConnector, delay);
        }

        /// <summary>
        /// Sets Protocol trigger width
        /// </summary>
        /// <param name="connector">Connector index</param>
        /// <param name="width">Trigger width</param>
        public void SetProtocolWidth(int connector, int width)
        {
            var compensatedConnector = Utils.GetUXMCompensatedIndex(connector, 6);
            // The extra width is written to both the TTG and the PPM TTG, as
            // ConfigureProtocolTrigger also does. Writing only one of them would leave the two
            // instruments holding different widths for this connector.
            InstrumentTtg.SetTriggerExtraWidth(compensatedConnector, width);
            InstrumentPpmTtg.SetTriggerExtraWidth(compensatedConnector, width);
        }

        /// <summary>
        /// Sets MT out trigger mode
        /// </summary>
        /// <param name="connector">Connector index</param>
        /// <param name="state">True: continuous, false: 1 pulse</param>
        public void SetMtOutMode(int connector, bool state)
        {
            var compensatedConnector = Utils.GetUXMCompensatedIndex(connector, 6);
            InstrumentTtg.SetMtOutMode(compensatedConnector, state);
        }

        /// <summary>
        /// Sets MT out trigger width
        /// </summary>
        /// <param name="connector">Connector index</param>
        /// <param name="width">Trigger width</param>
        public void SetMtOutWidth(int connector, int width)
        {
            var compensatedConnector = Utils.GetUXMCompensatedIndex(connector, 6);
            InstrumentTtg.SetMtOutWidth(compensatedConnector, width);
        }

        /// <summary>
        /// Sets G Signal trigger delay
        /// </summary>
        /// <param name="connector">Connector index</param>
        /// <param name="delay">Trigger delay</param>
        public void SetGSignalDelay(int connector, int delay)
        {
            var compensatedConnector = Utils.GetUXMCompensatedIndex(connector, 6);
            InstrumentTtg.SetGSignalDelay(compensatedConnector, delay);
        }

        /// <summary>
        /// Sets G Signal trigger pattern
        /// </summary>
        /// <param name="connector">Connector index</param>
        /// <param name="pattern">Custom or incremental pattern</param>
        public void SetGSignalPattern(int connector, string pattern)
        {
            var compensatedConnector = Utils.GetUXMCompensatedIndex(connector, 6);

            // Each character maps to one bit: '1' becomes true, and any other character, including
            // '0' or a space, becomes false. For example, "1101" gives [true, true, false, true].
            // An empty string yields an empty pattern, and a null string throws on Length.
            var result = new bool[pattern.Length];
            for (var i = 0; i < pattern.Length; i++)
            {
                result[i] = pattern[i] == '1';
            }
            InstrumentTtg.SetGSignalPattern(compensatedConnector, result);
        }

        /// <summary>
        /// Sets G Signal trigger counter
        /// </summary>
        /// <param name="connector">Connector index</param>
        /// <param name="time">Time counter</param>
        public void SetGSignalTimeCounters(int connector, TimeCounter time)
        {
            var compensatedConnector = Utils.GetUXMCompensatedIndex(connector, 6);

            // The "GSIG" tag routes to the G-signal counter setters instead of the timed ones.
            SetTimerCounters(compensatedConnector, time, "GSIG");
        }

        /// <summary>
        /// Subscribes to trigger generated event.
        /// </summary>
        public void SubscribesToTriggerGenerated()
        {
            // Subscribing twice attaches the handler twice, so each TTG trigger would then be
            // re-raised twice. Pair each call with UnsubscribesToTriggerGenerated.
            InstrumentTtg.TriggerGenerated += InstrumentTtg_TriggerGenerated;
        }

        /// <summary>
        /// Unsubscribes to trigger generated event.
        /// </summary>
        public void UnsubscribesToTriggerGenerated()
        {
            InstrumentTtg.TriggerGenerated -= InstrumentTtg_TriggerGenerated;
        }

        #region Private methods

        /// <summary>
        /// Trigger generation event handler
        /// </summary>
        /// <param name="sender">EventHandler sender</param>
        /// <param name="e">Event id</param>
        private void InstrumentTtg_TriggerGenerated(object sender, int e)
        {
            // The TTG's sender is passed through, not this TtgDCB, and the event id is forwarded
            // unchanged.
            TriggerGenerated?.Invoke(sender, e);
        }

        /// <summary>
        /// Configures the trigger
        /// </summary>
        /// <param name="trigger">Trigger configuration</param>
        private void Configure(Trigger trigger)
        {
            // Type patterns are tested in order, so an object matching more than one listed type
            // goes to the first branch it matches.
            if (trigger is GSignalTrigger gSignal)
            {
                ConfigureGSignalTrigger(gSignal);
            }
            else if (trigger is MeasurementInTrigger measInTtg)
            {
                ConfigureMeasurementInTrigger(measInTtg);
            }
            else if (trigger is MeasurementOutTrigger measOutTtg)
            {
                ConfigureMeasurementOutTrigger(measOutTtg);
            }
            else if (trigger is TimeTrigger timTtg)
            {
                ConfigureTimeTrigger(timTtg);
            }
            else if (trigger is ProtocolOutTrigger protocolTtg)
            {
                ConfigureProtocolTrigger(protocolTtg);
            }
            else if (trigger is FormatExternalTrigger formatTrigger)
            {
                ConfigureFormatExternalTrigger(formatTrigger);
            }
        }

        /// <summary>
        /// Configures the FORMAT trigger.
        /// </summary>
        /// <param name="formatTrigger">Format trigger configuration</param>
        /// <exception cref="ArgumentException">Trigger could not be connected to this connector.</exception>
        private void ConfigureFormatExternalTrigger(FormatExternalTrigger formatTrigger)
        {
            // Only connectors B1 and B2 of DCB 2 may carry a format trigger. Any other DCB or
            // connector throws before the TTG or a format instrument is touched.
            if (DCB != 2 || (formatTrigger.Connector != TrigConnector.TrigB1 && formatTrigger.Connector != TrigConnector.TrigB2))
            {
                throw new ArgumentException("Format External trigger cannot be connected to connectors differents than B1 and B2 in the DCB 2");
            }

            // If the connection fails, nothing is configured and the trigger is rejected.
            if (!CheckInstrumentConnection(formatTrigger.Technology))
            {
                throw new ArgumentException($"Format External trigger cannot be configured because the {formatTrigger.Technology} format instrument is not connected");
            }

            // Timing comes from the first connector in the configuration, whichever connector the
            // trigger itself uses. An empty connector list makes First throw
            // InvalidOperationException.
            var triggerConfTtgInfo = Configuration.GetConnectors().Select(x => x.TriggerInfo).First();

            // The TTG side is programmed as a protocol output whose delay is shortened by the
            // switch time and whose extra width equals that switch time. With TicksDelay 100 and
            // TicksSwitchTime 20, Delay becomes 80 and ExtraWidth becomes 20.
            var protocolTrigger = new ProtocolOutTrigger
            {
                Connector = formatTrigger.Connector, Delay = triggerConfTtgInfo.TicksDelay - triggerConfTtgInfo.TicksSwitchTime,
                ExtraWidth = triggerConfTtgInfo.TicksSwitchTime, Polarity = triggerConfTtgInfo.Polarity,
                DCB = formatTrigger.DCB, UnitId = formatTrigger.UnitId
            };

            // This takes the same path as a normal protocol trigger, so both the TTG and the PPM
            // TTG receive the extra width.
            ConfigureProtocolTrigger(protocolTrigger);

            // The format instrument is addressed by the connector's enum value itself, without the
            // compensation used for the TTG calls above.
            var connectorIndex = (int)formatTrigger.Connector;
            FormatInstrument.SetModeExternalTrigger(connectorIndex, formatTrigger.Mode);
            FormatInstrument.SetDelayExternalTrigger(connectorIndex, formatTrigger.Delay);
            FormatInstrument.SetWidthExternalTrigger(connectorIndex, formatTrigger.Width);

            // Mode, delay and width are common to all format triggers. The subtype then picks the
            // extra settings and the fixed code passed to ConfigureExternalTrigger. A
            // FormatExternalTrigger of none of these subtypes gets only the common settings.
            if (formatTrigger is PRACHDetectedExternalTrigger)
            {
                FormatInstrument.ConfigureExternalTrigger((int)formatTrigger.Connector, 2, (int)formatTrigger.CellId);
            }

            else if (formatTrigger is PowerBasedExternalTrigger powerTrigger)
            {
                // The power threshold is sent before ConfigureExternalTrigger is called with this
                // subtype's code.
                FormatInstrument.ConfigurePowerBasedExternalTrigger((int)powerTrigger.Connector, powerTrigger.Power);
                FormatInstrument.ConfigureExternalTrigger((int)powerTrigger.Connector, 1, (int)powerTrigger.CellId);
            }

            else if (formatTrigger is EVMAboveExternalTrigger evmAboveTrigger)
            {
                // Both EVM variants first set the protocol channel and the EVM threshold, and they
                // differ only in the code passed last.
                FormatInstrument.ConfigureChannelExternalTrigger((int) evmAboveTrigger.Connector, evmAboveTrigger.ProtocolChannel.ToString());
                FormatInstrument.ConfigureEVMBasedExternalTrigger((int)evmAboveTrigger.Connector, evmAboveTrigger.EVM);
                FormatInstrument.ConfigureExternalTrigger((int)evmAboveTrigger.Connector, 4, (int)evmAboveTrigger.CellId);
            }

            else if (formatTrigger is EVMUnderExternalTrigger evmBelowTrigger)
            {
                FormatInstrument.ConfigureChannelExternalTrigger((int)evmBelowTrigger.Connector, evmBelowTrigger.ProtocolChannel.ToString());
                FormatInstrument.ConfigureEVMBasedExternalTrigger((int)evmBelowTrigger.Connector, evmBelowTrigger.EVM);
                FormatInstrument.ConfigureExternalTrigger((int)evmBelowTrigger.Connector, 8, (int)evmBelowTrigger.CellId);
            }

            else if (formatTrigger is ExpectedChannelExternalTrigger expectedChannelTrigger)
            {
                // The expected-channel trigger sets only the channel, with no threshold, before
                // its code is passed.
                FormatInstrument.ConfigureChannelExternalTrigger((int)expectedChannelTrigger.Connector, expectedChannelTrigger.ProtocolChannel.ToString());
                FormatInstrument.ConfigureExternalTrigger((int)expectedChannelTrigger.Connector, 16, (int)expectedChannelTrigger.CellId);
            }

        }

        /// <summary>
        /// Gets the configuration of a trigger
        /// </summary>
        /// <param name="trigId">Trigger id</param>
        /// <returns>Trigger configuration</returns>
        private Trigger GetTriggerConf(int trigId)
        {
            // The trigger kind is read from the hardware, so the returned object reflects what the
            // TTG currently holds, not what was last passed to Configure.
            var trigType = InstrumentTtg.GetTriggerType(trigId);
            // trigId is already compensated, so the connector reported back is the compensated
            // index.
            var trigConn = (TrigConnector)trigId;

            switch (trigType)
            {
                case TrigType.GSIG:
                    Logger.Debug("Case GSIG");
                    // The counter type and the raw 64-bit value come back together and are
                    // unpacked by GetTimeCounters.
                    InstrumentTtg.GetGSignalTriggerTime(trigId, out CounterType type, out ulong counter);

                    var gSignal = new GSignalTrigger
                    {
                        Connector = trigConn,
                        Delay = InstrumentTtg.GetGSignalDelay(trigId),
                        Pattern = InstrumentTtg.GetGSignalPattern(trigId),
                        Time = GetTimeCounters(type, counter)
                    };

                    return gSignal;

                case TrigType.MTIN:
                    Logger.Debug("Case MTIN");

                    var measInTtg = new MeasurementInTrigger
                    {
                        Connector = trigConn,
                        Channel = (RxChannelId)InstrumentTtg.GetMtInChannel((int)trigConn)
                    };

                    return measInTtg;

                case TrigType.MTO:
                    Logger.Debug("Case MTO");

                    // The delay is read without a trigger id, so every MTO trigger reports the
                    // same delay value. ContinuousMode is true only when the mode reads back as
                    // exactly 1.
                    var measOutTtg = new MeasurementOutTrigger
                    {
                        Connector = trigConn,
                        Channel = (RxChannelId)InstrumentTtg.GetMtOutChannel((int)trigConn),
                        ContinuousMode = InstrumentTtg.GetMtOutMode(trigId) == 1,
                        Delay = InstrumentTtg.GetMtOutDelay(),
                        Width = InstrumentTtg.GetMtOutWidth(trigId),
                    };

                    return measOutTtg;

                case TrigType.TIM:
                    Logger.Debug("Case TIM");
                    // Unlike ConfigureTimeTrigger, which may skip the counter, the read-back
                    // always fills Time, and GetTimeCounters throws on an unknown counter type.
                    InstrumentTtg.GetTimedTriggerTime(trigId, out CounterType cType, out ulong counterValue);
                    var timTtg = new TimeTrigger
                    {
                        Connector = trigConn,
                        Period = InstrumentTtg.GetTimedPeriod(trigId),
                        Delay = InstrumentTtg.GetTimedDelay(trigId),
                        Time = GetTimeCounters(cType, counterValue),
                        Width = InstrumentTtg.GetTimedWidth(trigId)
                    };

                    return timTtg;

                case TrigType.PTO:
                    Logger.Debug("Case PTO");
                    // Polarity is read back here, yet no TrigType is written when a protocol
                    // trigger is configured.
                    var protocolTtg = new ProtocolOutTrigger
                    {
                        Connector = trigConn,
                        Delay = InstrumentTtg.GetTriggerDelay(trigId),
                        ExtraWidth = InstrumentTtg.GetTriggerExtraWidth(trigId),
                        Polarity = InstrumentTtg.GetTriggerPolarity(trigId)
                    };

                    return protocolTtg;

                // Any trigger type without a case here throws ArgumentException.
                default:
                    throw new ArgumentException("Case not supported");
            }
        }

        /// <summary>
        /// Configures the protocol trigger
        /// </summary>
        /// <param name="trig">protocol trigger configuration</param>
        private void ConfigureProtocolTrigger(ProtocolOutTrigger trig)
        {
            // The same compensated index is used for both instruments so that the TTG and the PPM
            // TTG agree on the extra width for this connector.
            var cId = Utils.GetUXMCompensatedIndex((int)trig.Connector, 6);

            InstrumentTtg.SetProtocolTriggerConfiguration(cId, trig.Delay, trig.ExtraWidth, trig.Polarity);
            InstrumentPpmTtg.SetTriggerExtraWidth(cId, trig.ExtraWidth);
        }

        /// <summary>
        /// Configures the G signal trigger
        /// </summary>
        /// <param name="gSignal">G signal trigger configuration</param>
        private void ConfigureGSignalTrigger(GSignalTrigger gSignal)
        {
            var cId = Utils.GetUXMCompensatedIndex((int)gSignal.Connector, 6);

            // The trigger type is written first and the type-specific values after it.
            // ConfigureMeasurementInTrigger, ConfigureMeasurementOutTrigger and
            // ConfigureTimeTrigger keep the same order, while ConfigureProtocolTrigger sets no
            // type at all.
            InstrumentTtg.SetTriggerType(cId, TrigType.GSIG);
            InstrumentTtg.SetGSignalDelay(cId, gSignal.Delay);
            InstrumentTtg.SetGSignalPattern(cId, gSignal.Pattern);
            // Time is passed on without a null check, so a GSignalTrigger is expected to carry a
            // counter when it reaches this point.
            SetTimerCounters(cId, gSignal.Time, "GSIG");
        }

        /// <summary>
        /// Configures the measurement in trigger
        /// </summary>
        /// <param name="measInTtg">Measurement in trigger configuration</param>
        private void ConfigureMeasurementInTrigger(MeasurementInTrigger measInTtg)
        {
            var cId = Utils.GetUXMCompensatedIndex((int)measInTtg.Connector, 6);

            InstrumentTtg.SetTriggerType(cId, TrigType.MTIN);
            // The channel enum is written as its integer value, matching the cast back to
            // RxChannelId in GetTriggerConf.
            InstrumentTtg.SetMtInChannel(cId, (int)measInTtg.Channel);
        }

        /// <summary>
        /// Configures the measurement out trigger
        /// </summary>
        /// <param name="measOutTtg">Measurement out trigger configuration</param>
        private void ConfigureMeasurementOutTrigger(MeasurementOutTrigger measOutTtg)
        {
            var cId = Utils.GetUXMCompensatedIndex((int)measOutTtg.Connector, 6);

            InstrumentTtg.SetTriggerType(cId, TrigType.MTO);
            InstrumentTtg.SetMtOutChannel(cId, (int)measOutTtg.Channel);
            InstrumentTtg.SetMtOutMode(cId, measOutTtg.ContinuousMode);
            InstrumentTtg.SetMtOutWidth(cId, measOutTtg.Width);
        }

        /// <summary>
        /// Configures the time trigger
        /// </summary>
        /// <param name="timTtg">Time trigger configuration</param>
        private void ConfigureTimeTrigger(TimeTrigger timTtg)
        {
            var cId = Utils.GetUXMCompensatedIndex((int)timTtg.Connector, 6);

            InstrumentTtg.SetTriggerType(cId, TrigType.TIM);
            // Width, delay and period are always written, even when Time is null; only the counter
            // is optional.
            InstrumentTtg.SetTimedWidth(cId, timTtg.Width);
            InstrumentTtg.SetTimedDelay(cId, timTtg.Delay);
            InstrumentTtg.SetTimedPeriod(cId, timTtg.Period);

            if (timTtg.Time != null)
                SetTimerCounters(cId, timTtg.Time, "TIM");
        }

        /// <summary>
        /// Sets trigger counter
        /// </summary>
        /// <param name="Id">trigeer id </param>
        /// <param name="timeCounter">Time trigger configuration</param>
        /// <param name="type">type of trigger (TIM or GSIG)</param>
        private void SetTimerCounters(int Id, TimeCounter timeCounter, string type)
        {
            // Timed Trigger //
            if (string.Equals(type, "TIM", StringComparison.OrdinalIgnoreCase))
            {
                // The tag is compared case-insensitively, and a tag other than TIM or GSIG writes
                // nothing. Only one counter form is written, chosen by priority: a system counter
                // first, then a PS partition, then packet plus sample, then sample alone. A
                // TimeCounter with a Packet but no Sample matches no branch and writes nothing.
                if (timeCounter.SystemCounter != null)
                {
                    InstrumentTtg.SetTimedTriggerSystemCounter(Id, timeCounter.SystemCounter.Value);
                }
                else if (timeCounter.PsPartition != null)
                {
                    InstrumentTtg.SetTimedTriggerPsPartitionCounter(Id, timeCounter.PsPartition.Packet, timeCounter.PsPartition.PartitionSize, timeCounter.PsPartition.Sample);
                }
                else if (timeCounter.Packet != null && timeCounter.Sample != null)
                {
                    InstrumentTtg.SetTimedTriggerPacketCounter(Id, timeCounter.Packet.Value, timeCounter.Sample.Value);
                }
                else if (timeCounter.Packet == null && timeCounter.Sample != null)
                {
                    InstrumentTtg.SetTimedTriggerSampleCounter(Id, timeCounter.Sample.Value);
                }
            }

            // G Sisgnal Trigger //
            else if (string.Equals(type, "GSIG", StringComparison.OrdinalIgnoreCase))
            {
                // Uses the same priority order as the timed branch, routed to the G-signal
                // setters.
                if (timeCounter.SystemCounter != null)
                {
                    InstrumentTtg.SetGSignalTriggerSystemCounter(Id, timeCounter.SystemCounter.Value);
                }
                else if (timeCounter.PsPartition != null)
                {
                    InstrumentTtg.SetGSignalTriggerPsPartitionCounter(Id, timeCounter.PsPartition.Packet, timeCounter.PsPartition.PartitionSize, timeCounter.PsPartition.Sample);
                }
                else if (timeCounter.Packet != null && timeCounter.Sample != null)
                {
                    InstrumentTtg.SetGSignalTriggerPacketCounter(Id, timeCounter.Packet.Value, timeCounter.Sample.Value);
                }
                else if (timeCounter.Packet == null && timeCounter.Sample != null)
                {
                    InstrumentTtg.SetGSignalTriggerSampleCounter(Id, timeCounter.Sample.Value);
                }
            }
        }

        /// <summary>
        /// Gets the trigger counters
        /// </summary>
        /// <param name="type">Type of trigger counter.</param>
        /// <param name="counter">Counter value</param>
        /// <returns>Time counter info</returns>
        /// <exception cref="ArgumentException">type Case not supported</exception>
        private TimeCounter GetTimeCounters(CounterType type, ulong counter)
        {
            // Unpacks the single 64-bit value the TTG reports. Only the fields belonging to the
            // counter's own form are set, and the rest stay null.
            var timeCounter = new TimeCounter();
            switch (type)
            {
                case CounterType.SYST:
                    timeCounter.SystemCounter = counter;
                    break;

                // The sample sits in the low 32 bits and the packet in the high 32 bits. For
                // example, 0x0000000300000010 gives Sample 16 and Packet 3.
                case CounterType.PSAM:
                    timeCounter.Sample = (uint)(counter & 0xFFFFFFFF);
                    timeCounter.Packet = (uint)(counter >> 32);
                    break;

                // Only the low 32 bits are kept. Packet is cleared, so writing this counter back
                // through SetTimerCounters would take the sample-only branch.
                case CounterType.SAMP:
                    timeCounter.Sample = (uint)counter;
                    timeCounter.Packet = null;
                    break;

                // Bits 0–31 hold the sample, bits 32–47 the packet and bits 48–63 the partition
                // size. For example, 0x0002000500000064 gives Sample 100, Packet 5 and
                // PartitionSize 2.
                case CounterType.PSP:
                    timeCounter.PsPartition = new PsPartition
                    {
                        Sample = (uint)(counter & 0xFFFFFFFF),
                        Packet = (ushort)((counter >> 32) & 0xFFFF),
                        PartitionSize = (ushort)(counter >> 48)
                    };
                    break;

                default:
                    // A counter type with no case here makes the whole GetTriggerConf read fail.
                    throw new ArgumentException("Case not supported");

            }

            return timeCounter;
        }

        /// <summary>
        /// Checks the instrument connection.
        /// </summary>
        /// <param name="technology">Format technology</param>
        /// <returns><c>true</c> instrument is connected; otherwise, <c>false</c>.</returns>
        private bool CheckInstrumentConnection(FormatTechnology technology)
        {
            bool connected = false;

            // The format instrument's host is derived from Unit, so each unit reaches its own
            // instrument.
            var address = $"10.168.{Unit}.2";
            try
            {
                if (technology == FormatTechnology.Nr)
                {
                    // A new instance is created only when there is none or it belongs to the other
                    // technology, whose connection is then closed. Otherwise the existing
                    // connection is reused.
                    if (FormatInstrument == null || FormatInstrument.Technology != FormatTechnology.Nr.ToString())
                    {
                        (FormatInstrument as IDisposable)?.Dispose();
                        // NR and LTE use the same host and port and differ only in the HiSLIP
                        // device name.
                        FormatInstrument = new InstrumentPpmL1_NR(HiSlipInstrumentFactory.CreateSyncInstrument(address, 4880, "hislipNRL1", null));
                    }
                }
                else if (technology == FormatTechnology.Lte)
                {
                    if (FormatInstrument == null || FormatInstrument.Technology != FormatTechnology.Lte.ToString())
                    {
                        (FormatInstrument as IDisposable)?.Dispose();
                        FormatInstrument = new InstrumentPpmL1_LTE(HiSlipInstrumentFactory.CreateSyncInstrument(address, 4880, "hislipLTEL1", null));
                    }
                }

                // Connect is called only when the instance is not already connected, so repeated
                // checks reuse an open session. A technology other than Nr or Lte creates nothing
                // and only checks whatever instance is already held.
                if (!FormatInstrument.Connected)
                {
                    FormatInstrument.Connect();
                    Logger.Debug($"{FormatInstrument.GetIDN()} connected ");
                }

                // connected is set only after every step above succeeds. An exception from the
                // factory, Connect, GetIDN or a null FormatInstrument is caught and reported as
                // false.
                connected = true;
            }
            catch (Exception)
            {
                Logger.Warning($"Instrument cannot be connected. Maybe {technology} format is not loaded.");
            }
            // Logged at Info for every check, whatever the result, so SetState and Reset each add
            // entries here.
            Logger.Info($"Instrument {technology} is connected? {connected}");
            return connected;
        }

        #endregion

    }
}
