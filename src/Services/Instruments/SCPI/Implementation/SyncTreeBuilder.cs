namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    #region Reference

using System;
using System.Diagnostics;
using Interfaces.SCPI;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.InstrumentServices.Common.ScpiService;
using Uxm.Platform.Logging;
#endregion
    /// <summary>
    /// Synchronize Tree
    /// </summary>
    public class SyncTreeBuilder : IScpiTreeBuilder
{
    #region Protected Class Members

    /// <summary>
    /// Main logger for the synchronization node.
    /// </summary>
    protected static TraceSource Logger = TraceManager.Create("Sync");

    #endregion
    /// <summary>
    /// The handler
    /// </summary>
    public readonly ISyncSubsystem handler;

    #region ctor
    /// <summary>
    /// Initializes a new instance of the <see cref="SyncTreeBuilder"/> class.
    /// </summary>
    /// <param name="h">The handler</param>
    /// <exception cref="ArgumentNullException">
    /// Occurs if a parameter is null       
    /// </exception>
    public SyncTreeBuilder(ISyncSubsystem h)
    {
        this.handler = h ?? throw new ArgumentNullException($"{this} ctor arguments error");
    }
    #endregion

    #region IScpiTreeBuilder
    /// <summary>
    /// Add commands to the SCPI tree.
    /// </summary>
    /// <param name="commands">The SCPI tree.</param>
    /// <inheritdoc/>
    public void AddCommands(ScpiTree commands)
    {
        // The SYNChro suffix becomes unitID in SystemTimeQuery. For example, SYNChro2:SYSTime?
        // reads Model[1].
        ScpiNode Syn = commands.AddNodeToRoot("SYNChro");
        Syn.NumericSuffix = new NumericSuffixDataElement(10);
        NumericSuffixDataElement instance = Syn.NumericSuffix;
        // SYSTime is a query only; there is no command to set the time.
        ScpiBuilder.AddChild<int, double>(Syn, "SYSTime", null, handler.SystemTimeQuery, instance);
    }

    /// <summary>
    /// Reset the builder.
    /// </summary>
    public void Reset()
    {
    }
    #endregion
}
}
