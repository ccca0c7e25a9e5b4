/*
 * Provides the internal-compensation service by reusing BaseCompensation. It passes the base a
 * persistent data folder read from the "InternalCompensation" app setting. It also relays
 * correction-set changes to clients that have subscribed over their WCF callback channel.
 * Subscribe and unsubscribe read the callback channel from the current operation context, so they
 * only work inside a service call from a duplex client.
 */
using Keysight.InstrumentServices.Common;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments;
using Keysight.Uxm.Platform.Services.Instruments.Dispatcher;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using System.ServiceModel;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Implementation
{
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true, ConcurrencyMode = ConcurrencyMode.Reentrant,
        IgnoreExtensionDataObject = true)]
    // -----------------------------------------------------------------------
    /// <summary>
    /// Internal Compensation implementation
    /// </summary>
    public class InternalCompensation : BaseCompensation, IInternalCompensation
    {
        private readonly ExternalCompEventDispatcher _extEventDispatcher;

        #region constructors

       

        /// <summary>
        /// The static folder field declared below is initialised before any instance constructor
        /// runs, so it already holds the setting when it is passed to the base.
        /// </summary>
        public InternalCompensation()
            : base(_persistentDataFolder)
        {            
            // Each instance gets its own dispatcher, so with per-session instancing subscribers
            // are tracked per session.
            _extEventDispatcher = new ExternalCompEventDispatcher();
        }

        #endregion

        public override void SubscribesToCorrectionSetChange()
        {
            var connection = OperationContext.Current.GetCallbackChannel<IPlatformServiceEvents>();
            _extEventDispatcher.SubscribeClient(connection);
        }

        public override void UnsubscribesToCorrectionSetChange()
        {
            var connection = OperationContext.Current.GetCallbackChannel<IPlatformServiceEvents>();
            _extEventDispatcher.UnsubscribeClient(connection);
        }

        /// <summary>
        /// This override receives the base's correction-set change and forwards the port and
        /// direction to every subscribed client.
        /// </summary>
        protected override void CorrectionSetChanged(uint port, Interfaces.PathCorrectionData.CSetDirection direction)
        {
            _extEventDispatcher.DispatchOnCorrectionSetChange(port, direction);
        }

        #region private fields

        private static string _persistentDataFolder = AppSettings.GetString("InternalCompensation");
        #endregion
    }
}
