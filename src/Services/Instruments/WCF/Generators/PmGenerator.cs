namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Generators
{
    using Boards.Interfaces;
    using Keysight.InstrumentServices.Common.Domain;
    using Model.Interface;
    using Interfaces;
    using System;
    using System.Diagnostics;
    using System.Linq;
    using Uxm.Platform.Logging;
    using WCF.Signals;
    using ConnectorId = Keysight.InstrumentServices.Common.Domain.ConnectorId;

    /// <summary>
    /// Power Meter Generator
    /// </summary>
    /// <seealso cref="Uxm.Platform.Services.Instruments.WCF.Generators.GeneratorBase{Uxm.Platform.Services.Instruments.WCF.Signals.PMRxSignal}" />
    /// <seealso cref="IPMGen" />
    internal class PmGenerator : GeneratorBase<PMRxSignal>, IPMGen
    {
        /// <summary>
        /// The logger
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("PM");


        /// <summary>
        /// The instrument
        /// </summary>
        internal IInstrumentPm2 Instrument;

        /// <summary>
        /// Initializes a new instance of the <see cref="PmGenerator"/> class.
        /// </summary>
        /// <param name="instrument">The PM instrument.</param>
        /// <exception cref="System.ArgumentNullException">instrument</exception>
        public PmGenerator(IInstrumentPm2 instrument, int rol)
            : base(rol)
        {
            this.Instrument = instrument ?? throw new ArgumentNullException(nameof(instrument));
        }

        /// <summary>
        /// Sets the values.
        /// </summary>
        /// <param name="signal">The signal.</param>
        public override void SetConfiguration(PMRxSignal signal)
        {
            // Power-meter boards have four channels, so indices are compensated modulo 4 here,
            // where the noise generator uses 8.
            int channel = Utils.GetUXMCompensatedIndex(signal.Channel, 4);

            // As in the noise generator, NaN marks a value that was never set and is skipped.
            // State is applied last, after the other settings.
            if (signal.PowerChanged && !double.IsNaN(signal.SourcePower))
            {
                Instrument.PowerChannelEIP(channel, signal.SourcePower);
            }

            if (signal.FrequencyOffsetChanged && !double.IsNaN(signal.FrequencyOffset))
            {
                Instrument.PowerChannelFrequency(channel, signal.FrequencyOffset);
            }

            if (signal.FrequencyChanged && !double.IsNaN(signal.SourceFrequency))
            {
                Instrument.PowerChannelRFFreq(channel, signal.SourceFrequency);
            }

            if (signal.LengthChanged && !double.IsNaN(signal.Length))
            {
                Instrument.PowerChannelLength(channel, signal.Length);
            }

            if (signal.StateChanged)
            {
                Instrument.PowerChannelState(channel, signal.State);
            }
        }

        /// <summary>
        /// Sets the mapping from the SourceConnector in the Rx Signal.
        /// </summary>
        /// <param name="rxSignal">The rx signal.</param>
        public void SetMapping(Signal rxSignal)
        {
            PMRxSignal configuration = (PMRxSignal)rxSignal;
            Utils.UpdateFrequency(configuration);

            int channel = Utils.GetUXMCompensatedIndex(configuration.Channel, 4);
            // The helper works on arrays, so the single connector is wrapped in one and the first
            // result is taken.
            var connectors = Utils.GetUXMCompensatedConnectors(new ConnectorId[] { rxSignal.SourceConnector.Id });
            Instrument.SetMapping(channel, connectors.First());
        }

        /// <summary>
        /// Gets the mapping.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns>
        /// The current mapping of this PM Generator.
        /// </returns>
        public ConnectorId GetMapping(int channel)
        {
            // The channel index is compensated with 4, but the connector offset still uses UnitId
            // * 8.
            return (ConnectorId)(Instrument.GetMapping(Utils.GetUXMCompensatedIndex(channel, 4)) + (this.UnitId * 8));
        }

        /// <summary>
        /// Gets the frequency range.
        /// </summary>
        /// <returns>
        /// An safe range in case of the board does not return the information.
        /// </returns>
        public override Range<double> GetFrequencyRange(int channel)
        {
            // These are fixed fallback limits in Hz (300 MHz to 6 GHz); the board is never asked.
            return new Range<double>(3e8, 6e9);
        }

        /// <summary>
        /// Gets the power range.
        /// </summary>
        /// <returns>
        /// An safe range in case of the board does not return the information.
        /// </returns>
        public override Range<double> GetPowerRange(int channel)
        {
            // This is a fixed fallback power window in dBm, -110 to +35.
            return new Range<double>(-110, 35);
        }

        /// <summary>
        /// Gets the measure configuration.
        /// </summary>
        /// <returns>
        /// The full measure configuration as it is in the board.
        /// </returns>
        public MeasureProperties GetMeasureConfiguration(int channel)
        {
            int UXMChannel = Utils.GetUXMCompensatedIndex(channel, 4);

            return new MeasureProperties()
            {
                Channel = (RxChannelId)channel,
                FrequencyOffset = Instrument.GetPowerChannelFrequency(UXMChannel),
                EIP = Instrument.GetPowerChannelEIP(UXMChannel),
                RfFrequency = Instrument.GetPowerChannelRFFreq(UXMChannel),
                Length = Instrument.GetPowerChannelLength(UXMChannel)
            };
        }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <param name="channel">The channel.</param>
        public bool GetState(int channel)
        {
            int UXMChannel = Utils.GetUXMCompensatedIndex(channel, 4);
            return Instrument.GetPowerChannelState(UXMChannel);
        }

        /// <summary>
        /// Measures the signal.
        /// </summary>
        /// <param name="rxSignal">The rx signal.</param>
        /// <returns>
        /// The signal power in dBm.
        /// </returns>
        public double Measure(Signal rxSignal)
        {
            // The cast throws InvalidCastException if anything other than a PMRxSignal is passed.
            var rxSignalTyped = (PMRxSignal)rxSignal;
            int channelCompensated = Utils.GetUXMCompensatedIndex(rxSignalTyped.Channel, 4);

            //-- Get the RF gain for TX or RX in dB
            double rfGain = Instrument.GetChannelGain(channelCompensated);

            //-- Get the PM processed digital signal 
            double pMDdigitalGain = Instrument.MeasurePower(channelCompensated);

            //-- Get the Power result. 
            double adjustedPower = MathUtils.Substract(pMDdigitalGain, rfGain);

            // PathGain and TotalCompensation are added together and taken away as one correction.
            double compensation = rxSignalTyped.PathGain + rxSignalTyped.TotalCompensation;
            Logger.Debug($"Measure: Path compensation: {compensation} dB, PM digital gain: {pMDdigitalGain} dB, RF gain: {rfGain} dB");


            //-- Remove the path losses (fixed loss + external loss correction)
            return MathUtils.Substract(adjustedPower, compensation);
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            this.Instrument.Reset();
        }

        /// <summary>
        /// Sets the state on or off.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="state">The state.</param>
        public void SetState(int channel, bool state)
        {
            int channelCompensated = Utils.GetUXMCompensatedIndex(channel, 4);

            Instrument.PowerChannelState(channelCompensated, state);
        }

        #region Connection
        /// <summary>
        /// Tries the connect.
        /// </summary>
        private void TryConnect()
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    Instrument.Connect();
                    Logger.Debug($"PM Generator UnitId:{this.UnitId} connected successfully.");
                }
                catch (HiSlip.Client.Exceptions.HiSlipException ex)
                {
                    Logger.Warning($"PM Generator UnitId:{this.UnitId} cannot be connected to board. {ex}");
                }
            });
        }

        /// <summary>
        /// Occurs when the Board is disconnected abruptly
        /// </summary>
        private void onDisconnected()
        {
            // The debug line is written before listeners are told and before the background
            // reconnect starts.
            Logger.Debug("Board is disconnected. Resetting PmGenAndromeda memory...");
            OnBoardDisconected();
            TryConnect();
        }
        #endregion
    }
}
