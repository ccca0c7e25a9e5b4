/*
 * A transmit generator contract that adds only subscribe and unsubscribe calls paired with the
 * PowerChanged event.
 */
using Keysight.InstrumentServices.Common.Domain;
using System;
using System.Numerics;

namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces
{
    public interface ICwGen : ITxGenerator, IGenerator
    {
        void SubscribesToPowerAdjustedChange();
        void UnsubscribesToPowerAdjustedChange();

        event EventHandler<Int32> PowerChanged;
    }
}
