/*
 * Base contract for every generator: a unit id, a board-disconnect event, per-channel frequency
 * and power ranges, and configuration from a Signal. The generic form adds a typed overload.
 */
using Keysight.InstrumentServices.Common.Domain;
using System;

namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces
{
    public interface IGenerator
    {
        event EventHandler BoardDisconnected;
        int UnitId { get; }

        Range<double> GetFrequencyRange(int channel);

        Range<double> GetPowerRange(int channel);

        void SetConfiguration(Signal signal);
    }

    public interface IGenerator<T> : IGenerator where T : Signal
    {
        void SetConfiguration(T signal);
    }
}
