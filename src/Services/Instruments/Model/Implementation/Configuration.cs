/*
 * A per-session WCF service that answers connector queries from the injected system configuration
 * and maps the domain connector objects to the interface Connector type through AutoMapper's
 * static Mapper. GetAvailableConnectors returns only connectors flagged External, while
 * GetSourceConnectors merges the connectors linked to an id in both directions.
 */
using AutoMapper;
using Keysight.InstrumentServices.Abstractions;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using static Keysight.Uxm.Platform.Logging.TraceManager;
using Direction = Keysight.InstrumentServices.Common.Domain.Direction;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Implementation
{
  /// <summary>
  /// Each client session gets its own instance, and Reentrant lets it take a call while an outgoing
  /// call it made is still pending.
  /// </summary>
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true, ConcurrencyMode = ConcurrencyMode.Reentrant, IgnoreExtensionDataObject = true)]
  public class Configuration : IConfiguration
  {
    public Configuration(ISystemConfiguration systemConnectors)
    {
      // Rejecting null here means both query methods can use the field without checks.
      if (systemConnectors == null) throw new ArgumentNullException(nameof(systemConnectors));
      this.systemConnectors = systemConnectors;
    }

    public IEnumerable<Interface.Connector> GetAvailableConnectors()
    {
      return Mapper.Map<IEnumerable<Interface.Connector>>(this.systemConnectors.FindConnectors(c => c.External));
    }

    public IEnumerable<Interface.Connector> GetSourceConnectors(Interface.ConnectorId id)
    {
      // The id is cast to the domain ConnectorId, and Union drops a connector returned by both the
      // Source and Target queries, using the type's default equality, so it is listed once.
      return Mapper.Map<IEnumerable<Interface.Connector>>(systemConnectors.GetSourceConnectors((Keysight.InstrumentServices.Common.Domain.ConnectorId)id, Direction.Source).Union(systemConnectors.GetSourceConnectors((Keysight.InstrumentServices.Common.Domain.ConnectorId)id, Direction.Target)));
    }

    protected static TraceSource Logger = TraceManager.Create("Configuration");
    private ISystemConfiguration systemConnectors;
  }
}
