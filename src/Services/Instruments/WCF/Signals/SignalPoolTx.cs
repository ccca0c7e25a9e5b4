/*
 * Transmit-side signal pool that hands connector mappings to the ITxGenerator of each non-TS
 * signal and remembers the last central frequency configured on each connector.
 * EnsureRfConfiguration runs the base configuration, then runs it again when a signal targets a
 * CIU connector and its target frequency lies in a different band from that connector's last
 * frequency. It also runs it again when that connector has no recorded frequency yet.
 */
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.Model.RF;
using System.Collections.Generic;
using System.Linq;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
using Keysight.InstrumentServices.Abstractions;
using Connector = Keysight.InstrumentServices.Common.Domain.Connector;
using ConnectorId = Keysight.InstrumentServices.Common.Domain.ConnectorId;

namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Signals
{
    public class SignalPoolTx : SignalPoolBase
    {
        /// <summary>
        /// Written only by EnsureRfConfiguration after each run; a connector with no entry reads
        /// back as NaN through GetLastFrequency.
        /// </summary>
        private Dictionary<ConnectorId,double> lastFrequency;
        public SignalPoolTx(ISystemConfiguration configuration, RFModel rf, IRfManager rfManager, IExternalCompensation externalCompensation)
            : base(configuration, rf, rfManager, externalCompensation)
        {
            lastFrequency = new Dictionary<ConnectorId, double>();
        }

        /// <inheritdoc/>
        public override void SetUpMappingConnectors(Signal signal, ConnectorId connector, int maxChannels)
        {
            base.SetUpMappingConnectors(signal, connector, maxChannels);

            // If it is not a thermal signal
            if (!(signal is TsTxSignal))
            {
                ((GetGenerator(signal) as ITxGenerator)).SetMapping(signal);
            }
        }

        protected override bool EnsureRfConfiguration(Connector connector, double centralFreq, IEnumerable<Signal> signals)
        {
            // The second pass is ANDed in, so the result is true only if both passes return true.
            bool putCIU = base.EnsureRfConfiguration(connector, centralFreq, signals);

            // special cases
            if (signals.Any(s=> s.TargetConnector.IsCiu() && IsSpecialConfig(GetLastFrequency(connector.Id), s.TargetFrequency)))
            {
                // Special cases : we need to configure twice to reach proper configuration
                putCIU &= base.EnsureRfConfiguration(connector, centralFreq, signals);
            }

            // Stored after the check, so the next call compares against this central frequency,
            // while the check itself uses each signal's target frequency.
            lastFrequency[connector.Id] = centralFreq;
            return putCIU;
        }
        // Hardcode workaround - refer to case 06032568
        private static bool IsSpecialConfig(double v1, double v2)
        {
            // The bands are below 8e9, 8e9 to 8.8e9, 8.8e9 to 11.2e9, and 11.2e9 upward. The
            // result is true when v2 lies in a different band from v1, or when v1 is NaN. Example:
            // v1 7.5e9 and v2 9e9 give true through the third clause, while v1 9e9 and v2 10e9
            // give false because both are in the same band.
            return !double.IsNaN(v1) ? v2 < 8e9 && v1 >= 8e9 ||
                                 v2 >= 8e9 && v2 < 8.8e9 && (v1 < 8e9 || v1 >= 8.8e9) || 
                                 v2 >= 8.8e9 && v2 < 11.2e9 && (v1 < 8.8e9 || v1 >= 11.2e9)  ||
                                 v2 >= 11.2e9 && (v1 < 11.2e9) : true;
        }

        private double GetLastFrequency(ConnectorId connectorId)
        {
            double returnValue;
            if (!this.lastFrequency.TryGetValue(connectorId, out returnValue))
            {
                return double.NaN;
            }
            return returnValue;
        }
    }
}
