/*
 * Reads and sets power and frequency values per ConnectorId, request-reply only and with no
 * callback contract. Every power and frequency crosses the wire as a plain double with no unit
 * fixed by the contract.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Faults;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface
{
    /// <summary>
    /// WCF contract served by Propsim; one operation per public method it writes for this service.
    /// </summary>
    [ServiceContract]
    public interface IPropsim
    {
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        double GetPropsimGain(ConnectorId connector);

        /// <summary>
        /// Takes a target frequency and a Direction and returns a double computed by the service
        /// for that connector.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        double GetUxmCentralFreq(ConnectorId connector, double targetFreq, Direction direction);

        /// <summary>
        /// Input power and maximum output power are set by separate calls with the same connector
        /// and double shape.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SetPropsimInputPower(ConnectorId connector, double power);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SetPropsimMaximumOutputPower(ConnectorId connector, double power);

        /// <summary>
        /// Read-only query with no matching setter of the same name in this contract.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        double GetPropsimOutputPower(ConnectorId connector);

        /// <summary>
        /// The only operation here whose power argument is a SystemModel PropsimPower rather than a
        /// double; it is written fully qualified in the signature.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SetRemoteRadioHeadInputPower(ConnectorId connector, Keysight.Uxm.Platform.SystemModel.PropsimPower power);
    }
}
