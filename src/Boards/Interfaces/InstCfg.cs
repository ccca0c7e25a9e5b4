using Keysight.HiSlip.Client.Instruments;

namespace Keysight.Uxm.Platform.Boards.Interfaces
{
    /// <summary>
    ///  UXM Trigger Transceiver (TTG) trigger configuration.
    /// </summary>
    public class TriggerConfig
    {
        /// <summary>
        /// TTG trigger arming delay.
        /// </summary>
        public ulong ArmDelay;

        /// <summary>
        /// Output trigger delay or gating time into the software.
        /// </summary>
        public int Delay;

        /// <summary>
        /// Trigger on pretrigger value (samples) for the software gating unit.
        /// </summary>
        public uint Pretrigger;

        /// <summary>
        /// Indicates the TTG source of trigger input.
        /// </summary>
        public TtgSource Source;
    }

    /// <summary>
    /// Acquisition settings: how many samples to capture and at what rate.
    /// </summary>
    public class DaqParam
    {
        /// <summary>
        /// Samples to be captured
        /// </summary>
        public int Samples;

        /// <summary>
        /// Time between samples
        /// </summary>
        public SampleRate Rate;
    }
}
