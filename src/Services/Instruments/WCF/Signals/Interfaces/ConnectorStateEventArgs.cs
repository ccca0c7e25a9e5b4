/*
 * Event data naming the connector whose state changed and the direction, transmit or receive, it
 * concerns; SignalPool passes it on unchanged.
 */
namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Signals.Interfaces
{
    using System;

    using KeysightInstadriverDomain = Keysight.InstrumentServices.Common.Domain;

    public class ConnectorStateEventArgs : EventArgs
    {
        public ConnectorStateEventArgs(KeysightInstadriverDomain.ConnectorId connector, KeysightInstadriverDomain.Direction direction)
        {
            this.Connector = connector;
            this.Direction = direction;
        }

        public KeysightInstadriverDomain.ConnectorId Connector { get; }
        public KeysightInstadriverDomain.Direction Direction { get; }
    }
}
