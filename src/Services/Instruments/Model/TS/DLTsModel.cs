/*
 * Models the downlink side of the generator units on top of TsModelBase. Construction creates 32
 * downlink streams per generator. Cells are DLCell objects bound to the generator chosen from the
 * cell id, the fading, TTG and RF models and the downlink signal pool. Cell mapping first
 * configures the fading channel group and translates the requested streams, and only then runs the
 * base mapping. AoA objects are checked, pushed to their generator and recorded before cells can
 * link them. External triggers are programmed through the TTG model and tracked in a dictionary
 * guarded by a lock, so later setups skip connectors that are already configured.
 */
using AutoMapper;
using Keysight.Uxm.Platform.Instruments;
using Keysight.Uxm.Platform.Services.Instruments.Model.Fading;
using Keysight.Uxm.Platform.Services.Instruments.Model.RF;
using Keysight.Uxm.Platform.Services.Instruments.Model.TTG;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals.Interfaces;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.Model;
using Keysight.InstrumentServices.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using Keysight.Uxm.Platform.Logging;
using Trigger = Keysight.InstrumentServices.Common.Domain.Trigger;
using Connector = Keysight.InstrumentServices.Common.Domain.Connector;
using ConnectorId = Keysight.InstrumentServices.Common.Domain.ConnectorId;
using Direction = Keysight.InstrumentServices.Common.Domain.Direction;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.TS
{
    public class DLTsModel : TsModelBase
    {
        // DL Generator instruments.
        private readonly List<ITsGen> generators;
        private readonly FadingModel fading;
        private readonly TtgModel ttg;
        private readonly RFModel rf;
        private readonly ISignalPoolContainer pool;

        /// <summary>
        /// Triggers that are currently configured, keyed by their trigger connector.
        /// SetUpExternalTrigger and DisconnectExternalTrigger both read and change it only while
        /// holding a lock on this dictionary.
        /// </summary>
        private readonly Dictionary<TriggerConnector, Trigger> TriggerConnectors = new Dictionary<TriggerConnector, Trigger>();

        public DLTsModel(ITsGen[] generators, FadingModel fading, TtgModel ttg, RFModel rf, ISignalPoolContainer pool, ISystemConfiguration connectors, IRfManager rfManager)
         : base(generators, connectors, rfManager, Direction.Downlink)
        {
            // ToList takes a snapshot of the array, so later changes to the caller's array are not
            // seen here.
            this.generators = (generators == null) ? throw new ArgumentNullException(nameof(generators)) : generators.ToList();
            this.fading = fading ?? throw new ArgumentNullException(nameof(fading));
            this.ttg = ttg ?? throw new ArgumentNullException(nameof(ttg));
            this.rf = rf ?? throw new ArgumentNullException(nameof(rf));
            this.pool = pool ?? throw new ArgumentNullException(nameof(pool));

            foreach (var generator in generators)
            {
                for (int i = 1; i <= 32; ++i)
                {
                    // Each generator owns 32 consecutive stream ids. UnitId 0 gives 1..32 and
                    // UnitId 1 gives 33..64.
                    var id = i + generator.UnitId * 32;
                    AvailableStreams.Add(new DLStream(id, this.pool[Direction.Downlink], generator));
                }
            }
        }

        public new DLCell this[int key]
        {
            get
            {
                try
                {
                    // Any failure is rethrown as the same ArgumentException, and the original
                    // exception is dropped. That covers no match, more than one match, or an error
                    // from GetInternalIndex.
                    return (DLCell)Cells.Single(x => x.Id == Utils.GetInternalIndex(key, 16));
                }
                catch (Exception)
                {
                    throw new ArgumentException(string.Format("Cell {0} not defined", key));
                }
            }
        }

        public DLCell this[OutputCellId key]
        {
            get
            {
                // The enum value is cast to int and goes through the int indexer, so the same
                // index translation and error apply.
                return this[(int)key];
            }
        }

        public override void Reset(int id)
        {
            base.Reset(id);
            // The fading unit is looked up with id + 1, not id, after the base reset has run.
            fading.FromUnitId(id + 1, false).Reset();
        }

        public override void CreateCell(int id)
        {
            // A defined id is rejected before the Exists check, which then only guards against
            // adding the same id to Cells twice.
            if (IsCellDefined(id))
            {
                throw new ArgumentException(string.Format("Cell {0} already defined", id));
            }

            if (!Cells.Exists(x => x.Id == id))
            {
                var generator = Utils.GetGenerator(id, generators, 16);
                Cells.Add(new DLCell(id, generator, fading, ttg, rf, pool[Direction.Downlink], systemConfiguration));
            }
        }

        public override void MappingCell(int id, IEnumerable<int> streams)
        {
            // If either order is still zero, both orders are set to the stream count. For example,
            // 4 streams give SetOrder(4, 4). streams is enumerated several times in this method,
            // so it must be a sequence that can be read again.
            if (this[id].M_Order == 0 || this[id].N_Order == 0)
            {
                this[id].SetOrder(streams.Count(), streams.Count());
            }

            fading.FromCellId(id, false).ConfigureChannelGroup(id, streams.ToArray());
            // The base mapping receives the translated output stream ids from the fading model,
            // not the ids the caller passed in.
            var dlStreams = fading.FromCellId(id, false).TranslateOutputStreamId(id, streams);

            Logger.Debug("Ts Streams => " + Utils.ArrayToString(dlStreams));

            base.MappingCell(id, dlStreams);
        }

        public override void DefineAoA(AoaData data)
        {
            // A duplicate id is rejected before any connector is checked or any generator is
            // touched.
            if (AoADatas.Exists(x => x.Id == data.Id))
            {
                throw new ArgumentException(string.Format("DL_AoA{0} object already defined", data.Id));
            }

            foreach (var ch in data.Connectors)
            {
                CheckConnectorAvailable(ch, Direction.Downlink);
            }

            // Each connector maps to the Id of its first downlink source connector, and that Id
            // becomes one correction channel. First throws if a connector has no source
            // connectors.
            var chCorrections = data.Connectors.Select(c => systemConfiguration.GetSourceConnectors(c, Direction.Downlink).First().Id).Cast<int>().ToArray();
            var generator = Utils.GetGenerator(data.Id, generators, 16);
            // The source frequency comes from the first connector only, so an empty Connectors
            // list throws here.
            generator.DefineAoA(data.Id, chCorrections, GetSourceFrequency(data.Connectors.First(), data.RfFrequency, Direction.Downlink), Direction.Downlink);
            // The AoA is recorded only after the generator accepted it. If DefineAoA on the
            // generator throws, nothing is stored.
            AoADatas.Add(data);
        }

        public override void DeleteAoA(int id)
        {
            // An unknown id is ignored without error.
            if (AoADatas.Exists(x => x.Id == id))
            {
                var generator = Utils.GetGenerator(id, generators, 16);
                generator.DeleteAoA(id, Direction.Downlink);
                AoADatas.Remove(AoADatas.Single(x => x.Id == id));
            }
        }

        public override void LinkAoA(int aoaId, int cellId)
        {
            if (!AoADatas.Exists(x => x.Id == aoaId))
            {
                throw new ArgumentException(string.Format("DL_AoA{0} object is not defined", aoaId));
            }

            // An undefined cell makes the indexer throw "Cell not defined".
            this[cellId].LinkAoA(AoADatas.Single(x => x.Id == aoaId));
        }

        public void SetUpExternalTrigger(IEnumerable<ConnectorId> connectorsid)
        {
            // Connector ids equal to 0 are dropped, and the rest are resolved through the system
            // configuration. The query is lazy and only runs in the foreach below.
            var connectorExternaltriggerList = connectorsid.Where(c => (int)c != 0).Select(c => systemConfiguration.FindConnector(x => x.Id == c));

            foreach (var connectorExternaltrigger in connectorExternaltriggerList)
            {
                if (connectorExternaltrigger.TriggerInfo == null)
                {
                    Logger.Debug(string.Format("External Trigger {0} do not have trigger information", connectorExternaltrigger.TriggerInfo));
                    continue;
                }

                lock (TriggerConnectors)
                {
                    // The first setup of a connector stays in force, and later calls skip it until
                    // DisconnectExternalTrigger removes it.
                    if (TriggerConnectors.ContainsKey(connectorExternaltrigger.TriggerInfo.Connector))
                    {
                        Logger.Debug(string.Format("External Trigger {0} already configured", TriggerConnectors[connectorExternaltrigger.TriggerInfo.Connector]));
                        continue;
                    }

                    var trigger = connectorExternaltrigger.TriggerInfo;
                    Logger.Debug(string.Format("Set up External Trigger {0}", trigger));

                    // The switch time is taken off the delay and added to the width, so the pulse
                    // starts earlier by that amount. For example, TicksDelay 100 and
                    // TicksSwitchTime 20 give Delay 80 and ExtraWidth 20.
                    var triggerConfiguration = new ProtocolOutTrigger
                    {
                        Connector = (TrigConnector)trigger.Connector,
                        Delay = (Int32)(trigger.TicksDelay - trigger.TicksSwitchTime),
                        ExtraWidth = (Int32)(trigger.TicksSwitchTime),
                        Polarity = trigger.Polarity,
                        DCB = trigger.DCBId,
                        UnitId = trigger.UnitId
                    };

                    // Disable the sequence before a new configuration
                    ttg[trigger.UnitId, trigger.DCBId].SetState((int)trigger.Connector, false);
                    // The new configuration is written while the sequence for this connector is
                    // disabled.
                    ttg[trigger.UnitId, trigger.DCBId].SetTriggerConfiguration(triggerConfiguration);
                    // Reenable
                    ttg[trigger.UnitId, trigger.DCBId].SetState((int)trigger.Connector, true);

                    // The trigger is recorded only once all three TTG calls have succeeded. If one
                    // of them throws, a later call will configure this connector again.
                    TriggerConnectors[trigger.Connector] = trigger;
                }
            }
        }

        public void DisconnectExternalTrigger()
        {
            lock (TriggerConnectors)
            {
                // ToList copies the values so entries can be removed from the dictionary during
                // the loop.
                foreach (var trigger in TriggerConnectors.Values.ToList())
                {
                    Logger.Debug(string.Format("Disconnect External Trigger {0}", trigger.Connector));
                    // The sequence is only disabled here. The configuration written at setup is
                    // not cleared.
                    ttg[trigger.UnitId, trigger.DCBId].SetState((int)trigger.Connector, false);
                    TriggerConnectors.Remove(trigger.Connector);
                }
            }
        }

        public void DisableSpectralFlatness(int id)
        {
            // The RF module is chosen from the unit derived by Utils.GetUnitId(id, 16). Nothing
            // happens unless compensation is on, and then the tables are deleted before the state
            // is turned off.
            var module = this.rf[Utils.GetUnitId(id, 16)];
            if (module.FlatnessCompensationState == true)
            {
                module.DeleteFlatnessCompensationTables();
                module.SetFlatnessCompensationState(false);
            }
        }

        public void DisableSpectralFlatness()
        {
            // Delegates to the RF model for every module it holds.
            this.rf.DisableSpectralFlatness();
        }

        private Connector GetConnector(ConnectorId c)
        {
            return systemConfiguration.FindConnector(x => x.Id == c);
        }
    }
}
