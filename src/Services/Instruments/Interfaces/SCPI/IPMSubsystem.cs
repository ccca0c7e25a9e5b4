namespace Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI
{
    /// <summary>
    /// Handlers of the power meter (MEASure, SYSTem:PM) SCPI commands, one method per command or query.
    /// </summary>
    public interface IPMSubsystem
    {
        string AvailableChannelsQuery();
        void EipCmd(int channel, double eip);
        double EipQuery(int channel);
        void FrequencyCmd(int channel, double frequency);
        double FrequencyQuery(int channel);
        void LengthCmd(int channel, int length);
        int LengthQuery(int channel);
        void MappingCmd(int channel, int connector);
        int MappingQuery(int channel);
        double MeasureQuery(int channel);
        void Reset();
        void RfFrequencyCmd(int channel, double rffrequency);
        double RfFrequencyQuery(int channel);
        void StateCmd(int channel, bool state);
        bool StateQuery(int channel);
    }
}
