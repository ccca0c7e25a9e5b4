namespace Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI
{
    /// <summary>
    /// Handlers of the BBIQ (SYSTem:BBIQ, ANTennas, TADVance, MADDress) SCPI commands, one method per command or query.
    /// </summary>
    public interface IBBIQSubsystem
    {
        void AntennasCmd(int unitId, int antenna);
        int AntennasQuery(int unitId);
        void LocalMACAddressCmd(int unitId, string macAddress);
        string LocalMACAddressQuery(int unitId);
        void RemoteMACAddressCmd(int unitId, string macAddress);
        string RemoteMACAddressQuery(int unitId);
        void TimingAdvanceCmd(int unitId, int timingAdvance);
        int TimingAdvanceQuery(int unitId);
        bool IsBBIQAvailable(int unitId);
        void Reset(int unitId);
        void Reset();
    }
}
