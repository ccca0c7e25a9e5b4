/*
 * Declares the WCF contract for per-connector head settings. It covers power for all heads, and
 * mode, trigger threshold, modem test mode and RSSI readings, temperature, calibration and
 * spectral flatness compensation switches, and firmware update and version. Most operations pick
 * their target with a single ConnectorId, but HeadsPowerOn and HeadsPowerOff take none and
 * HeadUpdateFirmware takes several. Mode and the three compensation or calibration switches each
 * have a matching getter, so a client can read back what it set. HeadsSetTriggerThreshold and
 * HeadsSetModemTestMode have no getter in this contract. Every operation declares the same four
 * fault types.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Faults;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface
{
    /// <summary>
    /// WCF contract served by Control; one operation per public method it writes for this service.
    /// </summary>
    [ServiceContract]
    public interface IControl
    {
        /// <summary>
        /// Takes no connector, so it acts on the heads as a group. The state of a single connector
        /// is read back through HeadsGetState.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void HeadsPowerOff();

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void HeadsPowerOn();

        /// <summary>
        /// Reports on/off as a bool for one connector, while the power operations above switch the
        /// heads without naming a connector.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        bool HeadsGetState(ConnectorId connector);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void HeadsSetMode(ConnectorId connector, RadioHeadMode mode);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        RadioHeadMode HeadsGetMode(ConnectorId connector);

        /// <summary>
        /// value is a uint, so a negative threshold cannot be sent, and no operation here reads the
        /// threshold back.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void HeadsSetTriggerThreshold(ConnectorId connector, uint value);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void HeadsSetModemTestMode(ConnectorId connector, ModemTestMode testMode);

        /// <summary>
        /// Returns a sequence of signed bytes, while GetInstantModemCiuRssi returns a single sbyte.
        /// Either way each reading is limited to the range -128 to 127.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        IEnumerable<sbyte> HeadsGetModemRssi(ConnectorId connector);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        sbyte GetInstantModemCiuRssi(ConnectorId connector);

        /// <summary>
        /// The status comes back as free text, so its format is not fixed by the contract and
        /// callers should not parse it on assumptions.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        string GetRRHMessageStatus(ConnectorId connector);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void HeadsSetTempCompensationState(ConnectorId connector, bool state);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        bool HeadsGetTempCompensationState(ConnectorId connector);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void CiuSetCalibrationState(ConnectorId connector, bool state);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        bool CiuGetCalibrationState(ConnectorId connector);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SetSpectralFlatnessCompensationState(ConnectorId connector, bool state);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        bool GetSpectralFlatnessCompensationState(ConnectorId connector);

        /// <summary>
        /// One file path is paired with many connectors, so the same file is named for every listed
        /// connector. The path is sent as a string, not as file contents.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void HeadUpdateFirmware(IEnumerable<ConnectorId> connectors, string filePath);

        /// <summary>
        /// The version is returned as a string per connector, so a caller can read it for each
        /// connector passed to HeadUpdateFirmware and compare the results.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        string HeadGetFirmwareVersion(ConnectorId connector);
    }
}
