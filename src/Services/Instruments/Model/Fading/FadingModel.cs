namespace Keysight.Uxm.Platform.Services.Instruments.Model.Fading
{
    using System.Collections.Generic;
    using System.Linq;
    using Keysight.InstrumentServices.Abstractions;
    using Keysight.Uxm.Platform.Boards.Interfaces;

    /// <summary>
    /// Fading Generator - Controls the instrument reference an configuration.
    /// </summary>
    public class FadingModel
    {
        /// <summary>
        /// Position in the list equals the unit id from 0, in the same order as the instruments
        /// array.
        /// </summary>
        private readonly List<FadingUnit> units;

        /// <summary>
        /// Initializes a new instance of the <see cref="FadingModel" /> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="instruments">The signal generator.</param>
        public FadingModel(ISystemConfiguration configuration, IInstrumentFading[] instruments, ILicenseHandler licenseManager)
        {
            this.units = new List<FadingUnit>();
            for (int i = 0; i < instruments.Length; i++)
            {
                this.units.Add(new FadingUnit(i, instruments[i], configuration, licenseManager));
            }
        }

        /// <summary>
        /// Get the Fading Unit based on the Unit Id
        /// </summary>
        /// <param name="unitId">The unit identifier.</param>
        /// <param name="throwException">Option to throw an exception.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">BB Fading not available in current format.</exception>
        public FadingUnit FromUnitId(int unitId, bool throwException = true)
        {
            // Unit ids here are 1-based; an id of 0 or above the unit count throws
            // ArgumentOutOfRangeException.
            if (throwException && !this.units[unitId - 1].BBFadingAvailable())
            {
                throw new System.ArgumentException("BB Fading not available in current format.");
            }

            return this.units[unitId - 1];
        }

        /// <summary>
        /// Get the Fading Unit based on the cell identifier
        /// </summary>
        /// <param name="cellId">The cell identifier.</param>
        /// <param name="throwException">Option to throw an exception.</param>
        /// <returns></returns>
        public FadingUnit FromCellId(int cellId, bool throwException = true)
        {
            // Each unit holds 100 cell ids: cells 0 to 99 go to unit 1, 100 to 199 to unit 2.
            return this.FromUnitId((cellId / 100) + 1, throwException);
        }

        /// <summary>
        /// Gets the fading units, if licensed.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<FadingUnit> GetFadingUnits()
        {
            // Returns a copy, so callers cannot change the internal list; the units themselves are
            // shared.
            return this.units.ToList();
        }

        /// <summary>
        /// Resets this generator.
        /// </summary>
        public void Reset()
        {
            foreach (FadingUnit unit in this.GetFadingUnits())
            {
                unit.Reset();
            }
        }

        public void ResetConfiguration()
        {
            foreach (FadingUnit unit in this.GetFadingUnits())
            {
                unit.ResetConfiguration();
            }
        }
    }
}
