using Keysight.InstrumentServices.Common;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Domain = Keysight.InstrumentServices.Common.Domain;

namespace Keysight.Uxm.Platform.Services.Instruments.Dispatcher
{
    /// <summary>
    /// Keeps the clients of the external and internal compensation services that subscribed to
    /// correction-set changes.
    /// </summary>
    public class ExternalCompEventDispatcher : WcfEventDispatcher<IPlatformServiceEvents>
    {
    }

    public class AwgEventDispatcher : WcfEventDispatcher<IPlatformServiceEvents>
    {
        public void DispatchOnAwgPowerChange(ChannelId channel)
        {
            TaskDispatcher.Logger.Debug(string.Format("DispatchOnAwgPowerChange {0}", channel));
            privateDispatch(x => x.AwgOnPowerChange(channel));
        }
    }

    public class DaqEventDispatcher : WcfEventDispatcher<IPlatformServiceEvents>
    {
        public void DispatchOnCaptureReady(CaptureData data)
        {
            TaskDispatcher.Logger.Debug("DispatchOnCaptureReady");
            privateDispatch(x => x.OnCaptureReady(data));
        }
    }

    public class RfEventDispatcher : WcfEventDispatcher<IPlatformServiceEvents>
    {
        public void DispatchOnConnectorStateChange(Domain.ConnectorId connector, Domain.Direction direction)
        {
            TaskDispatcher.Logger.Debug(string.Format("DispatchOnConnectorStateChange {0} {1}", connector, direction));
            // Both enums share names and numbering, so the domain values map straight across.
            privateDispatch(x => x.OnConnectorStateChange((ConnectorId)connector, (Direction)direction));
        }
    }
}
