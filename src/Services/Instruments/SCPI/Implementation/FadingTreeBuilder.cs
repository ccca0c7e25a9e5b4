/*
 * Registers the fading SCPI commands and connects each one to an IFadingSubsystem method. A FADing
 * root node carries a numeric suffix, and that same suffix element is passed to every child, so
 * the number written after FADing reaches each handler as its unitId argument. Under it, EMULation
 * holds the configure, load, Doppler, run control and state entries, and SMATrix holds the static
 * matrix operations. A separate SYSTem:FADing<n>:RESet entry resets a single unit. The SYSTem node
 * is shared with other builders.
 */
namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
#region Reference

using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Interfaces.SCPI;
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.InstrumentServices.Common.ScpiService;
using Uxm.Platform.Logging;
#endregion

/// <summary>
/// Builds the Fading SCPI tree.
/// </summary>
public class FadingTreeBuilder : IScpiTreeBuilder
{
    #region Fields

    /// <summary>
    /// Handler.
    /// </summary>
    private readonly IFadingSubsystem handler;
    #endregion

    #region Protected Class Members

    /// <summary>
    /// The logger.
    /// </summary>
    protected static TraceSource Logger = TraceManager.Create("GNG");

    #endregion


    #region ctor


    /// <summary>
    /// Initializes a new instance of the <see cref="FadingTreeBuilder"/> class.
    /// </summary>
    /// <param name="h">The handler.</param>
    public FadingTreeBuilder(IFadingSubsystem h)
    {
        // A null handler is rejected at construction, so AddCommands and Reset can call it
        // directly.
        this.handler = h ?? throw new ObjectDisposedException($"{this} ctor arguments error");
    }
    #endregion

    #region iscpitreebuilder members
    /// <summary>
    /// Adds the commands to tree.
    /// </summary>
    /// <param name="commands">The SCPI Tree.</param>
    [SuppressMessage("Design", "S1871:Identical blocks of code should not be repeated inside branches")]
    public void AddCommands(ScpiTree commands)
    {
        // These three expression parameters follow the suffix element in the CONFigure
        // registration below.
        ExpressionParameter Opt1 = new ExpressionParameter(new StringDataElement("()"));
        ExpressionParameter Opt2 = new ExpressionParameter(new StringDataElement("()"));
        ExpressionParameter Opt3 = new ExpressionParameter(new StringDataElement("()"));

        ScpiNode Fading = commands.AddNodeToRoot("FADing");
        Fading.NumericSuffix = new NumericSuffixDataElement(10);
        // This one suffix element object is reused by every registration under FADing.
        var instance = Fading.NumericSuffix;

        Logger.Debug("FadingTreeBuilder::AddCommands() Adding FADing node");
        // ENABled has no command delegate, so it exists only as a query.
        ScpiBuilder.AddChild<int, bool>(Fading, "ENABled", null, handler.IsFadingEnabled, instance);

        ScpiNode Emulation = Fading.AddChild("EMULation");
        // CONFigure is a command only, with no query.
        ScpiBuilder.AddChild<int, string, string, string, double>(Emulation, "CONFigure", handler.ConfigureEmulationCmd, null, instance, Opt1, Opt2, Opt3);
        ScpiBuilder.AddChild<int, string>(Emulation, "LOAD", handler.LoadFileCmd, handler.LoadFileQuery, instance);
        // The _DifQuery variant is used because DopplerFrequencyCmd takes a double while
        // DopplerFrequencyQuery returns a string.
        ScpiBuilder.AddChild_DifQuery<int, double>(Emulation, "DOPPler", handler.DopplerFrequencyCmd, handler.DopplerFrequencyQuery, instance);
        // GO, PAUSe and STOP take no value beyond the unit suffix and have no query form.
        ScpiBuilder.AddChild<int>(Emulation, "GO", handler.StartEmulationCmd, null, instance);
        ScpiBuilder.AddChild<int>(Emulation, "PAUSe", handler.PauseEmulationCmd, null, instance);
        ScpiBuilder.AddChild<int>(Emulation, "STOP", handler.StopEmulationCmd, null, instance);
        ScpiBuilder.AddChild<int, string>(Emulation, "STATe", null, handler.EmulationStateQuery, instance);

        // The returned SMATrix node is kept so that ZERo, IDENtity and APPLy sit beneath it, while
        // SMATrix itself still accepts four numeric values.
        ScpiNode StaticMatrix = ScpiBuilder.AddChild<int, double, double, double, double>(Emulation, "SMATrix", handler.SetStaticMatrixCmd, null, instance);
        ScpiBuilder.AddChild<int>(StaticMatrix, "ZERo", handler.SetZeroMatrixCmd, null, instance);
        ScpiBuilder.AddChild<int>(StaticMatrix, "IDENtity", handler.SetIdentityMatrixCmd, null, instance);
        ScpiBuilder.AddChild<int>(StaticMatrix, "APPLy", handler.ApplySMatrixCmd, null, instance);

        // SYSTem may already have been added by another builder, such as the PM builder, so it is
        // looked up first and created only when it is absent.
        ScpiNode systemNode = commands.FindNode("SYSTem");
        if (systemNode == null)
        {
            systemNode = commands.AddNodeToRoot("SYSTem");
        }

        Logger.Debug("FadingTreeBuilder::AddCommands() Adding SYSTem node");
        // The FADing child of SYSTem has its own suffix element, separate from the one on the root
        // FADing node.
        ScpiNode Fading2 = systemNode.AddChild("FADing");
        Fading2.NumericSuffix = new NumericSuffixDataElement(10);
        NumericSuffixDataElement instance2 = Fading2.NumericSuffix;
        // Because the generic argument is int, this binds the Reset(int unitId) overload, which
        // resets one unit.
        ScpiBuilder.AddChild<int>(Fading2, "RESet", handler.Reset, null, instance2);
    }

    /// <summary>
    /// Resets this instance.
    /// </summary>
    public void Reset()
    {
        // This calls the parameterless overload, which resets the configuration of every unit.
        this.handler.Reset();
    }
    #endregion
}
}
