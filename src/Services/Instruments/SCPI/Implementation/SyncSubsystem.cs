namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    #region Reference
using Interfaces.SCPI;
using Keysight.InstrumentServices.Common.ScpiService;
using Model.Sync;
#endregion
    /// <summary>
    /// Synchronize subsystem.
    /// </summary>
    public class SyncSubsystem : ISyncSubsystem
{
    #region Private Fields

    /// <summary>
    /// The Model.
    /// </summary>
    private readonly SyncModel Model;
    #endregion

    #region ctor
    /// <summary>
    /// Initializes a new instance of the <see cref="SyncSubsystem"/> class.
    /// </summary>
    /// <param name="model">The Model</param>
    public SyncSubsystem(SyncModel model)
    {
        // A null model is rejected at construction.
        this.Model = model ?? throw new System.ObjectDisposedException($"{this} ctor arguments error");
    }
    #endregion

    /// <summary>
    /// Gets the system time.
    /// </summary>
    /// <param name="unitID">The unit ID.</param>
    [ScpiNodeMapping(@"SYNChro:SYSTime? {0}")]
    public double SystemTimeQuery(int unitID)
    {
        // unitID counts from 1 and the model from 0: unit 1 reads Model[0].
        return this.Model[unitID - 1].GetSystemTime();
    }
}
}
