/*
 * A per-session WCF service that reports every signal in the signal pool as flat SignalData
 * records, each labelled with the kind of instrument that produced it, and passes log rolling on
 * to TraceManager. GetSignals queries seven signal types in a fixed order and converts each one
 * through the same mapping. Transmit and receive TS signals share one label, so only Direction
 * tells them apart.
 */
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Connector = Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Connector;
using Direction = Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Direction;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Implementation
{
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true, ConcurrencyMode = ConcurrencyMode.Reentrant, IgnoreExtensionDataObject = true)]
  public class SystemControl : ISystemControl
  {
    public SystemControl(ISignalPoolContainer signalPool)
    {
      this.signalPool = signalPool;
    }

    public IEnumerable<SignalData> GetSignals()
    {
      var list = new List<SignalData>();
      // The always-true predicate takes every pooled signal of the type, and the result order
      // follows these calls: CW, AWG, GNG, PM, DAQ, then TS transmit and TS receive.
      list.AddRange(signalPool.FindAll<CwTxSignal>(s => true).Select(s => Convert(s, "CW")));
      list.AddRange(signalPool.FindAll<AwgTxSignal>(s => true).Select(s => Convert(s, "AWG")));
      list.AddRange(signalPool.FindAll<GngTxSignal>(s => true).Select(s => Convert(s, "GNG")));
      list.AddRange(signalPool.FindAll<PMRxSignal>(s => true).Select(s => Convert(s, "PM")));
      list.AddRange(signalPool.FindAll<DaqRxSignal>(s => true).Select(s => Convert(s, "DAQ")));
      list.AddRange(signalPool.FindAll<TsTxSignal>(s => true).Select(s => Convert(s, "TS")));
      // Receive TS signals get the same "TS" label as transmit ones, so the Direction field is
      // what separates them.
      list.AddRange(signalPool.FindAll<TsRxSignal>(s => true).Select(s => Convert(s, "TS")));
      return list;
    }

    public void RollupLogs()
    {
      // Holds no session state and simply delegates to the static trace manager.
      TraceManager.PerformRoll();
    }

    /// <summary>
    /// Produces a record whose Instrument is null.
    /// </summary>
    static SignalData Convert(Signal signal)
    {
      return Convert(signal, null);
    }

    /// <summary>
    /// A missing source or target connector becomes id 0, TargetPower comes from FinalPower rather
    /// than a target power, and Direction is cast between the two enums by underlying numeric
    /// value.
    /// </summary>
    static SignalData Convert(Signal signal, string instrument)
    {
      var d = new SignalData
      {
        Channel = signal.Channel,
        Direction = (Direction)signal.Direction,
        Enabled = signal.State,
        SourceConnector = signal.SourceConnector?.Id ?? 0,
        TargetConnector = signal.TargetConnector?.Id ?? 0,
        SourceFrequency = signal.SourceFrequency,
        TargetFrequency = signal.TargetFrequency,
        SourcePower = signal.SourcePower,
        TargetPower = signal.FinalPower,
        Instrument = instrument
      };
      return d;
    }

    ISignalPoolContainer signalPool;
  }
}
