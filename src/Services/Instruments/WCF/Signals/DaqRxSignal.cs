/*
 * Describes one DAQ receive channel: sample count, sampling rate, channel link and timeout.
 * Changes to Samples or Rate raise both ConfigurationNeeded and the public SampleRateChanged
 * indicator, which stays set until ClearIndicators runs. Link raises only ConfigurationNeeded, and
 * Timeout raises nothing.
 */
using System.Numerics;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Direction = Keysight.InstrumentServices.Common.Domain.Direction;

namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Signals
{
    public class DaqRxSignal : Signal
    {
        public bool SampleRateChanged;
        private int samples;
        private SamplingRate rate;
        private ChannelLink link;

        public DaqRxSignal(int channel) : base(channel, Direction.Rx)
        {
        }

        public int Timeout { get; set; }

        public int Samples
        {
            get
            {
                return this.samples;
            }
            set
            {
                if (this.samples != value)
                {
                    this.samples = value;
                    this.SampleRateChanged = true;
                    this.ConfigurationNeeded = true;
                }
            }
        }

        public SamplingRate Rate
        {
            get
            {
                return this.rate;
            }
            set
            {
                if (this.rate != value)
                {
                    this.rate = value;
                    this.SampleRateChanged = true;
                    this.ConfigurationNeeded = true;
                }
            }
        }

        public ChannelLink Link
        {
            get
            {
                return this.link;
            }

            set
            {
                // There is no equality check, so assigning the same link, or null, still requests
                // configuration.
                this.link = value;
                this.ConfigurationNeeded = true;
            }
        }

        public override void ClearIndicators()
        {
            base.ClearIndicators();
            // SampleRateChanged is reset here together with the base indicators.
            this.SampleRateChanged = false;
        }

        public override void ClearSignal()
        {
            base.ClearSignal();
            // Samples and Rate go through their setters, which can set SampleRateChanged;
            // ClearSignal does not reset that indicator and clears only ConfigurationNeeded at the
            // end. The link is written to its field, so clearing it does not flag configuration.
            this.Samples = 0;
            this.Rate = SamplingRate.Rate122880k;
            this.link = null;
            this.ConfigurationNeeded = false;
        }

        public override string ToString()
        {
            return $"{nameof(DaqRxSignal)}({Channel}):: Samples: {Samples}, Rate: {Rate}";
        }
    }
}
