/*
 * Exposes a per-session WCF service over a GngModel that drives noise-generator channels. Almost
 * every operation resolves a channel with model.GetChannel and reads or writes its properties, so
 * the channel objects hold all configuration state. Source configuration is written inside a
 * channel transaction, and the source's runtime type chooses between pattern and constant noise.
 * Reads rebuild the matching source type from the channel's NoiseType. Model power-change events
 * are forwarded to this session's subscribed callbacks, and model events stay enabled while at
 * least one client is subscribed.
 */
namespace Keysight.Uxm.Platform.Services.Instruments.Model.Implementation
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Numerics;
	using System.ServiceModel;
	using System.ServiceModel.Channels;
	using Keysight.InstrumentServices.Common;
	using Keysight.Uxm.Platform.Services.Instruments.Dispatcher;
	using Keysight.Uxm.Platform.Services.Instruments.Model.GNG;
	using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;

	/// <summary>
	/// PerSession gives each client session its own instance, so the event dispatcher created in
	/// the constructor holds only that session's callbacks.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true, ConcurrencyMode = ConcurrencyMode.Reentrant, IgnoreExtensionDataObject = true)]
	public class GNG : IGng
	{
		private static readonly string PlatformSharedFolder = AppSettings.GetString("PlatformSharedFolder");

		readonly GngModel model;
		private readonly GngEventDispatcher EventDispatcher;


		public GNG(GngModel gngModel)
		{
			// A null model is rejected here, so every later call can use model without checking
			// it.
			model = gngModel ?? throw new ArgumentNullException("gngModel");
			this.EventDispatcher = new GngEventDispatcher();
			// The handler stays attached for the instance's lifetime; the subscribe methods below
			// only toggle model.EnableEvents.
			model.PowerChanged += Model_PowerChanged;
		}

		public void Reset()
		{
			model.Reset();
		}

		public void SetMapping(ChannelId channel, ConnectorId connectorId)
		{
			// The cast converts between two ConnectorId enums by numeric value, so both must use
			// the same numbers for the same connector.
			model.GetChannel(channel).Connector = (Keysight.InstrumentServices.Common.Domain.ConnectorId)connectorId;
		}

		public IEnumerable<ChannelId> GetAvailableChannels()
		{
			// Model channels are internal (9..16 on the second unit); ChannelId counts 101..108.
			return model.GetChannels().Select(c => (ChannelId)Utils.FromInternalIndex(c.Channel, 8));
		}

		public void SwitchOn(IEnumerable<ChannelId> channels)
		{
			foreach (var channel in channels)
			{
				model.GetChannel(channel).Enabled = true;
			}
		}

		public void SwitchOff(IEnumerable<ChannelId> channels)
		{
			foreach (var channel in channels)
			{
				model.GetChannel(channel).Enabled = false;
			}
		}

		public bool GetState(ChannelId channel)
		{
			return model.GetChannel(channel).Enabled;
		}

		public ConnectorId GetMapping(ChannelId channel)
		{
			return (ConnectorId)model.GetChannel(channel).Connector;
		}

		/// <summary>
		/// The chan argument is not used: the matrix is stored on the model, not on a channel.
		/// </summary>
		public void SetCovarianceMatrix(ChannelId chan, Complex[][] covarianceMatrix)
		{
			model.CovarianceMatrix = covarianceMatrix.Convert();
		}

		public Complex[][] GetCovarianceMatrix(ChannelId chan)
		{
			return model.CovarianceMatrix.Convert();
		}

		public void Source_SetConfiguration(IEnumerable<GngSource> gngSource)
		{
			foreach (var source in gngSource)
			{
				var genChannel = this.model.GetChannel(source.Channel);
				// Disposing the transaction when the using block ends, even if a setter throws,
				// closes the group that covers these writes and the noise-type setup below.
				using (genChannel.BeginTransaction())
				{
					genChannel.Frequency = source.RfFrequency;
					genChannel.FrequencyOffset = source.FrequencyOffset;
					genChannel.Bandwidth = Utils.AWGNBandwidthToDouble(source.Bandwidth);
					genChannel.Power = source.PowerDbm;

					// A PatternNoise source sets pattern noise; any other GngSource falls back to
					// constant noise.
					if (source is PatternNoise patternNoise)
					{
						ConfigPatterNoise(patternNoise);
					}
					else
					{
						ConfigConstantNoise(source);
					}
				}
			}
		}

		public GngSource Source_GetConfiguration(ChannelId channel)
		{
			var genChannel = this.model.GetChannel(channel);
			// Only CONS returns a plain GngSource; any other noise type is read back as
			// PatternNoise.
			if (genChannel.NoiseType == Uxm.Platform.Boards.Interfaces.GngType.CONS)
			{
				return new GngSource()
				{
					Channel = channel,
					Bandwidth = Utils.DoubleToAWGNBandwidth(genChannel.Bandwidth),
					FrequencyOffset = genChannel.FrequencyOffset,
					RfFrequency = genChannel.Frequency,
					PowerDbm = genChannel.Power
				};
			}
			else 
			{
				// The tuple holds the packet and sample position that SetNoiseTechSamplePacket
				// stores in ConfigPatterNoise.
				var (packet, sample) = genChannel.GetNoiseTechSamplePacket();

				var timerTechSample = new TimeCounter()
				{
					SystemCounter = (ulong)genChannel.NoiseSystemTime,
					Packet = (uint)packet,
					Sample = (uint)sample
				};

				var patternNoise = new PatternNoise()
				{
					Channel = channel,
					Bandwidth = Utils.DoubleToAWGNBandwidth(genChannel.Bandwidth),
					FrequencyOffset = genChannel.FrequencyOffset,
					RfFrequency = genChannel.Frequency,
					PowerDbm = genChannel.Power,
					CDelay = (uint)genChannel.NoiseCDelay,
					RestartPeriod = (uint)genChannel.NoiseRestartPeriod,
					Timer = timerTechSample,
					FileToLoad = null
				};

				return patternNoise;
			}
		}

		private void ConfigConstantNoise(GngSource type)
		{
			var genChannel = this.model.GetChannel(type.Channel);
			genChannel.NoiseType = Uxm.Platform.Boards.Interfaces.GngType.CONS;
		}

		private void ConfigPatterNoise(PatternNoise patternNoise)
		{
			var genChannel = this.model.GetChannel(patternNoise.Channel);

			genChannel.NoiseType = Uxm.Platform.Boards.Interfaces.GngType.PATT;
			genChannel.NoiseCDelay = (int)patternNoise.CDelay;
			genChannel.NoiseCDelay = (int)patternNoise.CDelay;
			genChannel.NoiseRestartPeriod = (int)patternNoise.RestartPeriod;
			genChannel.LoadPattern(patternNoise.FileToLoad);

			// Timer precedence: a SystemCounter wins; otherwise Packet and Sample are applied only
			// when both are set. For example, Packet=3 with no Sample leaves the channel's timer
			// unchanged.
			if(patternNoise.Timer.SystemCounter.HasValue)
			{
				genChannel.NoiseSystemTime = (int)patternNoise.Timer.SystemCounter.Value;
			}
			else if(patternNoise.Timer.Packet.HasValue)
			{
				if (patternNoise.Timer.Sample.HasValue)
				{
					genChannel.SetNoiseTechSamplePacket((int)patternNoise.Timer.Packet.Value, (int)patternNoise.Timer.Sample.Value);
				}
			}
		}

		public BandwidthRange GetBandwidthRange(ChannelId channel)
		{
			var gngChannel = this.model.GetChannel(channel);

			return new BandwidthRange()
			{
				Channel = channel,
				MaxBandwidth = gngChannel.MaxBandwidth,
				MinBandwidth = gngChannel.MinBandwidth,
				CurrentBandwidth = gngChannel.Bandwidth
			};
		}

		public PsdRange GetPsdRange(ChannelId channel)
		{
			var gngChannel = this.model.GetChannel(channel);

			return new PsdRange()
			{
				Channel = channel,
				ActualPsdDbm = gngChannel.Psd,
				MaxPsdDbm = gngChannel.MaxPsd,
				MinPsdDbm = gngChannel.MinPsd
			};
		}

		/// <summary>
		/// The range reports the channel's frequency-offset limits, not its absolute RF frequency
		/// limits.
		/// </summary>
		public FrequencyRange GetFrequencyRange(ChannelId channel)
		{
			var gngChannel = this.model.GetChannel(channel);

			return new FrequencyRange()
			{
				Channel = channel,
				MaxFrequency = gngChannel.MaxFrequencyOffset,
				MinFrequency = gngChannel.MinFrequencyOffset
			};
		}

		public void SubscribesToPowerAdjustedChange()
		{
			// Only valid during a WCF call on a duplex channel, because the callback comes from
			// the current operation context.
			var callback = OperationContext.Current.GetCallbackChannel<IPlatformServiceEvents>();
			this.EventDispatcher.SubscribeClient(callback);
			this.model.EnableEvents = true;
		}

		public void UnsubscribesToPowerAdjustedChange()
		{
			var callback = OperationContext.Current.GetCallbackChannel<IPlatformServiceEvents>();
			this.EventDispatcher.UnsubscribeClient(callback);
			// Model events are switched off only after the last callback of this session has left.
			if (this.EventDispatcher.ClientCount == 0)
			{
				this.model.EnableEvents = false;
			}
		}

		private void Model_PowerChanged(object sender, int e)
		{
			// The model reports the internal channel number (9..16 on the second unit).
			this.EventDispatcher.DispatchOnGngPowerChange((ChannelId)Utils.FromInternalIndex(e, 8));
		}
	}
}
