namespace Keysight.Uxm.Platform.Services.Instruments.Model.Fading
{
    using Keysight.Uxm.Platform.Boards.Interfaces;
    using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using Keysight.InstrumentServices.Abstractions;
    using Keysight.Uxm.Platform.Logging;
    using Instruments;

    /// <summary>
    /// Manages the functionality for encapsulate the instrument communications to load and start the emulation.
    /// </summary>
    public class FadingUnit
    {
        /// <summary>
        /// The logger
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("Fading");

        /// <summary>
        /// Unit index from 0; it also offsets stream numbers by UnitId * 100, so unit 1 turns
        /// instrument output 3 into 103.
        /// </summary>
        private readonly int UnitId;
        private readonly IInstrumentFading Instrument;
        private readonly ISystemConfiguration Configuration;
        private SMUManager SMU;
        private bool BBFadingLoaded;
        private EmulationState state;
        private double dopplerMaxFrequency;

        /// <summary>
        /// Initializes a new instance of the <see cref="FadingUnit" /> class.
        /// </summary>
        /// <param name="unit">Fading Unit index starting from 0</param>
        /// <param name="generator">The instrument.</param>
        public FadingUnit(int unit, IInstrumentFading generator, ISystemConfiguration configuration, ILicenseHandler licenseStatus)
        {
            this.UnitId = unit;
            this.Instrument = generator;
            this.Configuration = configuration;
            this.SMU = new SMUManager(licenseStatus);
            this.dopplerMaxFrequency = 0;
            // IsBBFadingLoaded always returns false, so every method that checks BBFadingLoaded
            // skips the SMU work and passes streams through unchanged.
            this.BBFadingLoaded = IsBBFadingLoaded();
        }

