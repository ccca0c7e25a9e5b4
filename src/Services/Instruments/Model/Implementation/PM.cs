/*
 * Exposes power-meter receive channels as a per-session WCF service, with every call forwarded to
 * a channel taken from the shared PmModel through GetChannel. Mapping, enabled state and
 * measurement settings are read and written as properties on that channel. ConfigureAndMeasure
 * chains Configure, a short pause and Measure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.Model.PM;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Implementation
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true, ConcurrencyMode = ConcurrencyMode.Reentrant, IgnoreExtensionDataObject = true)]
	public class PM : IPM
	{
		private readonly PmModel Model;

		public PM(PmModel model)
		{
			Model = model ?? throw new ArgumentNullException(nameof(model));
		}

        public void SetMapping(RxChannelId channel, ConnectorId connectorId)
		{
			// A direct cast keeps the numeric value, so the interface and domain ConnectorId enums
			// must share the same underlying values; GetMapping casts back the same way.
			Model.GetChannel(channel).Connector = (Keysight.InstrumentServices.Common.Domain.ConnectorId)connectorId;
		}

        public ConnectorId GetMapping(RxChannelId channel)
		{
			return (ConnectorId)Model.GetChannel(channel).Connector;
		}

		public void SwitchOn(IEnumerable<RxChannelId> channels)
		{
			foreach (var channel in channels)
			{
				// Channels are enabled one at a time in the order given; an empty sequence changes
				// nothing.
				Model.GetChannel(channel).Enabled = true;
			}
		}

		public void SwitchOff(IEnumerable<RxChannelId> channels)
		{
			foreach (var channel in channels)
			{
				Model.GetChannel(channel).Enabled = false;
			}
		}

		public bool GetState(RxChannelId channel)
		{
			return Model.GetChannel(channel).Enabled;
		}

		public void Configure(IEnumerable<MeasureProperties> measures)
		{
			foreach (var meas in measures)
			{
				var pmchannel = Model.GetChannel(meas.Channel);
				// All four settings are assigned inside one BeginTransaction scope, which is
				// disposed after the last one. If a channel appears twice, the later entry's
				// values win because entries are applied in order.
				using (pmchannel.BeginTransaction())
				{
					pmchannel.Frequency = meas.RfFrequency;
					pmchannel.FrequencyOffset = meas.FrequencyOffset;
					pmchannel.Power = meas.EIP;
					pmchannel.Length = meas.Length;
				}
			}
		}

        public double Measure(RxChannelId channel)
		{
			return Model.GetChannel(channel).Measure();
		}

		public double ConfigureAndMeasure(MeasureProperties meas)
		{
			Configure(new[] { meas });
			// Waits 20 ms after configuring before Measure reads the channel.
			Thread.Sleep(20);
			return Measure(meas.Channel);
		}

		public MeasureProperties GetMeasureConfiguration(RxChannelId channel)
		{
			var pmchannel = Model.GetChannel(channel);
			// Channel echoes the argument; the other fields are read back from the model channel.
			return new MeasureProperties
			{
				Channel = channel,
				EIP = pmchannel.Power,
				FrequencyOffset = pmchannel.FrequencyOffset,
				Length = pmchannel.Length,
				RfFrequency = pmchannel.Frequency,
			};
		}

		public void Reset()
		{
			Model.Reset();
		}

		public void ResetUnitId(int UnitId)
		{
			Model.Reset();
		}

		public IEnumerable<RxChannelId> GetAvailableChannels()
		{
            // Model channels are internal (5..8 on the second unit); RxChannelId counts 101..104.
            return Model.GetChannels().Select(c => (RxChannelId)Utils.FromInternalIndex(c.Channel, 4));
		}

		/// <summary>
		/// One TraceSource named "PM", shared by all instances because it is static.
		/// </summary>
		protected static TraceSource Logger = TraceManager.Create("PM");

		private void onDisconnect()
		{
		Logger.Debug("PM Service. Cleaning Cache");
		}
	}
}
