/*
 * Adds a CALibration branch to a SCPI command tree and binds each command and query in it to a
 * method of the injected ICalibrationSubsystem. AddCommands finds or creates the CALibration node,
 * adds EXTernal and INTernal children, and fills each through its own private builder. Both
 * subtrees share a PORT then CSET layout, where the numeric suffix of each node becomes a leading
 * integer argument to the handler call. The handler, set once in the constructor, is the only
 * state, and Reset simply forwards to it.
 */
using System;
using System.Diagnostics;
using Keysight.InstrumentServices.Common.ScpiService;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;

namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    public class CalibrationTreeBuilder : IScpiTreeBuilder
    {
        /// <summary>
        /// Every delegate registered below binds to this instance, so it must be non-null; the
        /// constructor enforces that before any tree is built.
        /// </summary>
        public readonly ICalibrationSubsystem handler;
        /// <summary>
        /// Static, so it is shared by all instances; this class only uses it for the debug trace in
        /// AddCommands.
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("Calibration");

        public CalibrationTreeBuilder(ICalibrationSubsystem h)
        {
            // A null argument throws at once, and the formatted text, built from this instance's
            // ToString, is passed as the exception's parameter name.
            handler = h ?? throw new ArgumentNullException(String.Format("{0} ctor arguments error", this));
        }

        public void AddCommands(Ccl.Api.UI.Scpi.ScpiTree commands)
        {
            // An existing CALibration node is reused, so this builder can attach beneath a node
            // another builder already added instead of creating a second root entry.
            var calNode = commands.FindNode("CALibration");
            if (calNode == null)
            {
                calNode = commands.AddNodeToRoot("CALibration");
            }

            Logger.Debug(@"ControlTreeBuilder::AddCommands() Adding CALibration node");
            
            // Both children are added on every call without checking for existing ones, and each
            // private builder below receives only its own child.
            Ccl.Api.UI.Scpi.ScpiNode externalNode = calNode.AddChild("EXTernal");
            Ccl.Api.UI.Scpi.ScpiNode internalNode = calNode.AddChild("INTernal");

            BuildExternalCalibrationScpiTree(externalNode);

            BuildInternalCalibrationScpiTeee(internalNode);
        }

        private void BuildInternalCalibrationScpiTeee(Ccl.Api.UI.Scpi.ScpiNode internalNode)
        {
            
            Ccl.Api.UI.Scpi.ScpiNode portNode = internalNode.AddChild("PORT");
            // The suffix element is kept in portNumber and handed to every PORT command below, so
            // they take the port number from this node's suffix.
            portNode.NumericSuffix = new Ccl.Api.UI.Scpi.NumericSuffixDataElement(8);
            var portNumber = portNode.NumericSuffix;

            // RESet is wired directly with ScpiCommand and CommandUIAction rather than
            // ScpiBuilder; the null arguments leave it as a command only, with no query form.
            portNode.AddChild("RESet",
                new Ccl.Api.UI.Scpi.ScpiCommand(null, new Ccl.Api.UI.UIAdapters.CommandUIAction(new Action<int>(handler.InternalPortResetCmd), null, portNumber)), null);
            // DIRection registers both a setter and a query, each receiving the port suffix first.
            ScpiBuilder.AddChild(portNode, "DIRection",
                new Action<int, PortDirection>(handler.InternalPortDirectionCmd),
                new Func<int, PortDirection>(handler.InternalPortDirectionQuery),
                (ScpiBuilder.Parameter)portNumber);
            // DCSet and ACSet pass a typed null Action, which makes them query-only and selects
            // the matching overload.
            ScpiBuilder.AddChild(portNode, "DCSet",
                (Action<int, string>) null,
                new Func<int, string>(handler.InternalPortDefinedCsetQuery),
                (ScpiBuilder.Parameter)portNumber);
            ScpiBuilder.AddChild(portNode, "ACSet",
                (Action<int, string>) null,
                new Func<int, string>(handler.InternalPortActiveCsetQuery),
                (ScpiBuilder.Parameter)portNumber);
            // STATe is the reverse case: it is set-only, with the typed null Func picking the
            // overload.
            ScpiBuilder.AddChild(portNode, "STATe",
                new Action<int, bool>(handler.InternalPortCorrectionStateCmd),
                (Func<int, bool>)null,
                (ScpiBuilder.Parameter)portNumber);

            // This parameter is used only by DATA below, where it supplies the string value after
            // the two suffixes.
            var stringParameter = new Ccl.Api.UI.Scpi.ExpressionParameter(new Ccl.Api.UI.StringDataElement("()"));
            Ccl.Api.UI.Scpi.ScpiNode csetNode = portNode.AddChild("CSET");
            // CSET sits under PORT, so its handlers get the port and cset suffixes in that order;
            // for example, PORT2:CSET5:RESet calls InternalPortCsetResetCmd(2, 5).
            csetNode.NumericSuffix = new Ccl.Api.UI.Scpi.NumericSuffixDataElement(8);
            var csetNumber = csetNode.NumericSuffix;
            csetNode.AddChild("RESet",
                new Ccl.Api.UI.Scpi.ScpiCommand(null, new Ccl.Api.UI.UIAdapters.CommandUIAction(new Action<int, int>(handler.InternalPortCsetResetCmd), null, portNumber, csetNumber)), null);
            // The two-argument query helper is needed because the query reads both suffixes, not
            // just the port.
            ScpiBuilder.AddChild_Query2Args(csetNode, "DIRection"
                , new Action<int, int, PortDirection>(handler.InternalPortCsetDirectionCmd)
                , new Func<int, int, PortDirection>(handler.InternalPortCsetDirectionQuery)
                , (ScpiBuilder.Parameter)portNumber, (ScpiBuilder.Parameter)csetNumber);
            // The explicit type arguments select the form that takes two suffixes and a bool, and
            // the null query leaves STATe set-only.
            ScpiBuilder.AddChild<int, int, bool>(csetNode, "STATe",
                new Action<int, int, bool>(handler.InternalPortCsetStateCmd),
                (Func<int, string>)null,
                (ScpiBuilder.Parameter)portNumber, (ScpiBuilder.Parameter)csetNumber);
            ScpiBuilder.AddChild_Query2Args(csetNode, "DATA"
                , new Action<int, int, string>(handler.InternalPortCsetDataCmd)
                , new Func<int,int, string>(handler.InternalPortCsetDataQuery)
                , (ScpiBuilder.Parameter)portNumber, (ScpiBuilder.Parameter)csetNumber, (ScpiBuilder.Parameter)stringParameter
                );
        }

        /// <summary>
        /// Builds the same PORT and CSET layout as the internal side, plus four commands that sit
        /// directly under EXTernal and take no port suffix.
        /// </summary>
        private void BuildExternalCalibrationScpiTree(Ccl.Api.UI.Scpi.ScpiNode externalNode)
        {
            // This STATe is set-only and carries no port, unlike the per-port STATe further down.
            ScpiBuilder.AddChild(externalNode, "STATe",
                new Action<bool>(handler.ExternalStateCmd),
                (Func<bool>)null);

            externalNode.AddChild("RESet",
                new Ccl.Api.UI.Scpi.ScpiCommand(null, new Ccl.Api.UI.UIAdapters.CommandUIAction(new Action(handler.ExternalResetCmd), null)), null);
            // DPORts and APORts are query-only and take no arguments.
            ScpiBuilder.AddChild(externalNode, "DPORts"
                ,
                (Action<string>) null,
                new Func<string>(handler.ExternalDefinedCsetQuery));
            ScpiBuilder.AddChild(externalNode, "APORts"
                ,
                (Action<string>) null,
                new Func<string>(handler.ExternalACtiveCsetQuery));

            // From here the layout matches the internal builder line for line, using the External
            // handler methods, so a change to one side does not carry over to the other.
            Ccl.Api.UI.Scpi.ScpiNode portNode = externalNode.AddChild("PORT");
            portNode.NumericSuffix = new Ccl.Api.UI.Scpi.NumericSuffixDataElement(8);
            var portNumber = portNode.NumericSuffix;

            portNode.AddChild("RESet",
                new Ccl.Api.UI.Scpi.ScpiCommand(null,
                    new Ccl.Api.UI.UIAdapters.CommandUIAction(new Action<int>(handler.ExternalPortResetCmd), null, portNumber)), null);
            ScpiBuilder.AddChild(portNode, "DIRection",
                new Action<int, PortDirection>(handler.ExternalPortDirectionCmd),
                new Func<int, PortDirection>(handler.ExternalPortDirectionQuery),
                (ScpiBuilder.Parameter)portNumber);
            ScpiBuilder.AddChild(portNode, "DCSet",
                (Action<int, string>) null,
                new Func<int, string>(handler.ExternalPortDefinedCsetQuery),
                (ScpiBuilder.Parameter)portNumber);
            ScpiBuilder.AddChild(portNode, "ACSet",
                (Action<int, string>) null,
                new Func<int, string>(handler.ExternalPortActiveCsetQuery),
                (ScpiBuilder.Parameter)portNumber);
            ScpiBuilder.AddChild(portNode, "STATe",
                new Action<int, bool>(handler.ExternalPortCorrectionStateCmd),
                (Func<int, bool>)null,
                (ScpiBuilder.Parameter)portNumber);

            var stringParameter = new Ccl.Api.UI.Scpi.ExpressionParameter(new Ccl.Api.UI.StringDataElement("()"));
            Ccl.Api.UI.Scpi.ScpiNode csetNode = portNode.AddChild("CSET");
            csetNode.NumericSuffix = new Ccl.Api.UI.Scpi.NumericSuffixDataElement(8);
            var csetNumber = csetNode.NumericSuffix;
            csetNode.AddChild("RESet",
                new Ccl.Api.UI.Scpi.ScpiCommand(null,
                    new Ccl.Api.UI.UIAdapters.CommandUIAction(new Action<int, int>(handler.ExternalPortCsetResetCmd), null, portNumber, csetNumber)), null);
            ScpiBuilder.AddChild_Query2Args(csetNode, "DIRection"
                , new Action<int, int, PortDirection>(handler.ExternalPortCsetDirectionCmd)
                , new Func<int, int, PortDirection>(handler.ExternalPortCsetDirectionQuery)
                , (ScpiBuilder.Parameter)portNumber, (ScpiBuilder.Parameter)csetNumber);
            ScpiBuilder.AddChild<int, int, bool>(csetNode, "STATe",
                new Action<int, int, bool>(handler.ExternalPortCsetStateCmd),
                (Func<int, string>)null,
                (ScpiBuilder.Parameter)portNumber, (ScpiBuilder.Parameter)csetNumber);
            ScpiBuilder.AddChild_Query2Args(csetNode, "DATA"
                , new Action<int, int, string>(handler.ExternalPortCsetDataCmd)
                , new Func<int, int, string>(handler.ExternalPortCsetDataQuery)
                , (ScpiBuilder.Parameter)portNumber, (ScpiBuilder.Parameter)csetNumber, (ScpiBuilder.Parameter)stringParameter
                );
        }

        /// <summary>
        /// Only the handler is reset; the nodes already added to the SCPI tree are left in place.
        /// </summary>
        public void Reset()
        {
            handler.Reset();
        }
    }
}
