/*
 * Transmit continuous-wave signal on one channel; beyond the base signal it only resets its flags
 * when cleared and gives a readable name.
 */
using KeysightInstadriverDomain = Keysight.InstrumentServices.Common.Domain;

namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Signals
{
    public class CwTxSignal : KeysightInstadriverDomain.Signal
    {
        #region Constructor(s)

        public CwTxSignal(int channel) : base(channel, KeysightInstadriverDomain.Direction.Tx)
        {
        }

        #endregion

        #region Function(s)

        public override void ClearSignal()
        {
            base.ClearSignal();

            // Runs after the base clear so that a cleared signal needs no configuration and is not
            // active.
            ConfigurationNeeded = false;
            this.State = false;
        }

        public override string ToString()
        {
            return $"{nameof(CwTxSignal)}({this.Channel})";
        }

        #endregion
    }
}
