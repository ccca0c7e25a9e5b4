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
        /// <summary>
        /// A correction set of a port changed: the port is the connector's number (the signal
        /// pools read a connector's compensation from the port of its number), and the set's
        /// Input, Output or Both direction is the connector's In, Out or Both.
        /// </summary>
        public void DispatchOnCorrectionSetChange(uint port, PortDirection direction)
        {
            TaskDispatcher.Logger.Debug(string.Format("DispatchOnCorrectionSetChange {0} {1}", port, direction));
            // A port that is no connector number has no connector to report (nor a value the
            // callback could carry).
            if (!System.Enum.IsDefined(typeof(ConnectorId), (int)port))
            {
                return;
            }
            var connectorDirection = direction == PortDirection.Input ? Direction.In : direction == PortDirection.Output ? Direction.Out : Direction.Both;
            privateDispatch(x => x.OnConnectorStateChange((ConnectorId)port, connectorDirection));
        }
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
