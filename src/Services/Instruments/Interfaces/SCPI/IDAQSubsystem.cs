/*
 * Declares the data acquisition handlers, each addressed by a channel except Reset. They cover
 * channel configuration (eip, mapping, RF frequency, offset), capture and link enabling, arm
 * delay, delay, pretrigger and timers, and the init, abort, fetch and trigger source members.
 */
namespace Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI
{
    /// <summary>
    /// Handlers of the DAQ (CONFigure:CHANnel, TRIGger:DAQ, CAPTure, SYSTem:DAQ) SCPI commands, one method per command or query.
    /// </summary>
    public interface IDAQSubsystem
    {
        void Reset();
        void ConfigureEIPCmd(int channel, double eip);
        double ConfigureEIPQuery(int channel);
        void ConfigureMappingCmd(int channel, int connector);
        int ConfigureMappingQuery(int channel);
        void ConfigureRFFrequencyCmd(int channel, double rfFreq);
        double ConfigureRFFrequencyQuery(int channel);
        void ConfigureFreqOffsetCmd(int channel, double frequency);
        double ConfigureFreqOffsetQuery(int channel);
        /// <summary>
        /// Multi-value settings such as the packet and sample periods are set as separate ints but
        /// read back as one string.
        /// </summary>
        void PacketSamplePeriodCmd(int channel, int packet, int sample);
        string PacketSamplePeriodQuery(int channel);
        /// <summary>
        /// Capture is enabled with a sample count and a SamplingRate value, and its query returns a
        /// string.
        /// </summary>
        void EnableCaptureCmd(int channelId, int sample, Model.Interface.SamplingRate rate);
        string EnableCaptureQuery(int channel);
        void DisableCaptureCmd(int channel);
        string DisableCaptureQuery(int channel);
        /// <summary>
        /// Downlink and uplink links are enabled with an output or input cell id plus a stream or
        /// connector number. Both directions share one EnableLinkQuery and one DisableLinkCmd.
        /// </summary>
        void EnableDlLinkCmd(int channel, Model.Interface.OutputCellId cellId, int streamOrconnector);
        string EnableLinkQuery(int channel);
        void EnableUlLinkCmd(int channel, Model.Interface.InputCellId cellId, int streamOrconnector);
        void DisableLinkCmd(int channel);
        string DisableLinkQuery(int channel);
        void ArmDelayCmd(int channel, int armDelay);
        int ArmDelayQuery(int channel);
        void DelayCmd(int channel, int delay);
        int DelayQuery(int channel);
        void PretriggerCmd(int channel, int pretrig);
        int PretriggerQuery(int channel);
        /// <summary>
        /// The timer period adds an activation counter to the packet and sample values, and a timer
        /// event is set as a double system time.
        /// </summary>
        void TimerPeriodCmd(int channel, int packet, int sample, int actCounter);
        string TimerPeriodQuery(int channel);
        void TimerEventCmd(int channel, double systemTime);
        double TimerEventQuery(int channel);
        /// <summary>
        /// InitCmd takes a timeout, and FetchData returns the data as a string.
        /// </summary>
        void InitCmd(int channel, int timeout);
        void AbortCmd(int channel);
        string FetchData(int channel);
        /// <summary>
        /// The trigger source is a DAQTriggerSource value, set and queried per channel.
        /// </summary>
        void SourceCmd(int channel, DAQTriggerSource source);
        DAQTriggerSource SourceQuery(int channel);
    }
}
