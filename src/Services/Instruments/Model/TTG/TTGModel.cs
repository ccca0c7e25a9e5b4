/*
 * Models the trigger DCBs of all units and forwards their trigger events through a single
 * TriggerGenerated event. The constructor assigns DCBs to units, two per unit, and hooks each
 * DCB's event, while EnableEvents calls every DCB's subscribe or unsubscribe method together. DCBs
 * are looked up by unit and DCB number, either directly or from a connector, and are reset all at
 * once or per unit.
 */
namespace Keysight.Uxm.Platform.Services.Instruments.Model.TTG
{
    using Boards.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using Keysight.InstrumentServices.Abstractions;
    using Keysight.InstrumentServices.Common.Domain;
    using Keysight.Uxm.Platform.Logging;
    using Interface;
    using ConnectorId = Keysight.InstrumentServices.Common.Domain.ConnectorId;
    using Direction = Keysight.InstrumentServices.Common.Domain.Direction;

    /// <summary>
    /// Trigger Mode Model
    /// </summary>
    public class TtgModel
    {
        /// <summary>
        /// Logger
        /// </summary>
        protected static readonly TraceSource Logger = TraceManager.Create("TTG");

        /// <summary>
        /// Built once in the constructor; each DCB's unit and DCB number come from its instrument's
        /// index.
        /// </summary>
        private List<TtgDCB> TriggerDCBs;

        private readonly ISystemConfiguration Configuration;

        /// <summary>
        /// Last state applied through EnableEvents; starts as false.
        /// </summary>
        private bool enableEvents;

        public event EventHandler<int> TriggerGenerated;

        public TtgModel(ISystemConfiguration configuration, IInstrumentTtg2[] instrumentsTtg, IInstrumentPpmTtg[] instrumentsPpmTtg, IInstrumentPpmL1[] instrumentsPpmL1)
        {
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));

            TriggerDCBs = new List<TtgDCB>();

            for (int i = 0; i < instrumentsTtg.Length; i++)
            {
                // Instrument i becomes DCB i % 2 + 1 of unit i / 2 and shares that unit's PPM TTG
                // instrument. For example, i = 3 gives unit 1, DCB 2 and instrumentsPpmTtg[1], so
                // instrumentsPpmTtg needs at least half as many entries as instrumentsTtg, rounded
                // up.
                TriggerDCBs.Add(new TtgDCB(i / 2, i % 2 + 1, instrumentsTtg[i], instrumentsPpmTtg[i / 2], configuration));
            }

            foreach (TtgDCB dcb in TriggerDCBs)
            {
                // The forwarding handler is attached to every DCB here, independent of
                // EnableEvents.
                dcb.TriggerGenerated += Dcb_TriggerGenerated;
            }
        }

        /// <summary>
        /// The DCB is passed on as the sender, with its integer argument unchanged.
        /// </summary>
        private void Dcb_TriggerGenerated(object sender, int e)
        {
            // Ignored if a DCB raises while nobody has subscribed to
            // TriggerGenerated.
            TriggerGenerated?.Invoke(sender, e);
        }

        public bool EnableEvents
        {
            get
            {
                return enableEvents;
            }
            set
            {
                // DCBs are subscribed or unsubscribed only when the value changes, so setting the
                // same value again does not call them.
                if (enableEvents != value)
                {
                    Logger.Info($"Changing events state to {value}");
                    foreach (TtgDCB dcb in TriggerDCBs)
                    {
                        if (value)
                            dcb.SubscribesToTriggerGenerated();
                        else
                            dcb.UnsubscribesToTriggerGenerated();
                    }

                    enableEvents = value;
                }
            }
        }

        /// <summary>
        /// Accesses the List of TriggerDCBs
        /// </summary>
        public TtgDCB this[int unitId, int dcbId]
        {
            get
            {
                try
                {
                    // Find returns null rather than throwing when no DCB has that unit and DCB
                    // number, so callers receive null for an unknown pair.
                    return TriggerDCBs.Find(x => x.Unit == unitId && x.DCB == dcbId);

                }
                catch (ArgumentNullException ex)
                {
                    throw new IndexOutOfRangeException($"Unit {unitId} or DCB {dcbId} is not available in the system", ex);
                }
            }
        }

        /// <summary>
        /// Reset the TriggerDCBs
        /// </summary>
        public void Reset()
        {
            foreach (TtgDCB dcb in TriggerDCBs)
            {
                dcb.Reset();
            }
        }

        /// <summary>
        /// Reset for the TriggerDCBs
        /// </summary>
        public void Reset(int unit)
        {
            // An unknown unit yields an empty list, and nothing is reset.
            List<TtgDCB> units = TriggerDCBs.FindAll(x => x.Unit == unit);

            foreach (TtgDCB dcb in units)
            {
                dcb.Reset();
            }
        }

        /// <summary>
        /// Gets the trigger DCB depending on the connector id
        /// </summary>
        /// <param name="connector"></param>
        /// <param name="dcb"></param>
        public TtgDCB FromConnectorId(ConnectorId connector, int dcb)
        {
            // Defaults to the downlink direction.
            return FromConnectorId(connector, Direction.Downlink, dcb);
        }

        public TtgDCB FromConnectorId(ConnectorId connector, Direction direction, int dcb)
        {
            ConnectorId connectid = connector;

            // Connector values above LTEA_ATPB are replaced by the first source connector that the
            // configuration gives for this direction.
            if (connector > ConnectorId.LTEA_ATPB)
            {
                connectid = Configuration.GetSourceConnectors(connector, direction).First().Id;
            }

            // Each group of eight connector values maps to one unit; for example, value 10 gives
            // (10 - 1) / 8 = 1. The dcb argument selects the DCB, which is 1 or 2 as built.
            return this[((int)connectid - 1) / 8, dcb];
        }
    }
}
