/*
 * Declares the alignment handlers as one Reset plus three blocks of fourteen members, one block
 * each for the LF, IF and RF stages. The three blocks repeat the same signatures stage for stage.
 * Every member except Reset is addressed by a port index. Only the loopback state commands return
 * nothing: the state queries return a bool, and every other member returns a double.
 */
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;

namespace Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI
{
    /// <summary>
    /// Handlers of the alignment (CALibration:ALIGn) SCPI commands, one method per command or query.
    /// </summary>
    public interface IAlignmentSubsystem
    {
        void Reset();
        /// <summary>
        /// Loopback state is a bool command and query pair per port. The loopback power and gain
        /// queries that follow it take a frequency, and the power query also takes an eip value.
        /// </summary>
        void LfLoopbackStateCmd(int portIndex, bool state);
        bool LfLoopbackStateQuery(int portIndex);
        double LfLoopbackPowerQuery(int portIndex, double freq, double eip);
        double LfLoopbackGainQuery(int portIndex, double freq);
        /// <summary>
        /// Link gain is picked by a PortDirection and takes no frequency, unlike every other query
        /// of the block.
        /// </summary>
        double LfLinkGainQuery(int portIndex, PortDirection link);
        /// <summary>
        /// Tx, Rx and TxRx alignment each have three queries. The power query takes a papr next to
        /// the frequency, while the level and measure queries take only the frequency.
        /// </summary>
        double TxLfAlignmentPowerQuery(int portIndex, double freq, double papr);
        double TxLfAlignmentLevelQuery(int portIndex, double freq);
        double TxLfAlignmentMeasureQuery(int portIndex, double freq);
        double RxLfAlignmentPowerQuery(int portIndex, double freq, double papr);
        double RxLfAlignmentLevelQuery(int portIndex, double freq);
        double RxLfAlignmentMeasureQuery(int portIndex, double freq);
        double TxRxLfAlignmentPowerQuery(int portIndex, double freq, double papr);
        double TxRxLfAlignmentLevelQuery(int portIndex, double freq);
        double TxRxLfAlignmentMeasureQuery(int portIndex, double freq);
        /// <summary>
        /// The IF block repeats the LF block's fourteen signatures in the same order, and the RF
        /// block below repeats them again.
        /// </summary>
        void IfLoopbackStateCmd(int portIndex, bool state);
        bool IfLoopbackStateQuery(int portIndex);
        double IfLoopbackPowerQuery(int portIndex, double freq, double eip);
        double IfLoopbackGainQuery(int portIndex, double freq);
        double IfLinkGainQuery(int portIndex, PortDirection link);
        double TxIfAlignmentPowerQuery(int portIndex, double freq, double papr);
        double TxIfAlignmentLevelQuery(int portIndex, double freq);
        double TxIfAlignmentMeasureQuery(int portIndex, double freq);
        double RxIfAlignmentPowerQuery(int portIndex, double freq, double papr);
        double RxIfAlignmentLevelQuery(int portIndex, double freq);
        double RxIfAlignmentMeasureQuery(int portIndex, double freq);
        double TxRxIfAlignmentPowerQuery(int portIndex, double freq, double papr);
        double TxRxIfAlignmentLevelQuery(int portIndex, double freq);
        double TxRxIfAlignmentMeasureQuery(int portIndex, double freq);
        void RfLoopbackStateCmd(int portIndex, bool state);
        bool RfLoopbackStateQuery(int portIndex);
        double RfLoopbackPowerQuery(int portIndex, double freq, double eip);
        double RfLoopbackGainQuery(int portIndex, double freq);
        double RfLinkGainQuery(int portIndex, PortDirection link);
        double TxRfAlignmentPowerQuery(int portIndex, double freq, double papr);
        double TxRfAlignmentLevelQuery(int portIndex, double freq);
        double TxRfAlignmentMeasureQuery(int portIndex, double freq);
        double RxRfAlignmentPowerQuery(int portIndex, double freq, double papr);
        double RxRfAlignmentLevelQuery(int portIndex, double freq);
        double RxRfAlignmentMeasureQuery(int portIndex, double freq);
        double TxRxRfAlignmentPowerQuery(int portIndex, double freq, double papr);
        double TxRxRfAlignmentLevelQuery(int portIndex, double freq);
        double TxRxRfAlignmentMeasureQuery(int portIndex, double freq);
    }
}
