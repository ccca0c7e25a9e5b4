/*
 * Defines the WCF contract for trigger connectors. Callers push trigger configurations, switch
 * connectors on and off, read back their state and settings, and subscribe or unsubscribe to
 * trigger-generated notifications. Six operations address a target by one or more TrigConnector
 * values plus a unitId and a DCB value. Configure, Reset, the blanking call and the subscription
 * calls take neither, and ResetUnitId takes only a unit id. Because IPlatformServiceEvents is
 * named as the callback contract, clients need a duplex-capable binding. No operation sets
 * IsOneWay, so every call is request-reply and the caller waits for the reply or for one of the
 * same four declared faults.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Faults;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface
{
    /// <summary>
    /// WCF contract served by TTG; one operation per public method it writes for this service.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IPlatformServiceEvents))]
    public interface ITtg
    {
        /// <summary>
        /// Sends a whole batch of Trigger objects in one message. Unlike the per-connector
        /// operations below, it takes no separate unitId or DCB arguments.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void Configure(IEnumerable<Trigger> triggers);

        /// <summary>
        /// Reads back one Trigger, the type Configure accepts in bulk, for a single connector on a
        /// given unit and DCB.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        Trigger GetConfiguration(TrigConnector id, int unitId, int DCB);

        /// <summary>
        /// Takes no arguments at all. ResetUnitId below narrows a reset to a single unit id, with
        /// no connector or DCB.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void Reset();

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void ResetUnitId(int UnitId);

        /// <summary>
        /// Every connector in the sequence shares the one unitId and DCB passed alongside it.
        /// Connectors on different units or DCB values need separate calls.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SwitchOn(IEnumerable<TrigConnector> triggers, int unitId, int DCB);

        /// <summary>
        /// Mirrors SwitchOn exactly. The same single unitId and DCB apply to every connector
        /// listed.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SwitchOff(IEnumerable<TrigConnector> triggers, int unitId, int DCB);

        /// <summary>
        /// Reports one connector as a bool. Checking the set given to SwitchOn or SwitchOff takes
        /// one call per connector.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        bool GetState(TrigConnector id, int unitId, int DCB);

        /// <summary>
        /// Addresses the target by ConnectorId rather than TrigConnector, and passes no unit or
        /// DCB.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SetConnectorBlankingState(ConnectorId connector, bool state);

        /// <summary>
        /// Takes the two periods as separate ints, but GetTriggerTechnologies returns a single
        /// string. A caller comparing what it set must interpret that string rather than read two
        /// ints back.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SetTriggerTechnologies(TrigConnector id, int TechnologyPacketPeriod, int TechnologySamplePeriod, int unitId, int DCB);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        string GetTriggerTechnologies(TrigConnector id, int unitId, int DCB);

        /// <summary>
        /// Registers for trigger-generated notifications, which arrive over the duplex callback
        /// channel. UnsubscribesToTriggerGenerated is its counterpart.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SubscribesToTriggerGenerated();

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void UnsubscribesToTriggerGenerated();
    }
}
