/*
 * A per-session WCF service over a TtgModel that configures triggers, switches trigger connectors
 * on and off, reads their state and technology settings, and forwards trigger events from the
 * model to subscribed callback clients. Most calls address a trigger block through the model
 * indexer by unit id and DCB and cast the TrigConnector enum to an int index. The constructor
 * hooks the model's TriggerGenerated event to this instance's dispatcher. Subscribing turns model
 * events on, and they are turned off again only when the dispatcher has no clients left.
 */
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.Dispatcher;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.Model.TTG;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Implementation
{
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true, ConcurrencyMode = ConcurrencyMode.Reentrant, IgnoreExtensionDataObject = true)]
  public class TTG : ITtg
  {
    public TTG(TtgModel ttgModel)
    {
      if (ttgModel == null) throw new ArgumentNullException(nameof(model));

      model = ttgModel;
      // Each service instance owns its own dispatcher, so the subscribers it tracks are those of
      // this session.
      ttgEventDispatcher = new TtgEventDispatcher();
      // Every trigger the model raises is passed on to this instance's subscribers.
      this.model.TriggerGenerated += Model_TriggerGenerated;
    }

    public void Configure(IEnumerable<Interface.Trigger> triggers)
    {
      // Triggers are checked and applied one at a time, so if a later item throws, the earlier
      // ones are already configured. For example, a MeasurementInTrigger with DCB 2 throws after
      // any preceding triggers have been set.
      foreach (var cfg in triggers)
      {
        if (cfg is MeasurementInTrigger || cfg is MeasurementOutTrigger)
        {
          if (cfg.DCB != 1)
            throw new ArgumentException($"Type {cfg.GetType()} only is supported in the DCB 1");
        }
        if (cfg is FormatExternalTrigger)
        {
          if (cfg.DCB != 2)
            throw new ArgumentException($"Type {cfg.GetType()} only is supported in the DCB 2");
        }
        // The indexer picks the trigger block for the trigger's own unit and DCB, ignoring any
        // other addressing.
        this.model[cfg.UnitId, cfg.DCB].SetTriggerConfiguration(cfg);
      }
    }

    public Interface.Trigger GetConfiguration(TrigConnector id, int unitId, int DCB)
    {
      return this.model[unitId, DCB].GetConfiguration((int)id);
    }

    public void Reset()
    {
      this.model.Reset();
    }

    public void ResetUnitId(int UnitId)
    {
      this.model.Reset(UnitId);
    }

    public void SwitchOn(IEnumerable<TrigConnector> triggers, int unitId, int DCB)
    {
      // Connectors are switched in list order, so a failure partway through leaves the earlier
      // ones already on.
      foreach (var t in triggers)
        this.model[unitId, DCB].SetState((int)t, true);
    }

    public void SwitchOff(IEnumerable<TrigConnector> triggers, int unitId, int DCB)
    {
      foreach (var t in triggers)
        this.model[unitId, DCB].SetState((int)t, false);
    }

    public bool GetState(TrigConnector id, int unitId, int DCB)
    {
      return this.model[unitId, DCB].GetState((int)id);
    }

    public void SetConnectorBlankingState(ConnectorId connector, bool state)
    {
      // The unit is looked up from the connector on DCB 1; blanking goes to the unit's PPM TTG.
      model.FromConnectorId((Keysight.InstrumentServices.Common.Domain.ConnectorId)connector, 1).SetConnectorBlankingState((Keysight.InstrumentServices.Common.Domain.ConnectorId)connector, state);
    }

    public void SetTriggerTechnologies(TrigConnector id, int TechnologyPacketPeriod, int TechnologySamplePeriod, int unitId, int DCB)
    {
      this.model[unitId, DCB].SetTriggerTechnologies((int)id, TechnologyPacketPeriod, TechnologySamplePeriod);
    }

    public string GetTriggerTechnologies(TrigConnector id, int unitId, int DCB)
    {
      return this.model[unitId, DCB].GetTriggerTechnologies((int)id);
    }

    public void SubscribesToTriggerGenerated()
    {
      // Must run inside a duplex WCF operation, because the callback channel of the calling client
      // comes from the current operation context.
      var callback = OperationContext.Current.GetCallbackChannel<IPlatformServiceEvents>();
      this.ttgEventDispatcher.SubscribeClient(callback);
      this.model.EnableEvents = true;
    }

    public void UnsubscribesToTriggerGenerated()
    {
      var callback = OperationContext.Current.GetCallbackChannel<IPlatformServiceEvents>();
      this.ttgEventDispatcher.UnsubscribeClient(callback);
      // Events stay enabled while any client in this dispatcher is still subscribed.
      if (this.ttgEventDispatcher.ClientCount == 0)
        this.model.EnableEvents = false;
    }

    /// <summary>
    /// The int from the model is handed to the dispatcher unchanged.
    /// </summary>
    private void Model_TriggerGenerated(object sender, int c)
    {
      this.ttgEventDispatcher.DispatchOnTriggerGenerated(c);
    }

    protected static TraceSource Logger = TraceManager.Create("TTG");
    private readonly TtgModel model;
    private readonly TtgEventDispatcher ttgEventDispatcher;
  }
}
