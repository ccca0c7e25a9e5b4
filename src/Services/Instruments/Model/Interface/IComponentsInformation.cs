/*
 * Declares the WCF contract for looking up components, either one by instrument name or all at
 * once, and for refreshing the list they come from. Every operation declares the same four fault
 * types, so a client should be ready to catch any of them as FaultException<T> on any call.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Faults;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface
{
    /// <summary>
    /// WCF contract served by ComponentsInformation; one operation per public method it writes for this service.
    /// </summary>
    [ServiceContract]
    public interface IComponentsInformation
    {
        /// <summary>
        /// instrumentName travels as a plain string, and the contract sets no rule for an empty or
        /// unknown name, so how such a name is reported is not fixed here.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        Component GetComponent(string instrumentName);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        IEnumerable<Component> GetComponents();

        /// <summary>
        /// Takes nothing and returns nothing, so a caller sees the effect only by calling
        /// GetComponents or GetComponent afterwards.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void UpdateComponentList();
    }
}
