/*
 * Models the uplink side of the generator units on top of TsModelBase. Construction creates 16
 * uplink streams per generator. Cells are ULCell objects bound to their generator, the TTG, RF and
 * AGC models and the uplink signal pool. Unlike downlink, it tracks the receive connectors claimed
 * by AoA objects in RxUsedConnectors. An AoA whose source connectors overlap an earlier one is
 * stored as virtual and is never sent to a generator. Deleting an AoA or resetting a unit releases
 * connectors, and the compensation delay is read and written on the first generator only.
 */
using AutoMapper;
using Keysight.Uxm.Platform.Instruments;
using Keysight.Uxm.Platform.Services.Instruments.Model.AGC;
using Keysight.Uxm.Platform.Services.Instruments.Model.RF;
using Keysight.Uxm.Platform.Services.Instruments.Model.TTG;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals.Interfaces;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.Model;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators;
using Keysight.InstrumentServices.Abstractions;

using System;
using System.Collections.Generic;
using System.Linq;
using ConnectorId = Keysight.InstrumentServices.Common.Domain.ConnectorId;
using Direction = Keysight.InstrumentServices.Common.Domain.Direction;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.TS
{
    public class ULTsModel : TsModelBase
    {
        // UL Generator instruments.
        private readonly List<ITsGen> generators;
        /// <summary>
        /// Source connector ids claimed by AoA definitions. An id can appear more than once,
        /// because IsVirtual adds all ids even when they are already present. For example, two AoAs
        /// on connector 3 give [3, 3], and deleting one of them removes a single 3.
        /// </summary>
        internal List<ConnectorId> RxUsedConnectors;
        private readonly RFModel rf;
        private readonly TtgModel ttg;
        private readonly AGCModel agc;
        private readonly ISignalPoolContainer pool;

        public ULTsModel(ITsGen[] generators, RFModel rf, TtgModel ttg, AGCModel agc, ISignalPoolContainer pool, ISystemConfiguration connectors, IRfManager rfManager)
            : base(generators, connectors, rfManager, Direction.Uplink)
        {
            this.generators = (generators == null) ? throw new ArgumentNullException(nameof(generators)) : generators.ToList();
            this.agc = agc ?? throw new ArgumentNullException(nameof(agc));
            this.ttg = ttg ?? throw new ArgumentNullException(nameof(ttg));
            this.rf = rf ?? throw new ArgumentNullException(nameof(rf));
            this.pool = pool ?? throw new ArgumentNullException(nameof(pool));

            RxUsedConnectors = new List<ConnectorId>();

            foreach (var generator in generators)
            {
                for (int i = 1; i <= 16; ++i)
                {
                    // Each generator owns 16 consecutive stream ids. UnitId 0 gives 1..16 and
                    // UnitId 2 gives 33..48.
                    var id = i + generator.UnitId * 16;
                    AvailableStreams.Add(new ULStream(id, pool[Direction.Uplink], generator));
                }
            }
        }

        public new ULCell this[int key]
        {
            get
            {
                try
                {
                    return (ULCell)Cells.Single(x => x.Id == Utils.GetInternalIndex(key, 16));
                }
                catch (Exception)
                {
                    throw new ArgumentException(string.Format("Cell {0} not defined", key));
                }
            }
        }

        public ULCell this[InputCellId key]
        {
            get
            {
                // The InputCellId is converted with the one-argument GetInternalIndex. The int
                // indexer then applies GetInternalIndex(key, 16) to that result.
                return this[Utils.GetInternalIndex(key)];
            }
        }

        public override void DefineAoA(AoaData data)
        {
            if (AoADatas.Exists(x => x.Id == data.Id))
            {
                throw new ArgumentException(string.Format("UL_AoA {0} object already defined", data.Id));
            }

            foreach (var ch in data.Connectors)
            {
                CheckConnectorAvailable(ch, Direction.Uplink);
            }

            // The query is lazy, so each enumeration below calls GetSourceConnectors again.
            var sourceConnectors = data.Connectors.Select(c => systemConfiguration.GetSourceConnectors(c, Direction.Uplink).First()).Select(x => x.Id);

            // IsVirtual also registers the connectors as used, including for the first AoA that
            // claims them.
            if (IsVirtual(sourceConnectors))
            {
                data.IsVirtual = true;
                AoADatas.Add(data);
                // The virtual AoA is already stored when this exception is thrown. It can still be
                // linked and deleted, and it holds no generator definition.
                throw new ArgumentException(string.Format("UXM Connectors ({0}) are already in used. UL_AoA{1} has been defined as Virtual", string.Join(",", sourceConnectors), data.Id));
            }

            var chCorrections = sourceConnectors.Cast<int>().ToArray();
            var generator = Utils.GetGenerator(data.Id, generators, 16);
            generator.DefineAoA(data.Id, chCorrections, GetSourceFrequency(data.Connectors.First(), data.RfFrequency, Direction.Uplink), Direction.Uplink);
            AoADatas.Add(data);
        }

        public override void DeleteAoA(int id)
        {
            if (AoADatas.Exists(x => x.Id == id))
            {
                var aoaData = AoADatas.Single(x => x.Id == id);

                // Virtual AoAs never reached a generator, so only real ones are deleted there.
                if (!aoaData.IsVirtual)
                {
                    var generator = Utils.GetGenerator(id, generators, 16);
                    generator.DeleteAoA(id, Direction.Uplink);
                }

                var sourceConnectors = aoaData.Connectors.Select(c => systemConfiguration.GetSourceConnectors(c, Direction.Uplink).First()).Select(x => x.Id);

                foreach (var ch in sourceConnectors)
                {
                    // Remove takes out a single occurrence per connector, so a connector that
                    // another AoA also claims stays marked as used.
                    RxUsedConnectors.Remove(ch);
                }

                AoADatas.Remove(aoaData);
            }
        }

        public override void CreateCell(int id)
        {
            if (IsCellDefined(id))
            {
                throw new ArgumentException(string.Format("Cell {0} already defined", id));
            }

            if (!Cells.Exists(x => x.Id == id))
            {
                var generator = Utils.GetGenerator(id, generators, 16);
                Cells.Add(new ULCell(id, generator, ttg, rf, agc, pool[Direction.Uplink], systemConfiguration));
            }
        }

        public override void LinkAoA(int aoaId, int cellId)
        {
            if (!AoADatas.Exists(x => x.Id == aoaId))
            {
                throw new ArgumentException(string.Format("UL_AoA{0} object is not defined", aoaId));
            }

            this[cellId].LinkAoA(AoADatas.Single(x => x.Id == aoaId));
        }

        public void SetCompensationDelay(int cDelay)
        {
            // Only the first generator is used, and an empty generator list makes the List indexer
            // throw.
            generators[0].SetCompensationDelay(cDelay);
        }

        public int GetCompensationDelay()
        {
            return generators[0].GetCompensationDelay();
        }

        public override void Reset()
        {
            base.Reset();
            // A full reset releases every claimed connector after the base reset.
            RxUsedConnectors.Clear();
        }

        public override void Reset(int id)
        {
            var genertortUnitId = new List<int>(generators.Select(x => x.UnitId));
            if (genertortUnitId.Contains(id))
            {
                base.Reset(id);
                // Only ids that match a generator's UnitId are acted on, and other ids are
                // ignored. The released connectors are those with values in (id*8, (id+1)*8]. For
                // example, id 1 releases 9..16.
                RxUsedConnectors.RemoveAll(x => (int)x <= (id + 1) * 8 && (int)x > id * 8);
            }
        }

        /// <summary>
        /// Checks if an element of SourceConnectors is already in RxUsedConnectors. If true then we are in Virtual mode.
        /// The source connectors are then registered as used.
        /// </summary>
        /// <returns>true if any of the connectors was already in use.</returns>
        private bool IsVirtual(IEnumerable<ConnectorId> sourceConnectors)
        {
            var isvirtual = false;
            foreach (var ch in sourceConnectors)
            {
                // |= keeps the loop going over all connectors instead of stopping at the first one
                // in use.
                isvirtual |= RxUsedConnectors.Contains(ch);
            }

            // The connectors are added even when some are already present, which is what produces
            // the duplicate entries DeleteAoA relies on.
            RxUsedConnectors.AddRange(sourceConnectors);
            return isvirtual;
        }
    }
}
