/*
 * Exposes external path compensation as a per-session service that inherits its correction
 * handling from BaseCompensation. It stores data in the folder named by the ExternalCompensation
 * app setting and relays correction-set changes to subscribed clients through an event dispatcher.
 */
using Keysight.InstrumentServices.Abstractions;
using Keysight.Uxm.Platform.Messages.Instruments.ExternalCompensation;
using Keysight.Uxm.Platform.Messages.Instruments.Tests;
using Keysight.Uxm.Platform.Services.Instruments.Dispatcher;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using System.ServiceModel;
using static Keysight.InstrumentServices.Common.AppSettings;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Implementation
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true,
        InstanceContextMode = InstanceContextMode.PerSession,
        ConcurrencyMode = ConcurrencyMode.Reentrant,
        IgnoreExtensionDataObject = true)]
    public class ExternalCompensation : BaseCompensation, IExternalCompensation
    {
        /// <summary>
        /// Static, so the setting is read once per process, before the first instance passes it to
        /// the base constructor.
        /// </summary>
        private static string _persistentDataFolder = GetString("ExternalCompensation");
        private readonly ExternalCompEventDispatcher _extEventDispatcher;

        public ExternalCompensation() : base(_persistentDataFolder)
        {
            _extEventDispatcher = new ExternalCompEventDispatcher();
        }
        public override void SubscribesToCorrectionSetChange()
        {
            // Must run inside a duplex service operation, since the client is identified by the
            // callback channel of the current OperationContext; unsubscribing looks it up the same
            // way.
            var callback = OperationContext.Current.GetCallbackChannel<IPlatformServiceEvents>();
            _extEventDispatcher.SubscribeClient(callback);
        }

        public override void UnsubscribesToCorrectionSetChange()
        {
            var callback = OperationContext.Current.GetCallbackChannel<IPlatformServiceEvents>();
            _extEventDispatcher.UnsubscribeClient(callback);
        }

        /// <summary>
        /// Override of the base hook; forwards port and direction to the clients subscribed on this
        /// session's dispatcher.
        /// </summary>
        protected override void CorrectionSetChanged(uint port, Interfaces.PathCorrectionData.CSetDirection direction)
        {
            _extEventDispatcher.DispatchOnCorrectionSetChange(port, direction);
        }
    }
}
