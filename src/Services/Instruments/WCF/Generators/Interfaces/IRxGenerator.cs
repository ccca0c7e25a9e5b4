/*
 * Receive-side base that adds mapping from a Signal and a reset to IGenerator.
 */
using Keysight.InstrumentServices.Common.Domain;

namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces
{
    public interface IRxGenerator : IGenerator
    {
        void SetMapping(Signal txSignal);

        void Reset();
    }
}