        /// <summary>
        /// Returns if BB fading is available.
        /// </summary>
        /// <returns></returns>
        public bool BBFadingAvailable()
        {
            // Propsim in the system configuration turns baseband fading off even when it is
            // loaded.
            return this.BBFadingLoaded && !this.PropsimAvailable();
        }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        /// <exception cref="System.NotSupportedException"></exception>
        public EmulationState State
        {
            get => this.state;
            set
            {
                // Setting the current state again sends no command to the instrument.
                if (this.state != value)
                {
                    switch (value)
                    {
                        case EmulationState.Running:
                            Instrument.StartEmulation();
                            break;
                        case EmulationState.Paused:
                            Instrument.PauseEmulation();
                            break;
                        case EmulationState.Stopped:
                            Instrument.StopEmulation();
                            break;
                        default:
                            throw new NotSupportedException(String.Format("Emulation State {0} not supported", value));
                    }
                    // The cached state changes only after the instrument call returns, so a failed
                    // call keeps the old state.
                    this.state = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the doppler max frequency.
        /// </summary>
        /// <value>The doppler max frequency.</value>
        public double DopplerMaxFrequency
        {
            get => this.dopplerMaxFrequency;
            set
            {
                // A close-enough match through MathUtils.Equals sends nothing to the instrument,
                // which avoids needless writes.
                if (!Keysight.InstrumentServices.Common.Domain.MathUtils.Equals(dopplerMaxFrequency, value))
                {
                    Instrument.SetDopplerFrequency(value);
                    this.dopplerMaxFrequency = value;
                }
            }
        }

        /// <summary>
        /// Configures the input and output channel groups.
        /// </summary>
        /// <param name="c">The emulation profile. Contains the Cell id and the correlation to the configuration.</param>
        public void ConfigureChannelGroup(EmulationProfile c, double dopplerFrequency)
        {
            if (BBFadingLoaded)
            {
                // The cell id goes to its internal index first, then is compensated with 16; the
                // other overloads compensate the raw cell id directly.
                int CCGIndex = Utils.GetUXMCompensatedIndex(Utils.GetInternalIndex(c.CellId), 16);
                String EmulModel = Enum.GetName(typeof(EmulationModel), c.Model);//This name is used to connect with the corresponding definitions in the SMU
                String CorrelationName = Enum.GetName(typeof(Correlation), c.Correlation);//This name is used to connect with the corresponding definitions in the SMU
                SMU.ConfigureChannelGroup(CCGIndex, EmulModel, CorrelationName);
                // Only the cached value changes here; the instrument gets the Doppler frequency
                // later in LoadProfile.
                this.dopplerMaxFrequency = dopplerFrequency;
            }
        }

        /// <summary>
        /// Creates a Channel Group.
        /// </summary>
        /// <param name="cell">The cell identifier.</param>
        /// <param name="m">The in streams.</param>
        /// <param name="n">The out streams.</param>
        public void CreateChannelGroup(int cell, int m, int n)
        {
            if (BBFadingLoaded)
            {
                int CCGIndex = Utils.GetUXMCompensatedIndex(cell, 16);
                SMU.CreateChannelGroup(CCGIndex, m, n);
            }
        }

        /// <summary>
        /// Deletes the channel group.
        /// </summary>
        /// <param name="cell">The cell.</param>
        public void DeleteChannelGroup(int cell)
        {
            if (BBFadingLoaded)
            {
                int CCGIndex = Utils.GetUXMCompensatedIndex(cell, 16);
                SMU.DestroyChannelGroup(CCGIndex);
            }
        }

        /// <summary>
        /// Configures the channel group with the L1 streams configured (rx used for that cell).
        /// </summary>
        /// <param name="cellId">The cell identifier.</param>
        /// <param name="L1Streams">The l1 streams.</param>
        public void ConfigureChannelGroup(int cellId, IEnumerable<int> L1Streams)
        {
            if (BBFadingLoaded)
            {
                // L1 streams are compensated with 32 and the cell with 16, the same base the rest
                // of this class uses for channel group ids.
                IEnumerable<int> InputStreams = Utils.GetUXMCompensatedIndex(L1Streams, 32);
                int CCGIndex = Utils.GetUXMCompensatedIndex(cellId, 16);
                SMU.ConfigureChannelGroup(CCGIndex, InputStreams);
                // Mapping reads the group just configured, so it has to come after
                // SMU.ConfigureChannelGroup.
                this.SetInputMapping(CCGIndex);
            }
        }

        /// <summary>
        /// Determines whether [is channel group configured] [the specified cell identifier].
        /// </summary>
        /// <param name="cellId">The cell identifier.</param>
        /// <returns>
        /// <c>true</c> if [is channel group configured] [the specified cell identifier]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsChannelGroupConfigured(int cellId)
        {
            return SMU.GetConfiguredChannelGroup().Exists(x => x.Id == Utils.GetUXMCompensatedIndex(cellId, 16));
        }

        /// <summary>
        /// Loads the profile into the fading instrument.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">memoryStream</exception>
        public void LoadProfile()
        {
            // Apply runs before the state check, so the SMU configuration is applied even when the
            // load is then refused.
            this.SMU.Apply();
            if (this.State == EmulationState.Stopped)
            {
                Logger.Debug("Loading File...");

                // Only a MemoryStream can be copied to the instrument; any other stream type, or
                // null, is refused here.
                if (!(this.SMU.SMUStream is MemoryStream memoryStream))
                {
                    throw new ArgumentNullException("memoryStream");
                }

                // The temp file name holds UnitId, so units do not overwrite each other's file.
                this.Instrument.LoadFile(Utils.CopyToFtp(Path.Combine(SMU.FadingFolderPath, String.Format("FadingTemp_{0}.smu", UnitId)), memoryStream));
                // Zero means not set; the Doppler frequency is then taken from the first channel
                // of the first defined group, and First throws if no group or channel exists.
                if (this.DopplerMaxFrequency == 0)
                {
                    this.dopplerMaxFrequency = GetChannelGroupDefined().Select(x => x.Channels.First().DopplerFrequency).First();
                }

                Logger.Debug(String.Format("Set Doppler Frequency to {0}...", this.DopplerMaxFrequency));

                this.Instrument.SetDopplerFrequency(this.dopplerMaxFrequency);
            }
            else
            {
                throw new ArgumentException("Cannot load emulation file because emulation is currently running. To make changes, emulation needs to be stopped.");
            }
        }

        /// <summary>
        /// Translates the output stream identifier.
        /// </summary>
        /// <param name="cellId">The cell identifier.</param>
        /// <param name="L1Streams">The layer1 streams.</param>
        /// <returns></returns>
        public IEnumerable<int> TranslateOutputStreamId(int cellId, IEnumerable<int> L1Streams)
        {
            List<int> out_streams = new List<int>();
            // The group is looked up before the BBFadingLoaded check, but it is only used when
            // baseband fading is loaded.
            ChannelGroupData ChannelGroupDefined = GetChannelGroupDefined().Where(x => x.Id == Utils.GetUXMCompensatedIndex(cellId, 16)).FirstOrDefault();
            if (BBFadingLoaded)
            {
                if (ChannelGroupDefined == null || !ChannelGroupDefined.Channels.Any())
                {
                    throw new ArgumentException(String.Format("ChannelGroup with Id {0} is not defined", cellId));
                }

                Logger.Debug("Translating L1 DL Streams to TS DL Streams");
                foreach (var stream in L1Streams)
                {
                    // Each L1 stream adds the whole set of group outputs, shifted from 0-based to
                    // 1-based; the Distinct on return removes the repeats.
                    out_streams.AddRange(ChannelGroupDefined.Channels.Select(x => x.OutputStream + 1).Distinct().Cast<int>());
                }
            }
            else
            {
                out_streams.AddRange((IEnumerable<int>)L1Streams);
            }

            Logger.Debug("Streams translated => " + Utils.ArrayToString(out_streams));
            return out_streams.Distinct();
        }

        internal IEnumerable<ChannelGroupData> GetChannelGroupDefined()
        {
            return SMU.GetConfiguredChannelGroup();
        }

        public void ReadFile(MemoryStream stream, IEnumerable<OutputCell> definedCells)
        {
            SMUManager.ReadAndLoad(SMU, stream, definedCells);
        }

        /// <summary>
        /// Starts the emulation.
        /// </summary>
        public void Start()
        {
            State = EmulationState.Running;
        }
        /// <summary>
        /// Stops the emulation.
        /// </summary>
        public void Stop()
        {
            State = EmulationState.Stopped;
        }

        /// <summary>
        /// Pauses this emulation.
        /// </summary>
        public void Pause()
        {
            State = EmulationState.Paused;
        }

        /// <summary>
        /// Converts the Power from LTE to TS
        /// </summary>
        /// <param name="cellId">The cell identifier.</param>
        /// <param name="L1Streams">The LTE output stream: P dig and P rf.</param>
        /// <returns></returns>
        public IEnumerable<OutputStream> TranslateOutputStream(int cellId, IEnumerable<OutputStream> L1Streams)
        {
            List<OutputStream> out_streams = new List<OutputStream>();
            ChannelGroupData ChannelGroupDefined = GetChannelGroupDefined().Where(x => x.Id == Utils.GetUXMCompensatedIndex(cellId, 16)).FirstOrDefault();
            if (BBFadingLoaded)
            {
                if (ChannelGroupDefined == null || !ChannelGroupDefined.Channels.Any())
                {
                    throw new ArgumentException(String.Format("ChannelGroup with Id {0} is not defined", cellId));
                }

                Logger.Debug("Converting Digital Power and RF Power");
                // Inputs and outputs are shifted to 1-based here and turned back to instrument
                // indices through ToInternal.
                int[] Inputs = ChannelGroupDefined.Channels.Select(x => x.InputStream + 1).Distinct().ToArray();
                IEnumerable<int> Outputs = ChannelGroupDefined.Channels.Select(x => x.OutputStream + 1).Distinct();
                // One average gain, taken on the first output, is used for the RF power of every
                // output.
                double averageGain = GetEmulationGain(Inputs, Outputs.First());
                Logger.Debug(String.Format("averageGain => {0}", averageGain));
                foreach (int stream in Outputs)
                {
                    double[] EmulationMaxGains = GetEmulationMaxGains(Inputs, new int[] { ToInternal(stream) });
                    Logger.Debug(String.Format("max Gains [{0}]  =  {1}", stream, Utils.ArrayToString(EmulationMaxGains)));
                    // Only the first L1 stream's powers are used; the RF offset is RfPower minus
                    // DigitalPower, for example -10 - (-30) = 20 dB.
                    double P_dig_converted = ConvertPdig(L1Streams.First().DigitalPower, EmulationMaxGains);
                    double P_rf_converted = ConvertPRf(P_dig_converted, L1Streams.First().RfPower - L1Streams.First().DigitalPower, averageGain);
                    out_streams.Add(new OutputStream()
                    {
                        Id = (OutputStreamId)stream,
                        DigitalPower = P_dig_converted,
                        RfPower = P_rf_converted
                    });
                }
            }
            else
            {
                out_streams.AddRange((IEnumerable<OutputStream>)L1Streams);
            }

            Logger.Debug("Power converted => " + Utils.ArrayToString(out_streams));
            return out_streams;
        }

        /// <summary>
        /// Gets the output mapping.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        public IEnumerable<int> GetOutputMapping(int input)
        {
            // Instrument outputs are shifted by UnitId * 100, so unit 2 turns output 1 into 201.
            return Instrument.GetOutputMapping(this.ToInternal(input)).Select(x => x + this.UnitId * 100);
        }

        /// <summary>
        /// Sets the static matrix.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="output">The output.</param>
        /// <param name="real">The real.</param>
        /// <param name="imag">The imag.</param>
        /// <exception cref="System.ArgumentException"></exception>
        public void SetStaticMatrix(double input, double output, double real, double imag)
        {
            // Matrix edits are allowed only while stopped, the same rule LoadProfile keeps.
            if (this.State == EmulationState.Stopped)
            {
                Instrument.SetStaticMatrix(input, output, real, imag);
            }
            else
            {
                throw new ArgumentException("Cannot Set emulation channel because emulation is currently running. To make changes, emulation needs to be stopped.");
            }
        }

        /// <summary>
        /// Applies this configuration.
        /// </summary>
        public void ApplySMatrix()
        {
            Instrument.ApplyMatrix();
        }

        /// <summary>
        /// Public method to override the generated emulation file with zeros and remove the PSU attenuation.
        /// </summary>
        public void SetIdentityMatrix()
        {
            Instrument.SetIdentityMatrix();
        }

        /// <summary>
        /// Public method to override the generated emulation file.
        /// </summary>
        public void SetZeroMatrix()
        {
            Instrument.SetZeroMatrix();
        }

        /// <summary>
        /// Resets the emulation configuration.
        /// </summary>
        public void ResetConfiguration()
        {
            this.Instrument.Reset();
            this.BBFadingLoaded = IsBBFadingLoaded();
            this.SMU.ResetConfiguration();
            // The field is set directly so that no stop command goes to the instrument after
            // Reset.
            this.state = EmulationState.Stopped;
            // Written through the property, so a non-zero cached value sends 0 Hz to the
            // instrument.
            this.DopplerMaxFrequency = 0;
        }

        /// <summary>
        /// Resets this generator.
        /// </summary>
        public void Reset()
        {
            this.ResetConfiguration();
            this.SMU.Reset();
        }

        private bool IsBBFadingLoaded()
        {
            return false;
        }

        private void SetInputMapping(int CellId)
        {
            ChannelGroupData ChannelGroupDefined = GetChannelGroupDefined().Where(x => x.Id == CellId).FirstOrDefault();
            // ChannelGroupDefined is not null-checked; an unknown group id throws a
            // NullReferenceException here.
            if (ChannelGroupDefined.L1Streams.Count() == 0)
            {
                throw new ArgumentException(String.Format("Cell {0} has not been defined", ChannelGroupDefined.Id));
            }

            // This implementation relies on the fact that the input stream are always in ascending order in the configured channel group.
            int[] InputStreamsDefined = ChannelGroupDefined.Channels.Select(x => x.InputStream + 1).Distinct().ToArray();
            // L1Streams[i] pairs with the i-th distinct input, so there must be at least as many
            // defined inputs as L1 streams, or indexing throws.
            for (int i = 0; i < ChannelGroupDefined.L1Streams.Count(); i++)
            {
                Instrument.SetInputMapping(ChannelGroupDefined.L1Streams[i], InputStreamsDefined[i]);
            }
        }

        private bool PropsimAvailable()
        {
            return this.Configuration.Has<Keysight.InstrumentServices.Common.Domain.Propsim>();
        }

        private int CompensateStreamIndex(OutputStreamId index)
        {
            return this.CompensateStreamIndex((int)index);
        }

        private int CompensateStreamIndex(int index)
        {
            return index - this.UnitId * 100;
        }

        private double ConvertPRf(double Pdig, double inputGain, double averageGain)
        {
            // Result in dB rounded to 3 decimals, for example -20 + 20 - 3 = -3.
            return Math.Round(Pdig + inputGain - averageGain, 3);
        }

        private double ConvertPdig(double Pdig, double[] maxEmulGains)
        {
            List<double> streamsPower = new List<double>();
            foreach (double maxGain in maxEmulGains)
            {
                // Each max gain is a dB offset on the digital power; PowerAverage then combines
                // the per-path powers into one value.
                streamsPower.Add(maxGain + Pdig);
            }
            return Keysight.InstrumentServices.Common.Domain.MathUtils.PowerAverage(streamsPower);
        }

        //UXM
        private double GetEmulationGain(int[] inputMapping, int output)
        {
            double emulGain = 0;
            int i = 0;
            try
            {
                // Inputs are tried in order until one path to the output gives a finite gain;
                // infinity marks a path with no connection.
                do
                {
                    int currentInput = ToInternal(inputMapping[i]);
                    emulGain = Instrument.GetEmulationGains(currentInput, ToInternal(output));
                    i++;
                } while (Double.IsInfinity(emulGain));

                return emulGain;
            }
            catch (IndexOutOfRangeException)
            {
                throw new NotSupportedException(String.Format(
                        "Gain is infinity in all the path connecting the input streams {0} and the output {1}", Utils.ArrayToString(inputMapping), output));
            }
        }

        private int ToInternal(int index)
        {
            // A 1-based stream number goes to the internal base 32 index, then is compensated to
            // base 8 for the instrument.
            return Utils.GetUXMCompensatedIndex(Utils.GetInternalIndex(index, 32), 8);
        }

        //UXM
        private double[] GetEmulationMaxGains(int[] input, int[] output)
        {
            List<double> maxEmulationGains = new List<double>();
            for (int i = 0; i < input.Length; i++)
            {
                for (int j = 0; j < output.Length; j++)
                {
                    // The indices here are compensated with 32 only, with no GetInternalIndex step
                    // as in ToInternal.
                    int inputComp = Utils.GetUXMCompensatedIndex(input[i], 32);
                    int outputComp = Utils.GetUXMCompensatedIndex(output[j], 32);
                    maxEmulationGains.Add(Instrument.GetEmulationMaxGains(inputComp, outputComp));
                }
            }
            return maxEmulationGains.ToArray();
        }
    }
}
