/*
 * Transmit-side base that adds mapping read-back, mapping from a Signal, per-channel on/off state
 * and a reset.
 */
using Keysight.InstrumentServices.Common.Domain;

namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces
{
    public interface ITxGenerator : IGenerator
    {
        ConnectorId GetMapping(int channel);

        void SetMapping(Signal txSignal);

        bool GetState(int channel);
        void Reset();
    }
}
