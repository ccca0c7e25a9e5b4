using D = Keysight.InstrumentServices.Common.Domain.Direction;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface
{
    /// <summary>
    /// Direction as clients give it. Each member has the value of the domain Direction of the
    /// same meaning, since the services cast one onto the other.
    /// </summary>
    public enum Direction
    {
        Out = D.Out,
        Output = D.Out,
        In = D.In,
        Both = D.Both,
        Transmit = D.TX,
        Receive = D.RX,
        DownlinkEdge = D.Downlink,
        UplinkEdge = D.Uplink,
        Tx = D.Tx,
        Rx = D.Rx,
        TxRx = D.TxRx,
    }

    /// <summary>
    /// Direction of a compensation port.
    /// </summary>
    public enum PortDirection
    {
        Input,
        Output,
        Both,
        // A signal's direction seen from the port: uplink comes in, downlink goes out.
        Uplink = Input,
        Downlink = Output,
    }

    public enum AwgMode
    {
        OFF,
        AwgStandard,
        ArbWFM,
    }

    public enum PlayMode
    {
        Continuous,
        CIQPlayOnly,
    }

    /// <summary>
    /// AWG sampling frequencies; the value is the frequency in kHz.
    /// </summary>
    public enum SamplingFrequency
    {
        Fs_30_72M = 30720,
        Fs_61_44M = 61440,
        Fs_122_88M = 122880,
        Fs_245_76M = 245760,
        Fs_491_52M = 491520,
    }

    /// <summary>
    /// DAQ capture sampling rates.
    /// </summary>
    public enum SamplingRate
    {
        Rate122880k = 122880000,
        _1228800HZ = 1228800,
    }

    /// <summary>
    /// Both spellings are used; the names are in this order so that ToString gives "LTE" and "NR",
    /// the Technology names of the format instruments they are compared with.
    /// </summary>
    public enum FormatTechnology
    {
        None,
        Lte,
        LTE = Lte,
        NR,
        Nr = NR,
    }

    public enum RadioHeadMode
    {
        Standby,
        Normal,
        Calibration,
    }

    public enum ModemTestMode
    {
        Off,
        On,
    }

    public enum FirmwareUpdateState
    {
        Idle,
        Updating,
        Done,
        Failed,
    }

    public enum EmulationState
    {
        Stopped,
        Running,
        Paused,
    }

    public enum SequenceType
    {
        Periodic,
        Stepped,
    }

    public enum TriggerInputSource
    {
        Sync,
        Threshold,
        Measure,
    }

    /// <summary>
    /// Acquisition sampling frequency of the UE calibration analyzer; the value is in kHz.
    /// </summary>
    public enum ServiceSamplingFrequency
    {
        Fs_30_72M = 30720,
        Fs_61_44M = 61440,
        Fs_122_88M = 122880,
    }

    /// <summary>
    /// Fading (propagation) models. With the correlation, the name makes the folder of the
    /// emulation files in the fading folder: "{model}_{correlation}".
    /// </summary>
    public enum EmulationModel
    {
        EPA5,
        EVA5,
        EVA70,
        ETU70,
        ETU300,
        TDLA30,
        TDLB100,
        TDLC300,
    }

    /// <summary>
    /// Antenna correlation of a fading emulation; the Xpol ones are cross-polarized (even MxN).
    /// </summary>
    public enum Correlation
    {
        Low,
        Medium,
        MediumA,
        High,
        XpolLow,
        XpolMedium,
        XpolHigh,
    }
}
