using System;
using System.Reflection;

namespace Keysight.Uxm.Platform.Boards.Interfaces
{

    /// <summary>
    /// Capture-unit contract. The parameterless calls act on all channels, while IInstrumentDaq2
    /// adds per-channel overloads.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IInstrumentDaq : IInstrumentBase, IDisposable
	{
        /// <summary>
        /// Start the data monitoring
        /// </summary>
        void StartMonitoring();

        /// <summary>
        /// Stop monitoring
        /// </summary>
        void StopMonitoring();

        #region Events

        /// <summary>
        /// IQ Ready event handler
        /// </summary>
        event EventHandler<int> OnCaptureReady;
        
        /// <summary>
        /// Lets listeners react when the board connection is lost.
        /// </summary>
        event EventHandler BoardDisconnected;            
         
        #endregion

        /// <summary>
        /// Configures the sequencer mode for BOARD_1042
        /// </summary>
        void InitiateCapture();

        /// <summary>
        /// Stops sequencer mode for BOARD_1042
        /// </summary>
        void AbortCapture();

        #region Trigger Configuration

        /// <summary>
        /// Sets the trigger configuration
        /// </summary>
        /// <param name="source">Source</param>
        /// <param name="armDelay">Arm Delay (s)</param>
        /// <param name="preTrigger">Pre Trigger (samples) X2)</param>
        /// <param name="delay">Delay after Trigger</param>
        void SetTriggerCaptureConfig( TtgSource source, ulong armDelay, uint preTrigger, int delay );

        /// <summary>
        /// Configures the Periodic Trigger
        /// </summary>
        /// <param name="sample">The sample [0-7999]</param>
        /// <param name="packet">The packet [0-134217727]</param>
        /// <param name="activatePeriodCounter">The Activation first periodic trigger</param>
        void SetPeriodicTriggerConfig( uint sample, uint packet, uint activatePeriodCounter );

        /// <summary>
        /// Configures the Event trigger
        /// </summary>
        /// <param name="systemCounter">The arm delay as the systemCounter of UXM instrument</param>
        void SetSingleEventTriggerConfig( ulong systemCounter );

        /// <summary>
        /// Gets the trigger configuration.
        /// </summary>
        /// <param name="armDelay">The arm delay in seconds</param>
        /// <param name="delay">The time to wait after trigger event.</param>
        /// <param name="pretrigger">The used pretrigger number.</param>
        /// <param name="ttgSource">Configured trigger source</param>
        /// <exception cref="InvalidTriggerSourceUsedException">An invalid trigger souce was used</exception>
        void GetTriggerCaptureConfig( out ulong armDelay, out int delay, out uint pretrigger, out TtgSource ttgSource );

        /// <summary>
        /// Gets the timer trigger configuration
        /// </summary>
        /// <param name="sample">The sample [0-7999]</param>
        /// <param name="packetPeriod">The packet [0-134217727]</param>
        /// <param name="activationPeriorCounter">The Activation first periodic trigger</param>
        /// <param name="eventSystemCounter">The arm delay as the systemCounter of UXM instrument</param>
        /// <exception cref="InvalidOperationException">An invalid trigger souce was used</exception>
        void GetTimerTriggerConfig( out uint sample, out uint packetPeriod, out uint activationPeriorCounter, out ulong eventSystemCounter );

        #endregion

        #region Channel Configuration

        /// <summary>
        /// Configures a specific channel
        /// </summary>
        /// <param name="channel">SN Channels</param>
        /// <param name="samples">The number of samples</param>
        /// <param name="port">Configured RF Input Port</param>
        void ConfigureChannel( int channel, int samples, InputPort port );

        /// <summary>
        /// Configures a specific channel
        /// </summary>
        /// <param name="channel">SN Channels</param>
        /// <param name="size">Number of acquired samples</param>
        /// <param name="port">Configured RF Input Port</param>
        void GetChannelConfig( int channel, out int size, out InputPort bw );

        /// <summary>
        /// Configures all the Channels
        /// </summary>
        /// <param name="samples">Number of Samples</param>
        /// <param name="port">Configured RF Input port ("Low Band" or "High Band")</param>
        void ConfigureAllChannel( int samples, string port );

        #endregion

        /// <summary>
        /// Starts the acquisition and gets the data associated to a specific channel.
        /// </summary>
        /// <param name="channel">SN Channel</param>
        /// <param name="iqFtpFile">FTP Address of IQ</param>
        /// <param name="gainFile">FTP Address of gain</param>
        /// <returns>Data timestamp</returns>
        ulong Fetch( int channel, string iqFtpFile, string gainFile, int timeout );

        /// <summary>
        /// configures the trigger
        /// </summary>
        void FireTrigger();
    }
}
