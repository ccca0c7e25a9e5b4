/*
 * Keys its per-channel calls by RxChannelId, not the ChannelId used by IGng. It covers connector
 * mapping, switching, measurement configuration, measurement, resets and channel discovery. It
 * names no callback contract, so measurement results arrive only as return values. Measuring can
 * use a batch Configure followed by per-channel Measure, or a single ConfigureAndMeasure that
 * carries its own MeasureProperties.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Faults;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface
{
    /// <summary>
    /// WCF contract served by PM; one operation per public method it writes for this service.
    /// </summary>
    [ServiceContract]
    public interface IPM
    {
        /// <summary>
        /// Binds one RxChannelId to one ConnectorId; GetMapping is the matching read.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SetMapping(RxChannelId channel, ConnectorId connectorId);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        ConnectorId GetMapping(RxChannelId channel);

        /// <summary>
        /// Batch switching in one round trip. SwitchOff takes the same shape, and GetState reads
        /// one channel at a time.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SwitchOn(IEnumerable<RxChannelId> channels);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SwitchOff(IEnumerable<RxChannelId> channels);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        bool GetState(RxChannelId channel);

        /// <summary>
        /// Accepts several MeasureProperties in one message. Unlike Measure and
        /// GetMeasureConfiguration, its signature carries no RxChannelId.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void Configure(IEnumerable<MeasureProperties> measures);

        /// <summary>
        /// Returns a bare double; the contract attaches no unit to the measured value.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        double Measure(RxChannelId channel);

        /// <summary>
        /// One round trip instead of a Configure plus Measure pair. It takes no RxChannelId
        /// parameter of its own.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        double ConfigureAndMeasure(MeasureProperties meas);

        /// <summary>
        /// Returns the MeasureProperties held for one channel, the same type Configure accepts.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        MeasureProperties GetMeasureConfiguration(RxChannelId channel);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void Reset();

        /// <summary>
        /// Takes an int UnitId with no range fixed by the contract; ITs declares the same Reset and
        /// ResetUnitId pair.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void ResetUnitId(int UnitId);

        /// <summary>
        /// Declared as IEnumerable but sent as an array, so the client always receives a
        /// materialized collection.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        IEnumerable<RxChannelId> GetAvailableChannels();
    }
}
