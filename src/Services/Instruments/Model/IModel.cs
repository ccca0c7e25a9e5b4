/*
 * Gives indexed access to channels of type T, enumeration of all of them, and a reset.
 */
using Keysight.InstrumentServices.Common.Domain;

namespace Keysight.Uxm.Platform.Services.Instruments.Model
{
    public interface IModel<T> where T : InstrumentChannel
    {
        T this[int key] { get; }
        System.Collections.Generic.IEnumerable<T> GetChannels();
        void Reset();
    }
}
