using System.Reflection;

namespace Keysight.Uxm.Platform.Boards.Interfaces
{
    /// <summary>
    /// Contract for the RF front end. The antennas are chosen with the Antenna enum.
    /// </summary>
    [Obfuscation(Exclude = true)]
	public interface IInstrumentRF : IInstrumentBase
    {
		#region Methods Interface

        /// <summary>
        /// Returns the radio status.
        /// </summary>
        string GetRadioStatus();

        /// <summary>
        /// Returns the radio service state.
        /// </summary>
        string GetRadioServiceState();

        #region Gains
        /// <summary>
        /// Reads the antenna overall gain [dB]
        /// </summary>
        /// <param name="antenna">Antenna</param>
        /// <returns>Overall antenna gain</returns>
        double GetGain(Antenna antenna);

        #endregion

        #region Bandwidth

        /// <summary>
        /// Defines the bandwidth to be used.
        /// MAX 26942: BW = 0 For LTE Cal the PPM+ instruments can run 100MHz and 800MHz.
        ///                   We will simulate the 80MHz and 400MHz by configuring the instrumet in Alfalink mode.
        ///            BW = 1.
        /// </summary>
        /// <param name="bw">Value containing 0 or 1</param>
        void SetBW(int bw);

        #endregion

        #region Eip (RF Power Level)

        /// <summary>
        /// Defines the expected input power 
        /// </summary>
        /// <param name="antenna">Antenna to be configured</param>
        /// <param name="power">Input level [dBm]</param>
        void SetEIP(Antenna antenna, double power);

        #endregion

        #region RF

        #region Frequencies

        /// <summary>
        /// Defines the DL RF frequency
        /// </summary>
        /// <param name="freq">Reference frequency in DL [Hz]</param>
        void SetRxFreq(double freq);

        #endregion

        /// <summary>
        /// Defines the configuration mode of the antenna
        /// </summary>
        /// <param name="antenna">Antenna to be configured</param>
        /// <param name="confMode">Configuration mode.  Join: TX1/TX2 works together.  Split: TX1 and TX2 work separately</param>
        void SetConfigMode(Antenna antenna, ConfMode confMode);

        /// <summary>
        /// Enables/disables RX mute
        /// </summary>
        /// <param name="mute">Mute turned on</param>
        void SetRxMuteState(bool mute);

        /// <summary>
        /// Enables/disables TX mute
        /// </summary>
        /// <param name="mute">Mute turned on</param>
        void SetTxMuteState(bool mute);

        /// <summary>
        /// Defines the UL RF frequency
        /// </summary>
        /// <param name="freq">Reference frequency in UL [Hz]</param>
        void SetTxFreq(double freq);

        #endregion

        /// <summary>
        /// Disable all RF transceivers inside an instrument
        /// </summary>
        void DisableRFTransceivers();

        #endregion
    }
}
