/*
 * Holds the settings of one AWG transmit channel: play mode, AWG mode, backoff and sampling
 * frequency. Each setter raises the inherited ConfigurationNeeded flag only when the value
 * actually changes, so whoever reads the signal can tell whether reconfiguration is needed.
 * ClearSignal restores defaults and does not leave that flag set.
 */
using System.Numerics;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.InstrumentServices.Common.Domain;
using Direction = Keysight.InstrumentServices.Common.Domain.Direction;

namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Signals
{
    public class AwgTxSignal : Signal
    {
        private PlayMode playMode;
        private AwgMode awgMode;
        private double backoff;
        private SamplingFrequency fs;

        public AwgTxSignal(int channel) : base(channel, Direction.Tx)
        {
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
                    this.playMode = value;
                    this.ConfigurationNeeded = true;
                }
            }
        }

        public AwgMode Mode
        {
            get
            {
                return this.awgMode;
            }
            set
            {
                if (this.awgMode != value)
                {
                    this.awgMode = value;
                    this.ConfigurationNeeded = true;
                }
            }
        }

        public double Backoff
        {
            get
            {
                return this.backoff;
            }
            set
            {
                // Backoff is a double, so change is tested with MathUtils.Equals rather than !=; a
                // value that compares equal leaves the flag untouched.
                if (!MathUtils.Equals(value, this.backoff))
                {
                    this.backoff = value;
                    this.ConfigurationNeeded = true;
                }
            }
        }

        public SamplingFrequency Fs
        {
            get
            {
                return this.fs;
            }
            set
            {
                if (this.fs != value)
                {
                    this.fs = value;
                    this.ConfigurationNeeded = true;
                }
            }
        }

        public override void ClearSignal()
        {
            // The base reset runs first, so the defaults below are the last values written.
            base.ClearSignal();
            // Defaults go through the setters, except playMode, which is written straight to its
            // field; those setters may set ConfigurationNeeded, and the final line clears it again
            // so a freshly cleared signal does not request configuration.
            this.Backoff = 30;
            this.playMode = PlayMode.CIQPlayOnly;
            this.Fs = SamplingFrequency.Fs_122_88M;
            this.Mode = AwgMode.AwgStandard;
            this.ConfigurationNeeded = false;
        }

        public override string ToString()
        {
            return $"{nameof(AwgTxSignal)}({Channel})";
        }
    }
}
