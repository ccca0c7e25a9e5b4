namespace Keysight.Uxm.Platform.Boards.Interfaces
{
    #region BBIQ

    /// <summary>
    /// Defines BBIQ antennas
    /// </summary>
    public enum Antenna
    {
        /// <summary>
        /// TX and RX share the values 1 and 2, so TX1 equals RX1 and TX2 equals RX2. Parsing or
        /// printing a value cannot tell the two directions apart.
        /// </summary>
        TX1 = 1,
        TX2 = 2,
        RX1 = 1,
        RX2 = 2,
    };

    #endregion

    /// <summary>
    /// AWG play mode
    /// </summary>
    public enum AwgPlayMode
    {
        SING,
        REP
    };

    /// <summary>
    /// Sample frequency for AWG
    /// </summary>
    public enum AwgSamplingFrequency
    {
        /// <summary>
        /// The value is the sampling rate in kHz. For example, Sample_30_72 is 30720 kHz, which is
        /// 30.72 MHz.
        /// </summary>
        Sample_30_72 = 30720,
        Sample_122_88 = 122880,
        Sample_245_76 = 245760,
        Sample_491_52 = 491520
    };

    /// <summary>
    /// AWG stream mode
    /// </summary>
    public enum AwgStreamMode
    {
        NORM,
        PNO,
        TSST
    };

    /// <summary>
    /// Bandwidth
    /// </summary>
    public enum Bandwidth
    {
        /// <summary>
        /// Only the first member is numbered explicitly, so Bw800MHz is 1. IInstrumentRF.SetBW
        /// takes this same 0 or 1.
        /// </summary>
        Bw100MHz = 0,
        Bw800MHz,
    };

    /// <summary>
    /// The actions that can be performed on a cell. 
    /// These actions are the inverted states of the cell. 
    /// for example: the action ON will change the state of a OFF cell to ON.
    /// </summary>
    public enum CellState
    {
        /// <summary>
        /// The members start at 1, so the default value 0 of this enum is not a named member.
        /// </summary>
        ON = 1,
        OFF,
        ERROR
    };

    /// <summary>
    /// Configuration mode
    /// </summary>
    public enum ConfMode
    {
        /// <summary>
        /// The members start at 1, so the default value 0 of this enum is not a named member.
        /// </summary>
        SPLIT = 1,
        JOIN
    };

    /// <summary>
    /// Counter Type
    /// </summary>
    public enum CounterType
    {
        /// <summary>
        /// SYST is 0 and the next members follow as 1, 2 and 3, so inserting a member would shift
        /// every later value.
        /// </summary>
        SYST = 0,
        PSAM,
        SAMP,
        PSP
    }

    /// <summary>
    /// Cell connectors
    /// </summary>
    public enum DownlinkCell
    {
        /// <summary>
        /// DL1 is 1 and the members run to DL16, which is 16, so the member value equals the cell
        /// number.
        /// </summary>
        DL1 = 1,
        DL2,
        DL3,
        DL4,
        DL5,
        DL6,
        DL7,
        DL8,
        DL9,
        DL10,
        DL11,
        DL12,
        DL13,
        DL14,
        DL15,
        DL16
    };

    /// <summary>
    /// Generic Noise Generator type
    /// </summary>
    public enum GngType
    {
        /// <summary>
        /// CONS is 0, so a GngType that was never assigned reads as CONS.
        /// </summary>
        CONS,
        PATT
    };

    /// <summary>
    /// Represents the frequency ranges
    /// </summary>
    public enum FrequencyPath
    {
        Path0 = 0,
        Path1 = 1,
        Path2 = 2,
        Path3 = 3
    }

    #region RF
    /// <summary>
    /// Defines Antenna mode
    /// </summary>
    public enum AntennaMode
    {
        /// <summary>
        /// The values are fixed explicitly, so reordering the members does not change what they
        /// mean.
        /// </summary>
        Loopback = 0,
        RfPort   = 1,
        Atc      = 2
    }
    #endregion
}
