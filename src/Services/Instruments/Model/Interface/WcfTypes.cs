using System.Runtime.Serialization;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface
{
    /// <summary>
    /// Noise generator bandwidths. The first twelve members have their own numbers (Utils
    /// converts them case by case); every other member stores its bandwidth in MHz times 100,
    /// so Bw3_96Mhz is 396.
    /// </summary>
    public enum AWGNBandwidth
    {
        Bw400Mhz = 0,
        Bw200Mhz = 1,
        Bw100Mhz = 2,
        Bw1_08Mhz = 3,
        Bw1_80Mhz = 4,
        Bw2_70Mhz = 5,
        Bw4_50Mhz = 6,
        Bw5_76Mhz = 7,
        Bw9_00Mhz = 8,
        Bw11_52Mhz = 9,
        Bw13_50Mhz = 10,
        Bw18_00Mhz = 11,
        Bw3_96Mhz = 396,
        Bw7_92Mhz = 792,
        Bw8_64Mhz = 864,
        Bw9_36Mhz = 936,
        Bw12_96Mhz = 1296,
        Bw13_68Mhz = 1368,
        Bw14_22Mhz = 1422,
        Bw17_28Mhz = 1728,
        Bw18_36Mhz = 1836,
        Bw19_08Mhz = 1908,
        Bw22_32Mhz = 2232,
        Bw23_40Mhz = 2340,
        Bw23_94Mhz = 2394,
        Bw27_36Mhz = 2736,
        Bw28_08Mhz = 2808,
        Bw28_80Mhz = 2880,
        Bw36_72Mhz = 3672,
        Bw38_16Mhz = 3816,
        Bw38_88Mhz = 3888,
        Bw46_08Mhz = 4608,
        Bw46_80Mhz = 4680,
        Bw47_52Mhz = 4752,
        Bw47_88Mhz = 4788,
        Bw48_60Mhz = 4860,
        Bw56_88Mhz = 5688,
        Bw58_32Mhz = 5832,
        Bw66_96Mhz = 6696,
        Bw68_04Mhz = 6804,
        Bw77_04Mhz = 7704,
        Bw78_12Mhz = 7812,
        Bw87_12Mhz = 8712,
        Bw88_20Mhz = 8820,
        Bw95_04Mhz = 9504,
        Bw97_20Mhz = 9720,
        Bw98_28Mhz = 9828,
        Bw190_08Mhz = 19008,
        Bw380_16Mhz = 38016,
    }

    /// <summary>
    /// DAQ capture fired by the format (protocol L1) board of Technology on an event of the cells
    /// in CellId (mask: bit 0 = cell 1); the event is the subclass.
    /// </summary>
    [DataContract]
    [KnownType(typeof(PRACHTrigger)), KnownType(typeof(PowerTrigger)), KnownType(typeof(EVMAboveTrigger))]
    [KnownType(typeof(EVMUnderTrigger)), KnownType(typeof(ExpectedChannelTrigger))]
    public class FormatTrigger : DaqTrigger
    {
        [DataMember] public FormatTechnology Technology { get; set; }
        [DataMember] public int CellId { get; set; }
    }

    /// <summary>
    /// Fires when a PRACH is detected.
    /// </summary>
    [DataContract]
    public class PRACHTrigger : FormatTrigger
    {
    }

    /// <summary>
    /// Fires when the received power passes Power (dBm).
    /// </summary>
    [DataContract]
    public class PowerTrigger : FormatTrigger
    {
        [DataMember] public double Power { get; set; }
    }

    /// <summary>
    /// Fires when the EVM (percent) of ProtocolChannel is above EVM.
    /// </summary>
    [DataContract]
    public class EVMAboveTrigger : FormatTrigger
    {
        [DataMember] public ProtocolChannel ProtocolChannel { get; set; }
        [DataMember] public uint EVM { get; set; }
    }

    /// <summary>
    /// Fires when the EVM (percent) of ProtocolChannel is under EVM.
    /// </summary>
    [DataContract]
    public class EVMUnderTrigger : FormatTrigger
    {
        [DataMember] public ProtocolChannel ProtocolChannel { get; set; }
        [DataMember] public uint EVM { get; set; }
    }

    /// <summary>
    /// Fires when ProtocolChannel is received.
    /// </summary>
    [DataContract]
    public class ExpectedChannelTrigger : FormatTrigger
    {
        [DataMember] public ProtocolChannel ProtocolChannel { get; set; }
    }
}
