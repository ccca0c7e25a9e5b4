namespace Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI
{
    /// <summary>
    /// Handlers of the AGC (AGC:SYSTem, AGC:CELL, AGC:CONNector, SYSTem:AGC) SCPI commands, one method per command or query.
    /// </summary>
    public interface IAGCSubsystem
    {
        void ActivateSystemCmd(int unitId);
        void DeactivateSystemCmd(int unitId);
        void SystemEipRangeCmd(int unitId, double from, double to);
        void CellEnableCmd(int cellId);
        void CellDisableCmd(int cellId);
        bool CellStateQuery(int cellId);
        void CellEipRangeCmd(int cellId, double from, double to);
        void ConnectorEnableCmd(int connector);
        void ConnectorDisableCmd(int connector);
        void ConnectorEipRangeCmd(int connector, double from, double to);
        void Reset(int unitId);
        void Reset();
    }
}
