/*
 * Declares the AWG command contract over the service's model types. Two aliases let the signatures
 * name the board trigger source as TriggerSource and the AWG mode as AwgWorkingMode.
 */
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using TriggerSource = Keysight.Uxm.Platform.Boards.Interfaces.TrigSource;
using AwgWorkingMode = Keysight.Uxm.Platform.Services.Instruments.Model.Interface.AwgMode;

namespace Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI
{
    /// <summary>
    /// Handlers of the AWG (OUTPut:AWG, SOURce:AWG, TRIGger:AWG, SYSTem:AWG) SCPI commands, one method per command or query.
    /// </summary>
    public interface IAWGSubsystem
    {
        void StateCmd(int channel, bool state);
        bool StateQuery(int channel);
        void FreqOffsetCmd(int channel, double freqOffset);
        double FreqOffsetQuery(int channel);
        void LoadCmd(int channel, string filename);
        string LoadQuery(int channel);
        void MappingCmd(int channel, int connector);
        int MappingQuery(int channel);
        void PlayModeCmd(int channel, PlayMode playMode);
        PlayMode PlayModeQuery(int channel);
        double PowerActualQuery(int channel);
        void PowerCmd(int channel, double power);
        double PowerMaxQuery(int channel);
        double PowerMinQuery(int channel);
        double PowerQuery(int channel);
        void RFFRequencyCmd(int channel, double frequency);
        double RFFRequencyQuery(int channel);
        void UnloadCmd(int channel);
        void Reset();
        void TriggerPeriodCmd(int channel, int packetPeriod, int samplePeriod);
        /// <summary>
        /// Returns text, whereas TriggerPeriodCmd takes the packet and sample periods as two
        /// separate integers.
        /// </summary>
        string TriggerPeriodQuery(int channel);
        void TriggerSourceCmd(int channel, TriggerSource mode);
        TriggerSource TriggerSourceQuery(int channel);
        /// <summary>
        /// The type sets how counter is read: for PackSamp the packet sits in the bits above 32 and
        /// the sample in the low 32 bits; for PsPartition the partition size also takes bits 48-63.
        /// </summary>
        void TriggerTimerCmd(int channel, long counter, TrigTimerCounterType type);
        string TriggerTimerQuery(int channel);
        void ModeCmd(int channel, AwgWorkingMode mode);
        AwgWorkingMode ModeQuery(int channel);
    }
}
