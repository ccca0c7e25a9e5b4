using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Keysight.HiSlip.Client.Scpi;
using Keysight.Uxm.Platform.Boards;
using Keysight.Uxm.Platform.Boards.Interfaces;
using Keysight.Uxm.Platform.Instruments.HiSlipInstrument;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals;
using Keysight.InstrumentServices.Common;
using Keysight.InstrumentServices.Common.Domain;
using ConnectorId = Keysight.Uxm.Platform.Services.Instruments.Model.Interface.ConnectorId;

namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Generators
{
	/// <summary>
	///     Interacts with the DAQ instrument of an unit.
	/// </summary>
	internal class DaqGenerator : GeneratorBase<DaqRxSignal>, IDaqGenerator
	{
		// Logger
		protected static TraceSource Logger = TraceManager.Create("DAQ");

		// FTP Host
		private static readonly string FtpHost = AppSettings.GetString("FtpHostAddress");

		private bool memoryInitialized;

		internal IInstrumentDaq2 Instrument;

		// Format Instrument
		internal IInstrumentPpmL1 FormatInstrument;

		// Keeps a copy of the triggers configured in the board.
		private Dictionary<int, DaqTrigger> LastTriggerConfig;

		// To avoid capture replication during multiple FetchData() calls
		private Dictionary<int, CaptureData> DataFetched;

		// Lock objects
		private readonly object initLock = new object();
		private readonly object fetchLock = new object();

		/// <summary>
		///     Initializes a new instance of the <see cref="DaqGenerator" /> class.
		/// </summary>
		/// <param name="daqInstrument">Instrument instance.</param>
		public DaqGenerator(IInstrumentDaq2 daqInstrument, int rol) : base(rol)
		{
			if (daqInstrument == null) throw new ArgumentNullException("daqInstrument");
			Instrument = daqInstrument;
			LastTriggerConfig = new Dictionary<int, DaqTrigger>();
			DataFetched = new Dictionary<int, CaptureData>();
		}

		#region Implementation of IDaqGenerator

		#region CaptureReady

		/// <summary>
		///     Occurs when capture is ready.
		/// </summary>
		public event EventHandler<int> CaptureReady;

		#endregion

		#region Methods

		/// <summary>
		///     Initiate all measurements for all configured channels.
		/// </summary>
		public void Initiate()
		{
			lock (fetchLock)
			{ 
				Instrument.InitiateCapture();
				// Any fetched data from the previous capture is dropped, so the next FetchData
				// reads the new capture.
				DataFetched.Clear();
			}
		}

		/// <summary>
		///     Initiate measurements for the specified channel.
		/// </summary>
		/// <param name="channel">The channel.</param>
		public void Initiate(int channel)
		{
			lock (fetchLock)
			{ 
				var channelCompensatedIndex = Utils.GetUXMCompensatedIndex(channel, 4);
				Instrument.InitiateCapture(new[] {channelCompensatedIndex});

				// Only this channel's cached result is invalidated. Other channels keep theirs.
				if (DataFetched.ContainsKey(channel))
				{
					DataFetched.Remove(channel);
				}
			}
		}

		/// <summary>
		///		Initiate the measurements for Format trigger
		/// </summary>
		public void Initiate(int channelId, FormatTechnology technology)
		{		
			// The format instrument must be connected before the DAQ channel is armed, else nothing
			// is armed. It is then started after the DAQ, so the DAQ is already waiting when the
			// format trigger fires.
			if (!CheckInstrumentConnection(technology))
			{
				throw new ArgumentException($"Capture cannot be initiated because the {technology} format instrument is not connected");
			}

			Initiate(channelId);							
			FormatInstrument.Initiate();		
		}

		/// <summary>
		///     Aborts all measurements for all configured channels.
		/// </summary>
		public void Abort()
		{
			try
			{
				// Abort is sent through a clone of the instrument, so it can be issued while
				// the main instance is blocked in a fetch or query.
				var clone = (IInstrumentDaq2)Instrument.Clone();
				clone.AbortCapture();
				Logger.Info("Capture aborted in all channels");
			}
			catch (SCPIException e)
			{
				// An interrupted query is the expected result when an abort cuts a running
				// fetch short, so it is swallowed. Other SCPI errors propagate.
				if (e.Reason != SCPIDriverError.QueryInterrupted)
				{
					throw;
				}
			}
			finally
			{
				// Cached results are dropped even if the abort fails, so the next fetch always
				// reads fresh data. Only this waits for a running fetch; the abort above does not.
				lock (fetchLock)
				{
					DataFetched.Clear();
				}
			}
		}

		/// <summary>
		///     Aborts measurements for the specified channel.
		/// </summary>
		/// <param name="channel">The channel to be asborted.</param>
		public void Abort(int channel)
		{
			try
			{
				var channelCompensatedIndex = Utils.GetUXMCompensatedIndex(channel, 4);
				var clone = (IInstrumentDaq2)Instrument.Clone();
				clone.AbortCapture(new[] {channelCompensatedIndex});
				Logger.Info($"Capture aborted in channel {channel}");
			}
			catch (SCPIException e)
			{
				if (e.Reason != SCPIDriverError.QueryInterrupted)
				{
					throw;
				}
			}
			finally
			{
				lock (fetchLock)
				{
					if (DataFetched.ContainsKey(channel))
					{
						DataFetched.Remove(channel);
					}
				}
			}
		}

		public bool IsChannelDisabled(int channel)
		{
			var compensatedChannel = Utils.GetUXMCompensatedIndex(channel, 4);
			var prop = GetChannelProperties(compensatedChannel);
			// A channel that reports zero samples is treated as disabled.
			return prop.Samples == 0;
		}

		#endregion

		#endregion

		public override void SetConfiguration(DaqRxSignal daq)
		{
			var properties = new ChannelProperties() {Channel = (RxChannelId)daq.Channel, Rate = daq.Rate, Samples = daq.Samples};

			// NaN marks a parameter as unchanged. ConfigureChannel is sent only when at least one
			// of the three changed.
			var sourcePower = double.NaN;
			var freqOffset = double.NaN;
			var sourceFrequency = double.NaN;

			if (daq.PowerChanged)
			{
				sourcePower = daq.SourcePower;
			}

			if (daq.FrequencyOffsetChanged)
			{
				freqOffset = daq.FrequencyOffset;
			}

			if (daq.FrequencyChanged)
			{
				sourceFrequency = daq.SourceFrequency;
			}

			var channelCompensatedIndex = Utils.GetUXMCompensatedIndex(daq.Channel, 4);
			if (!double.IsNaN(sourcePower) || !double.IsNaN(freqOffset) || !double.IsNaN(sourceFrequency))
			{
				Instrument.ConfigureChannel(channelCompensatedIndex, sourcePower, freqOffset, sourceFrequency);
			}

			// A change in sample rate also goes through the enable path, because the rate is only
			// applied when the channel is enabled.
			if (daq.StateChanged || daq.SampleRateChanged)
			{
				SetChannelState(daq.Channel, daq.State, properties);
			}

		}

		/// <summary>
		///     Sets the mappings between ID Connector and ID Channel.
		/// </summary>
		/// <param name="rxSignal"></param>
		public void SetMapping(Signal rxSignal)
		{
			var daq = (DaqRxSignal)rxSignal;

			Utils.UpdateFrequency(daq);

			var channelCompensatedIndex = Utils.GetUXMCompensatedIndex(daq.Channel, 4);
			var connectorCompensatedId = Utils.GetUXMCompensatedConnector(rxSignal.SourceConnector.Id);
			Instrument.SetMapping(channelCompensatedIndex, connectorCompensatedId);
		}

		/// <summary>
		///     Gets the ID connector based on the ID channel.
		/// </summary>
		/// <param name="channel">The ID channel.</param>
		/// <returns>The ID of the Rx connector the tells which RF Rx is acquiring date.</returns>		
		public ConnectorId GetMapping(int channel)
		{
			var channelIndex = Utils.GetUXMCompensatedIndex(channel, 4);
			var instrumentChannelConnector = Instrument.GetMapping(channelIndex);
			// The board returns a unit-local connector. The offset of 8 per unit turns it into a
			// global connector id, so unit 1 and local connector 3 give 11.
			return (ConnectorId)(int)(instrumentChannelConnector + UnitId * 8);
		}

		/// <summary>
		///     Resets the DaqSettings instrument.
		/// </summary>
		public void Reset()
		{
			Instrument.Reset();
			ClearCache();
		}

		/// <summary>
		///     Sets the period of date packet.
		/// </summary>
		/// <param name="technologyCounters">Technology parameters</param>                 
		public void SetChannelTechnologyPeriod(TechnologyCounters technologyCounters)
		{
			var channel = Utils.GetUXMCompensatedIndex(technologyCounters.Channel);
			Instrument.SetChannelTimedPeriod(channel, technologyCounters.PacketPeriod, technologyCounters.SamplePeriod);
		}

		/// <summary>
		///     Gets the period of date packet.
		/// </summary>
		/// <param name="channel">The ID channel.</param>		
		public TechnologyCounters GetChannelTechnologyPeriod(int channel)
		{
			var channelCompensatedIndex = Utils.GetUXMCompensatedIndex(channel, 4);
			uint packetPeriod, samplePeriod;
			Instrument.GetChannelTimedPeriod(channelCompensatedIndex, out packetPeriod, out samplePeriod);
			return new TechnologyCounters()
			{
				PacketPeriod = packetPeriod,
				SamplePeriod = samplePeriod
			};
		}

		/// <summary>
		///		Gets the configuration parameters for the specified channel
		/// </summary>		
		public ChannelConfig GetChannelConfig(int channel)
		{
			var channelCompensatedIndex = Utils.GetUXMCompensatedIndex(channel, 4);
			double eip, freqOffset, rf;
			Instrument.GetChannelConfig(channelCompensatedIndex, out eip, out freqOffset, out rf);
			return new ChannelConfig()
			{
				Channel = (RxChannelId)channel,
				EIP = eip,
				FrequencyOffset = freqOffset,
				RfFrequency = rf
			};
		}

		/// <summary>
		///     Disables the channel.
		/// </summary>
		/// <param name="channel">The id channel.</param>
		public void DisableChannel(int channel)
		{
			var channelCompensatedIndex = Utils.GetUXMCompensatedIndex(channel, 4);
			Instrument.DisableChannel(new[] {channelCompensatedIndex});
		}

		/// <summary>
		///     Enables the channel.
		/// </summary>
		public void EnableChannel(ChannelProperties daqProperties)
		{
			// A zero or negative sample count is rejected before any command is sent.
			if (daqProperties.Samples <= 0) throw new ArgumentException("Number of samples cannot be less or equal to zero.");

			int channel = Utils.GetUXMCompensatedIndex(daqProperties.Channel);
			Instrument.EnableChannel(channel, daqProperties.Samples, (int)daqProperties.Rate);
		}

		/// <summary>
		///     Get the properties of the channel.
		/// </summary>
		/// <param name="channel">The id channel.</param>
		/// <returns>Data Acquisition properties.</returns>
		public ChannelProperties GetChannelProperties(int channel)
		{
			var channelCompensatedIndex = Utils.GetUXMCompensatedIndex(channel, 4);
			var daqParam = Instrument.GetChannelParameters(channelCompensatedIndex);

			var daqProp = new ChannelProperties()
			{
				Channel = (RxChannelId)channel,
				Rate = (SamplingRate)daqParam.Rate,
				Samples = daqParam.Samples
			};
			return daqProp;
		}

		/// <summary>
		///     Configures the Uplink/Downlink link between a channel and a cell group.
		/// </summary>
		/// <param name="link">Uplink or downlink link</param>
		public void ConfigureLink(ChannelLink link)
		{
			// Link types other than UL and DL are ignored without error.
			if (link is LinkUL)
			{				
				ConfigureLinkUL((LinkUL)link);
			}
			else if (link is LinkDL)
			{
				ConfigureLinkDL((LinkDL)link);
			}
		}

		/// <summary>
		///     Disables the link.
		/// </summary>
		/// <param name="channel">The id channel.</param>
		public void DisableLink(int channel)
		{
			var channelCompensatedIndex = Utils.GetUXMCompensatedIndex(channel, 4);
			// Any link is cleared by setting it to none.
			Instrument.SetChannelLink(channelCompensatedIndex, "NONE,1");
		}

		/// <summary>
		///     Configures the trigger.
		/// </summary>
		/// <param name="trigger">The value of trigger.</param>
		public void ConfigureTrigger(DaqTrigger trigger)
		{
			//To avoid blocking during capture process
			lock (initLock)
			{
				// The cache is loaded from the board before the first read, so comparisons and
				// per-field updates work on the board's current settings.
				InitMemory();

				var channelCompensatedIndex = Utils.GetUXMCompensatedIndex(trigger.Channel);

				// A format trigger holds the DAQ channel with a hold trigger that keeps the
				// caller's delays. The format instrument is then reset and given the condition, so
				// it decides when the capture fires.
				if (trigger is FormatTrigger)
				{
					// If connecting fails, nothing is configured and the trigger is rejected.
					if (!CheckInstrumentConnection(((FormatTrigger)trigger).Technology))
					{
						throw new ArgumentException($"Format trigger cannot be configured because the {((FormatTrigger)trigger).Technology} format instrument is not connected");
					}

					var holdTrigger = new HoldTrigger
					{
						Channel = trigger.Channel,
						ArmDelay = trigger.ArmDelay,
						Delay = trigger.Delay,
						Pretrigger = trigger.Pretrigger
					};
					ConfigureHoldTrigger(holdTrigger);
					FormatInstrument.Reset();

					if (trigger is PRACHTrigger)
					{					
						FormatInstrument.ConfigureCaptureTrigger(2, (int)((FormatTrigger)trigger).CellId);					
					}
					else if (trigger is PowerTrigger)
					{
						FormatInstrument.ConfigurePowerBasedCapture(((PowerTrigger)trigger).Power);
						FormatInstrument.ConfigureCaptureTrigger(1, (int)((FormatTrigger)trigger).CellId);					
					}
					else if (trigger is EVMAboveTrigger)
					{
						FormatInstrument.ConfigureCaptureChannel(((EVMAboveTrigger)trigger).ProtocolChannel.ToString());
						FormatInstrument.ConfigureEVMBasedCapture(((EVMAboveTrigger)trigger).EVM);
						FormatInstrument.ConfigureCaptureTrigger(4, (int)((FormatTrigger)trigger).CellId);
					}
					else if (trigger is EVMUnderTrigger)
					{
						FormatInstrument.ConfigureCaptureChannel(((EVMUnderTrigger)trigger).ProtocolChannel.ToString());
						FormatInstrument.ConfigureEVMBasedCapture(((EVMUnderTrigger)trigger).EVM);
						FormatInstrument.ConfigureCaptureTrigger(8, (int)((FormatTrigger)trigger).CellId);
					}
					else if (trigger is ExpectedChannelTrigger)
					{
						FormatInstrument.ConfigureCaptureChannel(((ExpectedChannelTrigger)trigger).ProtocolChannel.ToString());
						FormatInstrument.ConfigureCaptureTrigger(16, (int)((FormatTrigger)trigger).CellId);
					}
				}
				else if (!trigger.Equals(LastTriggerConfig[channelCompensatedIndex]))
				{
					// Any format instrument that answers is aborted before a plain trigger is
					// written, so a running format-based capture does not keep driving this
					// channel. Each check may also create and connect that instrument.
					if (CheckInstrumentConnection(FormatTechnology.NR) || CheckInstrumentConnection(FormatTechnology.LTE))
					{
						FormatInstrument.Abort();
					}

					if (trigger is ImmediateTrigger)
					{
						ConfigureImmediateTrigger((ImmediateTrigger)trigger);
					}
					else if (trigger is ExternalTrigger)
					{
						ConfigureExternalTrigger((ExternalTrigger)trigger);
					}
					else if (trigger is TimerPeriodTrigger)
					{
						ConfigureTimerPeriodTrigger((TimerPeriodTrigger)trigger);
					}
					else if (trigger is TimerEventTrigger)
					{
						ConfigureTimerEventTrigger((TimerEventTrigger)trigger);
					}
					else if (trigger is HoldTrigger)
					{
						ConfigureHoldTrigger((HoldTrigger)trigger);
					}
				}

				// A clone is stored so later changes the caller makes to its own trigger object do
				// not alter the cached board state.
				LastTriggerConfig[channelCompensatedIndex] = trigger.Clone() as DaqTrigger;
			}
		}

		/// <summary>
		///     Sets/Changes the capture arm delay.
		/// </summary>
		/// <param name="channel">The id channel.</param>
		/// <param name="armDelay">Capture arm delay.</param>
		public void SetTriggerCaptureArmDelay(int channel, double armDelay)
		{
			//To avoid blocking during capture process
			lock (initLock)
			{
				InitMemory();

				var channelCompensatedIndex = Utils.GetUXMCompensatedIndex(channel, 4);
				Instrument.SetTriggerCaptureArmDelay(channelCompensatedIndex, armDelay);
				// The cache is updated after the board write, so a failed write leaves the cache
				// unchanged. Fractions are truncated by the cast.
				LastTriggerConfig[channelCompensatedIndex].ArmDelay = (ulong)armDelay;

			}
		}

		/// <summary>
		///     Sets the capture delay.
		/// </summary>
		/// <param name="channel">The id channel.</param>
		/// <param name="delay">Capture delay.</param>
		public void SetTriggerCaptureDelay(int channel, double delay)
		{
			//To avoid blocking during capture process
			lock (initLock)
			{
				InitMemory();

				var channelCompensatedIndex = Utils.GetUXMCompensatedIndex(channel, 4);
				Instrument.SetTriggerCaptureDelay(channelCompensatedIndex, delay);
				// Fractions are truncated by the cast when the value is cached.
				LastTriggerConfig[channelCompensatedIndex].Delay = (int)delay;
			}
		}

		/// <summary>
		///     Sets the capture pretrigger.
		/// </summary>
		/// <param name="channel">The channel.</param>
		/// <param name="pretrigger">The pretrigger.</param>
		public void SetTriggerCapturePretrigger(int channel, double pretrigger)
		{
			//To avoid blocking during capture process
			lock (initLock)
			{
				InitMemory();

				var channelCompensatedIndex = Utils.GetUXMCompensatedIndex(channel, 4);
				Instrument.SetTriggerCapturePretrigger(channelCompensatedIndex, pretrigger);
				// Fractions are truncated by the cast when the value is cached.
				LastTriggerConfig[channelCompensatedIndex].Pretrigger = (uint)pretrigger;
			}
		}

		/// <summary>
		///     Sets the periodic Trigger configuration.
		/// </summary>
		/// <param name="channel">The channel.</param>
		/// <param name="packet">The PacketPeriodCounter.</param>
		/// <param name="sample">The SampleCounter.</param>
		/// <param name="activation">The ActivationPeriodCounter.</param>
		public void SetPeriodicTriggerConfig(int channel, int packet, int sample, int activation)
		{
			//To avoid blocking during capture process
			lock (initLock)
			{
				InitMemory();

				var channelCompensatedIndex = Utils.GetUXMCompensatedIndex(channel, 4);
				// Timer counters apply only when the board is already on a timer source. Call
				// SetTriggerSource with a timer trigger first.
				if (!(LastTriggerConfig[channelCompensatedIndex] is TimerEventTrigger ||
					LastTriggerConfig[channelCompensatedIndex] is TimerPeriodTrigger))
				{
					throw new ArgumentException($"Configured trigger is {LastTriggerConfig[channelCompensatedIndex].GetType()}. Please, first change to TimerPeriodTrigger or TimerEventTrigger..");
				}

				Instrument.SetPeriodicTriggerConfig(channelCompensatedIndex, (uint)sample, (uint)packet, (uint)activation);
				// The cache entry becomes a TimerPeriodTrigger even when the previous entry was a
				// TimerEventTrigger. Only the common delay fields carry over.
				var trigger = new TimerPeriodTrigger
				{
					ArmDelay = LastTriggerConfig[channelCompensatedIndex].ArmDelay,
					Delay = LastTriggerConfig[channelCompensatedIndex].Delay,
					Pretrigger = LastTriggerConfig[channelCompensatedIndex].Pretrigger,
					ActivationPeriodCounter = (uint)activation,
					SampleCounter = (uint)sample,
					PacketPeriod = (uint)packet,
					Channel = (RxChannelId)channelCompensatedIndex
				};
				LastTriggerConfig[channelCompensatedIndex] = trigger;
			}
		}

		/// <summary>
		///     Gets the Periodic Trigger configuration.
		/// </summary>
		/// <param name="channel">The channel.</param>
		/// <param name="packet">The PacketPeriodCounter.</param>
		/// <param name="sample">The SampleCounter.</param>
		/// <param name="activation">The ActivationPeriodCounter.</param>
		public void GetPeriodicTriggerConfig(int channel, out int packet, out int sample, out int activation)
		{
			var channelCompensatedIndex = Utils.GetUXMCompensatedIndex(channel, 4);
			if (!(LastTriggerConfig[channelCompensatedIndex] is TimerEventTrigger ||
				LastTriggerConfig[channelCompensatedIndex] is TimerPeriodTrigger))
			{
				throw new ArgumentException($"Configured trigger is {LastTriggerConfig[channelCompensatedIndex].GetType()}. Please, first change to TimerPeriodTrigger or TimerEventTrigger..");
			}

			uint samplePeriod;
			uint packetPeriod;
			uint activationPeriod;

			Instrument.GetTimerPeriodConfig(channelCompensatedIndex, out samplePeriod, out packetPeriod, out activationPeriod);

			sample = (int)samplePeriod;
			packet = (int)packetPeriod;
			activation = (int)activationPeriod;
		}

		/// <summary>
		///     Sets the DAQ trigger configuration.
		/// </summary>
		/// <param name="channel">The channel.</param>
		/// <param name="trigger">The trigger</param>
		public void SetTriggerSource(int channel, DaqTrigger trigger)
		{
			//To avoid blocking during capture process
			lock (initLock)
			{
				InitMemory();

				var channelCompensatedIndex = Utils.GetUXMCompensatedIndex(channel, 4);
				if (trigger is ImmediateTrigger)
				{
					Instrument.SetTriggerSource(channelCompensatedIndex, TtgSource.IMM);
				}
				else if (trigger is ExternalTrigger)
				{
					Instrument.SetTriggerSource(channelCompensatedIndex, TtgSource.EXT);
				}
				else if (trigger is TimerPeriodTrigger || trigger is TimerEventTrigger)
				{
					Instrument.SetTriggerSource(channelCompensatedIndex, TtgSource.TIM);
				}
				else if (trigger is HoldTrigger)
				{
					Instrument.SetTriggerSource(channelCompensatedIndex, TtgSource.HOLD);
				}

				//To copy the parameters in the new trigger
				if (trigger.GetType() != LastTriggerConfig[channelCompensatedIndex].GetType())
				{
					trigger.ArmDelay = LastTriggerConfig[channelCompensatedIndex].ArmDelay;
					trigger.Delay = LastTriggerConfig[channelCompensatedIndex].Delay;
					trigger.Pretrigger = LastTriggerConfig[channelCompensatedIndex].Pretrigger;
					trigger.Channel = (RxChannelId)channelCompensatedIndex;
					LastTriggerConfig[channelCompensatedIndex] = trigger;
				}
			}
		}

		/// <summary>
		///     Sets the single time trigger config.
		/// </summary>
		/// <param name="channel">The channel.</param>
		/// <param name="systemCounter">The value which should match the system counter.</param>
		public void SetSingleEventTriggerConfig(int channel, long systemCounter)
		{
			//To avoid blocking during capture process
			lock (initLock)
			{
				InitMemory();

				var channelCompensatedIndex = Utils.GetUXMCompensatedIndex(channel, 4);
				if (!(LastTriggerConfig[channelCompensatedIndex] is TimerEventTrigger ||
					LastTriggerConfig[channelCompensatedIndex] is TimerPeriodTrigger))
				{
					throw new ArgumentException($"Configured trigger is {LastTriggerConfig[channelCompensatedIndex].GetType()}. Please, first change to TimerPeriodTrigger or TimerEventTrigger..");
				}

				Instrument.SetSingleEventTriggerConfig(channelCompensatedIndex, (ulong)systemCounter);
				// The cache entry becomes a TimerEventTrigger and keeps the common delay fields of
				// the previous entry.
				var trigger = new TimerEventTrigger
				{
					ArmDelay = LastTriggerConfig[channelCompensatedIndex].ArmDelay,
					Delay = LastTriggerConfig[channelCompensatedIndex].Delay,
					Pretrigger = LastTriggerConfig[channelCompensatedIndex].Pretrigger,
					SystemCounter = (ulong)systemCounter,
					Channel = (RxChannelId)channelCompensatedIndex
				};
				LastTriggerConfig[channelCompensatedIndex] = trigger;
			}
		}

		/// <summary>
		///     Gets the single event trigger configuration.
		/// </summary>
		/// <param name="channel">The channel.</param>
		/// <returns>The expected time for the event.</returns>
		public long GetSingleEventTriggerConfig(int channel)
		{			
			var channelCompensatedIndex = Utils.GetUXMCompensatedIndex(channel, 4);
			// This check reads the cache without InitMemory, so it needs an earlier trigger call
			// to have loaded it.
			if (!(LastTriggerConfig[channelCompensatedIndex] is TimerEventTrigger ||
				LastTriggerConfig[channelCompensatedIndex] is TimerPeriodTrigger))
			{				
					throw new ArgumentException($"Configured trigger is {LastTriggerConfig[channelCompensatedIndex].GetType()}. Please, first change to TimerPeriodTrigger or TimerEventTrigger..");
			}

			ulong systemCounter;
			Instrument.GetTimerEventConfig(channelCompensatedIndex, out systemCounter);
			return (long)systemCounter;
		}

		/// <summary>
		///     Gets the DAQ trigger configuration.
		/// </summary>
		/// <param name="channel">The channel.</param>
		/// <returns>The DAQ trigger configuration</returns>
		public DaqTrigger GetTriggerConfig(int channel)
		{
			//To avoid blocking during capture process
			lock (initLock)
			{
				InitMemory();
				var channelCompensatedIndex = Utils.GetUXMCompensatedIndex(channel, 4);
				return LastTriggerConfig[channelCompensatedIndex].Clone() as DaqTrigger;
			}
		}

		/// <summary>
		///     Fetches the data from the instrument.
		/// </summary>
		/// <param name="daqSignal">The DAQ signal.</param>
		/// <returns>Instrument data</returns>
		public CaptureData FetchData(Signal daqSignal)
		{
			lock (fetchLock)
			{
				var daqSig = (DaqRxSignal)daqSignal;
				var data = new CaptureData();

				// Results are cached per channel until Initiate or Abort clears them, so repeated
				// fetches of one capture return the same object and do not read the files again.
				if (!DataFetched.TryGetValue(daqSig.Channel, out data))
				{			
					var channelCompensatedIndex = Utils.GetUXMCompensatedIndex(daqSig.Channel, 4);
					var iqFileName = $"iqDCB_{daqSig.Channel}.dat";
					var gainFileName = $"gainDCB_{daqSig.Channel}.dat";
					var ip = Utils.GetHostEntryIp(FtpHost);

					// The board writes IQ and gain files to the FTP host, and they are read back
					// from the platform shared folder. The two locations must point at the same
					// storage. The timeout is given in seconds and sent in milliseconds, so 5
					// becomes 5000.
					var sc = Instrument.Fetch(channelCompensatedIndex, $"ftp://{ip}/{iqFileName}", $"ftp://{ip}/{gainFileName}", daqSig.Timeout * 1000);
					data = new CaptureData()
					{
						Channel = (RxChannelId)Utils.FromInternalIndex(daqSig.Channel, 4),
						Rate = daqSig.Rate,
						StartTime = sc,
						Gains = ProcessGainFile(Path.Combine(Utils.PlatformSharedFolder, gainFileName)),
						IqFilePath = Path.Combine(Utils.PlatformSharedFolder, iqFileName),
					};

					// Path gain and total compensation are added to every gain sample once, at
					// fetch time. This works only because cached results are never compensated
					// twice.
					var systemCompensation = daqSig.PathGain + daqSig.TotalCompensation;
					foreach (var gainEntry in data.Gains)
					{
						gainEntry.Gain = MathUtils.Add(systemCompensation, gainEntry.Gain);
					}

					DataFetched[daqSig.Channel] = data;
				}
				return data;
			}			
		}

		/// <summary>
		///     Configures the capture delay.
		/// </summary>
		/// <param name="delay">The delay.</param>
		public void ConfigureCaptureDelay(int delay)
		{
			if (FormatInstrument == null) CheckInstrumentConnection(FormatTechnology.NR);
			FormatInstrument.ConfigureCaptureDelay((uint)delay);
		}

		public int GetCaptureDelay()
		{
			if (FormatInstrument == null) CheckInstrumentConnection(FormatTechnology.NR);
			return (int)FormatInstrument.GetCaptureDelay();
		}

		/// <summary>
		///     Subscribes to the on capture ready WCF event.
		/// </summary>
		public void SubscribesToOnCaptureReady()
		{
			Instrument.OnCaptureReady += Instrument_OnCaptureReady;
		}

		/// <summary>
		///     Unsubscribe to the on capture ready WCF event.
		/// </summary>
		public void UnsubscribesToOnCaptureReady()
		{
			Instrument.OnCaptureReady -= Instrument_OnCaptureReady;
		}

		#region Capabilities

		/// <summary>
		/// The range is fixed and the same for every channel, from 300 MHz to 6 GHz.
		/// </summary>
		public override Range<double> GetFrequencyRange(int channel) => 
			new Range<double>(3e+08, 6e+09);

		public override Range<double> GetPowerRange(int channel) =>
			new Range<double>(-110d, 35d);

		#endregion

		#region events handlers / private methods

		private void Instrument_OnCaptureReady(object sender, int e)
		{
			// The unit's channel is turned into the external id the model is asked with: unit 1
			// and channel 1 give 101.
			CaptureReady?.Invoke(this, Utils.FromInternalIndex(e + UnitId * 4, 4));
		}		

		/// <summary>
		///     Gets the previous configurations of the board.
		/// </summary>
		private void InitMemory()
		{
			// The trigger cache is read from the board only once per reset. ClearCache clears this
			// flag to force a fresh read.
			if (memoryInitialized)
			{
				return;
			}

			// Compensated channel indices 1 to 4 are the only keys ever loaded. Every cache lookup
			// elsewhere assumes its index falls in this range.
			for (var i = 1; i <= 4; i++)
			{
				LastTriggerConfig[i] = GetTriggerFromBoard(i);
			}

			memoryInitialized = true;
		}

		/// <summary>
		///     Gets the trigger from the instrument.
		/// </summary>
		/// <param name="channel">The channel.</param>
		/// <returns>A trigger configuration from the instrument.</returns>
		/// <exception cref="System.NotImplementedException">Source {hardwareTrigger.Source} not implemented</exception>
		private DaqTrigger GetTriggerFromBoard(int channel)
		{
			TriggerConfig hardwareTrigger = Instrument.GetTriggerCaptureConfig(channel);
			ulong systemCounter;

			switch (hardwareTrigger.Source)
			{
				case TtgSource.HOLD:
					return new HoldTrigger
					{
						Channel = (RxChannelId)channel,
						ArmDelay = hardwareTrigger.ArmDelay,
						Delay = hardwareTrigger.Delay,
						Pretrigger = hardwareTrigger.Pretrigger
					};

				case TtgSource.EXT:
					return new ExternalTrigger
					{
						Channel = (RxChannelId)channel,
						ArmDelay = hardwareTrigger.ArmDelay,
						Delay = hardwareTrigger.Delay,
						Pretrigger = hardwareTrigger.Pretrigger
					};

				case TtgSource.IMM:
					return new ImmediateTrigger
					{
						Channel = (RxChannelId)channel,
						ArmDelay = hardwareTrigger.ArmDelay,
						Delay = hardwareTrigger.Delay,
						Pretrigger = hardwareTrigger.Pretrigger
					};

				case TtgSource.TIM:

					// Get Period / trigger type to be used...

					if (Instrument.GetTimerEventConfig(channel, out systemCounter))
					{
						return new TimerEventTrigger
						{
							Channel = (RxChannelId)channel,
							ArmDelay = hardwareTrigger.ArmDelay,
							Delay = hardwareTrigger.Delay,
							Pretrigger = hardwareTrigger.Pretrigger,
							SystemCounter = systemCounter
						};
					}

					uint sample, packet, activation;

					Instrument.GetTimerPeriodConfig(channel, out sample, out packet, out activation);
					return new TimerPeriodTrigger
					{
						Channel = (RxChannelId)channel,
						ArmDelay = hardwareTrigger.ArmDelay,
						Delay = hardwareTrigger.Delay,
						Pretrigger = hardwareTrigger.Pretrigger,
						ActivationPeriodCounter = activation,
						SampleCounter = sample,
						PacketPeriod = packet,
					};

				// Only the four known sources are mapped. Any other source stops InitMemory and
				// leaves the cache partly filled and uninitialised.
				default:
					throw new NotImplementedException(string.Format("Source {0} not implemented", hardwareTrigger.Source));
			}
		}

		/// <summary>
		///     Clears the cache.
		/// </summary>
		private void ClearCache()
		{
			Logger.Debug("Resetting DaqGenerator memory...");

			//To avoid blocking on capture process
			lock (initLock)
			{
				// The cache is cleared and reloaded under initLock, so trigger setters never see a
				// half-filled dictionary.
				LastTriggerConfig.Clear();
				memoryInitialized = false;
				InitMemory();
			}
		}		

		private void SetChannelState(int channel, bool state, ChannelProperties prop)
		{
			if (state)
			{
				EnableChannel(prop);
				return;
			}
			DisableChannel(channel);
		}

		private GainEntry[] ProcessGainFile(string fileName)
		{
			var gainEntries = new List<GainEntry>();

			var lines = new List<string>();
			try
			{
				// The file is opened with shared read-write access, so it can be read while
				// another process still holds it open.
				using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
				using (StreamReader sr = new StreamReader(fs))
				{
					string record;

					while ((record = sr.ReadLine()) != null)
					{
						lines.Add(record);
					}
				}
			}
			catch (FileNotFoundException)
			{
				Logger.Error("FileNotFoundException: " + fileName + " does not exists");
			}
			catch (IOException)
			{
				foreach (Process p in Utils.GetFileProcesses(fileName))
				{
					Logger.Error("IOException: Process blocked by " + p.ProcessName);
				}
				throw;
			}

			// Each line must be "systemTime,gain". A line with no comma throws
			// IndexOutOfRangeException, and a non-numeric time throws FormatException.
			var values = lines.Select((string line) => line.Split(','));
			gainEntries.AddRange(values.Select((string[] parameters) => new GainEntry
			{
				SystemTime = ulong.Parse(parameters[0].Trim()),
				Gain = Utils.StringToDouble(parameters[1].Trim())
			}));

			return gainEntries.ToArray();
		}

		/// <summary>
		///     Configures the downlink link.
		/// </summary>
		/// <param name="link">The DL link.</param>
		private void ConfigureLinkDL(LinkDL link)
		{
			var channelCompIndex = Utils.GetUXMCompensatedIndex(link.Channel);
			Instrument.SetChannelLink(channelCompIndex, link.CellId.ToString(), (uint)link.ConnectorId);
		}

		/// <summary>
		///     Configures the uplink link.
		/// </summary>
		/// <param name="link">The UL link.</param>
		private void ConfigureLinkUL(LinkUL link)
		{
			var channelCompIndex = Utils.GetUXMCompensatedIndex(link.Channel);
			Instrument.SetChannelLink(channelCompIndex, link.CellId.ToString(), (uint)link.StreamPosition);
		}

		/// <summary>
		///     Configures the timer event trigger.
		/// </summary>
		/// <param name="trigger">The timer event trigger.</param>
		private void ConfigureTimerEventTrigger(TimerEventTrigger trigger)
		{
			var channelCompIndex = Utils.GetUXMCompensatedIndex(trigger.Channel);
			Instrument.SetTriggerCaptureConfig(channelCompIndex, TtgSource.TIM, trigger.ArmDelay, trigger.Pretrigger, trigger.Delay);
			Instrument.SetSingleEventTriggerConfig(channelCompIndex, trigger.SystemCounter);
		}

		/// <summary>
		///     Configures the timer period trigger.
		/// </summary>
		/// <param name="trigger">The timer period.</param>
		private void ConfigureTimerPeriodTrigger(TimerPeriodTrigger trigger)
		{
			var channelCompIndex = Utils.GetUXMCompensatedIndex(trigger.Channel);
			Instrument.SetTriggerCaptureConfig(channelCompIndex, TtgSource.TIM, trigger.ArmDelay, trigger.Pretrigger, trigger.Delay);
			Instrument.SetPeriodicTriggerConfig(channelCompIndex, trigger.SampleCounter, trigger.PacketPeriod, trigger.ActivationPeriodCounter);
		}

		/// <summary>
		///     Configures the immediate trigger.
		/// </summary>
		/// <param name="trigger">The immediate trigger.</param>
		private void ConfigureImmediateTrigger(ImmediateTrigger trigger)
		{
			var channelCompIndex = Utils.GetUXMCompensatedIndex(trigger.Channel);
			Instrument.SetTriggerCaptureConfig(channelCompIndex, TtgSource.IMM, trigger.ArmDelay, trigger.Pretrigger, trigger.Delay);
		}

		/// <summary>
		///     Configures the external trigger.
		/// </summary>
		/// <param name="trigger">The external trigger.</param>
		private void ConfigureExternalTrigger(ExternalTrigger trigger)
		{
			var channelCompIndex = Utils.GetUXMCompensatedIndex(trigger.Channel);
			Instrument.SetTriggerCaptureConfig(channelCompIndex, TtgSource.EXT, trigger.ArmDelay, trigger.Pretrigger, trigger.Delay);
		}

		/// <summary>
		///     Configures the hold trigger.
		/// </summary>
		/// <param name="trigger">The hold trigger.</param>
		private void ConfigureHoldTrigger(HoldTrigger trigger)
		{
			var channelCompIndex = Utils.GetUXMCompensatedIndex(trigger.Channel);
			Instrument.SetTriggerCaptureConfig(channelCompIndex, TtgSource.HOLD, trigger.ArmDelay, trigger.Pretrigger, trigger.Delay);
		}		

		private bool CheckInstrumentConnection(FormatTechnology technology)
		{
			var isConnected = false;
			var ipAddress = $"10.168.{UnitId}.2";

			try
			{
				if (technology == FormatTechnology.NR)
				{					
					// A new connection is created only when none exists or it serves the other
					// technology, so switching between NR and LTE replaces the instance and closes
					// the old connection.
					if (FormatInstrument == null || FormatInstrument.Technology != FormatTechnology.NR.ToString())
					{
						(FormatInstrument as IDisposable)?.Dispose();
						FormatInstrument = new InstrumentPpmL1_NR(HiSlipInstrumentFactory.CreateSyncInstrument(ipAddress, 4880, "hislipNRL1"));						
					}
				}
				else if (technology == FormatTechnology.LTE)
				{
					if (FormatInstrument == null || FormatInstrument.Technology != FormatTechnology.LTE.ToString())
					{
						(FormatInstrument as IDisposable)?.Dispose();
						FormatInstrument = new InstrumentPpmL1_LTE(HiSlipInstrumentFactory.CreateSyncInstrument(ipAddress, 4880, "hislipLTEL1"));
					}
				}

				if (!FormatInstrument.Connected)
				{
					FormatInstrument.Connect();
					Logger.Debug(FormatInstrument.GetIDN() + " connected ");
				}
				
				isConnected = true;
			}
			catch (Exception)
			{
				Logger.Warning($"Instrument cannot be connected. Maybe {technology} format is not loaded.");
			}

			Logger.Info($"Instrument {technology} is connected? {isConnected}");
			return isConnected;
		}

		#endregion
	}
}
