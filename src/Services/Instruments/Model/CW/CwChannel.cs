/*
 * Binds the TX signal stored in the pool under a channel number to a CW generator as a ChannelTx,
 * and resets the channel as soon as it is built.
 */
using System;

using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals.Interfaces;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.CW
{
    public class CwChannel : ChannelTx
    {
        private readonly CwTxSignal signal = null;

        public CwChannel(int channel, ISignalPool pool, ICwGen generator) : this(pool.Find<CwTxSignal>(channel), pool, generator)
        {
        }

        private CwChannel(CwTxSignal signal, ISignalPool pool, ICwGen generator) : base(signal, pool, generator)
        {
            // This null check runs only after the base constructor has already been given the
            // signal.
            this.signal = signal ?? throw new ArgumentNullException("signal");
            Reset();
        }
    }
}
