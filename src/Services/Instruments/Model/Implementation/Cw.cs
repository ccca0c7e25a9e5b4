using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Diagnostics;
using Keysight.InstrumentServices.Common;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.Dispatcher;
using Keysight.Uxm.Platform.Services.Instruments.Model.CW;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Ccl.Api.UI.Scpi;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Implementation
{
    /// <summary>
    /// One instance serves one client session, so the event dispatcher and its subscriber list
    /// belong to that session. Reentrant concurrency lets callbacks to the client be made while a
    /// call is in progress.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true, ConcurrencyMode = ConcurrencyMode.Reentrant, IgnoreExtensionDataObject = true)]
    public class Cw : ICw 
    {
        protected static TraceSource Logger = TraceManager.Create("CW");

        private readonly CwModel model;
        private readonly CwEventDispatcher EventDispatcher;

        public Cw(CwModel model)
        {
            // Null is rejected here because every operation and the PowerChanged subscription
            // below need the model.
            this.model = model ?? throw new ArgumentNullException(nameof(model));
            EventDispatcher = new CwEventDispatcher();
            // The handler stays attached for the whole life of this instance; whether anything
            // arrives depends on model.EnableEvents, which the subscribe calls switch.
            model.PowerChanged += Model_PowerChanged;
        }

        /// <summary>
        /// Setups connected channel
        /// </summary>
        /// <param name="channel">CW channel</param>
        /// <param name="connectorId">Connector ID</param>
        public void SetMapping(ChannelId channel, ConnectorId connectorId)
        {
            model.GetChannel(channel).Connector = (Keysight.InstrumentServices.Common.Domain.ConnectorId)connectorId;
        }

        /// <summary>
        /// Returns connected connector ID from the selected CW channel
        /// </summary>
        public ConnectorId GetMapping(ChannelId channel)
        {
            return (ConnectorId)model.GetChannel(channel).Connector;
        }

        /// <summary>
        /// Switch on CW generation on the specified channels
        /// </summary>
        /// <param name="channels">List of channels</param>
		public void SwitchOn(IEnumerable<ChannelId> channels)
        {
            foreach (var channel in channels)
            {
                var uxmTone = model.GetChannel(channel);

                uxmTone.Enabled = true;
            }
        }

        /// <summary>
        /// Switch off CW generation on the specified channels
        /// </summary>
        /// <param name="channels">List of channels</param>
		public void SwitchOff(IEnumerable<ChannelId> channels)
        {
            foreach (var channel in channels)
            {
                var uxmTone = model.GetChannel(channel);

                uxmTone.Enabled = false;
            }
        }

        /// <summary>
        /// Returns whether the selected CW channel is switched on
        /// </summary>
        public bool GetState(ChannelId channel)
        {
            var uxmTone = model.GetChannel(channel);
            return uxmTone.Enabled;
        }

        /// <summary>
        /// Sends the configuration to the selected CW channel
        /// </summary>
        /// <param name="tones">List of Tone configuration data</param>
        public void ConfigureTones(IEnumerable<Tone> tones)
        {
            foreach (var tone in tones)
            {
                var uxmTone = model.GetChannel(tone.Channel);

                // The three settings are grouped in one transaction per tone, so each channel
                // receives them as one change rather than three. A failing channel stops the loop,
                // and tones before it keep their new settings.
                using (uxmTone.BeginTransaction())
                {
                    uxmTone.Frequency = tone.RfFrequency;
                    uxmTone.FrequencyOffset = tone.FrequencyOffset;
                    uxmTone.Power = tone.PowerDbm;
                }
            }
        }

        /// <summary>
        /// Returns the configuration of the selected CW channel
        /// </summary>
        /// <param name="channel">Id channel</param>
        public Tone GetToneConfiguration(ChannelId channel)
        {
			var uxmChannel = model.GetChannel(channel);

            var tone = new Tone
            {
                Channel = channel,
                FrequencyOffset = uxmChannel.FrequencyOffset,
                PowerDbm = uxmChannel.Power,
                RfFrequency = uxmChannel.Frequency
            };

            return tone;
        }


		public FrequencyRange GetFrequencyRange(ChannelId channel)
		{
			var uxmChannel = model.GetChannel(channel);

			var freqRange = new FrequencyRange
			{
				Channel = channel,
				MaxFrequency = uxmChannel.MaxFrequency,
				MinFrequency = uxmChannel.MinFrequency
			};

			return freqRange;
		}

		public PowerRange GetPowerRange(ChannelId channel)
		{
			var uxmChannel = model.GetChannel(channel);

			var powRan = new PowerRange
			{
				Channel = channel,
				MaxPower = uxmChannel.MaxPower,
				MinPower = uxmChannel.MinPower
			};

			return powRan;
		}


        /// <summary>
        /// Reset CW instrument back to Power on state
        /// </summary>
        public void Reset()
        {
            model.Reset();
        }

        /// <summary>
        /// Reset CW instrument back to Power on state
        /// </summary>
        public void ResetUnitId(int UnitId)
        {
            // UnitId is not used; this resets the whole CW model, as Reset does.
            model.Reset();
        }


        /// <summary>
        /// Returns CW channel list
        /// </summary>
        /// <returns>List of CW channels</returns>
        public IEnumerable<ChannelId> GetAvailableChannels()
        {
            // Model channels are internal (9..16 on the second unit); ChannelId counts 101..108.
            return model.GetChannels()
                        .Select(c => (ChannelId)Utils.FromInternalIndex(c.Channel, 8));
        }

        /// <summary>
        /// Subscribes UXM chassis to Power change event
        /// </summary>
        public void SubscribesToPowerAdjustedChange()
        {
            // Needs a duplex WCF call: OperationContext.Current only exists inside a service
            // operation, and the callback channel only exists when the contract declares one.
            var callback = OperationContext.Current.GetCallbackChannel<IPlatformServiceEvents>();

            EventDispatcher.SubscribeClient(callback);
            // Events are enabled on the shared model, not per client, so every subscription turns
            // them on.
            model.EnableEvents = true;
        }

        /// <summary>
        /// Unsubscribes UXM chassis to Power change event
        /// </summary>
        public void UnsubscribesToPowerAdjustedChange()
        {
            var callback = OperationContext.Current.GetCallbackChannel<IPlatformServiceEvents>();

            EventDispatcher.UnsubscribeClient(callback);

            // Events on the model are switched off only when the last subscriber of this session's
            // dispatcher is gone.
            if (EventDispatcher.ClientCount == 0)
            {
                model.EnableEvents = false;
            }
        }

        #region Event handlers
        /// <summary>
        /// The model reports the internal channel number (9..16 on the second unit).
        /// </summary>
        private void Model_PowerChanged(object sender, int e)
        {
            EventDispatcher.DispatchOnCwPowerChange((ChannelId)Utils.FromInternalIndex(e, 8));
        }
        #endregion

        #region Event Extensions
        private void onDisconnect()
        {
            Logger.Debug("CW Service. Cleaning Cache");
        }
        #endregion
    }
}
