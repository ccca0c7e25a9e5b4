using System;
using System.Diagnostics;
using System.ServiceModel;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.Model.Sync;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Implementation
{
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true, ConcurrencyMode = ConcurrencyMode.Reentrant,
        IgnoreExtensionDataObject = true)]
    public class Sync : ISync
    {
        #region Attributes

        /// <summary>
        /// Trace
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("Sync");

        /// <summary>
        /// It contains the Sync Model
        /// </summary>
        private readonly SyncModel Model;

        #endregion

        #region constructors

        public Sync(SyncModel model)
        {
            Model = model ?? throw new ArgumentNullException("model");
        }

        #endregion

        #region ISync members
    
        public double GetSystemTime(int UnitId)
        {
            try
            {
                // Client unit ids are the model's keys, from 0.
                return Model[UnitId].GetSystemTime();
            }
            catch (IndexOutOfRangeException e)
            {
                // An out-of-range unit becomes an ArgumentException that names the unit id as the
                // client passed it.
                throw new ArgumentException(string.Format("Unit {0} is not available in the system", UnitId), e);
            }
        }

        #endregion ISync members
    }
}
