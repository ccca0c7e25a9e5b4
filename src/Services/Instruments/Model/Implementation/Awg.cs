namespace Keysight.Uxm.Platform.Services.Instruments.Model.Implementation
{
    using Dispatcher;
    using global::Keysight.Uxm.Platform.Logging;
    using global::Keysight.Uxm.Platform.Services.Instruments.Model.AWG;
    using global::Keysight.Uxm.Platform.Services.Instruments.Model.Interface;

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.ServiceModel;

    using Model = AWG.AwgModel;

    /// <summary>
    /// Service Script Awg implementation
    /// </summary>
    /// <seealso cref="Keysight.Uxm.Platform.Services.Instruments.Model.Interface.IAwg" />
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true,
        ConcurrencyMode = ConcurrencyMode.Reentrant, IgnoreExtensionDataObject = true)]
    public class Awg : IAwg
    {
        /// <summary>
        /// The logger
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("AWG");

        /// <summary>
        /// The Event dispatcher
        /// </summary>
        private readonly AwgEventDispatcher EventDispatcher;

        /// <summary>
        /// The model
        /// </summary>
        private readonly Model model;

        /// <summary>
        /// Initializes a new instance of the <see cref="Awg"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <exception cref="ArgumentNullException">Thrown if model is null</exception>
        public Awg(Model model)
        {
            this.model = model ?? throw new ArgumentNullException(nameof(model));
            EventDispatcher = new AwgEventDispatcher();
            // Every power change raised by the model is forwarded to this session's dispatcher.
            // Events only reach clients once EnableEvents has been set by a subscription.
            model.PowerChanged += Model_PowerChanged;
        }

        /// <summary>
        /// Sets the mapping of the specified channel.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="connectorId">The connectorId.</param>
        public void SetMapping(ChannelId channel, ConnectorId connectorId)
        {
            model.GetChannel(channel).Connector = (Keysight.InstrumentServices.Common.Domain.ConnectorId)connectorId;
        }

        /// <summary>
        /// Gets the mapping of the specified channel.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns>The mapping of output channel</returns>
        public ConnectorId GetMapping(ChannelId channel)
        {
            return (ConnectorId)model.GetChannel(channel).Connector;
        }

        /// <summary>
        /// Switches the on.
        /// </summary>
        /// <param name="channels">The channels.</param>
        public void SwitchOn(IEnumerable<ChannelId> channels)
        {
            // The channels are processed one at a time with no transaction. If a later channel
            // lookup throws, the channels before it stay switched on.
            foreach (var channel in channels)
            {
                model.GetChannel(channel).Enabled = true;
            }
        }

        /// <summary>
        /// Switches the off.
        /// </summary>
        /// <param name="channels">The channels.</param>
        public void SwitchOff(IEnumerable<ChannelId> channels)
        {
            // As with SwitchOn, channels handled before a failing lookup remain switched off.
            foreach (var channel in channels)
            {
                model.GetChannel(channel).Enabled = false;
            }
        }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <param name="channel">The channel.</param>
        public bool GetState(ChannelId channel)
        {
            return model.GetChannel(channel).Enabled;
        }

        /// <summary>
        /// Configures the signals.
        /// </summary>
        /// <param name="awgSignals">The AWG signals.</param>
        public void ConfigureAwgSignals(IEnumerable<AwgSignal> awgSignals)
        {
            foreach (var awgSignal in awgSignals)
            {
                var channel = model.GetChannel(awgSignal.Channel);
                // Each signal gets its own transaction scope, which is disposed even if a setter
                // throws. Signals earlier in the sequence have already been through their own
                // scope by then.
                using (channel.BeginTransaction())
                {
                    // With mode OFF only the mode is written. Frequency, power, backoff, sampling
                    // rate and play mode keep their previous values, so a later non-OFF mode
                    // without new values would resume with them.
                    if (awgSignal.Mode != AwgMode.OFF)
                    {
                        channel.Frequency = awgSignal.RfFrequency;
                        channel.FrequencyOffset = awgSignal.FrequencyOffset;
                        channel.Power = awgSignal.PowerDbm;
                        channel.Backoff = awgSignal.Backoff;
                        channel.SamplingFrequency = awgSignal.Fs;
                        channel.PlayMode = awgSignal.PlayMode;
                    }
                    // Mode is assigned after the other parameters inside the same transaction, so
                    // switching on follows the new frequency and power settings.
                    channel.Mode = awgSignal.Mode;
                }
            }
        }

        /// <summary>
        /// Gets the AWG signal configuration.
        /// </summary>
        /// <param name="channel">The channel.</param>
        public AwgSignal GetAwgSignalConfiguration(ChannelId channel)
        {
            var awg = model.GetChannel(channel);
            return new AwgSignal
            {
                Backoff = awg.Backoff,
                Channel = channel,
                FrequencyOffset = awg.FrequencyOffset,
                PlayMode = awg.PlayMode,
                PowerDbm = awg.Power,
                RfFrequency = awg.Frequency,
                Fs = awg.SamplingFrequency,
                Mode = awg.Mode
            };
        }

        /// <summary>
        /// Gets the power range of the specified  channel.
        /// </summary>
        /// <param name="channel">The channel.</param>
        public PowerRange GetPowerRange(ChannelId channel)
        {
            var awg = model.GetChannel(channel);
            return new PowerRange
            {
                Channel = channel,
                MaxPower = awg.MaxPower,
                MinPower = awg.MinPower
            };
        }

        /// <summary>
        /// Loads the signal into the ARB memory of the AWG.
        /// </summary>
        /// <param name="signal">The signal to be Loaded.</param>
        public void LoadSignal(SignalToLoad signal)
        {
            // A null request is ignored silently instead of faulting back to the client.
            if (signal != null)
            {
                var awg = model.GetChannel(signal.Channel);
                awg.LoadSignal(signal.Signal);
            }
        }

        /// <summary>
        /// Unloads the signal from the ARB memory of the AWG.
        /// </summary>
        public void UnloadSignal(ChannelId channel)
        {
            var awg = model.GetChannel(channel);
            awg.UnloadSignal();
        }

        /// <summary>
        /// Sets the AWG triggers.
        /// </summary>
        /// <param name="awgTriggers">The AWG triggers.</param>
        public void SetAwgTriggers(IEnumerable<AwgTrigger> awgTriggers)
        {
            // Each trigger replaces the channel's current trigger. If the same channel appears
            // twice, the last entry wins.
            foreach (var awgTrigger in awgTriggers)
            {
                model.GetChannel(awgTrigger.Channel).Trigger = awgTrigger;
            }
        }

        /// <summary>
        /// Sets the technology packet sample period.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="packetPeriod">The packet period.</param>
        /// <param name="samplePeriod">The sample period.</param>
        public void SetTechnologyPacketSamplePeriod(ChannelId channel, uint packetPeriod, uint samplePeriod)
        {
            // The uint to int casts are unchecked here, so values above int.MaxValue become
            // negative. For example, 3000000000 becomes -1294967296.
            model.GetChannel(channel).SetTechnologyPacketSamplePeriod((int)packetPeriod, (int)samplePeriod);
        }

        /// <summary>
        /// Gets the AWG triggers.
        /// </summary>
        public AwgTrigger GetAwgTriggers(ChannelId channel)
        {
            var awg = model.GetChannel(channel);
            return awg.Trigger;
        }

        /// <summary>
        /// Reset
        /// </summary>
        public void Reset()
        {
            model.Reset();
        }

        /// <summary>
        /// Reset
        /// </summary>
        public void ResetUnitId(int UnitId)
        {
            // UnitId is not used, so this resets the whole model exactly like Reset.
            model.Reset();
        }

        /// <summary>
        /// Gets the available channels.
        /// </summary>
        public IEnumerable<ChannelId> GetAvailableChannels()
        {
            // Select and Cast are deferred, so the channel list is read and cast only when the
            // result is enumerated. Internal channels (9-16 on unit 1) become ChannelIds (101-108).
            return model.GetChannels().Select(c => Utils.FromInternalIndex(c.Channel, 8)).Cast<ChannelId>();
        }

        /// <summary>
        /// Enables the power adjusted event.
        /// </summary>
        public void SubscribesToPowerAdjustedChange()
        {
            // This needs a live operation context on a duplex channel. The callback belongs to the
            // client session making this call.
            var callback = OperationContext.Current.GetCallbackChannel<IPlatformServiceEvents>();
            EventDispatcher.SubscribeClient(callback);
            // Any subscription turns model events on, even if other clients already subscribed.
            model.EnableEvents = true;
        }

        /// <summary>
        /// Disables the power adjusted event.
        /// </summary>
        public void UnsubscribesToPowerAdjustedChange()
        {
            var callback = OperationContext.Current.GetCallbackChannel<IPlatformServiceEvents>();
            EventDispatcher.UnsubscribeClient(callback);
            // Events are turned off only when the last subscribed client has left. Remaining
            // subscribers keep receiving notifications.
            if (EventDispatcher.ClientCount == 0)
            {
                model.EnableEvents = false;
            }
        }

        private void Model_PowerChanged(object sender, int e)
        {
            // The int carried by the model event is the internal channel number (9-16 on unit 1),
            // turned into its ChannelId (101-108) without a range check.
            this.EventDispatcher.DispatchOnAwgPowerChange((ChannelId)Utils.FromInternalIndex(e, 8));
        }

        private void onDisconnect()
        {
            // A disconnect resets the shared model state, not just this session's subscription.
            model.Reset();
            Logger.Debug("AWG Service. Cleaning Cache");
        }
    }
}
