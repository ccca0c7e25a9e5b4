namespace Keysight.Uxm.Platform.Boards.Interfaces
{
    /// <summary>
    /// IInstrumentBBIQ interface
    /// </summary>
    public interface IInstrumentBBIQ : IInstrumentBase, IInstrumentStatus
    {
        #region Methods Interface

        #region AntennaConfiguration

        /// <summary>
        /// Sets the number of antennas.
        /// </summary>
        /// <param name="antenna">The number of antennas</param>
        void SetNumberOfAntennas(int antenna);
        
        /// <summary>
        /// Gets the number of antennas.
        /// </summary>
        /// <returns>The numbers of antennas</returns>
        int GetNumberOfAntennas();

        #endregion

        #region MAC
        /// <summary>
        /// Configure local MAC address
        /// </summary>
        /// <param name="macAddress">Antenna ID</param>
        void SetLocalMACAddress(string macAddress);

        /// <summary>
        /// Read local MAC address
        /// </summary>
        /// <returns>Antenna ID</returns>
        string GetLocalMACAddress();

        /// <summary>
        /// Configure remote MAC address
        /// </summary>
        /// <param name="macAddress">Antenna ID</param>
        void SetRemoteMACAddress(string macAddress);

        /// <summary>
        /// Read remote MAC address
        /// </summary>
        /// <returns>Antenna ID</returns>
        string GetRemoteMACAddress();
        #endregion

        #region Timing

        /// <summary>
        /// Sets the timing advance.
        /// </summary>
        /// <param name="timingAdvance">The timing advance</param>
        void SetTimingAdvance(int timingAdvance);

        /// <summary>
        /// Gets the timing advance.
        /// </summary>
        /// <returns>Timing Advance in 16ns units</returns>
        int GetTimingAdvance();

        #endregion

        #endregion
    }
}
