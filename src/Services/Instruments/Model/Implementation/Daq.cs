using System;
using Keysight.Uxm.Platform.Services.Instruments.Dispatcher;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Diagnostics;
using Keysight.InstrumentServices.Common;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Services.Instruments.Model.DAQ;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Logging;
using static Keysight.InstrumentServices.Common.AppSettings;
using ConnectorId = Keysight.Uxm.Platform.Services.Instruments.Model.Interface.ConnectorId;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Implementation
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true, ConcurrencyMode = ConcurrencyMode.Reentrant, IgnoreExtensionDataObject = true)]
    public class Daq : IDaq 
    {
        protected static TraceSource Logger = TraceManager.Create("DAQ");

        private readonly DaqEventDispatcher daqEventDispatcher;
        private readonly DaqModel model;

        /// <summary>
        /// Read once per process from application settings, when the class is first used.
        /// </summary>
        private static readonly string PlatformSharedFolder = GetString("PlatformSharedFolder");

        public Daq(DaqModel model)
        {
            // Null is rejected here because every operation and the CaptureReady subscription
            // below need the model.
            this.model = model ?? throw new ArgumentNullException(nameof(model));
            daqEventDispatcher = new DaqEventDispatcher();
            // Each finished capture is fetched and pushed to this session's subscribers, but only
            // while model.EnableEvents is true.
            model.CaptureReady += Model_CaptureReady;
        }

        /// <summary>
        /// Setup connected channel
        /// </summary>
        /// <param name="channel">Output received channel</param>
        /// <param name="connector">Connector ID</param>
        public void SetMapping(RxChannelId channel, ConnectorId connector)
        {
            model.GetChannel(channel).Connector = (Keysight.InstrumentServices.Common.Domain.ConnectorId)connector;
        }

        /// <summary>
        /// Reconfigure link properties
        /// </summary>
        /// <param name="channel">Output received channel</param>
        /// <param name="connector">Connector ID</param>
        /// <param name="newFreq">New Main frequency</param>
        public void ReconfigureMapping(RxChannelId channel, ConnectorId connector, double newFreq)
        {
            var uxmChannel = model.GetChannel(channel);

            // Connector and frequency are changed in one transaction, so the channel never sees
            // the new connector with the old frequency.
            using (uxmChannel.BeginTransaction())
            {
                uxmChannel.Connector = (Keysight.InstrumentServices.Common.Domain.ConnectorId)connector;
                uxmChannel.Frequency = newFreq;
            }
        }

        /// <summary>
        /// Returns connected connector ID from the selected data acquisition channel
        /// </summary>
        public ConnectorId GetMapping(RxChannelId channel)
        {
            return (ConnectorId)model.GetChannel(channel).Connector;
        }

        /// <summary>
        /// Sends the configuration to the selected data acquisition channel
        /// </summary>
        /// <param name="channelConfig">Data capture channel configuration</param>
        public void ConfigureChannel(ChannelConfig channelConfig)
        {
            var uxmChannel = model.GetChannel(channelConfig.Channel);

            // Power, frequency and offset are applied together as one change.
            using (uxmChannel.BeginTransaction())
            {
                uxmChannel.Power = channelConfig.EIP;
                uxmChannel.Frequency = channelConfig.RfFrequency;
                uxmChannel.FrequencyOffset = channelConfig.FrequencyOffset;
            }
        }

        /// <summary>
        /// Sends the configuration to the selected data acquisition channel
        /// </summary>
        /// <param name="channelsConfig">List of DaqChannels configuration data</param>
        public void ConfigureChannels(IEnumerable<ChannelConfig> channelsConfig)
        {
            // Configured one channel at a time; if one fails, the channels before it stay
            // configured and the ones after it are left unchanged.
            foreach (var config in channelsConfig)
                ConfigureChannel(config);
        }

        /// <summary>
        /// Setups connected link with received channel
        /// </summary>
        /// <param name="link">Link Configuration</param>
        public void ConfigureLink(ChannelLink link)
        {
            var daqChannel = model.GetChannel(link.Channel);

            daqChannel.Link = link;
        }

        /// <summary>
        /// Returns the link configured on the received channel
        /// </summary>
        /// <param name="channel">Output received channel</param>
        public ChannelLink GetLinkConfiguration(RxChannelId channel)
        {
            var uxmChannel = model.GetChannel(channel);

            return uxmChannel.Link;
        }

        /// <summary>
        /// Disables a UXM channel (RX1 or RX2)
        /// </summary>
        /// <param name="channel">Channel1 or Channel2</param>
        public void DisableLink(RxChannelId channel)
        {
            var channelId = model.GetChannel(channel);

            channelId.Link = null;
        }

        /// <summary>
        /// Sends the configuration to the selected data acquisition channel
        /// </summary>
        /// <param name="channelProperties">Data capture channel properties</param>
        public void EnableChannel(ChannelProperties channelProperties)
        {
            var uxmChannel = model.GetChannel(channelProperties.Channel);

            // The check only applies when the channel has no link. A linked channel may be enabled
            // even when its power or frequency is unset (NaN) or Samples is 0.
            if (uxmChannel.Link == null)
            {
                if (double.IsNaN(uxmChannel.Power) || double.IsNaN(uxmChannel.Frequency) || channelProperties.Samples == 0)
                {
                    throw new NotSupportedException($"Channel cannot be enabled without configure it first. Some of this values are not configured: EIP = {uxmChannel.Power}, RfFreq = {uxmChannel.Frequency}, Samples = {channelProperties.Samples}");
                }
            }

            using (uxmChannel.BeginTransaction())
            {
                uxmChannel.Samples = channelProperties.Samples;
                uxmChannel.Rate = channelProperties.Rate;
                // The rate is truncated to int before the test, so any rate from 1228800 up to,
                // but not including, 1228801 clears the frequency offset.
                if((int)uxmChannel.Rate == 1228800)
                {
                    // NaN marks the offset as not configured, the same way NaN in Power or
                    // Frequency marks those values as unset in the check above.
                    uxmChannel.FrequencyOffset = double.NaN;
                    Logger.Debug("As sampling rate is 1228.8, FreqOffset will not be configured.");
                }

                // Enabling happens inside the same transaction as samples and rate, so the channel
                // is switched on with its new settings applied.
                uxmChannel.Enabled = true;
            }
        }

        /// <summary>
        /// Sends the configuration to the selected data acquisition channel
        /// </summary>
        /// <param name="channelsProperties">List of DaqChannels properties to enable</param>
        public void EnableChannels(IEnumerable<ChannelProperties> channelsProperties)
        {
            // Stops at the first channel that fails the configuration check; channels already
            // enabled stay enabled.
            foreach (var channelProperties in channelsProperties)
            {
                EnableChannel(channelProperties);
            }
        }

        /// <summary>
        /// Gets the selected data acquisition channel
        /// </summary>
        /// <param name="channelId">Channel Id</param>
        /// <returns>DaqChannel</returns>
        public ChannelProperties GetChannelProperties(RxChannelId channelId)
        {
            var daqChannel = model.GetChannel(channelId);

            // Only rate and samples are returned here; power, frequency and offset come from
            // GetChannelConfiguration.
            var channelProperties = new ChannelProperties
            {
                Channel = channelId,
                Rate = daqChannel.Rate,
                Samples = daqChannel.Samples,
            };

            return channelProperties;
        }

        /// <summary>
        /// Returns the configuration of the selected data acquisition channel
        /// </summary>
        /// <param name="channelId">Id channel</param>
        /// <returns>Data capture channel configuration</returns>
        public ChannelConfig GetChannelConfiguration(RxChannelId channelId)
        {
            var uxmChannel = model.GetChannel(channelId);

            var ChannelConfig = new ChannelConfig
            {
                Channel = channelId,
                EIP = uxmChannel.Power,
                FrequencyOffset = uxmChannel.FrequencyOffset,
                RfFrequency = uxmChannel.Frequency
            };

            return ChannelConfig;
        }

        /// <summary>
        /// Disables a UXM channel (DAQ channel)
        /// </summary>
        /// <param name="channels">List of channels</param>
        public void DisableChannel(IEnumerable<RxChannelId> channels)
        {
            foreach (var c in channels)
                DisableChannel(c);
        }

        /// <summary>
        /// Disables a UXM channel (DAQ channel)
        /// </summary>
        /// <param name="channel">Channel1 or Channel2</param>
        public void DisableChannel(RxChannelId channel)
        {
            var channelId = model.GetChannel(channel);

            channelId.Enabled = false;
        }

        /// <summary>
        /// Initiates Capture
        /// </summary>
        /// <param name="channels">List of DaqChannel</param>
        public void Initiate(IEnumerable<RxChannelId> channels, int timeout)
        {
            // Channels are started one after another, so their captures do not begin at the same
            // moment. InitiateAll starts every channel of a unit together.
            foreach (var channel in channels)
            {
                model.GetChannel(channel).Initiate(timeout);
            }
        }

        /// <summary>
        /// Initiates Capture sync
        /// </summary>
        /// <param name="channelId">DaqChannel</param>
        /// <param name="timeout">Timeout value for capture</param>
        public void InitiateFormatCapture(RxChannelId channelId, FormatTechnology technology, int timeout)
        {
            var channel = model.GetChannel(channelId);

            channel.Initiate(technology, timeout);
        }

        /// <summary>
        /// Initiates captures in all UXM channels of current identity. Used to launch a synchronous multiport capture
        /// </summary>
        /// <param name="timeout">Timeout value for capture</param>
        public void InitiateAll(int UnitId, int timeout)
        {
            // UnitId chooses which unit's channels start together; other units are not touched.
            model.FromUnit(UnitId).Initiate(timeout);
        }

        /// <summary>
        /// Stops Capture
        /// </summary>
        /// <param name="channels">List of DaqChannel</param>
		public void Abort(IEnumerable<RxChannelId> channels)
        {
            foreach (var channel in channels)
            {
                model.GetChannel(channel).Abort();
            }
        }

        /// <summary>
        /// Aborts Captures in all UXM channels of current identity. Used to abort a synchronous multiport capture
        /// </summary>
        public void AbortAll(int UnitId)
        {
            model.FromUnit(UnitId).Abort();
        }

        /// <summary>
        /// Sets the buffer size for each channel in milliseconds
        /// </summary>
        /// <param name="techCounters">List of technologies with the buffer sizes</param>
		public void SetChannelTechnologyPeriod(IEnumerable<TechnologyCounters> techCounters)
        {
            foreach (var tc in techCounters)
            {
                model.GetChannel(tc.Channel).Counters = tc;
            }
        }

        /// <summary>
        /// Gets buffer size for the specified channel
        /// </summary>
        /// <param name="channel">Received channel</param>
        /// <returns>Buffer size for each technology in ms</returns>
        public TechnologyCounters GetChannelTechnologyPeriod(RxChannelId channel)
        {
            return model.GetChannel(channel).Counters;
        }

        /// <summary>
        /// Gets Trigger configuration for the selected channel
        /// </summary>
        /// <param name="channel">Received channel</param>
        public DaqTrigger GetTriggerConfig(RxChannelId channel)
        {
            return model.GetChannel(channel).Trigger;
        }


        /// <summary>
        /// Configures Trigger for the selected channel
        /// </summary>
        /// <param name="triggers">List of Threshold configuration</param>
        public void ConfigureTriggers(IEnumerable<DaqTrigger> triggers)
        {
            foreach (var trigger in triggers)
            {
                ConfigureTrigger(trigger);
            }
        }

        /// <summary>
        /// Configures Trigger for the selected channel
        /// </summary>
        /// <param name="trigger">Threshold configuration</param>
        public void ConfigureTrigger(DaqTrigger trigger)
        {
            var channel = model.GetChannel(trigger.Channel);

            channel.Trigger = trigger;
        }

        /// <summary>
        /// Fetches data capture buffer from the specified channels.
        /// </summary>
        /// <param name="channels">List of channels from witch data will be fetched.</param>
        /// <returns>List of captured data</returns>
        public IEnumerable<CaptureData> FetchData(IEnumerable<RxChannelId> channels)
        {
            // Results come back in the same order as the channels were asked for. One failing
            // fetch fails the whole call, and no partial list is returned.
            var ret = new List<CaptureData>();

            foreach (var channel in channels)  
                ret.Add(FetchDataChannel(channel));

            return ret;
        }

        /// <summary>
        /// Reset Daq instrument back to Power on state
        /// </summary>
        public void Reset()
        {
            model.Reset();
            // A reset also drops every capture subscriber of this session, but leaves
            // model.EnableEvents as it was.
            daqEventDispatcher.UnsubscribeAllClient();
        }

        /// <summary>
        /// Reset Daq instrument back to Power on state for a specific UId
        /// </summary>
        public void ResetUnitId(int UnitId)
        {
            model.FromUnit(UnitId).Reset();
            // Only the given unit is reset, yet all subscribers of this session are dropped,
            // including those waiting on other units.
            daqEventDispatcher.UnsubscribeAllClient();
        }

        /// <summary>
        /// Returns DAQ channel list
        /// </summary>
        /// <returns>List of DAQ channels</returns>
        public IEnumerable<RxChannelId> GetAvailableChannels()
        {
            return model.GetChannels()
                        .Select(c => (RxChannelId)Utils.FromInternalIndex(c.Channel, 4))
                        .ToList();
        }

        /// <summary>
        /// Fetches data capture buffer from the selected channel
        /// </summary>
        /// <param name="channel">Channel for fetching data</param>
        /// <returns>Returns captured data buffer</returns>
        public CaptureData FetchDataChannel(RxChannelId channel)
        {
            var uxmChannel = model.GetChannel(channel);

            return uxmChannel.Fetch();
        }

        /// <summary>
        /// Sets the capture delay offset to sync the data of a multi-instrument capture.
        /// The capture delay offset is a way to achieve some syncronization between instruments, since this feature is not supported by firmware. 3 us should be added for each system in master-slave configuration
        /// </summary>
        /// <param name="delay">Capture delay</param>
        /// <param name="unitId">UnitId</param>
        public void ConfigureCaptureCompensationDelay(int delay, int unitId)
        {
            // Per the summary, add 3 us for each system in a master-slave chain; for example, two
            // slaves behind a master give 6 us. The units of the int are whatever the model
            // expects.
            model.FromUnit(unitId).CaptureCompensationDelay = delay;
        }

        /// <summary>
        /// Gets the configured capture delay offset
        /// </summary>
        /// <returns>Captured delay configured</returns>
        public int GetCaptureCompensationDelay(int unitId)
        {
            return model.FromUnit(unitId).CaptureCompensationDelay;
        }

        #region Event handlers
        /// <summary>
        /// Runs on the model's event thread, not inside a client call. The fetch happens here, so a
        /// fetch exception escapes into the code that raised the event.
        /// </summary>
        private void Model_CaptureReady(object sender, int c)
        {
            // Only the channel number c is given, so the data is fetched through GetRxChannel and
            // sent to every subscriber.
            daqEventDispatcher.DispatchOnCaptureReady(model.GetRxChannel(c).Fetch());
        }
        #endregion

        /// <summary>
        /// Subscribes UXM chassis to Capture Ended event
        /// </summary>
        public void SubscribesToCaptureReady()
        {
            var callback = OperationContext.Current.GetCallbackChannel<IPlatformServiceEvents>();

            daqEventDispatcher.SubscribeClient(callback);
            model.EnableEvents = true;
        }

        /// <summary>
        /// Unsubscribes UXM chassis to Capture Ended event
        /// </summary>
        public void UnsubscribesToCaptureReady()
        {
            var callback = OperationContext.Current.GetCallbackChannel<IPlatformServiceEvents>();

            daqEventDispatcher.UnsubscribeClient(callback);

            // Events on the model are switched off only when the last subscriber of this session's
            // dispatcher is gone.
            if (daqEventDispatcher.ClientCount == 0)
            {
                model.EnableEvents = false;
            }
        }

    }
}
