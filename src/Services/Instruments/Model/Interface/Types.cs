/*
 * Data contracts and enums that the instrument services exchange with WCF clients, grouped by
 * area: connectors and ranges, CW, noise and AWG sources, DAQ capture, traffic simulator cells and
 * streams, trigger generator, UE calibration and fading. Base classes such as GngSource,
 * AwgTrigger, ChannelLink, DaqTrigger, Trigger and FormatExternalTrigger list their subclasses in
 * KnownType attributes, so the serializer can send a subclass where the contract declares the
 * base. Stream is not a data contract, so waveform and pattern files travel as byte arrays behind
 * Stream properties. EmulationStream is a message contract instead, with the stream as its body.
 * Range converts implicitly to and from the domain range.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using DomainConnectorId = Keysight.InstrumentServices.Common.Domain.ConnectorId;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface
{
    #region Connectors and ranges

    /// <summary>
    /// Closed range [From, To]. Converts both ways with the domain Range&lt;double&gt;, which also lets
    /// AutoMapper carry the connector ranges across.
    /// </summary>
    [DataContract]
    public class Range
    {
        /// <summary>
        /// Both bounds are inclusive. If From is above To, Contains is false for every value.
        /// </summary>
        [DataMember] public double From { get; set; }
        [DataMember] public double To { get; set; }

        /// <summary>
        /// Inclusive at both ends: for [1e9, 6e9], 6e9 is contained and 6.000001e9 is not. A NaN
        /// value fails both comparisons and is never contained.
        /// </summary>
        public bool Contains(double value) => value >= From && value <= To;

        /// <summary>
        /// Formats the doubles with the current culture, as string interpolation does.
        /// Connector.ToString embeds this text.
        /// </summary>
        public override string ToString() => $"[{From}, {To}]";

        /// <summary>
        /// A null domain range maps to null instead of throwing, so a connector without a range
        /// keeps a null member after mapping. Otherwise both bounds are copied into a new object.
        /// </summary>
        public static implicit operator Range(Keysight.InstrumentServices.Common.Domain.Range<double> range)
            => range == null ? null : new Range { From = range.From, To = range.To };

        /// <summary>
        /// The reverse direction, also null-preserving, builds the domain range through its (from,
        /// to) constructor.
        /// </summary>
        public static implicit operator Keysight.InstrumentServices.Common.Domain.Range<double>(Range range)
            => range == null ? null : new Keysight.InstrumentServices.Common.Domain.Range<double>(range.From, range.To);
    }

    /// <summary>
    /// A connector of the unit as clients see it (mapped from the domain connector).
    /// </summary>
    [DataContract]
    public class Connector
    {
        /// <summary>
        /// The Type property derives the connector kind from this member's numeric value alone.
        /// </summary>
        [DataMember] public ConnectorId Id { get; set; }
        [DataMember] public Range FrequencyRange { get; set; }
        [DataMember] public Range TxPowerRange { get; set; }
        [DataMember] public Range RxPowerRange { get; set; }
        [DataMember] public Range PowerRange { get; set; }
        /// <summary>
        /// These plain limits sit beside the Range members. Nothing in this class keeps the two in
        /// step.
        /// </summary>
        [DataMember] public double MinFreq { get; set; }
        [DataMember] public double MaxFreq { get; set; }
        [DataMember] public double MinPower { get; set; }
        [DataMember] public double MaxPower { get; set; }
        [DataMember] public bool SpectrumInversion { get; set; }

        /// <summary>
        /// The kind of connector, from its number: 1-99 board, 101-199 CIU channel card, 201-299
        /// mmWave radio head, 301-399 IF, 401-499 LF.
        /// </summary>
        public ConnectorType Type
        {
            get
            {
                // Only the numeric value counts, so aliases that share a value always give the
                // same type. For example, MMW_1 and mmWave1 are both the domain mmWave1.
                int id = (int)Id;
                // IF_2 is 302: it fails the tests below 100, 200 and 300 and passes below 400, so
                // it is IF. LF_5 (405) is LF. Zero, negative values and anything from 500 up give
                // None.
                return id <= 0 ? ConnectorType.None : id < 100 ? ConnectorType.Andromeda : id < 200 ? ConnectorType.Ciu
                    : id < 300 ? ConnectorType.MmWave : id < 400 ? ConnectorType.IF : id < 500 ? ConnectorType.LF : ConnectorType.None;
            }
        }

        /// <summary>
        /// A null FrequencyRange adds nothing, so the text then reads as the Id, two spaces and Hz.
        /// </summary>
        public override string ToString() => $"{Id} {FrequencyRange} Hz";
    }

    /// <summary>
    /// The order follows the numeric bands tested in Connector.Type. None covers values outside
    /// every band.
    /// </summary>
    public enum ConnectorType
    {
        None,
        Andromeda,
        Ciu,
        MmWave,
        IF,
        LF,
    }

    [DataContract]
    public class FrequencyRange
    {
        [DataMember] public ChannelId Channel { get; set; }
        [DataMember] public double MinFrequency { get; set; }
        [DataMember] public double MaxFrequency { get; set; }
    }

    [DataContract]
    public class PowerRange
    {
        [DataMember] public ChannelId Channel { get; set; }
        [DataMember] public double MinPower { get; set; }
        [DataMember] public double MaxPower { get; set; }
    }

    /// <summary>
    /// Limits of a transmit channel's bandwidth, together with the value currently set.
    /// </summary>
    [DataContract]
    public class BandwidthRange
    {
        [DataMember] public ChannelId Channel { get; set; }
        [DataMember] public double MinBandwidth { get; set; }
        [DataMember] public double MaxBandwidth { get; set; }
        [DataMember] public double CurrentBandwidth { get; set; }
    }

    /// <summary>
    /// Power spectral density limits, with the value in effect as ActualPsdDbm.
    /// </summary>
    [DataContract]
    public class PsdRange
    {
        [DataMember] public ChannelId Channel { get; set; }
        [DataMember] public double MinPsdDbm { get; set; }
        [DataMember] public double MaxPsdDbm { get; set; }
        [DataMember] public double ActualPsdDbm { get; set; }
    }

    /// <summary>
    /// A signal in use, as ISystemControl lists it.
    /// </summary>
    [DataContract]
    public class SignalData
    {
        [DataMember] public string Instrument { get; set; }
        [DataMember] public int Channel { get; set; }
        [DataMember] public Direction Direction { get; set; }
        [DataMember] public bool Enabled { get; set; }
        /// <summary>
        /// Unlike Connector.Id, the connectors here use the domain ConnectorId type, not the client
        /// enum with the same values.
        /// </summary>
        [DataMember] public DomainConnectorId SourceConnector { get; set; }
        [DataMember] public DomainConnectorId TargetConnector { get; set; }
        [DataMember] public double SourceFrequency { get; set; }
        [DataMember] public double TargetFrequency { get; set; }
        [DataMember] public double SourcePower { get; set; }
        [DataMember] public double TargetPower { get; set; }
    }

    public enum ComponentType
    {
        Instrument,
        Driver,
    }

    /// <summary>
    /// A hardware or software component of the system and the components it holds.
    /// </summary>
    [DataContract]
    public class Component
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public ComponentType Type { get; set; }
        [DataMember] public string Model { get; set; }
        [DataMember] public string SerialNumber { get; set; }
        [DataMember] public string Version { get; set; }
        [DataMember] public string FW { get; set; }
        /// <summary>
        /// A deserialized instance can still have null here when the member was absent, because the
        /// data contract serializer runs neither constructors nor initializers.
        /// </summary>
        [DataMember] public List<Component> Components { get; set; } = new List<Component>();
    }

    #endregion

    #region CW, GNG, AWG

    [DataContract]
    public class Tone
    {
        [DataMember] public ChannelId Channel { get; set; }
        [DataMember] public double RfFrequency { get; set; }
        [DataMember] public double FrequencyOffset { get; set; }
        [DataMember] public double PowerDbm { get; set; }
    }

    /// <summary>
    /// A noise source; a plain GngSource is constant noise, a PatternNoise pattern noise.
    /// </summary>
    [DataContract]
    [KnownType(typeof(PatternNoise))]
    public class GngSource
    {
        /// <summary>
        /// A plain instance is constant noise. KnownType lets a PatternNoise be sent where a
        /// GngSource is declared, and it arrives as a PatternNoise.
        /// </summary>
        [DataMember] public ChannelId Channel { get; set; }
        [DataMember] public double RfFrequency { get; set; }
        [DataMember] public double FrequencyOffset { get; set; }
        [DataMember] public double PowerDbm { get; set; }
        [DataMember] public AWGNBandwidth Bandwidth { get; set; }
    }

    [DataContract]
    public class PatternNoise : GngSource
    {
        [DataMember] public uint CDelay { get; set; }
        [DataMember] public uint RestartPeriod { get; set; }
        [DataMember] public TimeCounter Timer { get; set; }

        /// <summary>
        /// Content of the pattern file, as it travels.
        /// </summary>
        [DataMember] public byte[] Pattern { get; set; }

        /// <summary>
        /// The pattern file to load, read from or into Pattern (null when there is none).
        /// </summary>
        public Stream FileToLoad
        {
            // Each read wraps Pattern in a new read-only MemoryStream at position 0. Reading it
            // never changes Pattern, and two reads do not share a position.
            get => Pattern == null ? null : new MemoryStream(Pattern, false);
            set
            {
                // Setting null clears Pattern, so the getter then also returns null.
                if (value == null)
                {
                    Pattern = null;
                    return;
                }
                // Copies from the stream's current position to its end. Unlike StreamData.Write,
                // this setter does not rewind. It leaves the source stream open for its caller to
                // dispose.
                using (var copy = new MemoryStream())
                {
                    value.CopyTo(copy);
                    Pattern = copy.ToArray();
                }
            }
        }
    }

    [DataContract]
    public class AwgSignal
    {
        [DataMember] public ChannelId Channel { get; set; }
        [DataMember] public AwgMode Mode { get; set; }
        [DataMember] public double RfFrequency { get; set; }
        [DataMember] public double FrequencyOffset { get; set; }
        [DataMember] public double PowerDbm { get; set; }
        [DataMember] public double Backoff { get; set; }
        /// <summary>
        /// The enum values are the sampling frequency in kHz, e.g. Fs_122_88M is 122880.
        /// </summary>
        [DataMember] public SamplingFrequency Fs { get; set; }
        [DataMember] public PlayMode PlayMode { get; set; }
    }

    /// <summary>
    /// Waveform file to load into a channel's ARB memory.
    /// </summary>
    [DataContract]
    public class SignalToLoad
    {
        [DataMember] public ChannelId Channel { get; set; }
        /// <summary>
        /// The waveform bytes that travel. Signal only wraps them, so setting Signal replaces this
        /// array.
        /// </summary>
        [DataMember] public byte[] Data { get; set; }

        /// <summary>The waveform file content (sent as Data).</summary>
        public Stream Signal { get => StreamData.Read(Data); set => Data = StreamData.Write(value); }
    }

    /// <summary>
    /// Streams are not data contracts: waveform content travels as bytes and is read back as a
    /// fresh stream at position 0.
    /// </summary>
    internal static class StreamData
    {
        /// <summary>
        /// Null gives null. Otherwise the result is a read-only stream starting at position 0.
        /// </summary>
        public static Stream Read(byte[] data) => data == null ? null : new MemoryStream(data, false);

        /// <summary>
        /// Copies the whole content of the stream into a new byte array; null gives null.
        /// </summary>
        public static byte[] Write(Stream stream)
        {
            if (stream == null) return null;
            // Rewinds a seekable stream so that bytes the caller already read are still sent. A
            // stream that cannot seek is copied only from where it stands.
            if (stream.CanSeek) stream.Position = 0;
            // Only the temporary copy is disposed. The source stream stays open for the caller
            // that passed it.
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                // ToArray returns exactly the bytes written, not the MemoryStream's larger
                // internal buffer.
                return copy.ToArray();
            }
        }
    }

    /// <summary>
    /// Base of the AWG trigger kinds. The KnownType list lets an OutputTrigger or TimerTrigger pass
    /// where AwgTrigger is declared; a plain AwgTrigger names only the channel.
    /// </summary>
    [DataContract]
    [KnownType(typeof(OutputTrigger)), KnownType(typeof(TimerTrigger))]
    public class AwgTrigger
    {
        [DataMember] public ChannelId Channel { get; set; }
    }

    /// <summary>
    /// The channel drives the output trigger.
    /// </summary>
    [DataContract]
    public class OutputTrigger : AwgTrigger
    {
    }

    /// <summary>
    /// The channel starts at the time counter.
    /// </summary>
    [DataContract]
    public class TimerTrigger : AwgTrigger
    {
        /// <summary>
        /// The time counter can give either a system counter or packet and sample counters.
        /// </summary>
        [DataMember] public TimeCounter TimeCounter { get; set; }
    }

    /// <summary>
    /// Position in time: either the system counter or packet and sample counters, or a
    /// packet/sample partition. Unset parts are null.
    /// </summary>
    [DataContract]
    public class TimeCounter
    {
        /// <summary>
        /// The nullable parts mark what is set. ToString shows SystemCounter whenever it has a
        /// value, whatever Packet and Sample hold.
        /// </summary>
        [DataMember] public ulong? SystemCounter { get; set; }
        [DataMember] public uint? Packet { get; set; }
        [DataMember] public uint? Sample { get; set; }
        [DataMember] public PsPartition PsPartition { get; set; }

        /// <summary>
        /// Packet 3 with Sample unset gives "Packet: 3, Sample: ", since a null nullable prints as
        /// empty text. PsPartition never appears in this text.
        /// </summary>
        public override string ToString() => SystemCounter.HasValue ? $"SystemCounter: {SystemCounter}" : $"Packet: {Packet}, Sample: {Sample}";
    }

    [DataContract]
    public class PsPartition
    {
        [DataMember] public ushort PartitionSize { get; set; }
        [DataMember] public ushort Packet { get; set; }
        [DataMember] public uint Sample { get; set; }
    }

    #endregion

    #region DAQ and PM

    [DataContract]
    public class ChannelConfig
    {
        [DataMember] public RxChannelId Channel { get; set; }
        [DataMember] public double EIP { get; set; }
        [DataMember] public double RfFrequency { get; set; }
        [DataMember] public double FrequencyOffset { get; set; }
    }

    [DataContract]
    public class ChannelProperties
    {
        [DataMember] public RxChannelId Channel { get; set; }
        [DataMember] public int Samples { get; set; }
        /// <summary>
        /// SamplingRate values are in Hz: Rate122880k is 122880000 and _1228800HZ is 1228800.
        /// </summary>
        [DataMember] public SamplingRate Rate { get; set; }
    }

    [DataContract]
    public class MeasureProperties
    {
        [DataMember] public RxChannelId Channel { get; set; }
        [DataMember] public double EIP { get; set; }
        [DataMember] public double RfFrequency { get; set; }
        [DataMember] public double FrequencyOffset { get; set; }
        [DataMember] public int Length { get; set; }
    }

    [DataContract]
    public class TechnologyCounters
    {
        [DataMember] public RxChannelId Channel { get; set; }
        [DataMember] public uint PacketPeriod { get; set; }
        [DataMember] public uint SamplePeriod { get; set; }
    }

    /// <summary>
    /// Link of a capture channel to a downlink or uplink cell.
    /// </summary>
    [DataContract]
    [KnownType(typeof(LinkDL)), KnownType(typeof(LinkUL))]
    public class ChannelLink
    {
        /// <summary>
        /// Base of the capture-channel links. KnownType lets LinkDL and LinkUL be sent where
        /// ChannelLink is declared.
        /// </summary>
        [DataMember] public RxChannelId Channel { get; set; }
    }

    /// <summary>
    /// Link of a DAQ channel to a downlink (output) cell, on a connector.
    /// </summary>
    [DataContract]
    public class LinkDL : ChannelLink
    {
        [DataMember] public OutputCellId CellId { get; set; }
        /// <summary>
        /// Only the downlink link names a connector; LinkUL carries a stream position instead.
        /// </summary>
        [DataMember] public ConnectorId ConnectorId { get; set; }
    }

    [DataContract]
    public class LinkUL : ChannelLink
    {
        [DataMember] public InputCellId CellId { get; set; }
        [DataMember] public int StreamPosition { get; set; }
    }

    /// <summary>
    /// Capture trigger of a DAQ channel; the kind is the subclass.
    /// </summary>
    [DataContract]
    [KnownType(typeof(ExternalTrigger)), KnownType(typeof(HoldTrigger)), KnownType(typeof(ImmediateTrigger))]
    [KnownType(typeof(TimerEventTrigger)), KnownType(typeof(TimerPeriodTrigger)), KnownType(typeof(FormatTrigger))]
    public class DaqTrigger
    {
        /// <summary>
        /// Shared by every trigger kind: the channel, a delay, an arm delay and a pretrigger count.
        /// Subclasses add only what their kind needs.
        /// </summary>
        [DataMember] public RxChannelId Channel { get; set; }
        [DataMember] public int Delay { get; set; }
        [DataMember] public ulong ArmDelay { get; set; }
        [DataMember] public uint Pretrigger { get; set; }

        /// <summary>
        /// MemberwiseClone keeps the runtime type, so cloning a TimerEventTrigger gives a
        /// TimerEventTrigger with the same counter. Every member of DaqTrigger and its subclasses
        /// is a value type, so the copy shares nothing with the original.
        /// </summary>
        public DaqTrigger Clone() => (DaqTrigger)MemberwiseClone();
    }

    /// <summary>
    /// This and the other empty subclasses carry their trigger kind in their type alone.
    /// </summary>
    [DataContract]
    public class ImmediateTrigger : DaqTrigger
    {
    }

    [DataContract]
    public class ExternalTrigger : DaqTrigger
    {
    }

    [DataContract]
    public class HoldTrigger : DaqTrigger
    {
    }

    [DataContract]
    public class TimerEventTrigger : DaqTrigger
    {
        [DataMember] public ulong SystemCounter { get; set; }
    }

    [DataContract]
    public class TimerPeriodTrigger : DaqTrigger
    {
        [DataMember] public uint PacketPeriod { get; set; }
        [DataMember] public uint SampleCounter { get; set; }
        [DataMember] public uint ActivationPeriodCounter { get; set; }
    }

    /// <summary>
    /// A finished capture: the IQ file and the gains to apply to it.
    /// </summary>
    [DataContract]
    public class CaptureData
    {
        [DataMember] public RxChannelId Channel { get; set; }
        [DataMember] public SamplingRate Rate { get; set; }
        [DataMember] public ulong StartTime { get; set; }
        /// <summary>
        /// Gains use the domain GainEntry type. ToString lists no entries when this array is null.
        /// </summary>
        [DataMember] public Keysight.InstrumentServices.Common.Domain.GainEntry[] Gains { get; set; }
        [DataMember] public string IqFilePath { get; set; }

        /// <summary>The SCPI fetch answer: start time, rate, IQ file and the gain entries.</summary>
        public override string ToString() => $"StartTime: {StartTime}, Rate: {Rate}, IqFile: {IqFilePath}, Gains: {string.Join<Keysight.InstrumentServices.Common.Domain.GainEntry>("; ", Gains ?? new Keysight.InstrumentServices.Common.Domain.GainEntry[0])}";
    }

    #endregion

    #region TS

    /// <summary>
    /// Filter of an uplink (input) cell; the name is what the traffic simulator takes.
    /// </summary>
    public enum InputFilter
    {
        None,
        Bypass,
        Uplink,
    }

    [DataContract]
    public class InputStream
    {
        [DataMember] public InputStreamId Id { get; set; }
        [DataMember] public ConnectorId ConnectorId { get; set; }
        [DataMember] public double Gain { get; set; }
        [DataMember] public double Phase { get; set; }
    }

    [DataContract]
    public class OutputStream
    {
        [DataMember] public OutputStreamId Id { get; set; }
        [DataMember] public double RfPower { get; set; }
        [DataMember] public double DigitalPower { get; set; }
    }

    [DataContract]
    public class InputCell
    {
        [DataMember] public InputCellId Id { get; set; }
        [DataMember] public bool IsDefined { get; set; }
        [DataMember] public bool State { get; set; }
        [DataMember] public double Bandwidth { get; set; }
        [DataMember] public double RfFrequency { get; set; }
        [DataMember] public double FrequencyOffset { get; set; }
        [DataMember] public double EIP { get; set; }
        [DataMember] public InputFilter Filter { get; set; }
        /// <summary>
        /// As a data contract array, this can arrive null or empty.
        /// </summary>
        [DataMember] public InputStream[] Streams { get; set; }
    }

    [DataContract]
    public class OutputCell
    {
        [DataMember] public OutputCellId Id { get; set; }
        [DataMember] public bool IsDefined { get; set; }
        [DataMember] public bool State { get; set; }
        [DataMember] public double Bandwidth { get; set; }
        [DataMember] public double RfFrequency { get; set; }
        [DataMember] public double FrequencyOffset { get; set; }
        [DataMember] public double Backoff { get; set; }
        [DataMember] public bool Correlation { get; set; }
        /// <summary>
        /// The cell's connectors, as client ConnectorId values.
        /// </summary>
        [DataMember] public ConnectorId[] Connectors { get; set; }
        [DataMember] public OutputStream[] Streams { get; set; }
    }

    [DataContract]
    public class StreamPower
    {
        [DataMember] public OutputStreamId Id { get; set; }
        [DataMember] public double ActualPower { get; set; }
        [DataMember] public double MinPower { get; set; }
        [DataMember] public double MaxPower { get; set; }
        /// <summary>
        /// Range holds limits as a Range object beside MinPower and MaxPower. Nothing here keeps
        /// the two equal.
        /// </summary>
        [DataMember] public Range Range { get; set; }
    }

    [DataContract]
    public class EipByConnector
    {
        [DataMember] public ConnectorId Connector { get; set; }
        [DataMember] public double Eip { get; set; }
    }

    [DataContract]
    public class InputAoAObject
    {
        [DataMember] public InputAoAObjectId AoAId { get; set; }
        /// <summary>
        /// Connectors and RelativeGains are separate arrays. Nothing in this class checks that
        /// their lengths match.
        /// </summary>
        [DataMember] public ConnectorId[] Connectors { get; set; }
        [DataMember] public double[] RelativeGains { get; set; }
        [DataMember] public double RfFrequency { get; set; }
        [DataMember] public bool IsVirtual { get; set; }
    }

    [DataContract]
    public class OutputAoAObject
    {
        [DataMember] public OutputAoAObjectId AoAId { get; set; }
        [DataMember] public ConnectorId[] Connectors { get; set; }
        [DataMember] public double[] RelativeGains { get; set; }
        [DataMember] public double RfFrequency { get; set; }
    }

    #endregion

    #region TTG

    /// <summary>
    /// Configuration of one trigger connector of a trigger generator (unit, DCB); the kind is the
    /// subclass.
    /// </summary>
    [DataContract]
    [KnownType(typeof(GSignalTrigger)), KnownType(typeof(MeasurementInTrigger)), KnownType(typeof(MeasurementOutTrigger))]
    [KnownType(typeof(ProtocolOutTrigger)), KnownType(typeof(TimeTrigger)), KnownType(typeof(FormatExternalTrigger))]
    public class Trigger
    {
        /// <summary>
        /// Together with UnitId and DCB, this names one trigger connector. Subclasses add the
        /// trigger's settings.
        /// </summary>
        [DataMember] public TrigConnector Connector { get; set; }
        [DataMember] public int UnitId { get; set; }
        [DataMember] public int DCB { get; set; }
    }

    [DataContract]
    public class GSignalTrigger : Trigger
    {
        [DataMember] public int Delay { get; set; }
        [DataMember] public bool[] Pattern { get; set; }
        [DataMember] public TimeCounter Time { get; set; }
    }

    [DataContract]
    public class MeasurementInTrigger : Trigger
    {
        [DataMember] public RxChannelId Channel { get; set; }
    }

    [DataContract]
    public class MeasurementOutTrigger : Trigger
    {
        [DataMember] public RxChannelId Channel { get; set; }
        [DataMember] public bool ContinuousMode { get; set; }
        [DataMember] public int Delay { get; set; }
        [DataMember] public int Width { get; set; }
    }

    [DataContract]
    public class ProtocolOutTrigger : Trigger
    {
        [DataMember] public int Delay { get; set; }
        [DataMember] public int ExtraWidth { get; set; }
        [DataMember] public bool Polarity { get; set; }
    }

    [DataContract]
    public class TimeTrigger : Trigger
    {
        [DataMember] public int Delay { get; set; }
        [DataMember] public int Width { get; set; }
        [DataMember] public int Period { get; set; }
        /// <summary>
        /// A TimeCounter, so it may name a system counter or packet and sample counters.
        /// </summary>
        [DataMember] public TimeCounter Time { get; set; }
    }

    /// <summary>
    /// Trigger raised by the format (protocol) board on an event of a cell; the event is the
    /// subclass.
    /// </summary>
    [DataContract]
    [KnownType(typeof(PRACHDetectedExternalTrigger)), KnownType(typeof(PowerBasedExternalTrigger))]
    [KnownType(typeof(EVMAboveExternalTrigger)), KnownType(typeof(EVMUnderExternalTrigger)), KnownType(typeof(ExpectedChannelExternalTrigger))]
    public class FormatExternalTrigger : Trigger
    {
        [DataMember] public FormatTechnology Technology { get; set; }
        [DataMember] public int CellId { get; set; }
        /// <summary>
        /// Mode uses the boards' TriggerMode type directly rather than a client enum.
        /// </summary>
        [DataMember] public Keysight.Uxm.Platform.Boards.Interfaces.TriggerMode Mode { get; set; }
        [DataMember] public int Delay { get; set; }
        [DataMember] public int Width { get; set; }
    }

    /// <summary>
    /// Fires when a PRACH is detected.
    /// </summary>
    [DataContract]
    public class PRACHDetectedExternalTrigger : FormatExternalTrigger
    {
    }

    /// <summary>
    /// Fires when the received power passes Power (dBm).
    /// </summary>
    [DataContract]
    public class PowerBasedExternalTrigger : FormatExternalTrigger
    {
        [DataMember] public double Power { get; set; }
    }

    /// <summary>
    /// Fires when the EVM of ProtocolChannel is above the EVM level.
    /// </summary>
    [DataContract]
    public class EVMAboveExternalTrigger : FormatExternalTrigger
    {
        /// <summary>
        /// ProtocolChannel is a struct, so an unset member is the default value with a null Name,
        /// not one of the named channels.
        /// </summary>
        [DataMember] public ProtocolChannel ProtocolChannel { get; set; }
        [DataMember] public double EVM { get; set; }
    }

    /// <summary>
    /// Fires when the EVM of ProtocolChannel is under the EVM level.
    /// </summary>
    [DataContract]
    public class EVMUnderExternalTrigger : FormatExternalTrigger
    {
        [DataMember] public ProtocolChannel ProtocolChannel { get; set; }
        [DataMember] public double EVM { get; set; }
    }

    /// <summary>
    /// Fires when ProtocolChannel is received.
    /// </summary>
    [DataContract]
    public class ExpectedChannelExternalTrigger : FormatExternalTrigger
    {
        [DataMember] public ProtocolChannel ProtocolChannel { get; set; }
    }

    /// <summary>
    /// Analysis channel (filter) of the format board, written as the board takes it:
    /// "18.75k", "1M25", "5M", "10M" or "15M".
    /// </summary>
    [DataContract]
    public struct ProtocolChannel
    {
        /// <summary>
        /// The struct uses default field-wise equality, so a ProtocolChannel built with the same
        /// name string equals these named values.
        /// </summary>
        public static readonly ProtocolChannel Channel18k75 = new ProtocolChannel("18.75k");
        public static readonly ProtocolChannel Channel1M25 = new ProtocolChannel("1M25");
        public static readonly ProtocolChannel Channel5M = new ProtocolChannel("5M");
        public static readonly ProtocolChannel Channel10M = new ProtocolChannel("10M");
        public static readonly ProtocolChannel Channel15M = new ProtocolChannel("15M");

        /// <summary>
        /// Any name is accepted; the constructor does not check it against the named channels.
        /// </summary>
        public ProtocolChannel(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Settable and a data member, so a received value carries whatever Name the sender wrote.
        /// </summary>
        [DataMember] public string Name { get; set; }

        /// <summary>
        /// Returns Name as is, so default(ProtocolChannel) gives null.
        /// </summary>
        public override string ToString() => Name;
    }

    #endregion

    #region UE calibration

    [DataContract]
    public class SequenceData
    {
        [DataMember] public SequenceType Type { get; set; }
        [DataMember] public uint Size { get; set; }
        [DataMember] public uint Duration { get; set; }
        [DataMember] public uint StepTransition { get; set; }
        [DataMember] public uint[] TimeStepOffset { get; set; }
        [DataMember] public uint[] ArbStepDurations { get; set; }
        [DataMember] public double[] Powers { get; set; }
        [DataMember] public double[] RFFrequencies { get; set; }
    }

    [DataContract]
    public class ServiceTrigger
    {
        [DataMember] public TriggerInputSource InputSource { get; set; }
        [DataMember] public bool ExternalTrigger { get; set; }
        [DataMember] public double Level { get; set; }
        /// <summary>
        /// LevelMode uses the boards' TriggerLevelMode type directly.
        /// </summary>
        [DataMember] public Keysight.Uxm.Platform.Boards.Interfaces.TriggerLevelMode LevelMode { get; set; }
        [DataMember] public uint Delay { get; set; }
        [DataMember] public uint Timeout { get; set; }
        [DataMember] public uint Timestamp { get; set; }
    }

    /// <summary>
    /// Waveform for the calibration source: its content, sampling frequency and play mode.
    /// </summary>
    [DataContract]
    public class SourceSequenceSignal
    {
        [DataMember] public byte[] Data { get; set; }
        /// <summary>
        /// The same byte-array wrapping as SignalToLoad: setting Signal rewinds a seekable stream
        /// and copies it into Data.
        /// </summary>
        public Stream Signal { get => StreamData.Read(Data); set => Data = StreamData.Write(value); }
        /// <summary>
        /// The values are in kHz.
        /// </summary>
        [DataMember] public SamplingFrequency Fs { get; set; }
        [DataMember] public PlayMode PlayMode { get; set; }
    }

    /// <summary>
    /// A fetch that times out gives an empty capture: no file, no gains, no rate (the rate enum
    /// has no 0 value to send).
    /// </summary>
    [DataContract]
    public class IqCaptureData
    {
        [DataMember] public string IqFilePath { get; set; }
        /// <summary>
        /// Nullable, so an empty capture can leave the rate unset. A set value uses the boards'
        /// SeqSamplingFrequency type.
        /// </summary>
        [DataMember] public Keysight.Uxm.Platform.Boards.Interfaces.SeqSamplingFrequency? Rate { get; set; }
        [DataMember] public double[] Gains { get; set; }
    }

    #endregion

    #region Fading

    [DataContract]
    public class EmulationProfile
    {
        [DataMember] public int Id { get; set; }
        [DataMember] public OutputCellId CellId { get; set; }
        [DataMember] public EmulationModel Model { get; set; }
        [DataMember] public Correlation Correlation { get; set; }
        [DataMember] public OutputStream[] Streams { get; set; }
    }

    /// <summary>
    /// A fading emulation file sent as a stream, and the unit it is for.
    /// </summary>
    [MessageContract]
    public class EmulationStream
    {
        /// <summary>
        /// UnitId travels as a message header because, in a streamed message contract, the Stream
        /// must be the only body member.
        /// </summary>
        [MessageHeader] public int UnitId { get; set; }
        /// <summary>
        /// The emulation file itself, carried as the message body.
        /// </summary>
        [MessageBodyMember] public Stream Stream { get; set; }
    }

    #endregion
}
