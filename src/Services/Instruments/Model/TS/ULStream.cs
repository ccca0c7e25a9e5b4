namespace Keysight.Uxm.Platform.Services.Instruments.Model.TS
{
    using System;
    using InstrumentServices.Common.Domain;
    using WCF.Generators.Interfaces;
    using WCF.Signals;
    using WCF.Signals.Interfaces;

    /// <summary>
    /// An UL stream within a cell.
    /// </summary>
    public class ULStream : StreamBase
    {
        /// <summary>
        /// The signal of this stream.
        /// </summary>
        private readonly TsRxSignal signal;
        private double phase;
        private readonly ITsGen Generator;

        /// <summary>
        /// Initializes a new instance of the <see cref="ULStream"/> class.
        /// </summary>
        /// <param name="stream">The stream within the unit.</param>
        /// <param name="pool">The signal pool.</param>
        /// <param name="generator">The generator.</param>
        public ULStream(int stream, ISignalPool pool, ITsGen generator) : this(pool.Find<TsRxSignal>(stream), pool, generator)
        {
        }

        /// <summary>
        /// UL streams use a block size of 16; a missing signal in the pool leads to
        /// ArgumentNullException after the base constructor has run.
        /// </summary>
        private ULStream(TsRxSignal signal, ISignalPool pool, ITsGen generator) : base(signal, pool, generator, 16)
        {
            Generator = generator ?? throw new ArgumentNullException(nameof(generator));
            this.signal = signal ?? throw new ArgumentNullException(nameof(signal));
            // Reset runs only after the fields are set, so any override it reaches can use them.
            Reset();
        }

        /// <summary>
        /// Gets the gain of this stream including the external losses.
        /// </summary>
        /// <value>
        /// The gain.
        /// </value>
        public double Gain
        {
            get
            {
                // This gain leaves out the external compensation, unlike the power control sum in
                // ULCell.
                return Generator.GetGain(signal.Cell, signal.Channel) + signal.PathGain;
            }
        }

        public double PathGain
        {
            get
            {
                return signal.PathGain;
            }
        }

        public double Phase
        {
            get
            {
                return this.phase;
            }

            set
            {
                // Values equal by MathUtils.Equals are not sent; a phase the generator refuses is
                // not kept.
                if (!MathUtils.Equals(this.phase, value))
                {
                    Generator.SetPhase(signal.Cell, new[] { signal.Channel }, new[] { value });
                    phase = value;
                }
            }
        }
    }
}
