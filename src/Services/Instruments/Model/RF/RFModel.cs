/*
 * Models the RF hardware as a list of units, one per index of the instrument arrays given to
 * RFModel, with each RFUnit wrapping four instrument interfaces. RFUnit keeps local caches of the
 * spectrum inversion per connector and of the flatness compensation frequency and state, and uses
 * them to skip or order hardware calls. RFModel builds the units, maps a connector to its unit in
 * blocks of eight connector numbers, and shuts down spectral flatness on every unit. Callers reach
 * a unit by index or through FromConnectorId, then call its setters, which forward to the
 * instruments.
 */
namespace Keysight.Uxm.Platform.Services.Instruments.Model.RF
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
    /// One RF unit: forwards blanking, spectrum inversion, external compensation and power-control
    /// calls to its instruments, while caching the last spectrum inversion per connector and the
    /// flatness compensation settings.
    /// </summary>
    public class RFUnit
    {
        protected static TraceSource Logger = TraceManager.Create("RF");

        public int UnitId { get; }

        internal IInstrumentRf2 InstrumentRf;

        internal IInstrumentPpmTtg InstrumentPpmTtg;

        internal IInstrumentExtRfCmp InstrumentExtRfCmp;

        internal IInstrumentPpmL1 InstrumentPpmL1;

        /// <summary>
        /// Last spectrum inversion state written per connector; seeded for connector values 1 to 16
        /// and consulted to skip repeated writes.
        /// </summary>
        private Dictionary<ConnectorId, bool> ConnectorSpectrum;

        /// <summary>
        /// Central frequency of the loaded flatness tables; it is 0 after the tables are deleted.
        /// </summary>
        private double flatnessCompensationFrequency;

        /// <summary>
        /// Cached flag for whether external compensation was last enabled; it is never read back
        /// from the instrument.
        /// </summary>
        private bool flatnessCompensationState;

        /// <summary>
        /// All four instruments are required; a null one throws ArgumentNullException naming that
        /// parameter.
        /// </summary>
        public RFUnit(int unitId, IInstrumentRf2 instrumentRf, IInstrumentPpmTtg instrumentPpmTtg, IInstrumentExtRfCmp instrumentExtRfCmp, IInstrumentPpmL1 instrumentPpmL1)
        {
            UnitId = unitId;
            InstrumentRf = instrumentRf ?? throw new ArgumentNullException(nameof(instrumentRf));
            InstrumentPpmTtg = instrumentPpmTtg ?? throw new ArgumentNullException(nameof(instrumentPpmTtg));
            InstrumentExtRfCmp = instrumentExtRfCmp ?? throw new ArgumentNullException(nameof(instrumentExtRfCmp));
            InstrumentPpmL1 = instrumentPpmL1 ?? throw new ArgumentNullException(nameof(instrumentPpmL1));

            ConnectorSpectrum = new Dictionary<ConnectorId, bool>();

            // Enumerable.Range(1, 16) yields the integers 1 through 16, each cast to ConnectorId,
            // so the cache starts with sixteen entries, all false.
            foreach (ConnectorId id in Enumerable.Range(1, 16).Cast<ConnectorId>())
            {
                ConnectorSpectrum.Add(id, false);
            }
        }

        /// <summary>
        /// Sets the connector blanking state
        /// </summary>
        /// <param name="connector"></param>
        /// <param name="state"></param>
        public void SetConnectorBlankingEnable(ConnectorId connector, bool state)
        {
            InstrumentPpmTtg.SetConnectorBlankingState((int)connector, state);
        }

        /// <summary>
        /// Sets the spectrum inversion in all the connectors
        /// </summary>
        /// <param name="state"></param>
        public void SetSpectrumInversion(bool state)
        {
            // Covers every defined ConnectorId greater than NONE and up to ANDROMEDA_BBMG; unlike
            // the single-connector overload, it writes each one without comparing with the cache.
            foreach (ConnectorId connector in Enum.GetValues(typeof(ConnectorId)).Cast<ConnectorId>().Where(x => x > ConnectorId.NONE && x <= ConnectorId.ANDROMEDA_BBMG))
            {
                InstrumentRf.SetSpectrumInversion((int)connector, state);
                // The dictionary indexer adds an entry for any connector that was not among the
                // initial sixteen.
                ConnectorSpectrum[connector] = state;
            }
        }

        /// <summary>
        /// Sets the spectrum inversion
        /// </summary>
        /// <param name="connector"></param>
        /// <param name="state"></param>
        public void SetSpectrumInversion(ConnectorId connector, bool state)
        {
            // The cache is keyed by the connector returned from Utils.GetUXMCompensatedConnector,
            // while the instrument receives the connector as given.
            ConnectorId ConnectorToCompare = (ConnectorId)Utils.GetUXMCompensatedConnector(connector);

            // The instrument call is skipped when the cached state already equals the requested
            // one, so the cache has to agree with the hardware for a change to be sent.
            if (ConnectorSpectrum[ConnectorToCompare] != state)
            {
                Logger.Debug($"Spectrum inversion set to {state} in the connector {connector}");
                InstrumentRf.SetSpectrumInversion((int)connector, state);
                ConnectorSpectrum[ConnectorToCompare] = state;
            }
        }

        /// <summary>
        /// Reads only the cache; a compensated connector missing from the dictionary throws
        /// KeyNotFoundException.
        /// </summary>
        public bool GetSpectrumInversion(ConnectorId connector)
        {
            ConnectorId ConnectorToCompare = (ConnectorId)Utils.GetUXMCompensatedConnector(connector);
            return ConnectorSpectrum[ConnectorToCompare];
        }

        /// <summary>
        /// Sets the Cable Compensations
        /// </summary>
        /// <param name="connector"></param>
        public void SetFlatnessCompensationResponses(ConnectorId connector, Direction direction, double centralfreq, Dictionary<int, double> responses)
        {
            // Passes the response table straight to the external compensation instrument; it
            // changes neither the cached frequency nor the cached state.
            InstrumentExtRfCmp.LoadExtCompensationResponse(connector, direction, centralfreq, responses);
        }

        /// <summary>
        /// Sets the flatness central carrier
        /// </summary>
        public double FlatnessCompensationFrequency
        {
            // On a new value, the old tables are deleted and compensation is enabled before the
            // value is stored, because DeleteFlatnessCompensationTables resets the field to 0. For
            // example, going from 3500 to 3600 deletes the tables, enables compensation and ends
            // at 3600. An equal value, compared exactly as a double, does nothing.
            set
            {
                if (flatnessCompensationFrequency != value)
                {
                    Logger.Debug("FlatnessCompensationFrequency changed.");
                    DeleteFlatnessCompensationTables();
                    SetFlatnessCompensationState(true);
                    flatnessCompensationFrequency = value;
                }
            }
            get { return flatnessCompensationFrequency; }
        }

        /// <summary>
        /// Only updates the cached flag and logs; it sends nothing to the instrument, unlike
        /// SetFlatnessCompensationState.
        /// </summary>
        public bool FlatnessCompensationState
        {
            set
            {
                if (flatnessCompensationState != value)
                {
                    flatnessCompensationState = value;
                    Logger.Debug($"FlatnessCompensationState changed {flatnessCompensationState}.");
                }
            }
            get { return flatnessCompensationState; }
        }

        /// <summary>
        /// Sets flatness compensation route
        /// </summary>
        /// <param name="state"></param>
        public void SetFlatnessCompensationState(bool state)
        {
            Logger.Debug($"Setting flatness compensation to {state}.");
            // The cached flag is updated first; then the instrument is enabled or disabled on
            // every call, even when the flag did not change.
            FlatnessCompensationState = state;
            if (state)
                InstrumentExtRfCmp.EnableExtCompensation();
            else
                InstrumentExtRfCmp.DisableExtCompensation();
        }

        /// <summary>
        /// Deletes the flatness compensation tables
        /// </summary>
        public void DeleteFlatnessCompensationTables()
        {
            InstrumentExtRfCmp.DeleteExtCompensationResponses();
            // Resetting the cached frequency makes any later non-zero
            // FlatnessCompensationFrequency set count as a change.
            flatnessCompensationFrequency = 0;
            Logger.Debug("Flatness Compensation Tables Deleted.");
        }

        /// <summary>
        /// Sets de power control gain
        /// </summary>
        /// <param name="cellId"></param>
        /// <param name="gains"></param>
        public void SetPowerControlConfiguration(int cellId, IEnumerable<double> gains)
        {
            // The cell id is turned into an index by Utils.GetUXMCompensatedIndex with 8 as the
            // second argument; that index is what the instrument receives and the log shows.
            int id = Utils.GetUXMCompensatedIndex(cellId, 8);
            Logger.Debug("Setting power control to UL" + id);
            // ToArray enumerates the gains once, so the instrument receives a fixed array.
            InstrumentPpmL1.PowControl_SetConfiguration(id, gains.ToArray());
        }
    }

    /// <summary>
    /// RF Mode
    /// </summary>
    public class RFModel
    {
        /// <summary>
        /// Units in index order; a unit's position in the list equals its UnitId.
        /// </summary>
        private readonly List<RFUnit> units;

        private readonly ISystemConfiguration Configuration;

        public RFModel(ISystemConfiguration configuration, IInstrumentRf2[] instrumentRf, IInstrumentPpmTtg[] instrumentPpmTtg, IInstrumentExtRfCmp[] instrumentExtRfCmp, IInstrumentPpmL1[] instrumentPpmL1)
        {
            // The four instrument arrays are parallel, with element i of each going to unit i, so
            // differing lengths throw ArgumentException.
            if (instrumentRf.Length != instrumentPpmTtg.Length || instrumentRf.Length != instrumentExtRfCmp.Length || instrumentRf.Length != instrumentPpmL1.Length)
            {
                throw new ArgumentException("Instruments must have same lenght");
            }

            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            units = new List<RFUnit>();

            for (int i = 0; i < instrumentRf.Length; i++)
            {
                units.Add(new RFUnit(i, instrumentRf[i], instrumentPpmTtg[i], instrumentExtRfCmp[i], instrumentPpmL1[i]));
            }
        }

        /// <summary>
        /// Accesses the List of RFUnit
        /// </summary>
        public RFUnit this[int unitId]
        {
            // List index errors, negative ids included, are rethrown as IndexOutOfRangeException
            // with the original as the inner exception.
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

        /// <summary>
        /// DisableSpectralFlatness
        /// </summary>
        public void DisableSpectralFlatness()
        {
            // For each unit, the tables are deleted (resetting its cached frequency to 0) before
            // external compensation is disabled and its cached state is set to false.
            foreach (RFUnit unit in units)
            {
                unit.DeleteFlatnessCompensationTables();
                unit.SetFlatnessCompensationState(false);
            }
        }

        /// <summary>
        /// obtain internal number
        /// </summary>        
        internal RFUnit FromConnectorId(ConnectorId connector, Direction direction)
        {
            ConnectorId connectorToUse = connector;

            // Connector values above LTEA_ATPB are replaced by the Id of the first source
            // connector that the configuration gives for the direction; First throws
            // InvalidOperationException if there is none.
            if (connector > ConnectorId.LTEA_ATPB)
            {
                connectorToUse = Configuration.GetSourceConnectors(connector, direction).First().Id;
            }

            // Connector values are 1-based and grouped eight per unit: 1 to 8 give unit 0 and 9 to
            // 16 give unit 1; for example, 12 gives (12 - 1) / 8 = 1.
            return this[((int)connectorToUse - 1) / 8];
        }

        /// <summary>
        /// Uses the downlink direction when resolving connectors above LTEA_ATPB.
        /// </summary>
        internal RFUnit FromConnectorId(ConnectorId connector)
        {
            return FromConnectorId(connector, Direction.Downlink);
        }
    }
}
