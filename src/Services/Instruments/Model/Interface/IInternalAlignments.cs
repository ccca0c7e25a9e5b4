/*
 * Declares port-level alignment queries, settings and measurements, addressed by a uint port and,
 * in most calls, a frequency and a Direction. It names no callback contract, so results come back
 * only as return values and no duplex binding is needed. All values cross the wire as plain
 * doubles, ints or strings, with no units fixed by the contract.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Faults;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface
{
    /// <summary>
    /// WCF contract served by InternalAlignments; one operation per public method it writes for this service.
    /// </summary>
    [ServiceContract]
    public interface IInternalAlignments
    {
        /// <summary>
        /// Also takes papr, which GetDetectorTargetLevel does not; otherwise the two share the
        /// port, frequency and direction arguments.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        double GetDownlinkTargetInputPower(uint port, double frequency, double papr, Direction direction);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        double GetDetectorTargetLevel(uint port, double frequency, Direction direction);

        /// <summary>
        /// Returns nothing, but as a request-reply call the client still waits until the service
        /// finishes or raises a declared fault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SetLoopbackInternalPath(uint port, bool status);

        /// <summary>
        /// Same arguments as GetDetectorTargetLevel. The contract does not relate the measured
        /// level to the target level.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        double MeasureDetectorLevel(uint port, double frequency, Direction direction);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        double GetInternalLoopbackPathGain(uint port, double frequency);

        /// <summary>
        /// The eip value comes from the caller; this operation does not read it through any other
        /// call in this contract.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        double MeasureLoopbackReceiverPower(uint port, double frequency, double eip);

        /// <summary>
        /// The downlink and uplink gain queries take the same port and frequency and differ only by
        /// operation name.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        double GetInternalDownlinkGain(uint port, double frequency);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        double GetInternalUplinkGain(uint port, double frequency);

        /// <summary>
        /// Returns an int to the caller; the contract does not say what the value means.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        int SetInternalRrhTriggerDacThreslhold(uint port);

        /// <summary>
        /// The default direction is filled in by the C# compiler at the call site. A client built
        /// on this interface that omits the argument sends DownlinkEdge, while generated proxies do
        /// not carry the default at all.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        string MeasureLo(uint port, Direction direction = Direction.DownlinkEdge);
    }
}
