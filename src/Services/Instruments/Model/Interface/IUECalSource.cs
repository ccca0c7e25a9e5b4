/*
 * Declares the WCF operations a client calls to drive one source: load a sequence from
 * SequenceData or from a named file, set its trigger and ARB signal, start and stop it, read its
 * progress, switch the service state, route it to a connector, choose the board-level source type
 * and reset it. Each operation lists the same four typed faults, so a board execution, board
 * communication, missing license feature or general platform failure can reach the client as its
 * own fault type. The contract itself imposes no order on these calls.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Faults;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface
{
    /// <summary>
    /// WCF contract served by UECalSource; one operation per public method it writes for this service.
    /// </summary>
    [ServiceContract]
    public interface IUECalSource
    {
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void ConfigureSequence(SequenceData sequence);

        /// <summary>
        /// Takes only a file name, not the sequence data, so the file is opened on the service
        /// side.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void ReadSequenceFile(string fileName);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void ConfigureTriggerSequence(ServiceTrigger trigger);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void ConfigureARBSignal(SourceSequenceSignal signal);

        /// <summary>
        /// Returns the sequence status and, through the out parameter, the last step reached; WCF
        /// carries lastStep back in the reply message alongside the return value.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        Keysight.InstrumentServices.Common.Domain.SequenceStatus GetExecutionStatus(out uint lastStep);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        bool GetServiceState();

        /// <summary>
        /// Counterpart of GetServiceState; both carry the service state as a plain bool.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SetServiceState(bool state);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void StartSequence();

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void StopSequence();

        /// <summary>
        /// Takes the client-facing ConnectorId of this namespace, whose members share their values
        /// with the domain ConnectorId, so a member such as Connector1 has the same number on both
        /// sides.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SetMapping(ConnectorId connector);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        ConnectorId GetMapping();

        /// <summary>
        /// Unlike the connector calls, the source type uses the board interfaces' SourceType
        /// directly, so clients need that type in the contract.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SetSourceType(Keysight.Uxm.Platform.Boards.Interfaces.SourceType type);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        Keysight.Uxm.Platform.Boards.Interfaces.SourceType GetSourceType();

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void Reset();
    }
}
