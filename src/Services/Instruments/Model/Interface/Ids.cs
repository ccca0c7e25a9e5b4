using D = Keysight.InstrumentServices.Common.Domain.ConnectorId;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface
{
    /// <summary>
    /// RF connectors as clients name them. Every member has the name and value of the domain
    /// ConnectorId member (the services cast between the two by value and map them by name);
    /// MMW_n are the alignment names of the mmWave heads, IF_n and LF_n the alignment ports.
    /// </summary>
    public enum ConnectorId
    {
        NONE = D.NONE,
        None = D.None,
        Unknown = D.Unknown,
        Connector1 = D.Connector1,
        Connector2 = D.Connector2,
        Connector3 = D.Connector3,
        Connector4 = D.Connector4,
        Connector5 = D.Connector5,
        Connector6 = D.Connector6,
        Connector7 = D.Connector7,
        Connector8 = D.Connector8,
        Connector9 = D.Connector9,
        Connector10 = D.Connector10,
        Connector11 = D.Connector11,
        Connector12 = D.Connector12,
        Connector13 = D.Connector13,
        Connector14 = D.Connector14,
        Connector15 = D.Connector15,
        Connector16 = D.Connector16,
        ANDROMEDA_BBMG = D.ANDROMEDA_BBMG,
        LTEA_ATPB = D.LTEA_ATPB,
        ChannelCard1 = D.ChannelCard1,
        ChannelCard2 = D.ChannelCard2,
        mmWave1 = D.mmWave1,
        mmWave2 = D.mmWave2,
        mmWave3 = D.mmWave3,
        mmWave4 = D.mmWave4,
        mmWave5 = D.mmWave5,
        mmWave6 = D.mmWave6,
        mmWave7 = D.mmWave7,
        mmWave8 = D.mmWave8,
        MMW_1 = D.mmWave1,
        MMW_2 = D.mmWave2,
        MMW_3 = D.mmWave3,
        MMW_4 = D.mmWave4,
        MMW_5 = D.mmWave5,
        MMW_6 = D.mmWave6,
        MMW_7 = D.mmWave7,
        MMW_8 = D.mmWave8,
        IF_1 = 301,
        IF_2 = 302,
        IF_3 = 303,
        IF_4 = 304,
        LF_1 = 401,
        LF_2 = 402,
        LF_3 = 403,
        LF_4 = 404,
        LF_5 = 405,
        LF_6 = 406,
        LF_7 = 407,
        LF_8 = 408,
    }

    /// <summary>
    /// Transmit channels: 1-8 on the first unit, 101-108 on the second (100 per extra unit).
    /// </summary>
    public enum ChannelId
    {
        None = 0,
        Channel1 = 1,
        Channel2 = 2,
        Channel3 = 3,
        Channel4 = 4,
        Channel5 = 5,
        Channel6 = 6,
        Channel7 = 7,
        Channel8 = 8,
        Channel101 = 101,
        Channel102 = 102,
        Channel103 = 103,
        Channel104 = 104,
        Channel105 = 105,
        Channel106 = 106,
        Channel107 = 107,
        Channel108 = 108
    }

    /// <summary>
    /// Receive channels: 1-4 on the first unit, 101-104 on the second.
    /// </summary>
    public enum RxChannelId
    {
        Channel0 = 0,
        Channel1 = 1,
        Channel2 = 2,
        Channel3 = 3,
        Channel4 = 4,
        Channel101 = 101,
        Channel102 = 102,
        Channel103 = 103,
        Channel104 = 104
    }

    /// <summary>
    /// Uplink (input) cells: 1-16 per unit, 100 per extra unit. The first member is no cell.
    /// </summary>
    public enum InputCellId
    {
        None = 0,
        Cell1 = 1,
        Cell2 = 2,
        Cell3 = 3,
        Cell4 = 4,
        Cell5 = 5,
        Cell6 = 6,
        Cell7 = 7,
        Cell8 = 8,
        Cell9 = 9,
        Cell10 = 10,
        Cell11 = 11,
        Cell12 = 12,
        Cell13 = 13,
        Cell14 = 14,
        Cell15 = 15,
        Cell16 = 16,
        Cell101 = 101,
        Cell102 = 102,
        Cell103 = 103,
        Cell104 = 104,
        Cell105 = 105,
        Cell106 = 106,
        Cell107 = 107,
        Cell108 = 108,
        Cell109 = 109,
        Cell110 = 110,
        Cell111 = 111,
        Cell112 = 112,
        Cell113 = 113,
        Cell114 = 114,
        Cell115 = 115,
        Cell116 = 116
    }

    /// <summary>
    /// Downlink (output) cells: 1-16 per unit, 100 per extra unit. The first member is no cell.
    /// </summary>
    public enum OutputCellId
    {
        None = 0,
        Cell1 = 1,
        Cell2 = 2,
        Cell3 = 3,
        Cell4 = 4,
        Cell5 = 5,
        Cell6 = 6,
        Cell7 = 7,
        Cell8 = 8,
        Cell9 = 9,
        Cell10 = 10,
        Cell11 = 11,
        Cell12 = 12,
        Cell13 = 13,
        Cell14 = 14,
        Cell15 = 15,
        Cell16 = 16,
        Cell101 = 101,
        Cell102 = 102,
        Cell103 = 103,
        Cell104 = 104,
        Cell105 = 105,
        Cell106 = 106,
        Cell107 = 107,
        Cell108 = 108,
        Cell109 = 109,
        Cell110 = 110,
        Cell111 = 111,
        Cell112 = 112,
        Cell113 = 113,
        Cell114 = 114,
        Cell115 = 115,
        Cell116 = 116
    }

    /// <summary>
    /// Uplink streams: 1-16 per unit, 100 per extra unit.
    /// </summary>
    public enum InputStreamId
    {
        None = 0,
        Stream1 = 1,
        Stream2 = 2,
        Stream3 = 3,
        Stream4 = 4,
        Stream5 = 5,
        Stream6 = 6,
        Stream7 = 7,
        Stream8 = 8,
        Stream9 = 9,
        Stream10 = 10,
        Stream11 = 11,
        Stream12 = 12,
        Stream13 = 13,
        Stream14 = 14,
        Stream15 = 15,
        Stream16 = 16,
        Stream101 = 101,
        Stream102 = 102,
        Stream103 = 103,
        Stream104 = 104,
        Stream105 = 105,
        Stream106 = 106,
        Stream107 = 107,
        Stream108 = 108,
        Stream109 = 109,
        Stream110 = 110,
        Stream111 = 111,
        Stream112 = 112,
        Stream113 = 113,
        Stream114 = 114,
        Stream115 = 115,
        Stream116 = 116
    }

    /// <summary>
    /// Downlink streams: 1-32 per unit, 100 per extra unit.
    /// </summary>
    public enum OutputStreamId
    {
        None = 0,
        Stream1 = 1,
        Stream2 = 2,
        Stream3 = 3,
        Stream4 = 4,
        Stream5 = 5,
        Stream6 = 6,
        Stream7 = 7,
        Stream8 = 8,
        Stream9 = 9,
        Stream10 = 10,
        Stream11 = 11,
        Stream12 = 12,
        Stream13 = 13,
        Stream14 = 14,
        Stream15 = 15,
        Stream16 = 16,
        Stream17 = 17,
        Stream18 = 18,
        Stream19 = 19,
        Stream20 = 20,
        Stream21 = 21,
        Stream22 = 22,
        Stream23 = 23,
        Stream24 = 24,
        Stream25 = 25,
        Stream26 = 26,
        Stream27 = 27,
        Stream28 = 28,
        Stream29 = 29,
        Stream30 = 30,
        Stream31 = 31,
        Stream32 = 32,
        Stream101 = 101,
        Stream102 = 102,
        Stream103 = 103,
        Stream104 = 104,
        Stream105 = 105,
        Stream106 = 106,
        Stream107 = 107,
        Stream108 = 108,
        Stream109 = 109,
        Stream110 = 110,
        Stream111 = 111,
        Stream112 = 112,
        Stream113 = 113,
        Stream114 = 114,
        Stream115 = 115,
        Stream116 = 116,
        Stream117 = 117,
        Stream118 = 118,
        Stream119 = 119,
        Stream120 = 120,
        Stream121 = 121,
        Stream122 = 122,
        Stream123 = 123,
        Stream124 = 124,
        Stream125 = 125,
        Stream126 = 126,
        Stream127 = 127,
        Stream128 = 128,
        Stream129 = 129,
        Stream130 = 130,
        Stream131 = 131,
        Stream132 = 132
    }

    /// <summary>
    /// Uplink angle-of-arrival objects: 1-4 per unit, 100 per extra unit.
    /// </summary>
    public enum InputAoAObjectId
    {
        None = 0,
        AoA1 = 1,
        AoA2 = 2,
        AoA3 = 3,
        AoA4 = 4,
        AoA101 = 101,
        AoA102 = 102,
        AoA103 = 103,
        AoA104 = 104
    }

    /// <summary>
    /// Downlink angle-of-arrival objects: 1-4 per unit, 100 per extra unit.
    /// </summary>
    public enum OutputAoAObjectId
    {
        None = 0,
        AoA1 = 1,
        AoA2 = 2,
        AoA3 = 3,
        AoA4 = 4,
        AoA101 = 101,
        AoA102 = 102,
        AoA103 = 103,
        AoA104 = 104
    }

    /// <summary>
    /// Trigger connectors, numbered as the domain TriggerConnector (the services cast one onto the
    /// other): A1-A6 are 1-6, B1-B6 are 7-12 (the trigger number 1-6 within a DCB is the value
    /// compensated by 6); the CIU triggers follow.
    /// </summary>
    public enum TrigConnector
    {
        None = 0,
        TrigA1 = 1,
        TrigA2 = 2,
        TrigA3 = 3,
        TrigA4 = 4,
        TrigA5 = 5,
        TrigA6 = 6,
        TrigB1 = 7,
        TrigB2 = 8,
        TrigB3 = 9,
        TrigB4 = 10,
        TrigB5 = 11,
        TrigB6 = 12,
        CIUTRIG1 = 13,
        CIUTRIG2 = 14
    }
}
