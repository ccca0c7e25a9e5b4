/*
 * Registers the BBIQ commands of the SCPI tree under the SYSTem root node and routes each one to a
 * delegate of the injected subsystem handler. AddCommands builds the node hierarchy, with every
 * added child sharing the SYSTem node's numeric suffix element, while Reset just forwards to the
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
    public class BBIQTreeBuilder : IScpiTreeBuilder
    {
        protected static TraceSource Logger = TraceManager.Create("BBIQ");

        public readonly IBBIQSubsystem handler;

        public BBIQTreeBuilder(IBBIQSubsystem h)
        {
            // A null handler is rejected at once, so every delegate taken in AddCommands can be
            // bound without further checks.
            handler = h ?? throw new ObjectDisposedException(string.Format("{0} ctor arguments error", this));
        }

        #region IScpiTreeBuilder Members

        public void AddCommands(ScpiTree commands)
        {
            Logger.Debug("BBIQTreeBuilder::AddCommands() Adding SYSTem node");
            // An existing SYSTem node is reused rather than added a second time.
            ScpiNode subsystemNode = commands.FindNode("SYSTem");
            if (subsystemNode == null)
            {
                subsystemNode = commands.AddNodeToRoot("SYSTem");
            }

            // The suffix is assigned even on a reused node, replacing any it had, and the same
            // element is then passed to each child below.
            subsystemNode.NumericSuffix = new NumericSuffixDataElement(10);
            NumericSuffixDataElement numericSuffix = subsystemNode.NumericSuffix;

            // BBIQ gets only a query delegate and RESet is chained beneath it as command-only,
            // giving SYSTem:BBIQ? and SYSTem:BBIQ:RESet.
            subsystemNode
                .AddChild("BBIQ", (Action<int, bool>)null, handler.IsBBIQAvailable, numericSuffix)
                .AddChild("RESet", handler.Reset, null, numericSuffix);
            subsystemNode.AddChild("ANTennas", handler.AntennasCmd, handler.AntennasQuery, numericSuffix);
            subsystemNode.AddChild("TADVance", handler.TimingAdvanceCmd, handler.TimingAdvanceQuery, numericSuffix);

            ScpiNode subsystemAddress = subsystemNode.AddChild("MADDress");
            // Add in MADDress sub-node
            subsystemAddress.AddChild("LOCal", handler.LocalMACAddressCmd, handler.LocalMACAddressQuery, numericSuffix);
            subsystemAddress.AddChild("REMote", handler.RemoteMACAddressCmd, handler.RemoteMACAddressQuery, numericSuffix);
        }

        public void Reset()
        {
          handler.Reset();
        }
        #endregion

    }
}
