using DomainConnectorId = Keysight.InstrumentServices.Common.Domain.ConnectorId;

namespace Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI
{
    /// <summary>
    /// Trigger source of a DAQ channel (TRIGger:DAQ&lt;n&gt;:SOURce): immediate, external 1, hold or timer.
    /// </summary>
    public enum DAQTriggerSource
    {
        Imm,
        Ext1,
        Hold,
        Timer,
    }

    /// <summary>
    /// Type of a TTG trigger (TTG:TRG&lt;n&gt;:TYPe).
    /// </summary>
    public enum TrigType
    {
        Gate,
        InMeas,
        OutMeas,
        OutProtocol,
        Timer,
    }

    /// <summary>
    /// How the counter of a timer trigger is read (AWG and TTG TIMe/TIMer commands). The AWG
    /// subsystem names the kinds PackSamp, SampleCounter and PsPartition; the TTG subsystem
    /// PacketAndSample, Sample and Ps.
    /// </summary>
    public enum TrigTimerCounterType
    {
        /// <summary>Packet in the bits above 32, sample in the low 32 bits.</summary>
        PacketAndSample,
        PackSamp = PacketAndSample,
        /// <summary>Sample counter.</summary>
        Sample,
        SampleCounter = Sample,
        /// <summary>System counter.</summary>
        SystemCounter,
        /// <summary>Partition size in bits 48-63, packet in 32-47, sample in the low 32 bits.</summary>
        Ps,
        PsPartition = Ps,
    }

    /// <summary>
    /// A connector as the SCPI commands name it; it stands for the platform connector id.
    /// </summary>
    public struct SCPIConnectors
    {
        public SCPIConnectors(DomainConnectorId id)
        {
            Id = id;
        }

        public DomainConnectorId Id { get; }

        public static implicit operator DomainConnectorId(SCPIConnectors connector) => connector.Id;

        public static implicit operator SCPIConnectors(DomainConnectorId id) => new SCPIConnectors(id);

        public override string ToString() => Id.ToString();
    }

    /// <summary>
    /// Cell id of the INSTrument commands: downlink cells keep the OutputCellId number (DL1 = 1),
    /// uplink cells are the InputCellId number plus 1000 and carry the InputCellId member names
    /// (TSSubSystem tells uplink from downlink by those names).
    /// </summary>
    public enum InstrumentCellId
    {
        All = 0,
        DL1 = 1, DL2, DL3, DL4, DL5, DL6, DL7, DL8, DL9, DL10, DL11, DL12, DL13, DL14, DL15, DL16,
        DL101 = 101, DL102, DL103, DL104, DL105, DL106, DL107, DL108, DL109, DL110, DL111, DL112, DL113, DL114, DL115, DL116,
        Cell1 = 1001, Cell2, Cell3, Cell4, Cell5, Cell6, Cell7, Cell8, Cell9, Cell10, Cell11, Cell12, Cell13, Cell14, Cell15, Cell16,
        Cell101 = 1101, Cell102, Cell103, Cell104, Cell105, Cell106, Cell107, Cell108, Cell109, Cell110, Cell111, Cell112, Cell113, Cell114, Cell115, Cell116,
    }

    /// <summary>
    /// AoA object id of the INSTrument:AOA commands: downlink objects 1-4, uplink objects the
    /// InputAoAObjectId number plus 100, with the InputAoAObjectId member names.
    /// </summary>
    public enum InstrumentAoAObjectId
    {
        DLAoA1 = 1, DLAoA2, DLAoA3, DLAoA4,
        AoA1 = 101, AoA2, AoA3, AoA4,
    }
}
