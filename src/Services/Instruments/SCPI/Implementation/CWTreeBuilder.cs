/*
 * Adds the CW subsystem's SCPI commands to a shared ScpiTree and binds each leaf to a method of
 * the ICWSubsystem given at construction. It builds three branches: OUTPut:CW<n>, SOURce:CW<n> and
 * SYSTem:CW. In the first two, the parsed suffix reaches each handler as its first int argument.
 * Existing root nodes are reused, so these branches sit beside other builders' branches under the
 * same roots.
 */
using System;
using System.Diagnostics;
using Keysight.Uxm.Platform.Logging;
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.InstrumentServices.Common.ScpiService;
using Keysight.Ccl.Api.UI.UIAdapters;
using UICommandPriority = Keysight.Ccl.Api.UI.CommandPriority;
using Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI;

namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    public class CWTreeBuilder : IScpiTreeBuilder
    {
        /// <summary>
        /// Static trace source named CW, shared by all instances and used only for debug messages.
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("CW");

        private readonly ICWSubsystem handler;

        public CWTreeBuilder(ICWSubsystem h)
        {
            // Rejecting null here keeps every delegate bound in AddCommands pointing at a real
            // handler.
            this.handler = h ?? throw new ArgumentNullException(string.Format("{0} ctor arguments error", this));
        }

        /// <summary>
        /// Each of the three branch methods finds or creates its own root node and builds its own
        /// subtree, so they do not rely on one another's results.
        /// </summary>
        public void AddCommands(ScpiTree commands)
        {
            this.AddOutputCommands(commands);
            this.AddSourceCommands(commands);
            this.AddSystemCommands(commands);
        }

        public void Reset()
        {
            this.handler.Reset();
        }

        private void AddOutputCommands(ScpiTree commands)
        {
            // Find before add lets this CW branch join an OUTPut root that another builder may
            // already have created.
            var out_port = commands.FindNode("OUTPut");
            if (out_port == null)
            {
                out_port = commands.AddNodeToRoot("OUTPut");
            }

            Logger.Debug("CWTreeBuilder::AddCommands() Adding OUTPut node");

            var cwIndex = out_port.AddChild("CW");
            // The suffix element is passed to every child below, so the n in CW<n> becomes the
            // cwIndex argument of each handler.
            cwIndex.NumericSuffix = new NumericSuffixDataElement(108);
            var cw_index_elem = cwIndex.NumericSuffix;

            cwIndex.AddChild<int, int>("MAPping", this.handler.MappingCmd, this.handler.MappingQuery, cw_index_elem);
            cwIndex.AddChild<int, bool>("STATe", this.handler.StateCmd, this.handler.StateQuery, cw_index_elem);
        }

        private void AddSourceCommands(ScpiTree commands)
        {
            var sourceNode = commands.FindNode("SOURce");
            if (sourceNode == null)
            {
                sourceNode = commands.AddNodeToRoot("SOURce");
            }

            Logger.Debug("CWTreeBuilder::AddCommands() Adding SOURce node");

            var cwIndex = sourceNode.AddChild("CW");
            cwIndex.NumericSuffix = new NumericSuffixDataElement(108);
            var cw_index_elem = cwIndex.NumericSuffix;

            // A single frequency parameter is shared by FREQuency and RFFRequency, so both read
            // their value through the same FrequencyDataElement.
            var freqElem = new FrequencyDataElement(1.0, AccuracyFactory.Relative(10));
            var freqParam = new QuantityParameter(freqElem);
            var freqNode = new ScpiBuilder.Parameter(freqElem, freqParam);
            // The FREQuency node is kept so that MAX and MIN queries can be attached beneath it;
            // they pass null for the command delegate and are therefore query-only.
            var freqOffsetNode = cwIndex.AddChild<int, double>("FREQuency", this.handler.FreqOffsetCmd, this.handler.FreqOffsetQuery, cw_index_elem, freqNode);
            freqOffsetNode.AddChild<int, double>("MAX", null, this.handler.FrequencyMaxQuery, cw_index_elem);
            freqOffsetNode.AddChild<int, double>("MIN", null, this.handler.FrequencytMinQuery, cw_index_elem);

            // POWer follows the same layout: a settable value with query-only ACTual, MAX and MIN
            // children.
            var powerNode = cwIndex.AddChild<int, double>("POWer", this.handler.PowerCmd, this.handler.PowerQuery, cw_index_elem);
            powerNode.AddChild<int, double>("ACTual", null, this.handler.PowerActualQuery, cw_index_elem);
            powerNode.AddChild<int, double>("MAX", null, this.handler.PowerMaxQuery, cw_index_elem);
            powerNode.AddChild<int, double>("MIN", null, this.handler.PowerMinQuery, cw_index_elem);

            // Reuses freqNode, so RFFRequency reads its value through the same frequency parameter
            // as FREQuency.
            cwIndex.AddChild<int, double>("RFFRequency", this.handler.RFFRequencyCmd, this.handler.RFFRequencyQuery, cw_index_elem, freqNode);
        }

        private void AddSystemCommands(ScpiTree commands)
        {
            var systemNode = commands.FindNode("SYSTem");
            if (systemNode == null)
            {
                systemNode = commands.AddNodeToRoot("SYSTem");
            }

            Logger.Debug("CWTreeBuilder::AddCommands() Adding SYSTem node");
            // No numeric suffix is set on this node, so RESet calls the handler's parameterless
            // Reset rather than acting on one indexed channel.
            var cw = systemNode.AddChild("CW");

            cw.AddChild("RESet", new ScpiCommand(action: new CommandUIAction(new Action(this.handler.Reset))));
        }
    }
}
