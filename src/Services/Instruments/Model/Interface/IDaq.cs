/*
 * Declares a duplex WCF contract for capture on receive channels. It lets a client map an
 * RxChannelId to a connector, configure channels, links, triggers and technology periods, enable
 * or disable channels, start or abort captures, and fetch captured data. Several operations come
 * in single and batch forms, and others act on a whole unit by number. The contract enforces no
 * order among these calls. Its callback contract, IPlatformServiceEvents, pairs with the
 * argument-less capture-ready subscribe and unsubscribe operations.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Faults;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface
{
    /// <summary>
    /// WCF contract served by Daq; one operation per public method it writes for this service.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IPlatformServiceEvents))]
    public interface IDaq
    {
        /// <summary>
        /// Maps one receive channel to one connector. GetMapping reads the connector back, and
        /// ReconfigureMapping takes the same pair plus a new frequency.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SetMapping(RxChannelId channel, ConnectorId connector);

        /// <summary>
        /// newFreq is a double with no unit stated in the contract, so callers and the service must
        /// agree on it elsewhere.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void ReconfigureMapping(RxChannelId channel, ConnectorId connector, double newFreq);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        ConnectorId GetMapping(RxChannelId channel);

        /// <summary>
        /// Single form of ConfigureChannels. ChannelConfig carries its own channel identity, since
        /// no RxChannelId is passed beside it, and GetChannelConfiguration reads it back by id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void ConfigureChannel(ChannelConfig channelConfig);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void ConfigureChannels(IEnumerable<ChannelConfig> channelsConfig);

        /// <summary>
        /// ConfigureLink takes only a ChannelLink, while GetLinkConfiguration and DisableLink
        /// select the link by RxChannelId.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void ConfigureLink(ChannelLink link);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        ChannelLink GetLinkConfiguration(RxChannelId channel);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void DisableLink(RxChannelId channel);

        /// <summary>
        /// ChannelProperties is a different type from ChannelConfig. Enabling uses properties, and
        /// GetChannelProperties reads them back separately from GetChannelConfiguration.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void EnableChannel(ChannelProperties channelProperties);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void EnableChannels(IEnumerable<ChannelProperties> channelsProperties);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        ChannelProperties GetChannelProperties(RxChannelId channelId);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        ChannelConfig GetChannelConfiguration(RxChannelId channelId);

        /// <summary>
        /// This overload keeps the wire name DisableChannel, so it is the one older clients reach
        /// by that name.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void DisableChannel(IEnumerable<RxChannelId> channels);

        /// <summary>
        /// WCF does not allow two operations with the same name in one contract, so this
        /// single-channel overload is published as DisableChannel_1. Changing the Name alters the
        /// action clients must call.
        /// </summary>
        [OperationContract(Name = "DisableChannel_1")]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void DisableChannel(RxChannelId channel);

        /// <summary>
        /// timeout is an int with no unit stated. Initiate targets listed channels,
        /// InitiateFormatCapture targets one channel with a FormatTechnology, and InitiateAll
        /// targets a whole unit.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void Initiate(IEnumerable<RxChannelId> channels, int timeout);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void InitiateFormatCapture(RxChannelId channelId, FormatTechnology technology, int timeout);

        /// <summary>
        /// Arguments are ordered (UnitId, timeout), the opposite of
        /// ConfigureCaptureCompensationDelay, which puts the unit last. Mixing them up still
        /// compiles because both arguments are ints.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void InitiateAll(int UnitId, int timeout);

        /// <summary>
        /// Abort mirrors Initiate with a channel list, and AbortAll mirrors InitiateAll with a unit
        /// number, so each start form has a matching stop form.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void Abort(IEnumerable<RxChannelId> channels);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void AbortAll(int UnitId);

        /// <summary>
        /// Technology periods are set as a batch of TechnologyCounters and read back one
        /// RxChannelId at a time.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SetChannelTechnologyPeriod(IEnumerable<TechnologyCounters> techCounters);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        TechnologyCounters GetChannelTechnologyPeriod(RxChannelId channel);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        DaqTrigger GetTriggerConfig(RxChannelId channel);

        /// <summary>
        /// Batch form of ConfigureTrigger. Each DaqTrigger is sent without a separate channel
        /// argument, while GetTriggerConfig looks one up by RxChannelId.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void ConfigureTriggers(IEnumerable<DaqTrigger> triggers);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void ConfigureTrigger(DaqTrigger trigger);

        /// <summary>
        /// Returns a collection of CaptureData for the listed channels, while FetchDataChannel
        /// returns one. Large captures travel in one reply and are bound by the binding's message
        /// size limits.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        IEnumerable<CaptureData> FetchData(IEnumerable<RxChannelId> channels);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void Reset();

        /// <summary>
        /// The parameter is named UnitId here but unitId in the compensation-delay operations. Each
        /// spelling is the wire name for its own operation.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void ResetUnitId(int UnitId);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        IEnumerable<RxChannelId> GetAvailableChannels();

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        CaptureData FetchDataChannel(RxChannelId channel);

        /// <summary>
        /// delay is an int with no unit stated. The value is stored per unit, and
        /// GetCaptureCompensationDelay reads it back with the same unitId.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void ConfigureCaptureCompensationDelay(int delay, int unitId);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        int GetCaptureCompensationDelay(int unitId);

        /// <summary>
        /// Takes no arguments, so it applies to the calling session's callback channel.
        /// UnsubscribesToCaptureReady is its counterpart.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SubscribesToCaptureReady();

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void UnsubscribesToCaptureReady();
    }
}
