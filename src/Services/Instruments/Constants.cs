namespace Keysight.Uxm.Platform.Services.Instruments
{
    /// <summary>
    /// Constants
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// Number of transmitters on a board.
        /// In HiSLIP, the first is Tx1 (onboard CW) and the rest are UL/DL Tx
        /// </summary>
        public const int MaxTxChannels = 8;

        /// <summary>
        /// Number of receivers on a SPS
        /// In HiSLIP, this is the number of DAQ channels available
        /// </summary>
        public const int MaxRxChannels = 4;
        /// <summary>
        /// Number of AoA objects on a board.
        /// </summary>
        public const int MaxAoAObjects = 4;
        /// <summary>
        /// Maximum number of output RX streams per cell
        /// </summary>
        public const int MaxOutputStreams = 32;
        /// <summary>
        /// Maximum number of input RX streams per cell
        /// </summary>
        public const int MaxInputStreams = 16;
        /// <summary>
        /// Total number of connectors
        /// </summary>
        public const int ConnectorsCount = 8;
        /// <summary>
        /// Total number of Triggers connectors
        /// </summary>
        public const int TriggerConnectorsCount = 6;
        /// <summary>
        /// The maximum number of cells possible
        /// </summary>
        public const int MaxCells = 16;
        /// <summary>
        /// This is the same base 100 that the SCPI Common Constants add to counts (UL_INDEX = 100 +
        /// 16 = 116). The two classes are separate, so changing one does not change the other.
        /// </summary>
        public const int ArrayOffset = 100;

    }

}
