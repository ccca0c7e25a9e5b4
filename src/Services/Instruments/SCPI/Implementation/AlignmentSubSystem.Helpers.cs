namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using Model.Interface;

    /// <summary>
    /// The connector-level helpers the LF, IF and MMW handlers of AlignmentSubSystem share.
    /// </summary>
    public partial class AlignmentSubSystem
    {
        /// <summary>
        /// Loopback path state set through LOOPback:STATe, per connector (the alignment service
        /// sets the path but offers no query of it). Reset leaves it as it is.
        /// </summary>
        private readonly ConcurrentDictionary<ConnectorId, bool> loopbackStates = new ConcurrentDictionary<ConnectorId, bool>();

        private void LoopbackStateCmd(ConnectorId connector, bool state)
        {
            SvcAlignment.SetLoopbackInternalPath((uint)connector, state);
            loopbackStates[connector] = state;
        }

        private bool LoopbackStateQuery(ConnectorId connector)
        {
            return loopbackStates.TryGetValue(connector, out var state) && state;
        }

        private double LoopbackPowerQuery(ConnectorId connector, double freq, double eip)
        {
            return SvcAlignment.MeasureLoopbackReceiverPower((uint)connector, freq, eip);
        }

        private double LoopbackGainQuery(ConnectorId connector, double freq)
        {
            return SvcAlignment.GetInternalLoopbackPathGain((uint)connector, freq);
        }

        /// <summary>
        /// Internal uplink (Input, Uplink) or downlink (Output, Downlink) gain of the connector,
        /// at the centre of the connector's frequency range.
        /// </summary>
        private double LinkGainQuery(ConnectorId connector, PortDirection link)
        {
            var port = SvcConfiguration.GetAvailableConnectors().FirstOrDefault(c => c.Id == connector)
                ?? throw new ArgumentException($"Connector {connector} is not available");
            var frequency = (port.FrequencyRange.From + port.FrequencyRange.To) / 2;
            switch (link)
            {
                case PortDirection.Uplink:
                    return SvcAlignment.GetInternalUplinkGain((uint)connector, frequency);
                case PortDirection.Downlink:
                    return SvcAlignment.GetInternalDownlinkGain((uint)connector, frequency);
                default:
                    throw new ArgumentException($"Link {link} is not UPLink or DOWNlink");
            }
        }

        private double AlignmentPowerQuery(ConnectorId connector, Direction direction, double freq, double papr)
        {
            return SvcAlignment.GetDownlinkTargetInputPower((uint)connector, freq, papr, direction);
        }

        private double AlignmentLevelQuery(ConnectorId connector, Direction direction, double freq)
        {
            return SvcAlignment.GetDetectorTargetLevel((uint)connector, freq, direction);
        }

        private double AlignmentMeasureQuery(ConnectorId connector, Direction direction, double freq)
        {
            return SvcAlignment.MeasureDetectorLevel((uint)connector, freq, direction);
        }
    }
}
