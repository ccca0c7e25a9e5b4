/*
 * Builds the CTRL branch of a SCPI command tree and binds each node to a method of an
 * IControlSubsystem handler. AddCommands reuses or creates the CTRL root, then adds the MMW and
 * CIU sub-branches. Their numeric suffix elements are registered with the child nodes, so the
 * suffix values reach the handler methods as index arguments. Reset forwards to the handler.
 */
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI;
using Keysight.InstrumentServices.Common.ScpiService;
using System;
using System.Diagnostics;
using Keysight.Uxm.Platform.Logging;
using ModemTestMode = Keysight.Uxm.Platform.Services.Instruments.Model.Interface.ModemTestMode;
using RadioHeadMode = Keysight.Uxm.Platform.Services.Instruments.Model.Interface.RadioHeadMode;

namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    /// <summary>
    /// Control subsystem node.
    /// </summary>
    public class ControlTreeBuilder : IScpiTreeBuilder
    {
        /// <summary>
        /// A static logger with the source name "Control", shared by all instances.
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("Control");
        /// <summary>
        /// Every node registered below calls into this handler.
        /// </summary>
        public readonly IControlSubsystem handler;

        /// <summary>
        /// Contructor.
        /// </summary>
        public ControlTreeBuilder(IControlSubsystem h)
        {
            // A null handler throws ArgumentNullException, so AddCommands and Reset never need a
            // null check.
            handler = h ?? throw new ArgumentNullException(string.Format("{0} ctor arguments error", this));
        }

        /// <summary>
        /// Add command node to node tree.
        /// </summary>
        /// <param name="commands"></param>
        public void AddCommands(ScpiTree commands)
        {
            // **************************************************
            // Control node
            // **************************************************
            ScpiNode ctrl = commands.FindNode("CTRL");
            // A CTRL node that already exists in the tree is reused; a new one is added at the
            // root only when FindNode returns null.
            if (ctrl == null)
            {
                ctrl = commands.AddNodeToRoot("CTRL");
            }

            Logger.Debug("ControlTreeBuilder::AddCommands() Adding CTRL node");

            // **************************************************
            // Control/Rrh node
            // **************************************************
            var mmw = ctrl.AddChild("MMW");
            // Given 8, matching the eight mmWave indexes that ControlSubSystem maps.
            mmw.NumericSuffix = new NumericSuffixDataElement(8);
            // Each MMW child below is registered with this suffix element, matching handlers whose
            // first parameter is the MMW index.
            var mmwNum = mmw.NumericSuffix;
            ScpiBuilder.AddChild<int, RadioHeadMode>(mmw, "MODe", handler.ModeCmd, handler.ModeQuery, mmwNum);
            // Registered without a suffix because AvailableRRHsQuery takes no arguments.
            ScpiBuilder.AddChild(mmw, "NUMBer", null, handler.AvailableRRHsQuery);
            ScpiBuilder.AddChild<int, string>(mmw, "STATus", null, handler.MessageStatusQuery, mmwNum);

            // **************************************************
            // Control/RRH Modem nodes
            // **************************************************
            ScpiNode modem = mmw.AddChild("MODEM");
            // The returned RSSI node becomes the parent of INSTant, giving MMW:MODEM:RSSI:INSTant.
            ScpiNode rssi = ScpiBuilder.AddChild<int, string>(modem, "RSSI", null, handler.ModemRssiQuery, mmwNum);
            ScpiBuilder.AddChild<int, string>(rssi, "INSTant", null, handler.ModemCiuInstantRssiQuery, mmwNum);
            // Command-only: the null query slot means TESTmode has no query form.
            ScpiBuilder.AddChild<int, ModemTestMode>(modem, "TESTmode", handler.ModemTestModeCmd, null, mmwNum);

            // **************************************************
            // Control/RRH TTG nodes
            // **************************************************
            ScpiNode ttg = mmw.AddChild("TTG");
            // THReshold and ALIGn are command-only; ALIGn carries just the suffix and no value.
            ScpiBuilder.AddChild<int, int>(ttg, "THReshold", handler.TriggerThrsholdCmd, null, mmwNum);
            ScpiBuilder.AddChild<int>(ttg, "ALIGn", handler.TriggerThrsholdAlignmentCmd, null, mmwNum);

            // **************************************************
            // Control/RRH Temperature nodes
            // **************************************************
            ScpiNode temp = mmw.AddChild("TEMPerature");
            // One node serves both the command and the query for temperature compensation.
            ScpiBuilder.AddChild<int, int>(temp, "COMPensation", handler.TempCompensationStateCmd, handler.TempCompensationStateQuery, mmwNum);

            // **************************************************
            // Control/RRH Flatness nodes
            // **************************************************
            ScpiNode flatness = ScpiBuilder.AddChild<int, int>(mmw, "FLATness", handler.HeadFlatnessCompensationCmd, handler.HeadFlatnessCompensationQuery, mmwNum);
            // ALL hangs under the FLATness node returned above; its handler applies the state to
            // every available mmWave connector.
            ScpiBuilder.AddChild<int, int>(flatness, "ALL", handler.HeadFlatnessCompensationAllCmd, null, mmwNum);

            // **************************************************
            // Control/Rrh Firmware nodes
            // **************************************************
            var firmware = ScpiBuilder.AddChild<int, string>(mmw, "FIRMware", handler.HeadUpdateFirmwareCmd, handler.HeadUpdateFirmwareQuery, mmwNum);
            // Command-only; the handler sends a single firmware update for every available mmWave
            // connector.
            ScpiBuilder.AddChild<int, string>(firmware, "ALL", handler.HeadUpdateFirmwareAllCmd, null, mmwNum);

            // **************************************************
            // Control/Ciu
            // **************************************************
            ScpiNode ciu = ctrl.AddChild("CIU");
            // Given 1, the same single CIU index that IndexToCiuChannelCard accepts.
            ciu.NumericSuffix = new NumericSuffixDataElement(1);
            var ciuNum = ciu.NumericSuffix;
            // Like the MMW count, registered without a suffix.
            ScpiBuilder.AddChild(ciu, "NUMBer", null, handler.AvailableCIUsQuery);

            // **************************************************
            // Control/Ciu Card
            // **************************************************
            ScpiNode channelcard = ciu.AddChild("CHCard");
            // Given 4, although the handler's mapping accepts only cards 1 and 2.
            channelcard.NumericSuffix = new NumericSuffixDataElement(4);
            var ciuChannelNum = channelcard.NumericSuffix;
            // Both suffix elements are passed, so the handlers receive the CIU index first and the
            // channel card index second.
            ScpiBuilder.AddChild_Query2Args<int, int, int>(channelcard, "CALibration", handler.CiuCalibrationStateCmd, handler.CiuCalibrationStateQuery, ciuNum, ciuChannelNum);
        }

        /// <summary>
        /// Reset node.
        /// </summary>
        public void Reset()
        {
            // Reset delegates entirely to the handler.
            handler.Reset();
        }
    }
}
