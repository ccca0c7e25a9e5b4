/*
 * Declares the GNG handlers, keyed by an integer GNG index except for the covariance pair and
 * Reset, which take none. The NoiseType alias is the board-level GngType under another name, so
 * TypeCmd and TypeQuery use the board's type directly.
 */
using NoiseType = Keysight.Uxm.Platform.Boards.Interfaces.GngType;

namespace Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI
{
    /// <summary>
    /// Handlers of the GNG (OUTPut:GNG, SOURce:GNG, SOURce:COVMatrix, SYSTem:GNG) SCPI commands, one method per command or query.
    /// </summary>
    public interface IGNGSubsystem
    {
        void BandwidthCmd(int gngIndex, double bandwidth);
        /// <summary>
        /// The double h is part of the member name, so implementers must spell it exactly this way.
        /// </summary>
        double BandwidthhMinQuery(int gngIndex);
        double BandwidthMaxQuery(int gngIndex);
        double BandwidthQuery(int gngIndex);
        /// <summary>
        /// The real and imaginary matrices arrive as two separate strings, while CovarianceQuery
        /// answers with a single string.
        /// </summary>
        void CovarianceCmd(string realMatrix, string imagMatrix);
        string CovarianceQuery();
        void GngStateCmd(int gngIndex, int state);
        int GngStateQuery(int gngIndex);
        void FreqOffsetCmd(int gngIndex, double freqOffset);
        double FreqOffsetMaxQuery(int gngIndex);
        double FreqOffsetMinQuery(int gngIndex);
        double FreqOffsetQuery(int gngIndex);
        void MappingCmd(int gngIndex, int connector);
        int MappingQuery(int gngIndex);
        void NoiseCDelay(int gngIndex, int cdelay);
        int NoiseCDelayQuery(int gngIndex);
        void NoiseLoad(int gngIndex, string filename);
        string NoiseLoadQuery(int gngIndex);
        void NoiseSPeriod(int gngIndex, int speriod);
        int NoiseSPeriodQuery(int gngIndex);
        void NoiseSystemTime(int gngIndex, int systemTime);
        int NoiseSystemTimeQuery(int gngIndex);
        /// <summary>
        /// Takes sample before packet, the reverse of TPeriodCmd, so a caller moving between the
        /// two must swap the arguments.
        /// </summary>
        void NoiseTechSamplePacket(int gngIndex, int sample, int packet);
        string NoiseTechSamplePacketQuery(int gngIndex);
        double PsdActualQuery(int gngIndex);
        void PsdCmd(int gngIndex, double psd);
        double PsdMinQuery(int gngIndex);
        double PsdMaxQuery(int gngIndex);
        double PsdQuery(int gngIndex);
        void RFFRequencyCmd(int gngIndex, double frequency);
        double RFFRequencyQuery(int gngIndex);
        /// <summary>
        /// Takes packet before sample; TPeriodQuery answers with both in one string.
        /// </summary>
        void TPeriodCmd(int gngIndex, int packet, int sample);
        string TPeriodQuery(int gngIndex);
        void TypeCmd(int gngIndex, NoiseType type);
        NoiseType TypeQuery(int gngIndex);
        void Reset();
    }
}
