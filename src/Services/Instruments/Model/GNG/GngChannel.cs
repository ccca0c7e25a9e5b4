/*
 * Wraps a TX signal from the pool as a noise-generator channel and keeps each setting in three
 * places: the pool signal, a generator call, and a cached field that the getter returns. Setters
 * do nothing when the value is unchanged, and each change is wrapped in changing and changed
 * notices. Power and Psd are two views of the same level: psd is kept as Power minus 10·log10 of
 * the bandwidth in hertz, and it is recomputed whenever bandwidth or Power changes. Reset reloads
 * every cached value from the signal after the base reset.
 */
using System;
using System.IO;
using System.ComponentModel;

using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Boards.Interfaces;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals.Interfaces;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.GNG
{
    public class GngChannel : ChannelTx
    {
        private readonly ISignalPool pool = null;
        private readonly IGngGen generator = null;
        private readonly GngTxSignal signal = null;

        public GngChannel(int channel, ISignalPool pool, IGngGen generator) : this(pool.Find<GngTxSignal>(channel), pool, generator)
        {
        }

        private GngChannel(GngTxSignal signal, ISignalPool pool, IGngGen generator) : base(signal, pool, generator)
        {
            this.pool = pool ?? throw new ArgumentNullException("pool");
            this.generator = generator ?? throw new ArgumentNullException("generator");
            this.signal = signal ?? throw new ArgumentNullException("signal");
            Reset();
        }

        /// <summary>
        /// These are cached copies of the signal's settings. Reset refills them, and the getters
        /// return them without asking the generator.
        /// </summary>
        private double bandwidth;
        private double psd;
        private GngType noiseType;
        private int noiseCDelay;
        private int noiseRestartPeriod;
        private int noiseSystemTime;

        public double Bandwidth
        {
            get { return bandwidth; }
            set
            {
                if (bandwidth != value)
                {
                    // The new bandwidth is checked against the current frequency and offset only
                    // while the channel is enabled.
                    if (Enabled)
                        ValidateFrequencyRange(Frequency, FrequencyOffset, value, "Bandwidth");
                    OnPropertyChanging("Bandwidth");
                    signal.Bandwidth = value;
                    generator.SetBandwidth(Channel, value);
                    bandwidth = value;
                    // Bandwidth is held in MHz, hence the 1e6. At Power -10 dBm and 20 MHz, psd =
                    // -10 - 10·log10(2e7) ≈ -83.01.
                    psd = Power - Math.Log10(bandwidth * 1e6) * 10;
                    OnPropertyChanged("Bandwidth");
                }
            }
        }

        public double MaxBandwidth
        {
            get { return generator.GetMaxBandwidth(Channel); }
        }

        public double MinBandwidth
        {
            get { return generator.GetMinBandwidth(Channel); }
        }

        public double MaxFrequencyOffset
        {
            // For Andromeda connectors the limit comes from the generator for this channel. For
            // other connectors it is the connector's own frequency range.
            get { return signal.TargetConnector.IsAndromeda() ? generator.GetFrequencyRange(Channel).To : signal.TargetConnector.FrequencyRange.To; }
        }

        public double MinFrequencyOffset
        {
            get { return signal.TargetConnector.IsAndromeda() ? generator.GetFrequencyRange(Channel).From : signal.TargetConnector.FrequencyRange.From; }
        }

        public double Psd
        {
            get { return psd; }
            set
            {
                if (psd != value)
                {
                    OnPropertyChanging("Psd");
                    // Setting Power may raise its change notice, which recomputes psd from the
                    // converted power. psd is assigned afterwards, so the stored value is exactly
                    // the one given.
                    Power = MathUtils.PsdToDbm(value, Bandwidth);
                    psd = value;
                    OnPropertyChanged("Psd");
                }
            }
        }

        public double MaxPsd
        {
            // The generator's power range depends on bandwidth, so the PSD limits move whenever
            // Bandwidth changes.
            get { return MathUtils.DbmToPsd(generator.GetPowerRange(Channel, Bandwidth).To, Bandwidth); }
        }

        public double MinPsd
        {
            get { return MathUtils.DbmToPsd(generator.GetPowerRange(Channel, Bandwidth).From, Bandwidth); }
        }

        public GngType NoiseType
        {
            get { return noiseType; }
            set
            {
                if (noiseType != value)
                {
                    OnPropertyChanging("NoiseType");
                    signal.Type = value;
                    generator.SetType(Channel, value);
                    noiseType = value;
                    OnPropertyChanged("NoiseType");
                }
            }
        }

        public int NoiseCDelay
        {
            get { return noiseCDelay; }
            set
            {
                if (noiseCDelay != value)
                {
                    OnPropertyChanging("NoiseCDelay");
                    signal.NoiseCDelay = value;
                    generator.SetNoiseCDelay(Channel, value);
                    noiseCDelay = value;
                    OnPropertyChanged("NoiseCDelay");
                }
            }
        }

        public int NoiseRestartPeriod
        {
            get { return noiseRestartPeriod; }
            set
            {
                if (noiseRestartPeriod != value)
                {
                    OnPropertyChanging("NoiseRestartPeriod");
                    // The restart period is stored in the signal and in the generator under the
                    // SPeriod name.
                    signal.NoiseSPeriod = value;
                    generator.SetNoiseSPeriod(Channel, value);
                    noiseRestartPeriod = value;
                    OnPropertyChanged("NoiseRestartPeriod");
                }
            }
        }

        public int NoiseSystemTime
        {
            get { return noiseSystemTime; }
            set
            {
                if (noiseSystemTime != value)
                {
                    OnPropertyChanging("NoiseSystemTime");
                    signal.SystemTime = value;
                    generator.SetNoiseSystemTime(Channel, value);
                    noiseSystemTime = value;
                    OnPropertyChanged("NoiseSystemTime");
                }
            }
        }

        public void LoadPattern(Stream stream)
        {
            // The stream goes straight to the generator, and no cached field or signal value
            // changes.
            generator.LoadNoiseFile(Channel, stream);
        }

        public (int, int) GetNoiseTechSamplePacket()
        {
            // This is read live from the generator, not from the signal copy that the setter
            // writes.
            generator.GetNoiseTechPacketSample(Channel, out var packet, out var sample);
            return (packet, sample);
        }

        public void SetNoiseTechSamplePacket(int packet, int sample)
        {
            signal.NoiseTechSample = sample;
            signal.NoiseTechPacket = packet;
            generator.SetNoiseTechPacketSample(Channel, packet, sample);
        }

        public (int, int) GetTechnologyPeriod()
        {
            generator.GetTechPeriod(Channel, out var packet, out var sample);
            return (packet, sample);
        }

        public void SetTechnologyPeriod(int packet, int sample)
        {
            // Only the generator is updated. The signal holds no copy, so Reset does not restore
            // this value.
            generator.SetTechPeriod(Channel, packet, sample);
        }

        public override void Reset()
        {
            base.Reset();
            bandwidth = signal.Bandwidth;
            // psd comes from the signal's TargetPower, using the same formula as the Bandwidth
            // setter.
            psd = signal.TargetPower - Math.Log10(bandwidth * 1e6) * 10;
            noiseType = signal.Type;
            // The signal's delay, period and time are narrowed to int by explicit casts.
            noiseCDelay = (int)signal.NoiseCDelay;
            noiseRestartPeriod = (int)signal.NoiseSPeriod;
            noiseSystemTime = (int)signal.SystemTime;
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Keeps psd in step with Power whenever a Power change is reported, before listeners
            // see it.
            if (e.PropertyName == "Power")
                psd = Power - Math.Log10(bandwidth * 1e6) * 10;
            base.OnPropertyChanged(e);
        }

        // The bandwidth is held in MHz; the range check works in Hz.
        protected override void ValidateFrequencyRange(double frequency, double frequencyOffset, double bandwidth, string propertyName = null)
        {
            base.ValidateFrequencyRange(frequency, frequencyOffset, bandwidth * 1e6, propertyName);
        }
    }
}
