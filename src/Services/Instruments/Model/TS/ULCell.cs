namespace Keysight.Uxm.Platform.Services.Instruments.Model.TS
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using InstrumentServices.Abstractions;
    using InstrumentServices.Common.Domain;
    using Uxm.Platform.Logging;
    using Uxm.Platform.Services.Instruments.Model.AGC;
    using Uxm.Platform.Services.Instruments.Model.Interface;
    using Uxm.Platform.Services.Instruments.Model.RF;
    using Uxm.Platform.Services.Instruments.Model.TTG;
    using Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
    using Uxm.Platform.Services.Instruments.WCF.Signals;
    using Uxm.Platform.Services.Instruments.WCF.Signals.Interfaces;
    using ConnectorId = Keysight.InstrumentServices.Common.Domain.ConnectorId;
    using Trigger = Keysight.InstrumentServices.Common.Domain.Trigger;
    using Direction = Keysight.InstrumentServices.Common.Domain.Direction;

    /// <summary>
    /// The Cell within the traffic simulator of a <see cref="BaseStation"/>. This cell is considered to be an uplink
    /// cell, hence the compensation delay can be configured here.
    /// </summary>
    public class ULCell : CellBase
    {
        /// <summary>
        /// Associates a free running trigger to its signal .
        /// </summary>
        private readonly Dictionary<TriggerConnector, Trigger> TriggerConnectors = new Dictionary<TriggerConnector, Trigger>();

        private ITsGen Generator;

        /// <summary>
        /// The rf model
        /// </summary>
        private readonly RFModel RF;

        /// <summary>
        /// The agc model
        /// </summary>
        private readonly AGCModel AGC;

        /// <summary>
        /// The signal pool
        /// </summary>
        private readonly ISignalPool Pool;

        /// <summary>
        /// The connectors
        /// </summary>
        private readonly ISystemConfiguration Connectors;
        private InputFilter filter;

        /// <summary>
        /// Initializes a new instance of the <see cref="ULCell" /> class.
        /// </summary>
        /// <param name="Id">The identifier.</param>
        /// <param name="generator">The generator.</param>
        /// <param name="ttg">The TTG model.</param>
        /// <param name="rf">The rf.</param>
        /// <param name="agc">The agc.</param>
        /// <param name="pool">The pool.</param>
        /// <param name="connectors">The connectors.</param>
        public ULCell(int Id, ITsGen generator, TtgModel ttg, RFModel rf, AGCModel agc, ISignalPool pool, ISystemConfiguration connectors) : base(Id, generator, ttg, rf, pool, connectors, Direction.UL)
        {
            this.Generator = generator;
            this.RF = rf;
            this.Pool = pool;
            this.AGC = agc;
            this.Connectors = connectors;
        }

        public InputFilter Filter
        {
            get => filter;
            set
            {
                if (filter != value)
                {
                    // The generator is called only when the value changes, and the field is set
                    // after the call, so a throwing call leaves the old filter recorded.
                    Generator.SetFilter(Id, value);
                    filter = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Cell"/> is enabled.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }

            set
            {
                if (base.Enabled != value)
                {
                    base.Enabled = value;
                    // AGC and power control are recomputed only on a real change of state, because
                    // the set of active signals affects the gains.
                    this.AGC.FromCellId(Id).ApplyConfiguration();
                    SetPowerControlConfiguration(Pool.FindAll<TsRxSignal>(x => x.State));
                }
            }
        }

        /// <summary>
        /// Gets or sets the compensation delay.
        /// </summary>
        public int CompensationDelay
        {
            get
            {
                return Generator.GetCompensationDelay(this.Id);
            }

            set
            {
                Generator.SetCompensationDelay(this.Id, value);
            }
        }

        /// <summary>
        /// Adds a stream to the cell
        /// </summary>
        public override void AddStream(StreamBase stream)
        {
            // The stream is checked against this cell with a block size of 16 before it is added;
            // the cast then requires an ULStream.
            Utils.CheckCellCompatibility(this.Id, stream.Channel, 16);
            this.Streams.Add((ULStream)stream);
        }

        /// <summary>
        /// Removes the a stream from this cell.
        /// </summary>
        public override void RemoveStream(StreamBase stream)
        {
            this.Streams.Remove((ULStream)stream);
        }

        /// <summary>
        /// Connect each mapped stream with a specific connector
        /// Since an UL Cell have more than 1 stream mapped, all the UL Streams need to be connected.
        /// In the wcf model connect function, music only the first stream is being connected.
        /// </summary>
        /// <exception cref="System.ArgumentException">$"{this.Id} is not compatible with the given connectors {string.Join(",", connectors)}</exception>
        /// <param name="stream">Streams to be connected</param>
        /// <param name="connectors">Connectors</param>

        public void Connect(List<int> stream, List<int> connectors)
        {
            // Connectors cannot be assigned explicitly while the cell is in angle of arrival mode.
            if (AoAEnabled)
            {
                throw new ArgumentException($"This command is not supported if UL cell {this.Id} is configured in AoA mode");
            }

            if (!Utils.CheckConnectorsCompatibility(this.Id, connectors))
            {
                throw new ArgumentException($"{this.Id} is not compatible with the given connectors {string.Join(",", connectors)}");
            }

            using (SignalTransaction tr = new SignalTransaction(Pool))
            {
                int i = 0;
                // Connectors are paired with streams by position, so stream needs at least as many
                // entries as connectors, and each channel must be mapped to this cell exactly
                // once.
                foreach (int connMapped in connectors)
                {
                    Streams.Where(x => x.Channel == stream[i]).Single().BeginTransaction(tr);
                    Streams.Where(x => x.Channel == stream[i]).Single().Connector = (ConnectorId)connMapped;
                    i++;
                }
            }

            // The generator receives every stream of the cell with its source connector, including
            // streams not named in this call, and this happens after the transaction is disposed.
            this.Generator.Connect(this.Id, this.Streams.Select(x => x.Channel).Cast<int>().ToArray(), this.Streams.Select(x => x.SourceConnector.Id).Cast<int>().ToArray());
        }

        /// <summary>
        /// Changes the phase for a stream
        /// </summary>
        /// <param name="streams">Streams</param>
        /// <param name="phases">Phases to be set</param>
        public void SetPhases(List<int> streams, List<double> phases)
        {
            // Streams and phases are paired by index, so phases needs at least as many entries as
            // streams.
            for (int i = 0; i < streams.Count; i++)
            {
                ((ULStream)Streams.Find(x => x.Channel == streams[i])).Phase = phases[i];
            }
        }

        /// <summary>
        /// Sets the Expected Input Power
        /// </summary>
        /// <param name="EIP">EIP value</param>
        public void SetEIP(double EIP)
        {
            using (SignalTransaction tr = new SignalTransaction(Pool))
            {
                foreach (var stream in Streams)
                {
                    stream.BeginTransaction(tr);
                    stream.Power = EIP;
                }
            }

            // AGC is applied after the transaction closes so that it sees the new stream powers,
            // and the power control gains are then recalculated from the active signals.
            this.AGC.FromCellId(Id).ApplyConfiguration();
            SetPowerControlConfiguration(Pool.FindAll<TsRxSignal>(x => x.State));
        }

        /// <summary>
        /// Gets EIP configured in the Traffic Simulator
        /// </summary>
        /// <returns>EIP value</returns>
        public double GetEIP()
        {
            // All streams share the value written by SetEIP, so the first one is read; a cell with
            // no streams makes First throw.
            var eip = this.Streams.First().Power;
            return eip;
        }

        /// <summary>
        /// Switches on the comming signal of the cell
        /// </summary>
        public void SwitchOn()
        {
            Enabled = true;
        }

        /// <summary>
        /// Sets the expected input power for each conector
        /// </summary>
        /// <param name="connectors">Connector List</param>
        /// <param name="EIPs">EIP values for each conector</param>
        public void SetEIPbyConnector(List<ConnectorId> connectors, List<double> EIPs)
        {
            using (SignalTransaction tr = new SignalTransaction(Pool))
            {
                for (int i = 0; i < connectors.Count; i++)
                {
                    // The signal whose target connector matches each connector gives the channel
                    // of the stream whose power is set; connectors and EIPs are paired by index.
                    var sign = Pool.Find<TsRxSignal>(x => x.TargetConnector?.Id == connectors[i]);
                    Streams.Find(x => x.Channel == sign.Channel).Power = EIPs[i];
                }
            }

            this.AGC.FromCellId(Id).ApplyConfiguration();
            SetPowerControlConfiguration(Pool.FindAll<TsRxSignal>(x => x.State));
        }

        /// <summary>
        /// Delete Cell, remove streams from traffic simulator
        /// </summary>
        public override void Delete()
        {
            base.Delete();
        }

        /// <summary>
        /// Resets this instance by first removing all the streams and then disables this cell.
        /// </summary>
        public override void Reset()
        {
            // The backing field is set directly, so the generator is not sent the Bypass filter
            // during a reset.
            this.filter = InputFilter.Bypass;
            base.Reset();
        }

        /// <summary>
        /// Sets the power control configuration in the middleware.
        /// </summary>
        /// <param name="signals">The signals.</param>
        private void SetPowerControlConfiguration(IEnumerable<TsRxSignal> signals)
        {
            var gains = new List<double>();

            // With no active signals the RF model is not called at all and the previous power
            // control setting stays in place.
            if (signals.Any())
            {
                foreach (var signal in signals)
                {
                    var uxmGain = Generator.GetGain(Id, signal.Stream);
                    // The total gain for each signal adds the generator gain, the path gain and
                    // the external compensation.
                    gains.Add(MathUtils.Add(uxmGain, signal.PathGain, signal.TotalCompensation));
                    Logger.Debug($"Power Control calculated gains => UXM:{uxmGain}, System:{signal.PathGain}, External Losses: {signal.TotalCompensation}");
                }

                // The RF unit is found from the cell id with a block size of 16.
                this.RF[Utils.GetUnitId(Id, 16)].SetPowerControlConfiguration(Id, gains.ToArray());
            }
        }
    }
}
