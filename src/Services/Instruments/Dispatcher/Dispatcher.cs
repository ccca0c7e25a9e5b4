/*
 * Forwards instrument events to subscribers of IPlatformServiceEvents, with one small dispatcher
 * class per instrument type, each built on WcfEventDispatcher. Every Dispatch method writes a
 * debug line through TaskDispatcher.Logger and then hands privateDispatch a lambda that calls the
 * matching callback, leaving delivery to the base class.
 */
using Keysight.InstrumentServices.Common;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;

namespace Keysight.Uxm.Platform.Services.Instruments.Dispatcher
{
    #region Event dispatcher per instrument type

    public class TtgEventDispatcher : WcfEventDispatcher<IPlatformServiceEvents>
    {
        public void DispatchOnTriggerGenerated(int connectorId)
        {
            TaskDispatcher.Logger.Debug(string.Format("DispatchOnTriggerGenerated {0}", connectorId));
            // The cast accepts any integer, so a number with no named TrigConnector member still
            // reaches subscribers as that value.
            privateDispatch(x => x.OnTriggerGenerated((TrigConnector)connectorId));
        }
    }

    public class GngEventDispatcher : WcfEventDispatcher<IPlatformServiceEvents>
    {
        public void DispatchOnGngPowerChange(ChannelId channel)
        {
            TaskDispatcher.Logger.Debug(string.Format("DispatchOnGngPowerChange {0}", channel));
            // GngOnPowerChange takes the channel as its underlying int, while the Cw callback
            // receives the ChannelId itself.
            privateDispatch(x => x.GngOnPowerChange((int)channel));
        }
    }

    public class TsEventDispatcher : WcfEventDispatcher<IPlatformServiceEvents>
    {
        public void DispatchOnTsPowerChange(OutputCellId connectorId)
        {
            TaskDispatcher.Logger.Debug(string.Format("DispatchOnTsPowerChange {0}", connectorId));
            privateDispatch(x => x.TSOnPowerChange(connectorId));
        }
    }

    public class CwEventDispatcher : WcfEventDispatcher<IPlatformServiceEvents>
    {
        public void DispatchOnCwPowerChange(ChannelId channel)
        {
            TaskDispatcher.Logger.Debug(string.Format("DispatchOnCwPowerChange {0}", channel));
            privateDispatch(x => x.CwOnPowerChange(channel));
        }
    }
    #endregion
}
