/*
 * Base for transmit and receive stream signals. On top of the domain signal it adds a cell
 * binding, angle-of-arrival data and associated connectors, and it uses the base Channel as the
 * stream number. The maxStreams each subclass passes in is used by the cell compatibility check.
 */
using KeysightInstadriverDomain = Keysight.InstrumentServices.Common.Domain;

namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Signals
{
    using System.Collections.Generic;

    using Interfaces;

    public abstract class TsSignal : KeysightInstadriverDomain.Signal, ICellDependent, IStreamDependent
    {
        #region

        private readonly int max;
        private List<KeysightInstadriverDomain.ConnectorId> associatedConnectors;
        private int cell;

        #endregion

        #region Constructors and Destructors

        public TsSignal(int id, int maxStreams, KeysightInstadriverDomain.Direction direction)
            : base(id, direction)
        {
            this.associatedConnectors = new List<KeysightInstadriverDomain.ConnectorId>();
            AoA = new List<AoaData>();
            IsAoaEnable = false;
            this.max = maxStreams;
        }

        #endregion

        #region Properties

        public int Cell
        {
            get { return this.cell; }
            set
            {
                // An incompatible cell is dropped without error and the old cell stays; 0 is
                // always accepted and means no cell.
                if (value == 0 || Utils.CheckCellCompatibility(value, this.Stream, this.max))
                {
                    this.cell = value;
                }
            }
        }

        public int Stream => this.Channel;

        public List<AoaData> AoA { get; private set; }

        public bool IsAoaEnable { get; set; }

        public List<KeysightInstadriverDomain.ConnectorId> AssociatedConnectors
        {
            get { return this.associatedConnectors; }
            set
            {
                this.associatedConnectors = value;
                // Replacing the list marks the signal for configuration; changing the list in
                // place does not.
                this.ConfigurationNeeded = true;
            }
        }

        #endregion

        #region

        public override void ClearSignal()
        {
            base.ClearSignal();
            // Writes the field directly, so the compatibility check is bypassed.
            this.cell = 0;
            // Clears the list in place; after Apply the target holds this same list, so clearing
            // either signal empties both.
            AoA?.Clear();
            IsAoaEnable = false;
        }

        public override void Apply(KeysightInstadriverDomain.Signal signal)
        {
            base.Apply(signal);

            var tsSignal = signal as TsSignal;
            if (tsSignal != null)
            {
                // Copies onto the given signal; the target's Cell setter checks against its own
                // stream and limit, so the cell may not carry over. The lists are shared, not
                // copied.
                tsSignal.Cell = Cell;
                tsSignal.IsAoaEnable = IsAoaEnable;
                tsSignal.AssociatedConnectors = AssociatedConnectors;
                tsSignal.AoA = AoA;
            }
        }

        #endregion
    }
}
