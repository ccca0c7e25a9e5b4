/*
 * Declares the radio head and CIU control handlers. Most take an mmwIndex. The CIU calibration
 * pair takes a CIU index and a channel card index, and the two availability counts take no index.
 */
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;

namespace Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI
{
    /// <summary>
    /// Handlers of the control (CTRL:MMW, CTRL:CIU) SCPI commands, one method per command or query.
    /// </summary>
    public interface IControlSubsystem
    {
        /// <summary>
        /// Mode is set and read as a RadioHeadMode value.
        /// </summary>
        void ModeCmd(int mmwIndex, RadioHeadMode mode);
        RadioHeadMode ModeQuery(int mmwIndex);
        void Reset();
        void TriggerThrsholdCmd(int mmwIndex, int value);
        void TriggerThrsholdAlignmentCmd(int mmwIndex);
        int AvailableRRHsQuery();
        int AvailableCIUsQuery();
        void ModemTestModeCmd(int mmwIndex, ModemTestMode testMode);
        string ModemRssiQuery(int mmwIndex);
        string ModemCiuInstantRssiQuery(int mmwIndex);
        string MessageStatusQuery(int mmwIndex);
        /// <summary>
        /// Temperature compensation, CIU calibration and flatness states are passed as ints, not
        /// bools.
        /// </summary>
        void TempCompensationStateCmd(int mmwIndex, int state);
        int TempCompensationStateQuery(int mmwIndex);
        void CiuCalibrationStateCmd(int ciuIndex, int ciuChannelCardIndex, int enable);
        int CiuCalibrationStateQuery(int ciuIndex, int ciuChannelCardIndex);
        void HeadFlatnessCompensationCmd(int mmwIndex, int enable);
        int HeadFlatnessCompensationQuery(int mmwIndex);
        void HeadFlatnessCompensationAllCmd(int mmwIndex, int enable);
        /// <summary>
        /// Firmware update takes a file path and its query returns a string; the All variant still
        /// takes an mmwIndex.
        /// </summary>
        void HeadUpdateFirmwareCmd(int mmwIndex, string filePath);
        string HeadUpdateFirmwareQuery(int mmwIndex);
        void HeadUpdateFirmwareAllCmd(int mmwIndex, string filePath);
    }
}
