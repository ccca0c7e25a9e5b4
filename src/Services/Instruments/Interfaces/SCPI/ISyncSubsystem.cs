namespace Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI
{
    /// <summary>
    /// Handlers of the synchronization (SYNChro) SCPI commands, one method per command or query.
    /// </summary>
    public interface ISyncSubsystem
    {
        double SystemTimeQuery(int unitID);
    }
}
