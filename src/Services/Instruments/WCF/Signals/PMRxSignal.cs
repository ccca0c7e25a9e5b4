/*
 * PM receive channel with a Length setting. A change to Length sets both ConfigurationNeeded and
 * LengthChanged. LengthChanged can be set only inside the class and is cleared by ClearIndicators
 * or ClearSignal.
 */
using System.Numerics;
using Keysight.InstrumentServices.Common.Domain;

namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Signals
{
    public class PMRxSignal : Signal
    {
        private int length;

        public PMRxSignal(int channel) : base(channel, Direction.Rx)
        {
        }

        public bool LengthChanged { get; private set; }

        public int Length
        {
            get
            {
                return this.length;
            }
            set
            {
                if (this.length != value)
                {
                    this.length = value;
                    this.LengthChanged = true;
                    this.ConfigurationNeeded = true;
                }
            }
        }

        public override void ClearIndicators()
        {
            base.ClearIndicators();
            this.LengthChanged = false;
        }

        public override void ClearSignal()
        {
            base.ClearSignal();
            // PathGain is reset to NaN. Length goes through its setter, which may raise both
            // flags, and the last two lines clear them so the reset is not reported as a change.
            this.PathGain = double.NaN;
            this.Length = 266;
            this.LengthChanged = false;
            this.ConfigurationNeeded = false;
        }

        public override string ToString()
        {
            return $"{nameof(PMRxSignal)}({Channel})";
        }
    }
}
