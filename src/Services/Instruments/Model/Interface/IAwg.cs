/*
 * Declares the AWG operations a client calls over a duplex WCF channel, because the contract names
 * IPlatformServiceEvents as its callback. Most operations work on one ChannelId or a collection of
 * them. Mapping, signal configuration, loaded signals, triggers and power range are each set and
 * read per channel, and GetAvailableChannels returns channel ids. The power-adjusted subscription
 * pair is the part that ties into the callback. Every operation declares the same four fault
 * contracts.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Faults;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface
{
    /// <summary>
    /// WCF contract served by Awg; one operation per public method it writes for this service.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IPlatformServiceEvents))]
    public interface IAwg
    {
        /// <summary>
        /// Pairs with GetMapping, which takes only the channel and answers with a ConnectorId.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SetMapping(ChannelId channel, ConnectorId connectorId);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        ConnectorId GetMapping(ChannelId channel);

        /// <summary>
        /// SwitchOn and SwitchOff take a collection, so several channels change in one call, while
        /// GetState reads one channel at a time.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SwitchOn(IEnumerable<ChannelId> channels);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SwitchOff(IEnumerable<ChannelId> channels);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        bool GetState(ChannelId channel);

        /// <summary>
        /// Signals go in as a collection, but GetAwgSignalConfiguration returns one AwgSignal for
        /// one channel.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void ConfigureAwgSignals(IEnumerable<AwgSignal> awgSignals);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        AwgSignal GetAwgSignalConfiguration(ChannelId channel);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        PowerRange GetPowerRange(ChannelId channel);

        /// <summary>
        /// UnloadSignal takes only a ChannelId, not the SignalToLoad passed here.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void LoadSignal(SignalToLoad signal);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void UnloadSignal(ChannelId channel);

        /// <summary>
        /// Triggers are set as a collection, but GetAwgTriggers returns a single AwgTrigger for one
        /// channel.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SetAwgTriggers(IEnumerable<AwgTrigger> awgTriggers);

        /// <summary>
        /// Both periods are unsigned, so negative values cannot be expressed; the packet period
        /// comes before the sample period.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SetTechnologyPacketSamplePeriod(ChannelId channel, uint packetPeriod, uint samplePeriod);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        AwgTrigger GetAwgTriggers(ChannelId channel);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void Reset();

        /// <summary>
        /// A separate name is needed because a WCF contract cannot expose two operations both named
        /// Reset without renaming one. Reset takes no unit, while this one takes a unit id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void ResetUnitId(int UnitId);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        IEnumerable<ChannelId> GetAvailableChannels();

        /// <summary>
        /// Events arrive through the IPlatformServiceEvents callback, so the client must open the
        /// duplex channel with a callback object before calling.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SubscribesToPowerAdjustedChange();

        /// <summary>
        /// Counterpart of SubscribesToPowerAdjustedChange. Both names, spelled exactly as they are,
        /// are the operation names clients bind to.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void UnsubscribesToPowerAdjustedChange();
    }
}
