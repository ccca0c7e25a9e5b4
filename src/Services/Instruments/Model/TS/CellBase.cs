/*
 * Base for a cell that groups several streams and pushes cell-wide settings to them and to the
 * traffic generator. The setters for AoA mode, frequency, frequency offset and enable state open
 * one SignalTransaction on the pool, enlist every stream in it and change each stream in turn; the
 * getters read the first stream, so they need at least one. Lifecycle calls go to the generator,
 * keyed by the cell Id and direction: Define sends the streams' channels, LinkAoA needs AoA mode
 * on, and Delete resets the streams first. Subclasses decide how streams are added and removed.
 */
namespace Keysight.Uxm.Platform.Services.Instruments.Model.TS
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using Keysight.InstrumentServices.Common.Domain;
    using Keysight.Uxm.Platform.Logging;
    using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
    using Keysight.Uxm.Platform.Services.Instruments.Model.RF;
    using Keysight.Uxm.Platform.Services.Instruments.Model.TTG;

    using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
    using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals;
    using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals.Interfaces;
    using Direction = Keysight.InstrumentServices.Common.Domain.Direction;
    using Trigger = Keysight.InstrumentServices.Common.Domain.Trigger;
    using ConnectorId = Keysight.InstrumentServices.Common.Domain.ConnectorId;

    /// <summary>
    /// Cell
    /// </summary>
    public abstract class CellBase
    {
        /// <summary>
        /// Logger
        /// </summary>
        protected static readonly TraceSource Logger = TraceManager.Create("TS");

        /// <summary>
        /// The Traffic Generator
        /// </summary>
        private ITsGen Generator;

        /// <summary>
        /// The RF component
        /// </summary>
        private readonly RFModel RF;

        /// <summary>
        /// The Pool
        /// </summary>
        private readonly ISignalPool Pool;

        /// <summary>
        /// private reference to the system configuration file.
        /// </summary>
        private readonly Keysight.InstrumentServices.Abstractions.ISystemConfiguration Connectors;

        /// <summary>
        /// The TTG
        /// </summary>
        private readonly TtgModel TTG;

        /// <summary>
        /// The supported triggeconnectors
        /// </summary>
        private readonly Dictionary<TriggerConnector, Trigger> TriggerConnectors = new Dictionary<TriggerConnector, Trigger>();


        /// <summary>
        /// The direction
        /// </summary>
        private readonly Direction Direction;

        /// <summary>
        /// TRUE if the cell is enabled
        /// </summary>
        private bool state = false;

        /// <summary>
        /// If the cell is configured in AoA mode
        /// </summary>
        private bool aoAEnabled = false;

        /// <summary>
        /// Gets the configured ID
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Gets the configured streams
        /// </summary>
        public List<StreamBase> Streams { get; }

        /// <summary>
        /// CellBase constructor
        /// </summary>  
        public CellBase(int id, ITsGen generator, TtgModel ttg, RFModel rf, ISignalPool pool, Keysight.InstrumentServices.Abstractions.ISystemConfiguration connectors, Direction direction)
        {
            // Streams starts empty; the getters that read Streams.First() throw
            // InvalidOperationException until a subclass adds a stream.
            Id = id;
            Generator = generator;
            TTG = ttg;
            RF = rf;
            Pool = pool;
            Connectors = connectors;
            Direction = direction;
            // links to external memebers
            Streams = new List<StreamBase>();
        }

        public bool AoAEnabled
        {
            // The cell's AoA mode is read from the first stream only.
            get { return Streams.First().AoAEnabled; }
            set
            {
                // Each stream joins the same transaction before its property changes; the
                // generator receives the new AoA state inside the using block, after all streams
                // are updated.
                using (SignalTransaction trans = new SignalTransaction(Pool))
                {
                    foreach (StreamBase stream in Streams)
                    {
                        stream.BeginTransaction(trans);
                        stream.AoAEnabled = value;
                        aoAEnabled = value;
                    }
                    Generator.SetAoAState(Id, value, Direction);
                }
            }
        }

        public abstract void AddStream(StreamBase stream);

        public abstract void RemoveStream(StreamBase stream);

        /// <summary>
        /// Sets or gets the frequency offset of all the streams
        /// </summary>
        public double FrequencyOffset
        {
            get { return Streams.First().FrequencyOffset; }
            set
            {
                using (SignalTransaction trans = new SignalTransaction(Pool))
                {
                    foreach (StreamBase stream in Streams)
                    {
                        stream.BeginTransaction(trans);
                        stream.FrequencyOffset = value;
                    }
                }
            }
        }

        /// <summary>
        /// The property can only be set if the AoA mode is disabled
        /// </summary>
        public double Frequency
        {
            get { return Streams.First().Frequency; }
            set
            {
                // AoA mode is checked through the AoAEnabled getter, which reads the first stream;
                // in AoA mode, a stream's frequency is set by LinkAoA instead.
                if (AoAEnabled)
                {
                    throw new ArgumentException($"This command is not supported if {Id} is configured in AoA mode");
                }
                using (SignalTransaction trans = new SignalTransaction(Pool))
                {
                    foreach (StreamBase stream in Streams)
                    {
                        stream.BeginTransaction(trans);
                        stream.Frequency = value;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the linked connector
        /// </summary>
        /// <param name="data"></param>
        public void LinkAoA(AoaData data)
        {
            if (!AoAEnabled)
                throw new ApplicationException($"AoA mode is not enabled in cell {Id}");

            // Stream i receives the data. On its first AoA, it is linked to the i-th entry of
            // data.Connectors at data.RfFrequency, so data.Connectors then needs at least
            // Streams.Count entries. On later AoAs, every connector in data.Connectors is added as
            // associated.
            for (int i = 0; i < Streams.Count; i++)
            {
                // AddAoAData throws ArgumentException when an AoA with the same Id is already on
                // the stream's signal, so linking the same data twice fails at the first stream.
                Streams[i].AddAoAData(data);
                if (Streams[i].AoAs.Count == 1)
                    Streams[i].LinkAoA(data.Connectors.ToArray()[i], data.RfFrequency);
                else
                    Streams[i].AddAsociatedConnectors(data.Connectors);
            }

            // Virtual AoA data only updates the streams; the generator is told only about
            // non-virtual links.
            if (!data.IsVirtual)
            {
                Generator.LinkAoA(Id, data.Id, Direction);
            }
        }

        /// <summary>
        /// Define method
        /// </summary>
        /// <param name="bandwidth"></param>
        public virtual void Define(double bandwidth)
        {
            // Every stream gets this cell Id and the bandwidth before the generator defines the
            // cell with the streams' channels in list order; a stream's Cell setter ignores an id
            // it finds incompatible.
            foreach (StreamBase stream in Streams)
            {
                stream.Cell = Id;
                stream.Bandwidth = bandwidth;
            }

            Generator.Define(Id, Streams.Select(x => x.Channel).ToArray(), bandwidth, Direction);
        }

        /// <summary>
        /// Delete method
        /// </summary>
        public virtual void Delete()
        {
            // Streams are reset and the enabled flag is cleared before the generator deletes the
            // cell.
            Reset();
            Generator.Delete(Id, Direction);
        }

        /// <summary>
        /// Disconnects the cell
        /// </summary>
        public void Disconnect()
        {
            // Streams are disabled through Enabled before their connectors are set to NONE, and
            // the generator disconnect comes last.
            Enabled = false;
            foreach (StreamBase stream in Streams)
                stream.Connector = ConnectorId.NONE;

            Generator.Disconnect(Id, Direction);
        }


        public virtual bool Enabled
        {
            get
            {
                return state;
            }
            set
            {
                // Streams are touched only when the requested state differs from the cached one;
                // the cache is assigned in every case.
                if (state != value)
                {
                    using (SignalTransaction trans = new SignalTransaction(Pool))
                    {
                        foreach (StreamBase stream in Streams)
                        {
                            stream.BeginTransaction(trans);
                            stream.Enabled = value;
                        }
                    }
                }
                state = value;
            }
        }

        /// <summary>
        /// Frequecy Timer method
        /// </summary>
        /// <param name="frequency"></param>
        /// <param name="counters"></param>
        public void RFFrequencyTimer(double frequency, TimeCounter counters)
        {
            // Passes the frequency and counters to the generator under this cell Id and direction.
            Generator.SetRfFreqTimer(Id, frequency, counters, Direction);
        }

        /// <summary>
        /// Resets de cell
        /// </summary>
        public virtual void Reset()
        {
            // Each stream's Reset clears its signal and reloads cell, bandwidth and AoA mode from
            // it; the enabled flag is then cleared directly rather than through the Enabled
            // setter, so no transaction is opened.
            foreach (StreamBase stream in Streams)
            {
                stream.Reset();
            }

            state = false;
        }
    }
}
