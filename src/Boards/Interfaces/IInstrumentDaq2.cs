using Keysight.CCL.API.Common.Enums;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Boards.Interfaces;
using System;
using System.Reflection;

namespace Keysight.Uxm.Platform.Boards.Interfaces
{
    /// <summary>
    /// Per-channel extension of the capture unit. It also adds ICloneable, so every implementation
    /// must support copying.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IInstrumentDaq2 : IInstrumentDaq, ICloneable
    {
        #region Single channel

        /// <summary>
        /// Configures the sequencer mode for the SN channel index specified
        /// </summary>
        /// <param name="channel">SN channels</param>
        void InitiateCapture( int[] channel );

        /// <summary>
        /// Stops the sequencer mode for the SN channel index specified
        /// </summary>
        /// <param name="channel">SN channels</param>
        void AbortCapture( int[] channel );

        /// <summary>
        /// Issue the system trigger to simulate a new capture
        /// </summary>
        /// <param name="channel">SN channels</param>
        void FireTrigger( int[] channel );

        /// <summary>
        /// Disable the SN channel index specified
        /// </summary>
        /// <param name="channel">SN channel</param>
        void DisableChannel( int[] channel );

        /// <summary>
        /// Verify if the SN channel index specified is disabled
        /// </summary>
        /// <param name="channel">SN channel</param>
        /// <returns>True if disabled, False otherwise</returns>
        bool IsChannelDisabled( int channel );

        /// <summary>
        /// Configures and enable the SN channel index specified
        /// </summary>
        /// <param name="channel">SN channel</param>
        /// <param name="samples">The number of samples</param>
        /// <param name="rate">The bandwidth value</param>
        void EnableChannel( int channel, int samples, double rate );

        /// <summary>
        /// Verify the event if something was received before an enabled channel.
        /// </summary>
        /// <param name="numSamples">The number of samples expected</param>
        /// <param name="bw">The samplerate used by the cell</param>
        DaqParam GetChannelParameters( int channel );
        #endregion

        #region Settings

        /// <summary>
        /// Configures a specific SN channel index
        /// </summary>
        /// <param name="channel">The SN channel</param>
        /// <param name="eip">The expected input power</param>
        /// <param name="freqOffset">Frequency offset of the connector</param>
        /// <param name="rfFreq">RF frequency</param>
        void ConfigureChannel( int channel, double EIP, double freqOffset, double rfFreq );

        /// <summary>
        /// Configures a specific SN channel index
        /// </summary>
        /// <param name="channel">The SN channel</param>
        /// <param name="samples">The number of samples</param>
        /// <param name="rate">The samplerate used by the cell</param>
        void ConfigureChannel( int channel, int samples, SampleRate rate );

        /// <summary>
        /// Gets the configuration from a SN channel index
        /// </summary>
        /// <param name="channel">The SN channel</param>
        /// <param name="eip">The expected input power</param>
        /// <param name="freqOffset">Frequency offset of the connector</param>
        /// <param name="rfFreq">RF frequency</param>
        void GetChannelConfig( int channel, out double EIP, out double freqOffset, out double rfFreq );

        /// <summary>
        /// Configures the trigger of a SN channel index
        /// </summary>
        /// <param name="channel">The SN Channel</param>
        /// <param name="source">Desired Source</param>
        /// <param name="armDelay">The arm delay in seconds</param>
        /// <param name="preTrigger">The time was used in pretrigger.</param>
        /// <param name="delay">The time to wait after trigger event.</param>
        void SetTriggerCaptureConfig( int channel, TtgSource source, double armDelay, double preTrigger, double delay );

        /// <summary>
        /// Gets the trigger configuration of a SN channel index
        /// </summary>
        /// <param name="channel">The SN channel</param>
        /// <returns>Trigger configuration</returns>
        TriggerConfig GetTriggerCaptureConfig( int channel );

        /// <summary>
        /// Gets the event configuration
        /// </summary>
        /// <param name="channel">The SN channel</param>
        /// <param name="eventSystemCounter">The arm delay as the systemCounter of UXM instrument</param>
        /// <returns>True if the event configuration is set, False otherwise</returns>
        bool GetTimerEventConfig( int channel, out ulong eventSystemCounter );

        /// <summary>
        /// Gets the periodic configuration
        /// </summary>
        /// <param name="channel">The SN channel</param>
        /// <param name="sample">The sample [0-7999]</param>
        /// <param name="packetPeriod">The packet [0-134217727]</param>
        /// <param name="activationPeriodCounter">The Activation first periodic trigger</param>
        /// <returns>True if the event configuration is set, False otherwise</returns>
        bool GetTimerPeriodConfig( int channel, out uint sample, out uint packetPeriod, out uint activationPeriodCounter );

        /// <summary>
        /// Configures the Event trigger
        /// </summary>
        /// <param name="channel">The SN channel</param>
        /// <param name="systemCounter">The arm delay as the systemCounter of UXM instrument</param>
        void SetSingleEventTriggerConfig( int channel, ulong systemCounter );

        /// <summary>
        /// Configures the Periodic Trigger
        /// </summary>
        /// <param name="channel">The SN channel</param>
        /// <param name="sample">The sample [0-7999]</param>
        /// <param name="packet">The packet [0-134217727]</param>
        /// <param name="activatePeriodCounter">The Activation first periodic trigger</param>
        void SetPeriodicTriggerConfig( int channel, uint sample, uint packet, uint activatePeriodCounter );

        /// <summary>
        /// Configures the RFIC input cell to the SN channel index specified
        /// </summary>
        /// <param name="channel">The SN channel</param>
        /// <param name="tsInputCell">RFIC input cell zero-based: 0..15</param>
        void SetChannelLink( int channel, string tsInputCell );

        /// <summary>
        /// Configures the RFIC input cell and RFIC stream id to the SN channel index specified
        /// </summary>
        /// <param name="channel">The SN channel</param>
        /// <param name="tsInputCell">RFIC input cell zero-based: 0..15</param>
        /// <param name="stream">RFIC stream id zero-based: 0..5</param>
        void SetChannelLink( int channel, string tsInputCell, uint stream );

        /// <summary>
        /// Gets the RFIC input cell and RFIC stream id to the SN channel index specified
        /// </summary>
        /// <param name="channel">SN channel</param>
        /// <param name="tsInputCell">RFIC input cell zero-based: 0..15</param>
        /// <param name="stream">RFIC stream id zero-based: 0..5</param>
        void GetChannelLink( int channel, out uint tsInputCell, out uint stream );

        /// <summary>
        /// Configures the expected input power to the SN channel index specified
        /// </summary>
        /// <param name="channel">The SN channel</param>
        /// <param name="eip">Expected input power (dBm)</param>
        void SetChannelEip( int channel, double eip );

        /// <summary>
        /// Gets the expected input power to the SN channel index specified
        /// </summary>
        /// <param name="channel">The SN channel</param>
        /// <returns>Expected input power (dBm)</returns>
        double GetChannelEip( int channel );

        /// <summary>
        /// Configures the frequency offset to the SN channel index specified
        /// </summary>
        /// <param name="channel">SN channel</param>
        /// <param name="frequency">Frequency offset relative to the IQstreamer RF center frequency (Hz)</param>
        void SetChannelFrequencyOffset( int channel, double frequency );

        /// <summary>
        /// Gets the frequency offset to the SN channel index specified
        /// </summary>
        /// <param name="channel">The SN channel</param>
        /// <returns>Frequency offset relative to the IQstreamer RF center frequency (Hz)</returns>
        double GetChannelFrequencyOffset( int channel );

        /// <summary>
        /// Configures the source centre frequency rhe SN channel index specified
        /// </summary>
        /// <param name="channel">SN channel</param>
        /// <param name="rfFrequency">Source centre frequency (Hz)</param>
        void SetChannelRfFrequency( int channel, double rfFrequency );

        /// <summary>
        /// Gets the source centre frequency rhe SN channel index specified
        /// </summary>
        /// <param name="channel">SN channel</param>
        /// <returns>Source centre frequency (Hz)</returns>
        double GetChannelRfFrequency( int channel );

        /// <summary>
        /// Configures the antenna connector used by the SN channel index specified
        /// </summary>
        /// <param name="channel">SN channel</param>
        /// <param name="connector">Used antenna connector</param>
        void SetMapping( int channel, int connector );

        /// <summary>
        /// Gets the antenna connector used by the SN channel index specified
        /// </summary>
        /// <param name="channel">SN channel</param>
        /// <returns>Used antenna connector</returns>
        uint GetMapping( int channel );

        /// <summary>
        /// Configures the technology periodic trigger to the SN channel index specified
        /// </summary>
        /// <param name="channel">SN channel</param>
        /// <param name="techPacket">Packet part of the technology period</param>
        /// <param name="techSample">Sample part of the technology period</param>
        void SetChannelTimedPeriod( int channel, uint techPacket, uint techSample );

        /// <summary>
        /// Gets the technology periodic trigger to the SN channel index specified
        /// </summary>
        /// <param name="channel">SN channel</param>
        /// <param name="techPacket">Packet part of the technology period</param>
        /// <param name="techSample">Sample part of the technology period</param>
        void GetChannelTimedPeriod( int channel, out uint techPacket, out uint techSample );

        /// <summary>
        /// Configures the arm delay of a SN channel index
        /// </summary>
        /// <param name="channel">The SN Channel</param>
        /// <param name="armDelay">The arm delay in seconds</param>
        void SetTriggerCaptureArmDelay( int channel, double armDelay );

        /// <summary>
        /// Configures the post acquisition delay to the SN channel index specified
        /// </summary>
        /// <param name="channel">SN channel</param>
        /// <param name="delay">Post acquisition delay (s)</param>
        void SetTriggerCaptureDelay( int channel, double delay );

        /// <summary>
        /// Configures the pretrigger delay to the SN channel index specified
        /// </summary>
        /// <param name="channel">SN channel</param>
        /// <param name="pretrigger">Pre-Trigger (s)</param>
        void SetTriggerCapturePretrigger( int channel, double pretrigger );


        /// <summary>
        /// Sets the source trigger to the SN channel index specified
        /// </summary>
        /// <param name="channel">SN channel</param>
        /// <param name="source">The SN source to use</param>
        void SetTriggerSource( int channel, TtgSource source );

        #endregion
    }
}
