// Replaces the system-model types of the instrument-services common library
// (Keysight.InstrumentServices.Common.Domain): the trigger lines and the hardware components
// (CIU, radio heads, propsim) that the system configuration lists. Written from the callers in src/.
using System.Collections.Generic;

namespace Keysight.InstrumentServices.Common.Domain
{
    /// <summary>Trigger connectors of the unit, 6 per board (so index - 1 / 6 is the board).</summary>
    public enum TriggerConnector
    {
        None = 0,
        TrigA1 = 1, TrigA2, TrigA3, TrigA4, TrigA5, TrigA6,
        TrigB1 = 7, TrigB2, TrigB3, TrigB4, TrigB5, TrigB6,
    }

    /// <summary>The protocol-out trigger a connector raises towards the device it feeds.</summary>
    public class Trigger
    {
        public TriggerConnector Connector { get; set; }

        public int TicksDelay { get; set; }

        public int TicksSwitchTime { get; set; }

        public bool Polarity { get; set; }

        public int DCBId { get; set; }

        public int UnitId { get; set; }

        public override string ToString() => $"{Connector} (unit {UnitId}, DCB {DCBId}, delay {TicksDelay}, switch {TicksSwitchTime}, polarity {Polarity})";
    }

    /// <summary>Execution state of a UE calibration sequence (same order as the boards report it).</summary>
    public enum SequenceStatus
    {
        STOPPED,
        WAITING,
        RUNNING,
        EXECUTED,
        ERROR
    }

    /// <summary>A hardware component listed in the system configuration.</summary>
    public abstract class SystemComponent
    {
        public string Name { get; set; }

        public string Model { get; set; }

        public string SerialNumber { get; set; }

        public string Version { get; set; }

        public override string ToString() => Name;
    }

    /// <summary>A card of the CIU (channel card or LO card).</summary>
    public class Card : SystemComponent
    {
        public string HWVersion { get; set; }

        public string FWVersion { get; set; }
    }

    public class Ciu : SystemComponent
    {
        public List<Card> ChannelCards { get; } = new List<Card>();

        public List<Card> LoCards { get; } = new List<Card>();

        public List<Connector> Connectors { get; } = new List<Connector>();
    }

    /// <summary>A remote radio head, served through its connectors.</summary>
    public class Head : SystemComponent
    {
        public List<Connector> Connectors { get; } = new List<Connector>();
    }

    /// <summary>A channel emulator (propsim) attached to the unit.</summary>
    public class Propsim : SystemComponent
    {
        public List<Connector> Connectors { get; } = new List<Connector>();
    }
}
