/*
 * Wraps each sync instrument in a SyncUnit, kept in the order of the given array, so that unit N
 * is reached through the indexer and reads its system time from instrument N.
 */
namespace Keysight.Uxm.Platform.Services.Instruments.Model.Sync
{
    using System;
    using System.Collections.Generic;

    using Keysight.Uxm.Platform.Boards.Interfaces;

    /// <summary>
    /// Sync Unit
    /// </summary>
    public class SyncUnit
    {
        private readonly IInstrumentSync Instrument;

        /// <summary>
        /// The instrument is stored as given, with no null check, and GetSystemTime forwards to it
        /// directly.
        /// </summary>
        public SyncUnit(IInstrumentSync instrument)
        {
            this.Instrument = instrument;
        }

        public double GetSystemTime()
        {
            return Instrument.GetSystemTime();
        }
    }

    public class SyncModel
    {
        /// <summary>
        /// Unit Vector
        /// </summary>
        private readonly List<SyncUnit> units;

        public SyncModel(IInstrumentSync[] instruments)
        {
            units = new List<SyncUnit>();
            foreach (IInstrumentSync i in instruments)
            {
                units.Add(new SyncUnit(i));
            }
        }

        /// <summary>
        /// Accesses the List of Syncunits
        /// </summary>
        public SyncUnit this[int unitId]
        {
            // An id outside the list, negative ids included, surfaces as IndexOutOfRangeException
            // wrapping the list's ArgumentOutOfRangeException.
            get
            {
                try
                {
                    return units[unitId];
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    throw new IndexOutOfRangeException($"Unit {unitId} is not available in the system", ex);
                }
            }
        }
    }
}
