/*
 * Declares the AGC operations that clients call over WCF: reset and system activation per unit,
 * enable and disable per input cell and per connector, and EIP ranges set at three scopes. Those
 * scopes are a whole unit, one input cell or one connector. Every operation declares the same four
 * fault contracts, so a client must be ready for any of them on any call. No callback contract is
 * declared, so this contract pushes no events to clients.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Faults;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface
{
    /// <summary>
    /// WCF contract served by AGC; one operation per public method it writes for this service.
    /// </summary>
    [ServiceContract]
    public interface IAGC
    {
        /// <summary>
        /// Only a per-unit reset exists here, so resetting several units takes one call per unit
        /// id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void Reset(int UnitId);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void ActivateSystem(int UnitId);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void DeactivateSystem(int UnitId);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void EnableCell(InputCellId cellId);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void DisableCell(InputCellId cellId);

        /// <summary>
        /// Only cells have a state query; EnableConnector and DisableConnector have no getter to
        /// read their state back.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        Boolean GetCellState(InputCellId cellId);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void EnableConnector(ConnectorId connectorId);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void DisableConnector(ConnectorId connectorId);

        /// <summary>
        /// The unit scope takes the same Range type as ConfigureEIPRangeByCell and
        /// ConfigureEIPRangeByConnector, which narrow it to one input cell or one connector. The
        /// contract sets no order among the three.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void ConfigureSystemEIPRange(int UnitId, Range EIP);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void ConfigureEIPRangeByCell(InputCellId cellId, Range EIP);

        /// <summary>
        /// Unlike the cell members, this takes a ConnectorId, the same type EnableConnector uses.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void ConfigureEIPRangeByConnector(ConnectorId connectorId, Range EIP);
    }
}
