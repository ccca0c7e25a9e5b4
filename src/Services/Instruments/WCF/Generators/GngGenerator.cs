namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Generators
{
    using Boards.Interfaces;
    using Keysight.InstrumentServices.Common.Domain;
    using Interfaces;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Numerics;
    using Uxm.Platform.Logging;
    using WCF.Signals;

    /// <summary>
    /// GNG Generator
    /// </summary>
    /// <seealso cref="Uxm.Platform.Services.Instruments.WCF.Generators.GeneratorBase{Uxm.Platform.Services.Instruments.WCF.Signals.GngTxSignal}" />
    /// <seealso cref="IGngGen" />
    internal class GngGenerator : GeneratorBase<GngTxSignal>, IGngGen
    {
        /// <summary>
        /// The logger
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("GNG");

        /// <summary>
        /// The instrument
        /// </summary>
        private IInstrumentGng2 Instrument;

        /// <summary>
        /// Ocurres when the Power has been adjusted.
        /// </summary>
        public event EventHandler<int> PowerChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="GngGenerator"/> class.
        /// </summary>
        /// <param name="instrument">The GNG instrument.</param>
        /// <exception cref="System.ArgumentNullException">instrument</exception>
        public GngGenerator(IInstrumentGng2 instrument, int rol)
            : base(rol)
        {
            // A null board fails here at construction rather than on the first call routed to it.
            Instrument = instrument ?? throw new ArgumentNullException(nameof(instrument));
        }

        /// <summary>
        /// Sets the values.
        /// </summary>
        /// <param name="signal">The signal.</param>
        public override void SetConfiguration(GngTxSignal signal)
        {
            // The board counts its own eight channels, so the second unit's 9..16 become 1..8.
            int channel = Utils.GetUXMCompensatedIndex(signal.Channel, 8);
            // NaN means the value was never set, so a changed flag alone does not send anything to
            // the board.
            if (signal.FrequencyOffsetChanged && !double.IsNaN(signal.FrequencyOffset))
            {
                SetFrequencyOffset(channel, signal.FrequencyOffset);
            }

            // Power is applied before the RF frequency and the state, and uses the signal's
            // bandwidth as it stands at this point, because the level is turned into a density
            // over that bandwidth.
            if (signal.PowerChanged && !double.IsNaN(signal.SourcePower))
            {
                SetPower(channel, signal.SourcePower, signal.Bandwidth);
            }

            if (signal.FrequencyChanged && !double.IsNaN(signal.SourceFrequency))
            {
                SetRfFrequency(channel, signal.SourceFrequency);
            }

            // State goes last, so a channel that is switched on already carries the new offset,
            // power and frequency.
            if (signal.StateChanged)
            {
                SetState(channel, signal.State);
            }
        }



        /// <summary>
        /// Loads the noise file.
        /// </summary>
        /// <param name="chan">The chan.</param>
        /// <param name="signalToLoad">The signalToLoad.</param>
        public void LoadNoiseFile(int chan, Stream signalToLoad)
        {
            // The board reads the noise file from a URI, so the stream is copied to the shared
            // folder first. The stream must really be a MemoryStream, or the cast throws
            // InvalidCastException. One file name per channel means a later load on the same
            // channel overwrites the earlier file.
            var noiseUri = Utils.CopyToFtp(Path.Combine(Utils.PlatformSharedFolder, string.Format("NoiseSignal_{0}.txt", chan)), (MemoryStream)signalToLoad);

            Instrument.LoadPNoiseTextFile(chan, noiseUri);
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            Instrument.Reset();
        }

        /// <summary>
        /// Sets the mapping from the SourceConnector in the Tx Signal.
        /// </summary>
        /// <param name="txSignal">The tx signal.</param>
        public void SetMapping(Signal txSignal)
        {
            GngTxSignal configuration = (GngTxSignal)txSignal;
            // The frequency is brought up to date before the mapping is worked out, so the
            // connector lookup sees current values.
            Utils.UpdateFrequency(configuration);
            var connector = Utils.GetUXMCompensatedConnector(txSignal.SourceConnector.Id);
            // Channel numbers are brought into the range of one board of eight noise channels
            // before they reach the board.
            int channel = Utils.GetUXMCompensatedIndex(configuration.Channel, 8);

            Instrument.SetMapping(channel, connector);
        }

        /// <summary>
        /// Gets the mapping.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns>
        /// The current mapping of this GNG Generator.
        /// </returns>
        public ConnectorId GetMapping(int channel)
        {
            // The board returns a connector local to itself; adding UnitId * 8 gives the
            // system-wide connector. For example, local 3 on unit 2 gives 19.
            return (ConnectorId)(Instrument.GetMapping(Utils.GetUXMCompensatedIndex(channel, 8)) + (this.UnitId * 8));
        }

        /// <summary>
        /// Sets the state.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="state">The state.</param>
        public void SetState(int channel, bool state)
        {
            Instrument.SetState(channel, state);
        }

        public bool GetState(int channel)
        {
            return Instrument.GetState(channel);
        }

        /// <summary>
        /// Gets the frequency range.
        /// </summary>
        /// <returns>
        /// The board Tx Frequency Offset range in Hz.
        /// </returns>
        public override Range<double> GetFrequencyRange(int channel)
        {
            channel = Utils.GetUXMCompensatedIndex(channel, 8);

            return new Range<double>(Instrument.GetMinFrequencyOffset(channel), Instrument.GetMaxFrequencyOffset(channel));
        }

        public double GetMaxBandwidth(int channel)
        {
            return Instrument.GetMaxBandwidth(channel);
        }

        public double GetMinBandwidth(int channel)
        {
            return Instrument.GetMinBandwidth(channel);
        }

        /// <summary>
        /// Gets the power range. Only used to get the current bandwidth and nothing else.
        /// </summary>
        /// <returns>The range.</returns>
        public override Range<double> GetPowerRange(int channel)
        {
            // The current bandwidth is read only to satisfy the overload; the range that comes
            // back is the same fixed one whatever the bandwidth.
            return this.GetPowerRange(channel, Instrument.GetCurrentBandwidth(Utils.GetUXMCompensatedIndex(channel, 8)));
        }

        /// <summary>
        /// Gets the S4L power range in dBm.
        /// </summary>
        /// <returns>
        /// The board Tx power range in dBm.
        /// </returns>
        public Range<double> GetPowerRange(int channel, double bandwidth)
        {
            // This is the fixed output power window in dBm, the same for every channel and
            // bandwidth.
            return new Range<double>(-110, -10);
        }

        public void SetFrequencyOffset(int channel, double freqOffset)
        {
            Instrument.SetFrequencyOffset(channel, freqOffset);
        }

        public void SetBandwidth(int channel, double bandwidth)
        {
            Instrument.SetBandwidth(channel, bandwidth);
        }

        public void SetType(int channel, GngType type)
        {
            Instrument.SetGngChannelType(channel, type);
        }

        #region SetModBurst
        /// <summary>
        /// Sets the tx Period.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="packet">The packet.</param>
        /// <param name="sample">The sample.</param>
        public void SetTechPeriod(int channel, int packet, int sample)
        {
            Instrument.SetTPeriod(channel, packet, sample);
        }

        /// <summary>
        /// Gets the tech period.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="packet">The packet.</param>
        /// <param name="sample">The sample.</param>
        public void GetTechPeriod(int channel, out int packet, out int sample)
        {
            Instrument.GetTPeriod(channel, out packet, out sample);
        }
        #endregion

        /// <summary>
        /// Gets the covariance.
        /// </summary>
        /// <returns>The covariance.</returns>
        public Complex[,] GetCovariance()
        {
            return Instrument.GetCovarianceMatrix();
        }

        /// <summary>
        /// Sets the covariance.
        /// </summary>
        /// <param name="covariance">The covariance.</param>
        public void SetCovariance(Complex[,] covariance)
        {
            if (covariance == null) throw new ArgumentNullException(nameof(covariance));
            // The board takes exactly a 2x2 matrix, so any other shape is rejected here before it
            // is sent.
            if (covariance.GetLength(0) != 2 || covariance.GetLength(1) != 2) throw new ArgumentOutOfRangeException(nameof(covariance), $"Covariance matrix should be [2, 2] and its is [{covariance.GetLength(0)}, {covariance.GetLength(1)}]");

            Instrument.SetCovarianceMatrix(covariance);
        }

        /// <summary>
        /// Sets the power. Delegates to SetPowerSpectrumDensity
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="power">The power.</param>
        /// <param name="bandwidth">The bandwidth.</param>
        public void SetPower(int channel, double power, double bandwidth)
        {
            // Negative infinity stands for no power at all; it becomes -140 dBm so the logarithm
            // below gets a finite level to work with.
            if (double.IsNegativeInfinity(power))
                power = -140.0;

            // Calc the PSD in dBm/Hz with: PowerSpectrumDensity = PowerLevel - 10.0 * Log10(Bandwidth[Hz])
            SetPowerSpectrumDensity(channel, power - (Math.Log10(bandwidth * 1e6) * 10.0));
        }

        /// <summary>
        /// Sets the rf frequency.
        /// </summary>
        /// <param name="rfFrequency">The rf frequency.</param>
        /// <param name="channel">The channel.</param>
        public void SetRfFrequency(int channel, double rfFrequency)
        {
            Instrument.SetRfFrequency(channel, rfFrequency);
        }

        /// <summary>
        /// Sets the noise c delay.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="cdelay">The cdelay.</param>
        public void SetNoiseCDelay(int channel, int cdelay)
        {
            Instrument.SetPNoiseCDelay(channel, cdelay);
        }

        /// <summary>
        /// Gets the noise c delay.
        /// </summary>
        /// <param name="channel">The channel.</param>
        public int GetNoiseCDelay(int channel)
        {
            return Instrument.GetPNoiseCDelay(channel);
        }

        /// <summary>
        /// Sets the noise s period.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="speriod">The speriod.</param>
        public void SetNoiseSPeriod(int channel, int speriod)
        {
            Instrument.SetPNoiseRestartPeriod(channel, speriod);
        }

        /// <summary>
        /// Gets the noise s period.
        /// </summary>
        /// <param name="channel">The channel.</param>
        public int GetNoiseSPeriod(int channel)
        {
            return Instrument.GetRestartPeriod(channel);
        }

        /// <summary>
        /// Gets the system time.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns></returns>
        public long GetNoiseSystemTime(int channel)
        {
            return Instrument.GetPNoiseSystemTime(channel);
        }

        /// <summary>
        /// Sets the system time.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="systemTime">The system time.</param>
        public void SetNoiseSystemTime(int channel, int systemTime)
        {
            Instrument.SetPNoiseSystemCounter(channel, systemTime);
        }

        /// <summary>
        /// Sets the noise technology timers.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="packet">The packet.</param>
        /// <param name="sample">The sample.</param>
        public void SetNoiseTechPacketSample(int channel, int packet, int sample)
        {
            Instrument.SetPNoiseTechnologyTimer(channel, packet, sample);
        }

        /// <summary>
        /// Gets the noise technology timer.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="packet">The packet.</param>
        /// <param name="sample">The sample.</param>
        public void GetNoiseTechPacketSample(int channel, out int packet, out int sample)
        {
            Instrument.GetPNoiseTechnologyTimer(channel, out packet, out sample);
        }

        /// <summary>
        /// Subscribes to power adjusted change.
        /// </summary>
        public void SubscribesToPowerAdjustedChange()
        {
            Instrument.PowerAdjusted += Instrument_PowerAdjusted;
        }

        /// <summary>
        /// Unsubscribes to power adjusted change.
        /// </summary>
        public void UnsubscribesToPowerAdjustedChange()
        {
            Instrument.PowerAdjusted -= Instrument_PowerAdjusted;
        }

        /// <summary>
        /// Handles the PowerAdjusted event of the Instrument control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Int32"/> instance containing the event data.</param>
        private void Instrument_PowerAdjusted(object sender, int e)
        {
            // The board reports a local channel; UnitId * 8 turns it into the system-wide index,
            // the same offset GetMapping uses.
            this.PowerChanged?.Invoke(this, e + (this.UnitId * 8));
        }

        /// <summary>
        /// Sets the power spectrum density, common between this and the RPM Continuous wave power.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="psd">The PSD spectrum power in Log10 scale.</param>
        private void SetPowerSpectrumDensity(int channel, double psd)
        {
            Instrument.SetRfPsd(channel, psd);
        }


        #region Connection
        /// <summary>
        /// Occurs when the Board is disconnected abruptly
        /// </summary>
        private void onDisconnected()
        {
            // Listeners hear about the disconnect first, then a reconnect is started without
            // waiting for it.
            OnBoardDisconected();
            TryConnect();
        }

        /// <summary>
        /// Tries the connect.
        /// </summary>
        private void TryConnect()
        {
            // Connecting runs on a background task so the caller is not held up by a board that
            // does not answer.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    Instrument.Connect();
                    Logger.Debug($"GNG Generator UnitId:{this.UnitId} connected successfully.");
                }
                catch (HiSlip.Client.Exceptions.HiSlipException ex)
                {
                    // Only HiSlip failures are caught and logged, and nothing retries after this
                    // one attempt. Any other exception stays inside the task that nobody observes.
                    Logger.Warning($"GNG Generator UnitId:{this.UnitId} cannot be connected to board. {ex}");
                }
            });
        }
        #endregion

    }
}
