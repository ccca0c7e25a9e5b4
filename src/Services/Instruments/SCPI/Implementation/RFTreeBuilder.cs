/*
 * Registers RF:SIGNals:DISable and RF:SIGNals:RESTore, each set-only and taking a connector
 * number, plus SYSTem:RF:RESet, all bound to the injected IRFSubsystem. The SYSTem root is looked
 * up before it is added, while RF is added directly.
 */
using System;
using System.Diagnostics;
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.Ccl.Api.UI.UIAdapters;
using Keysight.InstrumentServices.Common.ScpiService;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI;

namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    public class RFTreeBuilder : IScpiTreeBuilder
    {
        protected static TraceSource Logger = TraceManager.Create("RF");
        /// <summary>
        /// Unlike the GNG builder, this builder exposes its handler as a public readonly field.
        /// </summary>
        public readonly IRFSubsystem handler;

        public RFTreeBuilder(IRFSubsystem h)
        {
            // A missing subsystem fails at construction rather than later when a command is
            // dispatched.
            handler = h ?? throw new ArgumentNullException($"{this} ctor arguments error");
        }

        public void AddCommands(ScpiTree commands)
        {
            var switchFrequencyParam = new FrequencyDataElement(1, AccuracyFactory.Relative(10));
            var switchFrequencyParamExpression = new QuantityParameter(switchFrequencyParam);
            var switchFrequencyParameter = new ScpiBuilder.Parameter(switchFrequencyParam,
                switchFrequencyParamExpression);
            var varance = new ExpressionParameter(new StringDataElement("()"));
            var covariance = new ExpressionParameter(new StringDataElement("()"));

            var rfNodeSystem = commands.AddNodeToRoot("RF");
            var signalsNode = rfNodeSystem.AddChild("SIGNals");
            Logger.Debug("RFTreeBuilder::AddCommands() Adding SIGNals node");

            // Passing null for the query makes both SIGNals leaves set-only; the int argument is
            // the connector.
            signalsNode.AddChild<int>("DISable", handler.DisableSignals, null);
            signalsNode.AddChild<int>("RESTore", handler.RestoreSignals, null);

            // System commands related to the RF subsystem
            var systemNode = commands.FindNode("SYSTem") ?? commands.AddNodeToRoot("SYSTem");
            Logger.Debug("RFTreeBuilder::AddCommands() Adding SYSTem node");

            var rfNode = systemNode.AddChild("RF");
            // Reset is wrapped as a UI action and registered as a command with no query.
            var resetcommand = new CommandUIAction(new Action(handler.Reset));
            rfNode.AddChild("RESet", new ScpiCommand(null, resetcommand), null);
        }

        public void Reset()
        {
            // This is the same handler method that SYSTem:RF:RESet invokes.
            handler.Reset();
        }
    }
}
