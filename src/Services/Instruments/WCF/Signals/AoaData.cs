/*
 * Holds the settings for one angle-of-arrival group: an id, its connectors, relative gains, an RF
 * frequency, a virtual flag and a source power per connector. Power is written with
 * UpdateSourcePower and read with GetSourcePower, which returns negative infinity for a connector
 * that was never written.
 */
namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Signals
{
    using System;
    using System.Collections.Generic;

    using Interfaces;

    using KeysightInstadriverDomain = Keysight.InstrumentServices.Common.Domain;

    public class AoaData
    {
        #region

        /// <summary>
        /// Keyed by connector and written only through UpdateSourcePower, so each connector has at
        /// most one entry.
        /// </summary>
        private Dictionary<KeysightInstadriverDomain.ConnectorId, double> _sourcePower;

        #endregion

        #region Constructor(s)

        public AoaData(int id, List<KeysightInstadriverDomain.ConnectorId> connectors)
        {
            // Only ids above 4 are rejected; zero and negative ids are accepted.
            if (id > 4)
            {
                throw new ArgumentOutOfRangeException("id");
            }

            Id = id;
            // The caller's list is kept by reference, so later changes to that list show up here.
            Connectors = connectors;
            RelativeGains = new List<double>();
            IsVirtual = false;

            this._sourcePower = new Dictionary<KeysightInstadriverDomain.ConnectorId, double>();
        }

        #endregion

        #region Properties

        public int Id { get; }

        public bool IsVirtual { get; set; }

        public List<KeysightInstadriverDomain.ConnectorId> Connectors { get; }

        public List<double> RelativeGains { get; set; }

        public double RfFrequency { get; set; }

        #endregion

        #region Function(s)

        public void UpdateSourcePower(KeysightInstadriverDomain.ConnectorId connector, double power)
        {
            // Inserts on the first write and overwrites after that, so writing the same connector
            // twice keeps the last power.
            if (!this._sourcePower.ContainsKey(connector))
            {
                this._sourcePower.Add(connector, power);
            }
            else
            {
                this._sourcePower[connector] = power;
            }
        }

        public double GetSourcePower(KeysightInstadriverDomain.ConnectorId connector)
        {
            if (!this._sourcePower.ContainsKey(connector))
            {
                // Negative infinity means no power, the same value the pool's GetPower returns
                // when no signal is active.
                return double.NegativeInfinity;
            }
            else
            {
                return this._sourcePower[connector];
            }
        }

        #endregion
    }
}
