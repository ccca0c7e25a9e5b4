/*
 * Manages correction sets at three levels. System-level calls take no arguments and turn the whole
 * system on, off or reset. Port-level calls take a uint port and handle direction, resets and the
 * defined or active set lists. Set-level calls take a port plus a CorrectionSet and handle
 * direction, enable state and correction data. A subscribe pair ties change notifications to the
 * IPlatformServiceEvents callback, which makes this a duplex contract. Lists travel as arrays and
 * come back as List<T> only to clients built on this interface. The contract enforces no order
 * among calls.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Faults;
using Keysight.Uxm.Platform.Services.Instruments.Interfaces.PathCorrectionData;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface
{
    /// <summary>
    /// WCF contract served by InternalCompensation; one operation per public method it writes for this service.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IPlatformServiceEvents))]
    public interface IInternalCompensation
    {
        /// <summary>
        /// Read side of SystemActivate and SystemDeactivate, reduced to a single bool.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        bool GetSystemState();

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SystemActivate();

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SystemDeactivate();

        /// <summary>
        /// Takes no port, unlike PortReset and CSetReset, which narrow a reset to one port or one
        /// set.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SystemReset();

        /// <summary>
        /// Returns port numbers, not correction sets. The similarly named PortDefinedCSetsGet takes
        /// one port and returns that port's CorrectionSet list.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        List<uint> PortsDefinedCSetsGet();

        /// <summary>
        /// Same plural and singular split as the defined-set pair: this returns ports, while
        /// PortActiveCSetsGet returns the sets of one port.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        List<uint> PortsActiveCSetsGet();

        /// <summary>
        /// Keyed by PortDirection, a different type from the CSetDirection used by the set-level
        /// direction calls.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        ProfileData GetProfileData(uint port, PortDirection direction);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void PortReset(uint port);

        /// <summary>
        /// PortDirectionGet reads back with the same PortDirection type.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void PortDirectionSet(uint port, PortDirection direction);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        PortDirection PortDirectionGet(uint port);

        /// <summary>
        /// Defined and active sets come back through separate calls, so a caller comparing them
        /// makes two round trips.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        List<CorrectionSet> PortDefinedCSetsGet(uint port);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        List<CorrectionSet> PortActiveCSetsGet(uint port);

        /// <summary>
        /// Port-wide counterparts of CSetEnable and CSetDisable that take only the port and no
        /// CorrectionSet.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void PortEnableAllCSets(uint port);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void PortDisableAllCSets(uint port);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void CSetReset(uint port, CorrectionSet cset);

        /// <summary>
        /// Takes CSetDirection, not PortDirection. The contract keeps port direction and set
        /// direction as separate types and separate calls.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void CSetDirectionSet(uint port, CorrectionSet cset, CSetDirection direction);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        CSetDirection CSetDirectionGet(uint port, CorrectionSet cset);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void CSetEnable(uint port, CorrectionSet cset);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void CSetDisable(uint port, CorrectionSet cset);

        /// <summary>
        /// Sends the whole List&lt;CorrectionData&gt; in one message. A null list goes over as nil
        /// and an empty one as an empty array, and handling either is left to the service.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void CSetCorrectionDataSet(uint port, CorrectionSet cset, List<CorrectionData> corrData);

        /// <summary>
        /// Returns the full data list for one set of one port in a single reply.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        List<CorrectionData> CSetCorrectionDataGet(uint port, CorrectionSet cset);

        /// <summary>
        /// Takes no port or set. The subscription covers whatever the service reports through the
        /// callback on the caller's duplex channel.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SubscribesToCorrectionSetChange();

        /// <summary>
        /// Counterpart of SubscribesToCorrectionSetChange. It is request-reply, so a declared fault
        /// raised while unsubscribing reaches the caller.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void UnsubscribesToCorrectionSetChange();
    }
}
