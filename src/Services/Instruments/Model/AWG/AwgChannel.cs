/*
 * Wraps one AWG transmit channel and keeps cached copies of backoff, play mode, AWG mode and
 * sampling frequency that mirror the pooled AwgTxSignal. Each setter compares the new value with
 * the cache, raises the changing event, writes the signal record, pushes the value to the
 * generator, updates the cache and then raises the changed event. Reset reloads the cache from the
 * signal after the base reset. Trigger, signal loading and packet/sample period calls go straight
 * to the generator by channel number. Moving to ArbWFM forces continuous play first, and a
 * sampling frequency change derives the bandwidth used for validation.
 */
using System;

using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Boards.Interfaces;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals.Interfaces;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.AWG
{
    public class AwgChannel : ChannelTx
    {
        private readonly ISignalPool pool;
        private readonly IAwgGen generator;
        /// <summary>
        /// Same signal object handed to the base class; setters write into it so that Reset can
        /// later restore the cached fields below from it.
        /// </summary>
        private readonly AwgTxSignal signal;

        /// <summary>
        /// The getters return these cached values; only the setters and Reset refresh them, and
        /// they are never read back from the generator.
        /// </summary>
        private double backof;
        private bool enabled;
        private PlayMode playMode;
        private Interface.AwgMode mode;
        private SamplingFrequency samplingFrequency;

        /// <summary>
        /// Looks up the AwgTxSignal for this channel number in the Tx pool and passes it on to the
        /// private constructor.
        /// </summary>
        public AwgChannel(int channel, ISignalPool pool, IAwgGen generator) : this(pool.Find<AwgTxSignal>(channel), pool, generator)
        { }

        private AwgChannel(AwgTxSignal signal, ISignalPool pool, IAwgGen generator) : base(signal, pool, generator)
        {
            this.pool = pool ?? throw new ArgumentNullException(nameof(pool));
            this.generator = generator ?? throw new ArgumentNullException(nameof(generator));
            this.signal = signal ?? throw new ArgumentNullException(nameof(signal));

            // Seeds the cached fields from the signal, which is possible only once the three
            // references above have been assigned.
            this.Reset();
        }

        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }

            set
            {
                // In ArbWFM mode the on/off state goes directly to the generator, and the base
                // Enabled setter is not invoked.
                if (this.Mode == Interface.AwgMode.ArbWFM)
                    generator.SetAwgState(Channel, value);
                else
                    base.Enabled = value;
            }
        }

        public double Backoff
        {
            get
            {
                return backof;
            }

            set
            {
                // An equal value raises no events and makes no signal or generator write.
                if (!MathUtils.Equals(backof,value))
                {
                    OnPropertyChanging(nameof(Backoff));

                    // The signal record is written first and the cache last, so if SetBackOff
                    // throws, the signal already holds the new value while the getter still
                    // returns the old one.
                    signal.Backoff = value;
                    generator.SetBackOff(Channel, value);
                    this.backof = value;

                    OnPropertyChanged(nameof(Backoff));
                }
            }
        }

        public PlayMode PlayMode
        {
            get
            {
                return this.playMode;
            }

            set
            {
                if (this.playMode != value)
                {
                    OnPropertyChanging(nameof(PlayMode));

                    signal.PlayMode = value;
                    // The channel's current Enabled state is passed along with the new play mode.
                    generator.SetPlaymode(Channel, value, this.Enabled);
                    this.playMode = value;

                    OnPropertyChanged(nameof(PlayMode));
                }
            }
        }

        public Interface.AwgMode Mode
        {
            get
            {
                return this.mode;
            }

            set
            {
                if (this.mode != value)
                {
                    OnPropertyChanging(nameof(Mode));

                    if (value == Interface.AwgMode.ArbWFM)
                    {
                        // Goes through the PlayMode setter, so its events and generator call
                        // happen nested inside this Mode change and before SetAwgMode.
                        this.PlayMode = PlayMode.Continuous;
                    }

                    signal.Mode = value;
                    generator.SetAwgMode(Channel, value, this.Enabled);
                    this.mode = value;

                    OnPropertyChanged(nameof(Mode));
                }
            }
        }

        public SamplingFrequency SamplingFrequency
        {
            get
            {
                return this.samplingFrequency;
            }

            set
            {
                if (this.samplingFrequency != value)
                {
                    // The bandwidth is derived before anything is written: Fs_122_88M gives 100e6.
                    // An unmapped rate throws here and leaves every value unchanged.
                    var newBandwidth = this.UpdateBandiwdth(value);

                    if (this.Enabled)
                    {
                        // Only an enabled channel is checked, using its current Frequency and
                        // FrequencyOffset with the new bandwidth. This check runs before any event
                        // or write.
                        this.ValidateFrequencyRange(this.Frequency, this.FrequencyOffset, newBandwidth, nameof(SamplingFrequency));
                    }

                    OnPropertyChanging(nameof(SamplingFrequency));

                    this.signal.Fs = value;
                    this.signal.Bandwidth = newBandwidth;
                    this.generator.SetSampleFrequency(this.Channel, value);

                    this.samplingFrequency = value;

                    OnPropertyChanged(nameof(SamplingFrequency));
                }
            }
        }

        public void LoadSignal(System.IO.Stream stream)
        {
            // A MemoryStream is passed on as it is. Any other stream is copied from its current
            // position into a new MemoryStream, and a null stream fails at CopyTo.
            var buffer = stream as System.IO.MemoryStream ?? new System.IO.MemoryStream();
            if (stream != buffer)
            {
                stream.CopyTo(buffer);
            }

            generator.LoadSignal(this.Channel, buffer);
        }

        public void UnloadSignal()
        {
            generator.UnloadSignal(this.Channel);
        }

        public AwgTrigger Trigger
        {
            get
            {
                return generator.GetAwgTrigger(this.Channel);
            }

            set
            {
                // Only the trigger object is passed; this channel's number is not.
                generator.SetAwgTrigger(value);
            }
        }

        public TrigSource TrigerSource
        {
            get
            {
                // Only a TimerTrigger reports TIM; any other trigger, null included, reports OUTP.
                if (this.generator.GetAwgTrigger(this.Channel) is TimerTrigger)
                {
                    return TrigSource.TIM;
                }
                else
                {
                    return TrigSource.OUTP;
                }
            }
            set
            {
                this.generator.ChangeTriggerMode(this.Channel, value);
            }
        }
        public (int,int) GetTechnologyPacketSamplePeriod()
        {
            // The generator fills both periods through out parameters, which are returned as
            // (packet, sample).
            this.generator.GetTechnologyPacketSamplePeriod(this.Channel, out int packetPeriod, out int samplePeriod);

            return (packetPeriod, samplePeriod);
        }
        public void SetTechnologyPacketSamplePeriod(int packet, int sample)
        {
            this.generator.SetTechnologyPacketSamplePeriod(this.Channel, packet, sample);
        }
        public override void Reset()
        {
            base.Reset();

            // Cache reload only: no generator calls and no change events.
            backof = signal.Backoff;
            playMode = signal.PlayMode;
            mode = signal.Mode;
            this.samplingFrequency = this.signal.Fs;
        }

        /// <summary>
        /// Maps each of the four supported sampling rates to its bandwidth; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private double UpdateBandiwdth(SamplingFrequency value)
        {
            switch (value)
            {
                case SamplingFrequency.Fs_30_72M:
                    return 20e6;
                case SamplingFrequency.Fs_122_88M:
                    return 100e6;
                case SamplingFrequency.Fs_245_76M:
                    return 200e6;
                case SamplingFrequency.Fs_491_52M:
                    return 400e6;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), $@"Unable to get the bandwith of {value}");
            }
        }
    }
}
