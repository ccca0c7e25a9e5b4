/*
 * Adds the power measurement SCPI entries to a shared tree and connects them to IPMSubsystem
 * methods. It finds or creates MEASure, then adds an unnumbered CHANnel query that lists channels
 * and a POWer:CHANnel<n> node. Querying that node returns a measurement, and its children get or
 * set one channel setting each, with one suffix element carrying the channel number to every
 * handler. A SYSTem:PM:RESet command resets the whole model, and SYSTem is shared with other
 * builders in the same way as MEASure.
 */
namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
#region Reference
using System;
using System.Diagnostics;
using Interfaces.SCPI;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.Ccl.Api.UI.UIAdapters;
using Keysight.InstrumentServices.Common.ScpiService;
using Uxm.Platform.Logging;
#endregion
/// <summary>
/// Builds the PM node and commands.
/// </summary>
public class PMTreeBuilder : IScpiTreeBuilder
{
    #region Fields

    /// <summary>
    /// Handler.
    /// </summary>
    private readonly IPMSubsystem handler;

    #endregion

    #region Protected Class Members

    /// <summary>
    /// Main logger for all the PMTB.
    /// </summary>
    protected static TraceSource Logger = TraceManager.Create("PM");

    #endregion

    #region ctor
    /// <summary>
    /// Initializes a new instance of the <see cref="PMTreeBuilder"/> class.
    /// </summary>
    /// <param name="h">The handler.</param>
    /// <exception cref="ArgumentNullException">Occurs if is null</exception>
    public PMTreeBuilder(IPMSubsystem h)
    {
        // A null handler is rejected here, so AddCommands and Reset can use it without checks.
        this.handler = h ?? throw new ArgumentNullException($"{this} ctor arguments error");
    }

    #endregion

    #region IScpiTreeBuilder
    /// <summary>
    /// Add the ScpiTree to the instance.
    /// </summary>
    /// <param name="commands">The SCPI tree.</param>
    public void AddCommands(ScpiTree commands)
    {
        // MEASure is reused if another builder already added it, so the order in which builders
        // run does not matter.
        ScpiNode measureNode = commands.FindNode("MEASure");
        if (measureNode == null)
        {
            measureNode = commands.AddNodeToRoot("MEASure");
        }

        Logger.Debug("PMTreeBuilder::AddCommands() Adding MEASure node");
        ScpiNode pmNode = measureNode.AddChild("POWer");
        // This CHANnel sits directly under MEASure with no suffix, separate from the numbered
        // CHANnel under POWer, and is query-only.
        ScpiBuilder.AddChild<string>(measureNode, "CHANnel", null, this.handler.AvailableChannelsQuery);

        NumericSuffixDataElement instance = new NumericSuffixDataElement(104);
        // The numbered CHANnel node is itself a query returning MeasureQuery's result for the
        // given channel.
        ScpiNode chanNode = ScpiBuilder.AddChild<int, double>(pmNode, "CHANnel", null, this.handler.MeasureQuery, instance);
        // The same element is set as the node's suffix, so its children below take the channel
        // number from it.
        chanNode.NumericSuffix = instance;

        ScpiBuilder.AddChild<int, int>(chanNode, "MAPping", this.handler.MappingCmd, this.handler.MappingQuery, instance);
        ScpiBuilder.AddChild<int, bool>(chanNode, "STATe", this.handler.StateCmd, this.handler.StateQuery, instance);
        ScpiBuilder.AddChild<int, double>(chanNode, "EIP", this.handler.EipCmd, this.handler.EipQuery, instance);
        ScpiBuilder.AddChild<int, double>(chanNode, "FREQuency", this.handler.FrequencyCmd, this.handler.FrequencyQuery, instance);
        ScpiBuilder.AddChild<int, double>(chanNode, "RFFRequency", this.handler.RfFrequencyCmd, this.handler.RfFrequencyQuery, instance);
        ScpiBuilder.AddChild<int, int>(chanNode, "LENGth", this.handler.LengthCmd, this.handler.LengthQuery, instance);
        // SYSTem is found or created in the same way as MEASure above.
        ScpiNode systemNode = commands.FindNode("SYSTem");
        if (systemNode == null)
        {
            systemNode = commands.AddNodeToRoot("SYSTem");
        }

        Logger.Debug("PMTreeBuilder::AddCommands() Adding SYSTem node");
        ScpiNode pmModelNode = systemNode.AddChild("PM");
        // RESet takes no suffix or value, so it is built directly as a ScpiCommand that wraps the
        // parameterless Reset in a CommandUIAction.
        pmModelNode.AddChild("RESet", new ScpiCommand(null, new CommandUIAction(new Action(this.handler.Reset), null, null)), null);
    }

    /// <summary>
    /// Resets the Instance.
    /// </summary>
    public void Reset()
    {
        // This delegates to the handler, which resets the whole PM model.
        this.handler.Reset();
    }

    #endregion
}
}
