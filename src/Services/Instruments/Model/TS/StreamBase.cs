namespace Keysight.Uxm.Platform.Services.Instruments.Model.TS
{
    using System;
    using System.Collections.Generic;

    using Keysight.InstrumentServices.Common.Domain;
    using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
    using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;

    using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals;
    using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals.Interfaces;
    using Connector = Keysight.InstrumentServices.Common.Domain.Connector;
    using ConnectorId = Keysight.InstrumentServices.Common.Domain.ConnectorId;


    /// <summary>
    /// One channel of a traffic signal; values are written to the signal and cached locally.
    /// </summary>
    public abstract class StreamBase : InstrumentChannel
    {
        /// <summary>
        /// The signal to configure
        /// </summary>
        private readonly TsSignal signal;

        /// <summary>
        /// The traffic generator
        /// </summary>
        private readonly ITsGen generator;

        /// <summary>
        /// Bandwidth internal variable
        /// </summary>
        private double bandwidth;

        /// <summary>
        /// AoA internal variable
        /// </summary>
        private bool aoaEnabled;

        /// <summary>
        /// Assigned cell variable
        /// </summary>
        private int cell;

        /// <summary>
        /// StreamBase constructor
        /// </summary>
        /// <param name="signal"></param>
        /// <param name="pool"></param>
        /// <param name="generator"></param>
        /// <param name="maxChannels"></param>
        public StreamBase(TsSignal signal, ISignalPool pool, ITsGen generator, int maxChannels) : base(signal, pool, maxChannels)
        {
            this.signal = signal ?? throw new ArgumentNullException(nameof(signal));
            this.generator = generator;

            // links to external memebers
            AoAs = new List<AoaData>();
        }

        /// <summary>
        /// Reset
        /// </summary>
        public override void Reset()
        {
            // The signal is cleared first so the cached cell, bandwidth and AoA state are reloaded
            // from its reset values.
            signal.ClearSignal();
            cell = signal.Cell;
            bandwidth = signal.Bandwidth;
            aoaEnabled = signal.IsAoaEnable;
            AoAs.Clear();
            base.Reset();
        }

        /// <summary>
        /// Sets or gets the cell. If the passed value is 0 it will reset the cell settings
        /// </summary>
        public int Cell
        {
            get { return cell; }
            set
            {
                // Zero always clears the cell; other values pass only if compatible with this
                // stream and its channel count, and otherwise are ignored.
                if (value == 0 || Utils.CheckCellCompatibility(value, signal.Stream, MaxChannels))
                {
                    OnPropertyChanging("Cell");
                    signal.Cell = value;
                    cell = value;
                    OnPropertyChanged("Cell");
                }
            }
        }

        /// <summary>
        /// Sets the Bandwidth. The frequency range is validated if the channel is enabled
        /// </summary>
        public double Bandwidth
        {
            get { return bandwidth; }
            set
            {
                // The range check runs only on an enabled channel, using the current frequency and
                // offset with the new bandwidth.
                if (!MathUtils.Equals(bandwidth, value))
                {
                    if (Enabled)
                    {
                        ValidateFrequencyRange(Frequency, FrequencyOffset, value, "Bandwidth");
                    }
                    OnPropertyChanging("Bandwidth");
                    signal.Bandwidth = value;
                    bandwidth = value;
                    OnPropertyChanged("Bandwidth");
                }
            }
        }

        /// <summary>
        /// Sets the AoA mode
        /// </summary>
        public bool AoAEnabled
        {
            get { return aoaEnabled; }
            set
            {
                if (aoaEnabled != value)
                {
                    OnPropertyChanging("AoAEnabled");
                    signal.IsAoaEnable = value;
                    aoaEnabled = value;
                    OnPropertyChanged("AoAEnabled");
                }
            }
        }

        /// <summary>
        /// Source connector
        /// </summary>
        public Connector SourceConnector => signal.SourceConnector;

        /// <summary>
        /// Gets the Traffic Gengerator output connector Frequency Range
        /// </summary>
        public double MaxFrequency
        {
            get
            {
                // Andromeda targets ask the generator for the range of this channel, others use
                // the connector's own range.
                if (!signal.TargetConnector.IsAndromeda())
                    return signal.TargetConnector.FrequencyRange.To;
                else
                    return generator.GetFrequencyRange(Channel).To;
            }
        }

        /// <summary>
        /// Gets the Traffic Gengerator output connector Frequency Range
        /// </summary>
        public double MinFrequency
        {
            get
            {
                if (!signal.TargetConnector.IsAndromeda())
                    return signal.TargetConnector.FrequencyRange.From;
                else
                    return generator.GetFrequencyRange(Channel).From;
            }
        }

        /// <summary>
        /// Gets the Traffic Gengerator output connector Power Range
        /// </summary>
        public double MaxPower
        {
            get
            {
                // No target connector reports negative infinity for both power limits.
                if (signal.TargetConnector == null)
                    return Double.NegativeInfinity;
                if (!signal.TargetConnector.IsAndromeda())
                    return signal.TargetConnector.TxPowerRange.To;
                else
                    return generator.GetPowerRange(Channel).To;
            }
        }

        /// <summary>
        /// Gets the Traffic Gengerator output connector Power Range
        /// </summary>
        public double MinPower
        {
            get
            {
                if (signal.TargetConnector == null)
                    return Double.NegativeInfinity;
                if (!signal.TargetConnector.IsAndromeda())
                    return signal.TargetConnector.TxPowerRange.From;
                else
                    return generator.GetPowerRange(Channel).From;
            }
        }

        /// <summary>
        /// Gets the configured AoAs data
        /// </summary>
        public List<AoaData> AoAs { get; }


        /// <summary>
        /// Sets the linked connector
        /// </summary>
        /// <param name="connectorId"></param>
        /// <param name="rfFrequency"></param>
        public void LinkAoA(ConnectorId connectorId, double rfFrequency)
        {
            OnPropertyChanging("LinkAoA");
            gl.SetUpMappingConnectors(signal, connectorId, MaxChannels);

            // The range is validated after the mapping is set up, so a failing check leaves the
            // new mapping in place.
            if (Enabled)
                ValidateFrequencyRange(rfFrequency, FrequencyOffset, signal.Bandwidth, "LinkAoA");

            signal.TargetFrequency = rfFrequency;
            connector = connectorId;
            frequency = rfFrequency;

            OnPropertyChanged("LinkAoA");
        }

        /// <summary>
        /// Adds additional associated connectors to this channel
        /// </summary>
        /// <param name="connector"></param>
        public void AddAsociatedConnectors(IEnumerable<ConnectorId> connector)
        {
            OnPropertyChanging("AddAsociatedConnectors");
            signal.AssociatedConnectors.AddRange(connector);
            OnPropertyChanged("AddAsociatedConnectors");
        }

        /// <summary>
        /// Adds the AoA data always and only if the signal is configured in AoA
        /// </summary>
        /// <param name="data"></param>
        public void AddAoAData(AoaData data)
        {
            // The same AoA id may be linked to a signal only once.
            if (signal.AoA.Exists(a => a.Id == data.Id))
                throw new ArgumentException($"AoA{data.Id} object has already been linked to Cell Id {signal.Cell}");
            AoAs.Add(data);
            signal.AoA.Add(data);
        }
    }
}
