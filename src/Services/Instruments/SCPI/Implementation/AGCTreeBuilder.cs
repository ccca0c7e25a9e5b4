/*
 * Registers the AGC SCPI commands (AGC:SYSTem, AGC:CELL<n> and AGC:CONNector, each with its EIP
 * range) plus SYSTem:AGC:RESet, and routes each one to the matching IAGCSubsystem handler method.
 * AddCommands must run before the tree can dispatch any of them; Reset only forwards to the
 * handler.
 */
using System;
using System.Diagnostics;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.InstrumentServices.Common.ScpiService;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI;

namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    public class AGCTreeBuilder : IScpiTreeBuilder
    {
        protected static TraceSource Logger = TraceManager.Create("AGC");
        public readonly IAGCSubsystem handler;

        public AGCTreeBuilder(IAGCSubsystem h)
        {
            handler = h ?? throw new ArgumentNullException($"{this} ctor arguments error");
        }

        public void AddCommands(ScpiTree commands)
        {
            // Reuses an AGC root node that another builder may already have added, instead of
            // adding a duplicate; the SYSTem root below is found or added the same way.
            var agcNode = commands.FindNode("AGC") ?? commands.AddNodeToRoot("AGC");
            Logger.Debug("AGCTreeBuilder::AddCommands() Adding AGC node");

            // Units are 0-based model indexes, so they are parameters rather than suffixes.
            var systemNode = agcNode.AddChild("SYSTem");
            systemNode.AddChild<int>("ACTivate", handler.ActivateSystemCmd, null);
            systemNode.AddChild<int>("DEACtivate", handler.DeactivateSystemCmd, null);
            // Three-parameter nodes go through the static ScpiBuilder helper rather than AddChild
            // on the node.
            ScpiBuilder.AddChild<int, double, double>(systemNode, "EIP", handler.SystemEipRangeCmd, null);

            // The CELL suffix is the uplink cell id (1-16, 101-116).
            var cellNode = agcNode.AddChild("CELL");
            // The suffix bound 116 matches the highest uplink cell id, Cell116; a suffix inside
            // that bound that is not a defined cell, such as 17, reaches the handler and is
            // rejected by AGCSubSystem.CellIndex.
            cellNode.NumericSuffix = new NumericSuffixDataElement(116);
            var cellId = cellNode.NumericSuffix;
            cellNode.AddChild<int>("ENABle", handler.CellEnableCmd, null, cellId);
            cellNode.AddChild<int>("DISable", handler.CellDisableCmd, null, cellId);
            // STATe is query-only: the command delegate is null, and the query returns the cell's
            // bool state.
            cellNode.AddChild<int, bool>("STATe", null, handler.CellStateQuery, cellId);
            ScpiBuilder.AddChild<int, double, double>(cellNode, "EIP", handler.CellEipRangeCmd, null, cellId);

            var connectorNode = agcNode.AddChild("CONNector");
            connectorNode.AddChild<int>("ENABle", handler.ConnectorEnableCmd, null);
            connectorNode.AddChild<int>("DISable", handler.ConnectorDisableCmd, null);
            ScpiBuilder.AddChild<int, double, double>(connectorNode, "EIP", handler.ConnectorEipRangeCmd, null);

            var systemRoot = commands.FindNode("SYSTem") ?? commands.AddNodeToRoot("SYSTem");
            Logger.Debug("AGCTreeBuilder::AddCommands() Adding SYSTem node");
            systemRoot.AddChild("AGC").AddChild<int>("RESet", handler.Reset, null);
        }

        /// <summary>
        /// This delegates to the handler, clearing the AGC of every unit.
        /// </summary>
        public void Reset()
        {
            handler.Reset();
        }
    }
}
