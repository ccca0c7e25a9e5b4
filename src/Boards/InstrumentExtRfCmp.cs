/*
 * Controls compensation for external instruments on the equalizer: fixed commands delete, enable
 * or disable the stored responses, and one method uploads a frequency response for a connector and
 * direction. LoadExtCompensationResponse turns the connector and direction into a port name
 * through CompensationConnector before building its single command.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Keysight.HiSlip.Client.Instruments;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Boards.Interfaces;

namespace Keysight.Uxm.Platform.Boards
{
    [Obfuscation(Exclude = true)]
    public class InstrumentExtRfCmp : InstrumentBase, IInstrumentExtRfCmp
    {
        public InstrumentExtRfCmp(ISynchronizedInstrument instrument) : base(instrument) { }

        public void DeleteExtCompensationResponses()
        {
            Instrument.Command("EQualizer:EXTInstr:DELete");
        }


        public void DisableExtCompensation()
        {
            Instrument.Command("EQualizer:EXTInstr:DISAble");
        }

        public void EnableExtCompensation()
        {
            Instrument.Command("EQualizer:EXTInstr:ENABle");
        }

        /// <summary>
        /// Keys and values are sent as two parenthesized lists in the dictionary's enumeration
        /// order, which Keys and Values share, so each level stays paired with its frequency.
        /// Example: TX1, centre 1.5e9, {100: 0.5, 200: -1} gives "... Update TX1, 1500000000,
        /// (100,200), (0.5,-1)".
        /// </summary>
        public void LoadExtCompensationResponse(ConnectorId connector, Direction direction, double centralfreq, Dictionary<int, double> response)
        {
            List<int> frequencies = response.Select(x => x.Key).ToList();
            string directionWithConnector = CompensationConnector(connector, direction);


            Instrument.Command($"EQualizer:EXTInstr:Update {directionWithConnector}, {centralfreq.ToString(CultureInfo.InvariantCulture)}, ({string.Join(",", frequencies)}), ({string.Join(",", response.Values.Select(v => v.ToString(CultureInfo.InvariantCulture)))})");
        }

        /// <summary>
        /// Tx and Rx map connectors 1 to 8 to TX1 through TX8 or RX1 through RX8. Any other
        /// connector breaks out of the switch to the final throw, and any other direction throws
        /// from default.
        /// </summary>
        private string CompensationConnector(ConnectorId connector, Direction direction)
        {
            switch (direction)
            {
                case Direction.Tx:
                    {
                        if (connector == ConnectorId.Connector1) { return "TX1"; }
                        else if (connector == ConnectorId.Connector2) { return "TX2"; }
                        else if (connector == ConnectorId.Connector3) { return "TX3"; }
                        else if (connector == ConnectorId.Connector4) { return "TX4"; }
                        else if (connector == ConnectorId.Connector5) { return "TX5"; }
                        else if (connector == ConnectorId.Connector6) { return "TX6"; }
                        else if (connector == ConnectorId.Connector7) { return "TX7"; }
                        else if (connector == ConnectorId.Connector8) { return "TX8"; }
                    }
                    break;
                case Direction.Rx:
                    {
                        if (connector == ConnectorId.Connector1) { return "RX1"; }
                        else if (connector == ConnectorId.Connector2) { return "RX2"; }
                        else if (connector == ConnectorId.Connector3) { return "RX3"; }
                        else if (connector == ConnectorId.Connector4) { return "RX4"; }
                        else if (connector == ConnectorId.Connector5) { return "RX5"; }
                        else if (connector == ConnectorId.Connector6) { return "RX6"; }
                        else if (connector == ConnectorId.Connector7) { return "RX7"; }
                        else if (connector == ConnectorId.Connector8) { return "RX8"; }
                    }
                    break;
                default:
                    throw new ArgumentException(string.Format(" Combination {0}:{1} not supported", connector, direction));
            }
            throw new ArgumentException(string.Format(" Combination {0}:{1} not supported", connector, direction));
        }
    }
}
