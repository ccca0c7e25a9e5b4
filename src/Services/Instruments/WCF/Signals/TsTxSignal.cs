/*
 * Transmit stream signal allowing up to 32 streams, with a digital power and a timer counter. Each
 * setter raises its own changed flag and ConfigurationNeeded only when the value really differs;
 * ClearIndicators lowers both flags and SetIndicators raises only the power flag.
 */
using KeysightInstadriverDomain = Keysight.InstrumentServices.Common.Domain;

namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Signals
{
    using System;

    using Interfaces;

    public class TsTxSignal : TsSignal
    {
        #region

        private double digitalPower;
        private TimeBasedCounter timerCounter;
        #endregion

        public TsTxSignal(int id)
            : base(id, 32, KeysightInstadriverDomain.Direction.Tx)
        {
            // The field is still null here, so the setter stores the value without raising a flag.
            TimerCounter = null;
        }

        #region Public Properties

        public bool DigitalPowerChanged { get; private set; }

        public bool TimerCounterChanged { get; private set; }

        public double DigitalPower
        {
            get { return this.digitalPower; }
            set
            {
                // Values that MathUtils.Equals reports as equal leave the flags unchanged.
                if (!KeysightInstadriverDomain.MathUtils.Equals(this.digitalPower, value))
                {
                    this.digitalPower = value;
                    DigitalPowerChanged = true;
                    ConfigurationNeeded = true;
                }
            }
        }

        public TimeBasedCounter TimerCounter
        {
            get
            {
                return this.timerCounter;
            }
            set
            {
                // The first value set on an empty counter is stored without raising flags; later
                // values raise them only when Equals reports a difference, and setting null over
                // an existing counter counts as a change.
                if (this.TimerCounter == null)
                {
                    this.timerCounter = value;
                }
                else
                {
                    if (!this.TimerCounter.Equals(value))
                    {
                        this.timerCounter = value;
                        this.TimerCounterChanged = true;
                        this.ConfigurationNeeded = true;
                    }
                }
            }
        }

        #endregion

        #region Public Functions

        public override void ClearIndicators()
        {
            base.ClearIndicators();
            TimerCounterChanged = false;
            DigitalPowerChanged = false;
        }

        public override void ClearSignal()
        {
            base.ClearSignal();
            // Set to NaN on clear, while a new signal starts at 0; the setter's comparison then
            // decides whether the next write raises the flag.
            this.digitalPower = double.NaN;
        }

        public override void SetIndicators()
        {
            base.SetIndicators();
            // Only the power flag is forced here; TimerCounterChanged stays as it was.
            DigitalPowerChanged = true;
        }

        public override string ToString()
        {
            return $"{nameof(TsTxSignal)}({this.Cell},{this.Stream})";
        }

        public override void Apply(KeysightInstadriverDomain.Signal signal)
        {
            base.Apply(signal);

            var tsSignal = signal as TsTxSignal;
            if (tsSignal != null)
            {
                // Goes through the target's setter, so the target's flags are raised only when the
                // power differs.
                tsSignal.DigitalPower = DigitalPower;
            }
        }

        #endregion
    }
}
