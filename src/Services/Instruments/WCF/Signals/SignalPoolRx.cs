/*
 * Receive-side signal pool that adds two steps to SignalPoolBase. After the base maps connectors,
 * the signal's generator, cast to IRxGenerator, is given the mapping. Before spectrum inversion is
 * configured, the signal's path gain is refreshed from the RF manager.
 */
using Keysight.InstrumentServices.Abstractions;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.Model.RF;
using System.Numerics;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
using Unity;
using ConnectorId = Keysight.InstrumentServices.Common.Domain.ConnectorId;

namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Signals
{
    public class SignalPoolRx : SignalPoolBase
    {
        public SignalPoolRx(ISystemConfiguration configuration, RFModel rf, IRfManager rfManager, IExternalCompensation externalCompensation)
            : base(configuration, rf, rfManager, externalCompensation)
        { }

        public override void SetUpMappingConnectors(Signal signal, ConnectorId connector, int max)
        {
            base.SetUpMappingConnectors(signal, connector, max);
            // TS receive signals skip the generator step. For any other signal the generator must
            // implement IRxGenerator; otherwise the as-cast yields null and the call throws
            // NullReferenceException.
            if (!(signal is TsRxSignal))
            {
                ((GetGenerator(signal) as IRxGenerator)).SetMapping(signal);
            }
        }

        protected override void ConfigureSpectrumInversion(Signal signal, double centralFrequency)
        {
            // The gain is set before the base call, so the signal already carries the gain for its
            // target connector and direction when the base runs.
            signal.PathGain = RfManager.GetPathGain(signal.TargetConnector.Id, signal.Direction);
            base.ConfigureSpectrumInversion(signal, centralFrequency);
        }
    }
}
