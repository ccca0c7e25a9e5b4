/*
 * Registers the SCPI commands of the AWG subsystem in a shared ScpiTree and binds each leaf to a
 * method of the IAWGSubsystem passed to the constructor. AddCommands builds four branches: OUTPut,
 * SOURce and TRIGger each get an AWG node with a numeric suffix, and SYSTem gets an AWG node
 * without one. In a command such as OUTPut:AWG<n>:STATe, the parsed suffix reaches the handler as
 * its first int argument. Root nodes are looked up before they are created, so other builders can
 * share them. The only state kept is the handler, and Reset forwards straight to it.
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
using TriggerSource = Keysight.Uxm.Platform.Boards.Interfaces.TrigSource;
using AwgWorkingMode = Keysight.Uxm.Platform.Services.Instruments.Model.Interface.AwgMode;
using PlayMode = Keysight.Uxm.Platform.Services.Instruments.Model.Interface.PlayMode;

namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    public class AWGTreeBuilder : IScpiTreeBuilder
    {
        /// <summary>
        /// Static, so every instance writes to the one trace source named AWG; it is used only for
        /// debug messages as branches are added.
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("AWG");

        /// <summary>
        /// Supplies every command and query delegate bound below; it is set once in the constructor
        /// and is never null after that.
        /// </summary>
        private readonly IAWGSubsystem handler;

        public AWGTreeBuilder(IAWGSubsystem h)
        {
            // Rejecting null here keeps the delegate bindings in AddCommands from dereferencing a
            // null handler later.
            this.handler = h ?? throw new ArgumentNullException(string.Format("{0} ctor arguments error", this));
        }

        /// <summary>
        /// Each branch method finds or creates its own root node and adds its own AWG child, so
        /// none of the four calls depends on another having run.
        /// </summary>
        public void AddCommands(ScpiTree commands)
        {
            this.AddOutputCommands(commands);
            this.AddSourceCommands(commands);
            this.AddTriggerCommands(commands);
            this.AddSystemCommands(commands);
        }

        /// <summary>
        /// Runs the same handler Reset that the SYSTem:AWG:RESet command is bound to.
        /// </summary>
        public void Reset()
        {
            this.handler.Reset();
        }

        private void AddOutputCommands(ScpiTree commands)
        {
            // Find before add: if another builder already put OUTPut at the root, this AWG branch
            // joins that node instead of creating a second root with the same name.
            var out_port = commands.FindNode("OUTPut");
            if (out_port == null)
            {
                out_port = commands.AddNodeToRoot("OUTPut");
            }

            Logger.Debug("AWGTreeBuilder::AddCommands() Adding OUTPut node");

            var awgIndex = out_port.AddChild("AWG");
            // One suffix element is created per branch and passed to every child below, which is
            // how the n in AWG<n> reaches each handler's first int parameter.
            awgIndex.NumericSuffix = new NumericSuffixDataElement(108);
            var awg_index_elem = awgIndex.NumericSuffix;

            // The first type argument is the AWG index and the second is the value, so MAPping
            // takes and returns an int connector number, STATe a bool and MODe an AwgWorkingMode.
            awgIndex.AddChild<int, int>("MAPping", this.handler.MappingCmd, this.handler.MappingQuery, awg_index_elem);
            awgIndex.AddChild<int, bool>("STATe", this.handler.StateCmd, this.handler.StateQuery, awg_index_elem);
            awgIndex.AddChild<int, AwgWorkingMode>("MODe", this.handler.ModeCmd, this.handler.ModeQuery, awg_index_elem);
        }

        private void AddSourceCommands(ScpiTree commands)
        {
            var sourceNode = commands.FindNode("SOURce");
            if (sourceNode == null)
            {
                sourceNode = commands.AddNodeToRoot("SOURce");
            }

            Logger.Debug("AWGTreeBuilder::AddCommands() Adding SOURce node");

            var awgIndex = sourceNode.AddChild("AWG");
            awgIndex.NumericSuffix = new NumericSuffixDataElement(108);
            var awg_index_elem = awgIndex.NumericSuffix;

            // One frequency parameter is built here and shared by FREQuency and RFFRequency, so
            // both read their value through the same FrequencyDataElement.
            var freqElem = new FrequencyDataElement(1.0, AccuracyFactory.Relative(10));
            var freqParam = new QuantityParameter(freqElem);
            var freqNode = new ScpiBuilder.Parameter(freqElem, freqParam);
            awgIndex.AddChild<int, double>("FREQuency", this.handler.FreqOffsetCmd, this.handler.FreqOffsetQuery, awg_index_elem, freqNode);

            awgIndex.AddChild<int, string>("LOAD", this.handler.LoadCmd, this.handler.LoadQuery, awg_index_elem);
            awgIndex.AddChild<int, PlayMode>("PLAYmode", this.handler.PlayModeCmd, this.handler.PlayModeQuery, awg_index_elem);
            // Only the index type is given and the query slot is null, so UNLoad is a command with
            // no value and no query form.
            awgIndex.AddChild<int>("UNLoad", this.handler.UnloadCmd, null, awg_index_elem);
            // The POWer node is kept so that ACTual, MAX and MIN can hang below it; those three
            // pass null for the command delegate and bind only a query.
            var powerNode = awgIndex.AddChild<int, double>("POWer", this.handler.PowerCmd, this.handler.PowerQuery, awg_index_elem);
            powerNode.AddChild<int, double>("ACTual", null, this.handler.PowerActualQuery, awg_index_elem);
            powerNode.AddChild<int, double>("MAX", null, this.handler.PowerMaxQuery, awg_index_elem);
            powerNode.AddChild<int, double>("MIN", null, this.handler.PowerMinQuery, awg_index_elem);
            awgIndex.AddChild<int, double>("RFFRequency", this.handler.RFFRequencyCmd, this.handler.RFFRequencyQuery, awg_index_elem, freqNode);
        }

        private void AddTriggerCommands(ScpiTree commands)
        {
            var TriggerNode = commands.FindNode("TRIGger");
            if (TriggerNode == null)
            {
                TriggerNode = commands.AddNodeToRoot("TRIGger");
            }

            Logger.Debug("AWGTreeBuilder::AddCommands() Adding TRIGger node");

            // Trigger settings sit under TRIGger:AWG<n>, with a suffix element created the same
            // way as in the OUTPut and SOURce branches.
            var triggerIndex = TriggerNode.AddChild("AWG");
            triggerIndex.NumericSuffix = new NumericSuffixDataElement(108);
            var awg_index_elem = triggerIndex.NumericSuffix;

            triggerIndex.AddChild<int, TriggerSource>("SOURce", this.handler.TriggerSourceCmd, this.handler.TriggerSourceQuery, awg_index_elem);
            // TIMer carries two values after the index, a long and a TrigTimerCounterType, so its
            // handlers take three type arguments.
            triggerIndex.AddChild<int, long, TrigTimerCounterType>("TIMer", this.handler.TriggerTimerCmd, this.handler.TriggerTimerQuery, awg_index_elem);
            // TPERiod follows the same three-type pattern as TIMer, here with two int values after
            // the index.
            triggerIndex.AddChild<int, int, int>("TPERiod", this.handler.TriggerPeriodCmd, this.handler.TriggerPeriodQuery, awg_index_elem);
        }
        private void AddSystemCommands(ScpiTree commands)
        {
            var systemNode = commands.FindNode("SYSTem");
            if (systemNode == null)
            {
                systemNode = commands.AddNodeToRoot("SYSTem");
            }

            Logger.Debug("AWGTreeBuilder::AddCommands() Adding SYSTem node");
            // This AWG node has no numeric suffix, so RESet applies to the subsystem as a whole
            // rather than to one indexed AWG.
            var awg = systemNode.AddChild("AWG");
            // The handler's parameterless Reset is wrapped in an Action and a CommandUIAction so
            // it can be bound as a command with no query.
            awg.AddChild("RESet", new ScpiCommand(action: new CommandUIAction(new Action(this.handler.Reset))));
        }
    }
}
