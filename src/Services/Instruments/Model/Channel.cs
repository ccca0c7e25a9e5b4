/*
 * Defines receive and transmit specialisations of InstrumentChannel. Both refuse to enable a
 * channel that has no connector. When a connector is assigned, both fill in a default frequency
 * and power if these are still NaN. The transmit variant also reports frequency and power limits:
 * it takes them from the target connector's ranges, or from the generator for this channel when
 * the connector is an Andromeda one. The receive variant passes 4 as the channel limit to the base
 * class, and the transmit variant passes 8.
 */
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals.Interfaces;
using System;

namespace Keysight.Uxm.Platform.Services.Instruments.Model
{
    public abstract class ChannelRx : InstrumentChannel
    {
        private readonly Signal signal;

        public ChannelRx(Signal signal, ISignalPool pool, IRxGenerator generator) : base(signal, pool, 4)
        {
            this.signal = signal;
        }

        public override bool Enabled
        {
            get => base.Enabled;
            set
            {
                // Only enabling needs a connector; disabling is allowed even while the connector
                // is Unknown.
                if (value && connector == ConnectorId.Unknown)
                {
                    throw new ArgumentNullException(string.Format("Channel {0} is not connected.", this.Channel));
                }
                base.Enabled = value;
            }
        }

        public override ConnectorId Connector
        {
            get => connector;
            set
            {
                // The base setter runs first, so the pool's connector mapping and any
                // reconfiguration happen before the defaults are read from signal.TargetConnector.
                // The defaults step runs even when the base setter saw no change.
                base.Connector = value;
                SetupDefaultValues();
            }
        }

        private void SetupDefaultValues()
        {
            // Only NaN values are replaced, so a frequency or power set before connecting is kept.
            if (double.IsNaN(this.Frequency))
            {
                // Default is the midpoint From + (To - From) / 2. For a 600e6 to 6e9 Hz range this
                // gives 600e6 + 2.7e9 = 3.3e9 Hz. The assignment goes through the Frequency
                // setter, which reconfigures the signal or registers it with the open transaction.
                this.Frequency = signal.TargetConnector.FrequencyRange.From + (signal.TargetConnector.FrequencyRange.To - signal.TargetConnector.FrequencyRange.From) / 2;
            }
            if (double.IsNaN(this.Power))
            {
                // Power defaults to the low end of the connector's TxPowerRange.
                this.Power = signal.TargetConnector.TxPowerRange.From;
            }
        }
    }

    public abstract class ChannelTx : InstrumentChannel
    {
        private readonly Signal signal;
        private readonly ITxGenerator generator;

        /// <summary>
        /// 8 is the channel limit that the base class passes to the pool when mapping connectors.
        /// </summary>
        public ChannelTx(Signal signal, ISignalPool pool, ITxGenerator generator) : base(signal, pool, 8)
        {
            this.signal = signal;
            this.generator = generator;
        }

        public override bool Enabled
        {
            get => base.Enabled;
            set
            {
                if (value && connector == ConnectorId.Unknown)
                {
                    throw new ArgumentNullException(string.Format("Channel {0} is not connected.", this.Channel));
                }
                base.Enabled = value;
            }
        }

        public override ConnectorId Connector
        {
            get => connector;
            set
            {
                base.Connector = value;
                SetupDefaultValues();
            }
        }

        private void SetupDefaultValues()
        {
            if (double.IsNaN(this.Frequency))
            {
                this.Frequency = signal.TargetConnector.FrequencyRange.From + (signal.TargetConnector.FrequencyRange.To - signal.TargetConnector.FrequencyRange.From) / 2;
            }
            if (double.IsNaN(this.Power))
            {
                this.Power = signal.TargetConnector.TxPowerRange.From;
            }
        }

        /// <summary>
        /// For an Andromeda connector the limits are queried per channel from the generator.
        /// Otherwise they are the connector's own FrequencyRange and TxPowerRange.
        /// </summary>
        public double MaxFrequency => !signal.TargetConnector.IsAndromeda() ? signal.TargetConnector.FrequencyRange.To : generator.GetFrequencyRange(Channel).To;

        public double MinFrequency => !signal.TargetConnector.IsAndromeda() ? signal.TargetConnector.FrequencyRange.From : generator.GetFrequencyRange(Channel).From;

        public double MaxPower => !signal.TargetConnector.IsAndromeda() ? signal.TargetConnector.TxPowerRange.To : generator.GetPowerRange(Channel).To;

        public double MinPower => !signal.TargetConnector.IsAndromeda() ? signal.TargetConnector.TxPowerRange.From : generator.GetPowerRange(Channel).From;
    }
}
