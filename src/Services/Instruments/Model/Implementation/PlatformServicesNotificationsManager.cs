/*
 * Runs as one shared WCF instance that may serve calls concurrently. It adds or removes the
 * calling client's IPlatformServiceEvents callback channel in the registry of its
 * WcfEventDispatcher base.
 */
using System.ServiceModel;
using Keysight.InstrumentServices.Common;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Implementation
{
    /// <summary>
    /// The notifications service: keeps the clients that subscribe to IPlatformServiceEvents
    /// through it.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class PlatformServicesNotificationsManager : WcfEventDispatcher<IPlatformServiceEvents>, IPlatformServicesNotificationsManager
    {
        public void Subscribe()
        {
            // OperationContext.Current exists only during a WCF call, so this works only when
            // invoked as a service operation.
            SubscribeClient(OperationContext.Current.GetCallbackChannel<IPlatformServiceEvents>());
        }

        public void Unsubscribe()
        {
            UnsubscribeClient(OperationContext.Current.GetCallbackChannel<IPlatformServiceEvents>());
        }
    }
}
