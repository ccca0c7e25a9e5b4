// Replaces the connector types of the instrument-services common library
// (Keysight.InstrumentServices.Common.Domain), written from the callers in src/.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Keysight.InstrumentServices.Common.Domain
{
    /// <summary>
    /// RF connectors of the unit. 1-16 are the front connectors of the two boards (8 each,
    /// so (id - 1) / 8 is the board index), 101-102 the CIU channel cards and 201-208 the
    /// mmWave radio heads. The service enum of Model.Interface is mapped onto this one by
    /// member name or by number.
    /// </summary>
    public enum ConnectorId
    {
        NONE = 0, None = NONE, Unknown = NONE,
        Connector1 = 1, Connector2, Connector3, Connector4, Connector5, Connector6, Connector7, Connector8,
        Connector9, Connector10, Connector11, Connector12, Connector13, Connector14, Connector15, Connector16,
        ANDROMEDA_BBMG = Connector16,
        LTEA_ATPB = 99,
        ChannelCard1 = 101, ChannelCard2 = 102,
        mmWave1 = 201, mmWave2, mmWave3, mmWave4, mmWave5, mmWave6, mmWave7, mmWave8,
        // The service enum's other names of the heads: its ToString may give either name, and the
        // services map it onto this enum by name.
        MMW_1 = mmWave1, MMW_2, MMW_3, MMW_4, MMW_5, MMW_6, MMW_7, MMW_8,
    }

    /// <summary>Signal direction; the aliases share the value of the way they name (OBSERVATION: the power meters observe the receive side).</summary>
    public enum Direction
    {
        Tx = 0, TX = Tx, Downlink = Tx, Out = Tx, Source = Tx,
        Rx = 1, RX = Rx, Uplink = Rx, UL = Rx, In = Rx, Target = Rx, OBSERVATION = Rx, SYSTEM_RX = Rx,
        Both = 2, TxRx = Both,
        /// <summary>Inside the unit (no external side); no signal pool or path serves it.</summary>
        Internal = 3,
    }

    public class Range<T> where T : IComparable<T>
    {
        public Range() { }

        public Range(T from, T to)
        {
            From = from;
            To = to;
        }

        public T From { get; set; }

        public T To { get; set; }

        public static bool IsIn(T value, T from, T to) => new Range<T>(from, to).IsIn(value);

        public bool IsIn(T value) => value.CompareTo(From) >= 0 && value.CompareTo(To) <= 0;

        public override string ToString() => $"[{From}, {To}]";
    }

    public class Connector
    {
        public ConnectorId Id { get; set; }

        /// <summary>Directions the connector carries (Tx, Rx or Both).</summary>
        public Direction Direction { get; set; }

        /// <summary>True for connectors a user can pick as the target of a signal.</summary>
        public bool External { get; set; }

        /// <summary>The connector that feeds this one (NONE for a board connector).</summary>
        public ConnectorId Source { get; set; }

        public Range<double> FrequencyRange { get; set; } = new Range<double>();

        public Range<double> TxPowerRange { get; set; } = new Range<double>();

        public Range<double> RxPowerRange { get; set; } = new Range<double>();

        public bool SpectrumInversion { get; set; }

        /// <summary>Instantaneous bandwidth of the connector (Hz).</summary>
        public double Bandwidth { get; set; }

        /// <summary>Gain (dB) of the stage from the source connector to this one.</summary>
        public double Gain { get; set; }

        /// <summary>Local oscillator of a frequency-converting stage (Hz), 0 when none.</summary>
        public double LoFrequency { get; set; }

        /// <summary>Protocol-out trigger of the connector (null when it has none).</summary>
        public Trigger TriggerInfo { get; set; }

        public bool Supports(Direction direction) =>
            direction != Direction.Internal && (Direction == Direction.Both || direction == Direction.Both || Direction == direction);

        /// <summary>Connectors that may not carry a signal while this one does (they share hardware).</summary>
        public List<Connector> Incompatible { get; } = new List<Connector>();

        /// <summary>CIU channel-card connectors are numbered 101 to 199.</summary>
        public bool IsCiu() => Id >= ConnectorId.ChannelCard1 && Id < ConnectorId.mmWave1;

        /// <summary>Board (Andromeda) connectors are the ones numbered 1 to 99.</summary>
        public bool IsAndromeda() => (int)Id >= 1 && (int)Id < 100;

        /// <summary>Radio-head (mmWave) connectors are numbered from 201.</summary>
        public bool IsHead() => Id >= ConnectorId.mmWave1;

        public override string ToString() => Id.ToString();
    }

    /// <summary>Connectors from the board connector (first) to the target connector (last).</summary>
    public class ConnectorPath
    {
        public ConnectorPath(IEnumerable<Connector> connectors)
        {
            Connectors = connectors.ToList();
        }

        public IList<Connector> Connectors { get; }
    }
}
