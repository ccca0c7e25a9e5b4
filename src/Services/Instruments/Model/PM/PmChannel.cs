/*
 * Wraps an observation-pool signal as a power-measurement receive channel tied to a PM generator.
 * Length is written to the signal, applied through the base transaction handling and then cached.
 * Measure asks the generator to measure using the signal, and Reset reloads the cached length.
 */
using System;

using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals.Interfaces;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.PM
{
    public class PmChannel : ChannelRx
    {
        private readonly PMRxSignal signal = null;
        private readonly IPMGen generator = null;
        private readonly ISignalPool pool = null;

        public PmChannel(int channel, ISignalPool pool, IPMGen generator) : this(pool.Find<PMRxSignal>(channel), pool, generator)
        {
        }

        private PmChannel(PMRxSignal signal, ISignalPool pool, IPMGen generator) : base(signal, pool, generator)
        {
            this.pool = pool ?? throw new ArgumentNullException("pool");
            this.generator = generator ?? throw new ArgumentNullException("generator");
            this.signal = signal ?? throw new ArgumentNullException("signal");
            Reset();
        }

        private int length;

        public int Length
        {
            get { return length; }
            set
            {
                if (length != value)
                {
                    OnPropertyChanging("Length");
                    signal.Length = value;
                    // The signal is updated before TransactionHandling runs, so whatever it
                    // applies sees the new length.
                    TransactionHandling();
                    length = value;
                    OnPropertyChanged("Length");
                }
            }
        }

        public double Measure()
        {
            // The whole signal is passed, so the measurement uses its current settings, including
            // Length.
            return generator.Measure(signal);
        }

        public override void Reset()
        {
            base.Reset();
            length = signal.Length;
        }
    }
}
