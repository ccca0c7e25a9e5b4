/*
 * Models a downlink transmit cell made of DL streams, passing cell settings to the TS generator
 * and keeping per-cell fading and MIMO order state. Stream power and connector changes are grouped
 * in one SignalTransaction on the pool, after compatibility checks that throw ArgumentException on
 * a mismatch. The cell's fading model is looked up by Id: SetOrder tells it to create a channel
 * group, SetPower uses it to translate requested stream powers, and Delete drops the group. Define
 * silences every stream before the base definition, and Reset clears the local settings before the
 * base reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Keysight.InstrumentServices.Common.Domain;
using Keysight.InstrumentServices.Abstractions;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals.Interfaces;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals;
using Keysight.Uxm.Platform.Services.Instruments.Model.Fading;
using Keysight.Uxm.Platform.Services.Instruments.Model.RF;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.Model.TTG;
using Trigger = Keysight.InstrumentServices.Common.Domain.Trigger;
using Direction = Keysight.InstrumentServices.Common.Domain.Direction;
using ConnectorId = Keysight.InstrumentServices.Common.Domain.ConnectorId;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.TS
{
    public class DLCell : CellBase
    {
        private readonly ITsGen Generator;
        private readonly FadingModel Fading;
        private readonly RFModel RF;
        private readonly ISignalPool Pool;
        private readonly ISystemConfiguration Connectors;
        private readonly TtgModel TTG;

        /// <summary>
        /// These cache what was last sent to the generator, and the setters skip the call when
        /// nothing changes.
        /// </summary>
        private double backoff;
        private bool correlation;
        public int M_Order { get; private set; }
        public int N_Order { get; private set; }

        private readonly Dictionary<TriggerConnector, Trigger> TriggerConnectors = new Dictionary<TriggerConnector, Trigger>();

        public DLCell(int id, ITsGen generator, FadingModel fading, TtgModel ttg, RFModel rf, ISignalPool pool, ISystemConfiguration connectors)
            : base(id, generator, ttg, rf, pool, connectors, Direction.TX)
        {
            this.Generator = generator;
            this.Fading = fading;
            this.RF = rf;
            this.Pool = pool;
            this.Connectors = connectors;
            this.TTG = ttg;
            // There is no timer counter until one is assigned. SetPower passes whatever is set,
            // including null, to each stream.
            TimerCounter = null;
            M_Order = 0;
            N_Order = 0;
        }

        public double BackOff
        {
            get { return backoff; }
            set
            {
                if (backoff != value)
                {
                    Generator.SetBackoff(Id, value);
                    backoff = value;
                }
            }
        }

        public bool Correlation
        {
            get { return correlation; }
            set
            {
                if (correlation != value)
                {
                    Generator.SetCorrelation(Id, value);
                    correlation = value;
                }
            }
        }

        public TimeBasedCounter TimerCounter { get; set; }

        public void SetOrder(int m, int n)
        {
            M_Order = m;
            N_Order = n;
            // The orders are stored before the fading group is created, so they are already set
            // even if that call fails.
            Fading.FromCellId(Id, false).CreateChannelGroup(Id, m, n);
        }

        public void SetPower(IEnumerable<OutputStream> streams)
        {
            if (!Utils.CheckStreamCompatibility(Id, streams.Select(x => Utils.GetInternalIndex(x.Id)), Direction.TX))
            {
                throw new ArgumentException(String.Format("Cell {0} is not compatible with the given streams {1}", Id, String.Join(",", streams.Select(x => x.Id))));
            }
            // The fading model converts the requested streams into per-stream RF and digital
            // powers. Entry i goes to the cell's stream i, so the cell needs at least as many
            // streams as there are entries.
            OutputStream[] translated = Fading.FromCellId(Id, false).TranslateOutputStream(Id, streams).ToArray();
            // All stream writes in the loop join one transaction, which ends when the using block
            // disposes it.
            using (var trans = new SignalTransaction(Pool))
            {
                for (int i = 0; i < translated.Count(); i++)
                {
                    Streams[i].BeginTransaction(trans);
                    Streams[i].Power = translated[i].RfPower;
                    ((DLStream)Streams[i]).DigitalPower = translated[i].DigitalPower;
                    ((DLStream)Streams[i]).TimeCounter = TimerCounter;
                }
            }
        }

        public void SetFrequencyOffsetTimer(double frequency, TimeCounter counters)
        {
        }

        public void Mapping(IEnumerable<int> connectors)
        {
            if (!Utils.CheckConnectorsCompatibility(Id, connectors))
            {
                throw new ArgumentException(String.Format("{0} is not compatible with the given connectors {1}", Id, String.Join(",", connectors)));
            }
            // Cells with AoA enabled reject remapping.
            if (AoAEnabled)
            {
                throw new ArgumentException(String.Format("This command is not supported if UL cell {0} is configured in AoA mode", Id));
            }
            using (var trans = new SignalTransaction(Pool))
            {
                int i = 0;
                // Connectors are assigned to streams in the order given, and streams beyond the
                // list keep their current connector.
                foreach(int connector in connectors)
                {
                    Streams[i].BeginTransaction(trans);
                    Streams[i].Connector = (ConnectorId)connector;
                    i++;
                }
            }
            // Only streams with a nonzero connector are reported, given as the ids of their source
            // connectors.
            Generator.Mapping(Id, Streams.Where(x => x.Connector != 0).Select(c => c.SourceConnector.Id).Cast<int>().ToArray());
        }
        public override void Define(double bandwidth)
        {
            using (var trans = new SignalTransaction(Pool))
            {
                foreach (DLStream stream in Streams)
                {
                    stream.BeginTransaction(trans);
                    // The RF and digital power of every stream are set to negative infinity before
                    // the base definition runs.
                    stream.Power = Double.NegativeInfinity;
                    stream.DigitalPower = Double.NegativeInfinity;
                }
            }
            base.Define(bandwidth);
        }

        public override void AddStream(StreamBase stream)
        {
            // The stream's channel is checked against this cell before the cast to DLStream and
            // the add.
            Utils.CheckCellCompatibility(Id, stream.Channel, 32);
            Streams.Add((DLStream)stream);
        }

        public override void RemoveStream(StreamBase stream)
        {
            Streams.Remove((DLStream)stream);
        }

        public override void Delete()
        {
            // The base deletion runs first, and the cell's fading channel group is removed
            // afterwards.
            base.Delete();
            Fading.FromCellId(Id, false).DeleteChannelGroup(Id);
        }
        public override void Reset()
        {
            M_Order = 0;
            N_Order = 0;
            // Local values are cleared without calling the generator, so only a later BackOff or
            // Correlation setter that changes them from 0 or false calls the generator.
            backoff = 0;
            correlation = false;
            base.Reset();
        }
    }
}
