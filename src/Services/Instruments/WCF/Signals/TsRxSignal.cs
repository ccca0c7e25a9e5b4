/*
 * Receive stream signal allowing up to 16 streams; its name shows cell and stream, for example
 * TsRxSignal(0,5) before any cell is set.
 */
namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Signals
{
    using KeysightInstadriverDomain = Keysight.InstrumentServices.Common.Domain;

    public class TsRxSignal : TsSignal
    {
        #region Constructors and Destructors

        public TsRxSignal(int id)
            : base(id, 16, KeysightInstadriverDomain.Direction.Rx)
        {
        }

        #endregion

        #region

        public override string ToString()
        {
            return $"{nameof(TsRxSignal)}({this.Cell},{this.Stream})";
        }

        #endregion
    }
}
