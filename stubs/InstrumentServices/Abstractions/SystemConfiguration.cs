// Replaces the system-configuration abstraction of the instrument-services common library
// (Keysight.InstrumentServices.Abstractions.ISystemConfiguration), written from its callers in src/.
using System;
using System.Collections.Generic;
using Keysight.InstrumentServices.Common.Domain;

namespace Keysight.InstrumentServices.Abstractions
{
    /// <summary>The unit's RF connectors and the components behind them.</summary>
    public interface ISystemConfiguration : IEnumerable<Connector>
    {
        /// <summary>Raised with true when the configuration changed, with false once it is read again unchanged.</summary>
        event EventHandler<bool> ConfigurationChanged;

        IEnumerable<Connector> GetConnectors();

        /// <summary>First connector matching the predicate, null when none does.</summary>
        Connector FindConnector(Func<Connector, bool> predicate);

        IEnumerable<Connector> FindConnectors(Func<Connector, bool> predicate);

        /// <summary>Components of a kind (Head, Ciu, Propsim) listed in the configuration.</summary>
        IEnumerable<T> FindAll<T>() where T : SystemComponent;

        bool Has<T>() where T : SystemComponent;

        /// <summary>
        /// Board connectors that feed the given connector in that direction (the connector itself
        /// for a board connector); empty when the connector is unknown or can't carry the direction.
        /// </summary>
        IEnumerable<Connector> GetSourceConnectors(ConnectorId id, Direction direction);

        /// <summary>Connectors from the board connector to the given one; throws when there is no such path.</summary>
        ConnectorPath GetPath(ConnectorId id, Direction direction);
    }
}
