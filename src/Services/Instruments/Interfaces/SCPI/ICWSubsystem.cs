/*
 * Declares the CW tone handlers, each addressed by a cwIndex except Reset. State, frequency
 * offset, mapping, power and RF frequency come as command and query pairs, while the actual,
 * maximum and minimum values can only be queried.
 */
namespace Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI
{
    /// <summary>
    /// Handlers of the CW (OUTPut:CW, SOURce:CW, SYSTem:CW) SCPI commands, one method per command or query.
    /// </summary>
    public interface ICWSubsystem
    {
        void StateCmd(int cwIndex, bool state);
        bool StateQuery(int cwIndex);
        void FreqOffsetCmd(int cwIndex, double freqOffset);
        double FrequencyMaxQuery(int cwIndex);
        double FrequencytMinQuery(int cwIndex);
        double FreqOffsetQuery(int cwIndex);
        /// <summary>
        /// Mapping ties a CW index to a connector number, given and returned as an int.
        /// </summary>
        void MappingCmd(int cwIndex, int connector);
        int MappingQuery(int cwIndex);
        double PowerActualQuery(int cwIndex);
        double PowerMaxQuery(int cwIndex);
        double PowerMinQuery(int cwIndex);
        void PowerCmd(int cwIndex, double power);
        double PowerQuery(int cwIndex);
        void RFFRequencyCmd(int cwIndex, double frequency);
        double RFFRequencyQuery(int cwIndex);
        void Reset();
    }
}
