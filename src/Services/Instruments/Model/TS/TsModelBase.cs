namespace Keysight.Uxm.Platform.Services.Instruments.Model.TS
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using InstrumentServices.Abstractions;
    using InstrumentServices.Common.Domain;
    using Uxm.Platform.Logging;
    using WCF.Generators.Interfaces;
    using WCF.Signals;

    /// <summary>
    /// The base abstract model for User Equipment (UE and BS).
    /// </summary>
    public abstract class TsModelBase
    {
        /// <summary>
        /// The logger
        /// </summary>
        protected static readonly TraceSource Logger = TraceManager.Create("TS");

        /// <summary>
        /// The system configuration
        /// </summary>
        protected readonly ISystemConfiguration systemConfiguration;

        /// <summary>
        /// All the stream which are no longer used in Cell
        /// </summary>
        internal readonly List<StreamBase> AvailableStreams;

        /// <summary>
        /// The generator's list.
        /// </summary>
        private readonly List<ITsGen> generators;

        /// <summary>
        /// The RF manager.
        /// </summary>
        private readonly IRfManager rFManager;

        /// <summary>
        /// The direction for TS.
        /// </summary>
        private readonly Direction direction;

        /// <summary>
        /// Initializes a new instance of the <see cref="TsModelBase"/> class.
        /// </summary>
        /// <param name="generators">The generators.</param>
        /// <param name="connectors">The connectors.</param>
        /// <param name="rfManager">The RF manager.</param>
        /// <param name="direction">The direction.</param>
        /// <exception cref="ArgumentNullException">
        /// generators
        /// or
        /// connectors
        /// or
        /// rfManager
        /// </exception>
        public TsModelBase(ITsGen[] generators, ISystemConfiguration connectors, IRfManager rfManager, Direction direction)
        {
            // The array is copied into a list, so later changes to the caller's array do not reach
            // this model; a null generators, connectors or rfManager fails here before any field
            // is used.
            this.generators = generators?.ToList() ?? throw new ArgumentNullException(nameof(generators));
            this.systemConfiguration = connectors ?? throw new ArgumentNullException(nameof(connectors));
            this.rFManager = rfManager ?? throw new ArgumentNullException(nameof(rfManager));
            this.direction = direction;
            this.AoADatas = new List<Uxm.Platform.Services.Instruments.WCF.Signals.AoaData>();
            this.Cells = new List<CellBase>();
            this.AvailableStreams = new List<StreamBase>();
        }

        /// <summary>
        /// Gets the cells.
        /// </summary>
        /// <value>
        /// The cells.
        /// </value>
        public List<CellBase> Cells { get; }

        /// <summary>
        /// Gets the angle of arrival data.
        /// </summary>
        /// <value>
        /// The angle of arrival data.
        /// </value>
        public List<Uxm.Platform.Services.Instruments.WCF.Signals.AoaData> AoADatas { get; }

        /// <summary>
        /// Gets a <see cref="Cell"/> used in carrier <paramref name="key"/>.
        /// </summary>
        /// <exception cref="T:System.ArgumentException">
        /// Cell Not Found
        /// </exception>
        public virtual CellBase this[int key]
        {
            get
            {
                try
                {
                    // The key is converted with a block size of 16 before matching, and Single
                    // throws when no cell or more than one cell matches, so duplicate ids are
                    // reported the same way as a missing cell.
                    return this.Cells.Single(x => x.Id == Utils.GetInternalIndex(key, 16));
                }
                catch (InvalidOperationException)
                {
                    // The InvalidOperationException from Single is rethrown as ArgumentException
                    // so callers see one exception type for an undefined cell.
                    throw new ArgumentException($"Cell {key} not defined");
                }
            }
        }

        /// <summary>
        /// Defines an angle of arrival.
        /// </summary>
        /// <param name="data">The angle of arrival data.</param>
        public abstract void DefineAoA(AoaData data);

        /// <summary>
        /// Deletes an angle of arrival.
        /// </summary>
        /// <param name="id">The angle of arrival identifier.</param>
        public abstract void DeleteAoA(int id);

        /// <summary>
        /// Links an angle of arrival to a cell.
        /// </summary>
        /// <param name="aoaId">The angle of arrival identifier.</param>
        /// <param name="cellId">The cell identifier.</param>
        public abstract void LinkAoA(int aoaId, int cellId);

        /// <summary>
        /// Creates the cell.
        /// </summary>
        /// <param name="id">The cell identifier.</param>
        public abstract void CreateCell(int id);

        /// <summary>
        /// Resets the Traffic Simulator Model.
        /// </summary>
        public virtual void Reset()
        {
            // Each generator is reset by its UnitId, which the per-unit overload then uses as an
            // index into the generators list, so unit ids are expected to match list positions.
            foreach (var generator in this.generators)
            {
                this.Reset(generator.UnitId);
            }
        }

        /// <summary>
        /// Resets the Traffic Simulator Model for a given unitId.
        /// </summary>
        public virtual void Reset(int id)
        {
            this.generators[id].Reset();
            
            // Every cell with an id above id * 16 and up to (id + 1) * 16 is selected; for id 1
            // that range is 17 to 32. The list is materialised first because
            // the loop removes items from Cells.
            var cellListInThisUnit = this.Cells.Where(x => x.Id > id * 16 && x.Id <= (id + 1) * 16).ToList();
            foreach (var cell in cellListInThisUnit)
            {
                // The streams are copied before cell.Reset, which clears them, so they can still
                // be returned to AvailableStreams afterwards.
                var streamList = cell.Streams.ToList();
                cell.Reset();
                this.Cells.Remove(cell);
                this.AvailableStreams.AddRange(streamList);
            }

            // Angle of arrival data is cleared in full whatever unit is reset.
            this.AoADatas.Clear();
        }

        /// <summary>
        /// Returns true if the cell (both internally and definition in the treaffic simulator)
        /// is defined otherwise it returns the false.
        /// </summary>
        public bool IsCellDefined(int id)
        {
            // A cell counts as defined only when it exists and has at least one stream; a created
            // but unmapped cell returns false.
            return this.Cells.Exists(x => x.Id == id) && this[id].Streams.Any();
        }

        /// <summary>
        /// Removes the cell.
        /// </summary>
        public virtual void RemoveCell(int id)
        {
            if (this.IsCellDefined(id))
            {
                // The streams are copied before the cell is removed so they go back to
                // AvailableStreams for later mapping.
                var streamlist = this[id].Streams.ToList();
                this.Cells.Remove(this[id]);
                this.AvailableStreams.AddRange(streamlist);
            }
        }

        /// <summary>
        /// Maps the <paramref name="id"/> cells with the given <paramref name="streams"/>.
        /// After being mapped the streams are removed from the availableStreams list.
        /// </summary>
        /// <exception cref="T:System.ArgumentException">
        /// DL Stream {s} is not available in the system.
        /// or
        /// Cell {id} is not compatible with the given streams
        /// {string.Join(",",streamList.Select(x=>x.Channel))}
        /// </exception>
        /// <param name="id">The identifier.</param>
        /// <param name="streams">The streams.</param>
        public virtual void MappingCell(int id, IEnumerable<int> streams)
        {
            var streamList = new List<StreamBase>();

            foreach (int s in streams)
            {
                try
                {
                    // Each requested channel must appear exactly once among the available streams;
                    // a missing channel or one already mapped to a cell makes Single throw.
                    streamList.Add(this.AvailableStreams.Where(x => x.Channel == s).Single());
                }
                catch (Exception)
                {
                    Logger.Warning($"cell {id} is removed from memory as exception is thrown.");
                    // On failure the cell is dropped from Cells, so it must be created again
                    // before a new mapping attempt; the indexer throws if the cell was never
                    // created.
                    this.Cells.Remove(this[id]);
                    throw new ArgumentException($"DL Stream {s} is not available in the system.");
                }
            }

            // Compatibility is checked for the whole set before any stream is moved, so a rejected
            // mapping leaves AvailableStreams unchanged.
            if (!Utils.CheckStreamCompatibility(id, streamList.Select(x => x.Channel), this.direction))
            {
                Logger.Warning($"cell {id} is removed from memory as exception is thrown.");
                this.Cells.Remove(this[id]);
                throw new ArgumentException(
                    $"Cell {id} is not compatible with the given streams {string.Join(",", streamList.Select(x => x.Channel))}");
            }

            foreach (var stream in streamList)
            {
                this[id].AddStream(stream);
                // A stream leaves AvailableStreams only after AddStream succeeds, so a stream
                // rejected by the cell stays available.
                this.AvailableStreams.Remove(stream);
            }
        }

        /// <summary>
        /// Disconnects the cell located in the selected carrier.
        /// </summary>
        /// <param name="id">The cell identifier.</param>
        public void DisconnectCell(int id)
        {
            if (this.IsCellDefined(id))
            {
                this[id].Disconnect();
            }
        }

        /// <summary>
        /// Checks the connector available.
        /// </summary>
        /// <param name="connectorId">The connector identifier.</param>
        /// <param name="direction">The direction.</param>
        /// <exception cref="ArgumentException">Connector ({nameof(ConnectorId)}) not available in the system.</exception>
        protected void CheckConnectorAvailable(ConnectorId connectorId, Direction direction)
        {
            // Unknown is rejected directly; any other connector must have at least one source
            // connector in this direction.
            if (connectorId == ConnectorId.Unknown || !this.systemConfiguration.GetSourceConnectors(connectorId, direction).Any())
            {
                throw new ArgumentException($"Connector ({connectorId}) not available in the system.");
            }
        }

        /// <summary>
        /// Gets the source frequency used by the RF manager to calculating the correct Composite EVM gain.
        /// </summary>
        /// <param name="connector">The connector having the target frequency.</param>
        /// <param name="targetFrequency">The target frequency.</param>
        /// <param name="direction">The direction.</param>
        /// <returns>Returns the source frequency assocaited to the given target frequency.</returns>
        protected double GetSourceFrequency(ConnectorId connector, double targetFrequency, Direction direction)
        {
            // Target frequencies below 6 GHz are used as the source frequency unchanged; only
            // higher ones are resolved by the RF manager.
            return targetFrequency < 6e9 ? targetFrequency : this.rFManager.GetSourceFrequency(connector, targetFrequency, direction);
        }
    }
}
