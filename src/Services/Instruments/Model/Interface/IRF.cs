/*
 * Operates on one ConnectorId at a time: spectral flatness, spectrum inversion, disabling and
 * restoring signals, and connector state, plus a reset and a subscribe pair. The
 * IPlatformServiceEvents callback makes it a duplex contract. Several operations come in pairs
 * (Enable/Disable, Apply/Deactivate, Disable/Restore, Subscribe/Unsubscribe) that the contract
 * does not tie together. Whether one call must precede its partner is decided only by the service.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Faults;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface
{
    /// <summary>
    /// WCF contract served by RF; one operation per public method it writes for this service.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IPlatformServiceEvents))]
    public interface IRF
    {
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void Reset();

        /// <summary>
        /// Returns one double per connector, with no Direction argument, unlike the flatness and
        /// signal calls.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        double GetConnectorEIP(ConnectorId connector);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void DisableSpectralFlatness(ConnectorId connector);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void EnableSpectralFlatness(ConnectorId connector);

        /// <summary>
        /// Takes a centre frequency, bandwidth, step and Direction. GetSpectralFlatness takes the
        /// same four values and returns data instead of applying it.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void ApplySpectralFlatness(ConnectorId connector, double frequency, double bw, double step, Direction direction);

        /// <summary>
        /// Spectrum inversion has no direction argument, unlike the flatness and signal calls.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void ApplySpectrumInversion(ConnectorId connector);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void DeactivateSpectrumInversion(ConnectorId connector);

        /// <summary>
        /// The Dictionary&lt;int, double&gt; crosses the wire as a list of key/value pairs. The
        /// contract does not say what the int keys index.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        Dictionary<int, double> GetSpectralFlatness(ConnectorId connector, double centralFreq, double bandwidth, double FreqStep, Direction direction);

        /// <summary>
        /// Disabling and restoring are both per connector and direction; RestoreSignals takes
        /// exactly the same arguments.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void DisableSignals(ConnectorId connector, Direction direction);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void RestoreSignals(ConnectorId connector, Direction direction);

        /// <summary>
        /// State is queried per connector and Direction, so one connector can answer differently
        /// for each direction.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        bool IsConnectorEnabled(ConnectorId connector, Direction direction);

        /// <summary>
        /// Takes no connector; the subscription is bound to the caller's duplex channel rather than
        /// to one connector.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SubscribesToConnectorStateChange();

        /// <summary>
        /// WCF uses the method name as the operation name, so clients must call
        /// UnsubscribeToConnectorStateChange with exactly this spelling.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void UnsubscribeToConnectorStateChange();
    }
}
