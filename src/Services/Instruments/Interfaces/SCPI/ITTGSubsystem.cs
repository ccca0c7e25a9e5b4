/*
 * Declares the TTG command contract. Except for the two blanking commands, every member names its
 * target by unit and dcb after its own arguments, and most also take a trigger number first. Most
 * settings pair a Cmd with a Query that takes the same trigger, unit and dcb.
 */
namespace Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI
{
    /// <summary>
    /// Handlers of the TTG (TTG:TRG, TTG:MTOut, SYSTem:TTG) SCPI commands, one method per command or query.
    /// </summary>
    public interface ITTGSubsystem
    {
        /// <summary>
        /// Takes the connector as SCPIConnectors, which converts implicitly to and from the domain
        /// ConnectorId, while BlankingStateCmd takes a plain integer.
        /// </summary>
        void BlankingConnectorStateCmd(SCPIConnectors connector, int state);
        void BlankingStateCmd(int connector, int state);
        void GSignalODelayCmd(int trigger, int delay, int unit, int dcb);
        int GSignalODelayQuery(int trigger, int unit, int dcb);
        void GSignalTimeCmd(int trigger, TrigTimerCounterType type, long time, int unit, int dcb);
        string GSignalTimeQuery(int trigger, int unit, int dcb);
        void GSignalPatternCmd(int trigger, string pattern, int unit, int dcb);
        string GSignalPatternQuery(int trigger, int unit, int dcb);
        void MeasOutCModeCmd(int trigger, int state, int unit, int dcb);
        int MeasOutCModeQuery(int trigger, int unit, int dcb);
        /// <summary>
        /// The only member with neither a trigger argument nor a matching command.
        /// </summary>
        int MeasOutDelayQuery(int unit, int dcb);
        void MeasOutWidthCmd(int trigger, int width, int unit, int dcb);
        int MeasOutWidthQuery(int trigger, int unit, int dcb);
        void ProtocolDelayCmd(int trigger, int delay, int unit, int dcb);
        int ProtocolDelayQuery(int trigger, int unit, int dcb);
        void ProtocolWidthCmd(int trigger, int width, int unit, int dcb);
        int ProtocolWidthQuery(int trigger, int unit, int dcb);
        void StateCmd(int trigger, int state, int unit, int dcb);
        int StateQuery(int trigger, int unit, int dcb);
        void TimedDelayCmd(int trigger, int delay, int unit, int dcb);
        int TimedDelayQuery(int trigger, int unit, int dcb);
        void TimedPeriodCmd(int trigger, int period, int unit, int dcb);
        int TimedPeriodQuery(int trigger, int unit, int dcb);
        /// <summary>
        /// The counter is read by type, as for the AWG timer: with PacketAndSample the packet sits
        /// above bit 32 and the sample in the low 32 bits.
        /// </summary>
        void TimedTimeCmd(int trigger, TrigTimerCounterType type, long counter, int unit, int dcb);
        string TimedTimeQuery(int trigger, int unit, int dcb);
        void TimedWidthCmd(int trigger, int width, int unit, int dcb);
        int TimedWidthQuery(int trigger, int unit, int dcb);
        void TypeCmd(int trigger, TrigType type, int unit, int dcb);
        TrigType TypeQuery(int trigger, int unit, int dcb);
        void Reset(int unit, int dcb);
        void TPeriodCmd(int trigger, int packet, int sample, int unit, int dcb);
        string TPeriodQuery(int trigger, int unit, int dcb);
    }
}
