/*
 * Declares the calls a client makes on the Gng service. The IPlatformServiceEvents callback
 * contract lets the service call back on the same channel, so hosting it needs a duplex-capable
 * binding. The per-channel getters each take one ChannelId. The switching calls take a batch of
 * channels, and the source setter takes a batch of GngSource values. Every operation lists the
 * same four typed faults, so callers can catch FaultException<PlatformSvcFault> and its three
 * siblings. A new fault type must be added to each operation's attribute list separately.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Faults;
using System.Numerics;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface
{
    /// <summary>
    /// WCF contract served by GNG; one operation per public method it writes for this service.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IPlatformServiceEvents))]
    public interface IGng
    {
        /// <summary>
        /// Takes nothing and returns nothing, but it is request-reply rather than one-way. The
        /// caller therefore waits for the service, and a declared fault raised during the reset
        /// reaches it.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void Reset();

        /// <summary>
        /// Binds one ChannelId to one ConnectorId; GetMapping is the read call with the same key
        /// type.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SetMapping(ChannelId channel, ConnectorId connectorId);

        /// <summary>
        /// Declared as IEnumerable, but WCF sends the sequence as an array. A lazy sequence from
        /// the service is therefore enumerated while the reply is serialized.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        IEnumerable<ChannelId> GetAvailableChannels();

        /// <summary>
        /// Sends a whole batch of channels in one round trip. An empty sequence is still a valid
        /// message, and what it does is up to the service.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SwitchOn(IEnumerable<ChannelId> channels);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SwitchOff(IEnumerable<ChannelId> channels);

        /// <summary>
        /// One bool per channel, so checking several channels costs one round trip each.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        bool GetState(ChannelId channel);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        ConnectorId GetMapping(ChannelId channel);

        /// <summary>
        /// The matrix is a jagged array, so the contract itself allows rows of different lengths or
        /// null rows. Any shape check happens only in the service.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SetCovarianceMatrix(ChannelId chan, Complex[][] covarianceMatrix);

        /// <summary>
        /// Returns the same jagged Complex layout that SetCovarianceMatrix accepts.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        Complex[][] GetCovarianceMatrix(ChannelId chan);

        /// <summary>
        /// Sets several sources in one message, while Source_GetConfiguration reads back one
        /// GngSource per ChannelId.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void Source_SetConfiguration(IEnumerable<GngSource> gngSource);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        GngSource Source_GetConfiguration(ChannelId channel);

        /// <summary>
        /// The three range queries each take one ChannelId and return their own result type:
        /// BandwidthRange, PsdRange or FrequencyRange.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        BandwidthRange GetBandwidthRange(ChannelId channel);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        PsdRange GetPsdRange(ChannelId channel);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        FrequencyRange GetFrequencyRange(ChannelId channel);

        /// <summary>
        /// Takes no arguments. Subscribing is tied to the caller's duplex channel rather than to a
        /// channel id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SubscribesToPowerAdjustedChange();

        /// <summary>
        /// Counterpart of SubscribesToPowerAdjustedChange. It is also request-reply, so a fault
        /// raised while unsubscribing reaches the caller.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void UnsubscribesToPowerAdjustedChange();
    }
}
