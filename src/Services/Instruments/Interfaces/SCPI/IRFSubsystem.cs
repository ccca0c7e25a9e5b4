namespace Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI
{
    /// <summary>
    /// Handlers of the RF (RF:SIGNals, SYSTem:RF) SCPI commands, one method per command or query.
    /// </summary>
    public interface IRFSubsystem
    {
        void DisableSignals(int connector);
        void RestoreSignals(int connector);
        void Reset();
    }
}
