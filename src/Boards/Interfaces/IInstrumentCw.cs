using System;
using System.Reflection;

namespace Keysight.Uxm.Platform.Boards.Interfaces
{
    /// <summary>
    /// The attribute keeps this interface's names unchanged by name-mangling build tools, so code
    /// that binds to it by name keeps working.
    /// </summary>
    [Obfuscation( Exclude = true )]
    public interface IInstrumentCw : IInstrumentBase
    {

        #region Events

        /// <summary>
        /// Raised with an int argument; the argument's meaning is defined by each implementation.
        /// </summary>
        event EventHandler<int> PowerAdjusted;

        event EventHandler BoardDisconnected;

        #endregion

        #region CW mode
        /// <summary>
        /// Set mapping between channel and connector.
        /// </summary>
        /// <param name="connector">Connector ID</param>
        /// <param name="channel">Channel ID</param>
        void SetMapping(int channel, int[] antennaConnector);

        /// <summary>
        /// Get mapping between channel and connector.
        /// </summary>
        /// <param name="connector">Connector ID</param>
        /// <returns>Channel ID</returns>
        int GetMapping(int channel);

        /// <summary>
        /// Turn CW on/off
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="on">true - On, false - Off</param>
        void SetState(int channel, bool b);

        /// <summary>
        /// Get on/off state for CW
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>true - On, false - Off</returns>
        bool GetState(int channel);

        /// <summary>
        /// Configure CW frequency offset
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="freq">Frequency (Hz)</param>
        void SetFrequencyOffset(int channel, double freq);

        /// <summary>
        /// Get CW frequency offset
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>Frequency (Hz)</returns>
        double GetFrequencyOffset(int channel);

        /// <summary>
        /// Get the maximum frequency offset
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>Frequency (Hz)</returns>
        double GetMaxFrequencyOffset(int channel);

        /// <summary>
        /// Get the minimum frequency offset
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>Frequency (Hz)</returns>
        double GetMinFrequencyOffset(int channel);

        /// <summary>
        /// Configure channel Power
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="power">Power (dBm)</param>
        void SetPower(int channel, double power);

        /// <summary>
        /// Get configured channel Power
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>Power (dBm)</returns>
        double GetPower(int channel);

        /// <summary>
        /// Get actual channel Power
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>Power (dBm)</returns>
        double GetActualPower(int channel);

        /// <summary>
        /// Get the maximum allowed Power for the channel with respect to the configured backoff 
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>Power (dBm)</returns>
        double GetMaxPower(int channel);

        /// <summary>
        /// Get the minimum allowed Power for the channel
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>Power (dBm)</returns>
        double GetMinPower(int channel);

        #endregion
    }
}
