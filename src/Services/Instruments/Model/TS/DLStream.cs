namespace Keysight.Uxm.Platform.Services.Instruments.Model.TS
{
    using System;
    using InstrumentServices.Common.Domain;
    using WCF.Generators.Interfaces;
    using WCF.Signals;
    using WCF.Signals.Interfaces;

    /// <summary>
    /// A DL stream within a cell.
    /// </summary>
    public class DLStream : StreamBase
    {
        /// <summary>
        /// The signal of this stream.
        /// </summary>
        private readonly TsTxSignal signal;
        private double digitalPower;

        /// <summary>
        /// Initializes a new instance of the <see cref="DLStream"/> class.
        /// </summary>
        /// <param name="stream">The stream within the unit.</param>
        /// <param name="pool">The signal pool.</param>
        /// <param name="generator">The generator.</param>
        public DLStream(int stream, ISignalPool pool, ITsGen generator) : this(pool.Find<TsTxSignal>(stream), pool, generator)
        {
        }

        /// <summary>
        /// DL streams use a block size of 32, double the UL value.
        /// </summary>
        private DLStream(TsTxSignal signal, ISignalPool pool, ITsGen generator) : base(signal, pool, generator, 32)
        {
            this.signal = signal ?? throw new ArgumentNullException(nameof(signal));
            Reset();
        }

        /// <summary>
        /// Gets or sets the digital power.
        /// </summary>
        public double DigitalPower
        {
            get
            {
                return this.digitalPower;
            }

            set
            {
                // Attention! if the value is equal then not to override it silently
                if (!MathUtils.Equals(value, this.digitalPower) && !double.IsNaN(value))
                {
                    OnPropertyChanging(nameof(DigitalPower));
                    this.signal.DigitalPower = value;
                    TransactionHandling();
                    this.digitalPower = value;
                    OnPropertyChanged(nameof(DigitalPower));
                }
            }
        }

        public TimeBasedCounter TimeCounter
        {
            get
            {
                return this.signal.TimerCounter;
            }

            // Unlike DigitalPower, every assignment is sent through the transaction, even when the
            // value is unchanged.
            set
            {
                OnPropertyChanging(nameof(TimeCounter));
                this.signal.TimerCounter = value;
                TransactionHandling();
                OnPropertyChanged(nameof(TimeCounter));
            }
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public override void Reset()
        {
            // The signal is cleared first, and the cached digital power is then reread from it so
            // the cache matches the signal.
            signal.ClearSignal();
            base.Reset();
            this.digitalPower = signal.DigitalPower;
        }
    }
}
