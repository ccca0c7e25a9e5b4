/*
 * Declares a two-operation WCF contract that lists connectors, either all available ones or the
 * source connectors for one ConnectorId, with the same four declared fault types on each call.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Faults;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface
{
    /// <summary>
    /// WCF contract served by Configuration; one operation per public method it writes for this service.
    /// </summary>
    [ServiceContract]
    public interface IConfiguration
    {
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        IEnumerable<Connector> GetAvailableConnectors();

        /// <summary>
        /// Both operations return IEnumerable&lt;Connector&gt;, which WCF serializes as a
        /// collection, so the client receives the whole result in one reply rather than a lazy
        /// sequence.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        IEnumerable<Connector> GetSourceConnectors(ConnectorId id);
    }
}
