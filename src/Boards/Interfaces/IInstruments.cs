/*
 * Declares the board-facing contracts for cell and stream routing, connector triggers, a sequenced
 * source, system time and a power-adjust status register, along with the enums those calls
 * exchange. IInstrumentTs2 and IInstrumentTtg2 extend their base interfaces with further overloads
 * and settings. Every interface here except IInstrumentStatus derives from IInstrumentBase. Many
 * setters come in families that differ only in an added counter argument: none, a 64-bit system
 * counter, a packet and sample pair, or a sample counter alone.
 */
using Keysight.Uxm.Platform.ExceptionManagement;
using Keysight.Uxm.Platform.Logging;
using System;
using System.Reflection;

namespace Keysight.Uxm.Platform.Boards.Interfaces
{
    #region Instrument_Interfaces

    /// <summary>
    /// Input and output cells are handled separately, each with define, reconfigure, delete,
    /// connect and disconnect calls and an Is...CellDefined check. A cell is an Int32 id that owns
    /// an array of stream numbers. PowerAdjusted passes an Int32 to subscribers, and
    /// BoardDisconnected carries no data.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IInstrumentTs : IInstrumentBase
    {
        event EventHandler<Int32> PowerAdjusted;
        event EventHandler BoardDisconnected;

        void DefineInputCell(Int32 cellId, Int32[] streams);
        void DefineOutputCell(Int32 cellId, Int32[] streams);
        void DeleteInputCell(Int32 cellId);
        void DeleteOutputCell(Int32 cellId);
        void ReconfigureInputCell(Int32 cellId, Int32[] streams);
        void ReconfigureOutputCell(Int32 cellId, Int32[] streams);
        /// <summary>
        /// Input streams are connected by passing stream and connector arrays, whereas
        /// ConnectOutputCell names its target with a single channel string.
        /// </summary>
        void ConnectInputStreams(Int32 cell, Int32[] streams, Int32[] connector);
        void ConnectOutputCell(Int32 cell, String channelName);
        void DisconnectInputCell(Int32 cell);
        void DisconnectOutputCell(Int32 cell);

        void DeleteInputAoA(Int32 aoaUl);
        void DeleteOutputAoA(Int32 aoaDl);

        void SetCompensationDelay(Int32 delay);
        void SetInputEip(Int32 cell, Double eipValue);
        /// <summary>
        /// This overload takes arrays of connectors and values instead of one value for the whole
        /// cell.
        /// </summary>
        void SetInputEip(Int32 cell, Int32[] connectors, Double[] eipValues);
        void SetInputRfFrequency(Int32 cell, Double frequency);
        void SetInputRfFrequencySystemCounter(Int32 cell, Double freq, UInt64 systemCounter);
        void SetInputState(Int32 cell, Int32 state);
        void SetInputOffsetFrequency(Int32 cell, Double freq);
        void SetFilter(Int32 cell, String filter);
        void SetInputStreamPhase(Int32 cell, Int32[] stream, Double[] phase);
        void SetInputAoAState(Int32 cell, Boolean state);
        void SetInputLinkAoA(Int32 cell, Int32 aoaUl);
        void SetInputAoARelGains(Int32 aoaUl, Double[] relativeGains);

        void SetOutputState(Int32 cell, Int32 state);
        void SetOutputFrequency(Int32 cell, Double freq);
        void SetOutputFrequencySystemCounter(Int32 cell, Double freq, UInt64 systemCounter);
        /// <summary>
        /// The packet/sample forms take two 32-bit counters, while the SystemCounter forms take a
        /// single 64-bit counter.
        /// </summary>
        void SetOutputFrequencyPacketSampleCounter(Int32 cell, Double freq, UInt32 packetCounter,
            UInt32 sampleCounter);
        void SetOutputFrequencySampleCounter(Int32 cell, Double freq, UInt32 sampleCounter);
        /// <summary>
        /// Per-stream power takes separate digital and RF arrays alongside the stream array.
        /// GetPower, GetActualPower, GetMinPower and GetMaxPower read values back either per cell
        /// or per stream.
        /// </summary>
        void SetPower(Int32 cell, Int32[] streams, Double[] digital, Double[] rfPower);
        void SetBackoff(Int32 cell, Double backoff);
        void SetCorrelation(Int32 cell, Boolean correlation);
        void SetOutputPowerSystemCounter(Int32 cell, Int32[] streams, Double[] digital, Double[] rfPower,
            UInt64 systemCounter);
        void SetOutputPowerPacketSampleCounter(Int32 cell, Int32[] streams, Double[] digital, Double[] rfPower,
            UInt32 packet, UInt32 sample);
        void SetOutputRfFrequency(Int32 cell, Double frequency);
        void SetOutputRfFrequencySystemCounter(Int32 cell, Double freq, UInt64 systemCounter);
        void SetOutputTechnologyPeriod(Int32 cell, UInt32 packet, UInt32 sample);
        void SetOutputAoAState(Int32 cell, Boolean state);
        void SetOutputLinkAoA(Int32 cell, Int32 aoaDl);
        void SetOutputAoARelGains(Int32 aoaDl, Double[] relativeGains);

        Int32 GetCompensationDelay();
        Int32[] GetConnectedInputStreams(Int32 cell);
        Int32[] GetInputStreamsDefined(Int32 cell);
        Double GetInputEip(Int32 cell);
        String GetFilter(Int32 cell);
        Double GetInputFrequency(Int32 cell);
        Double GetInputStreamPhase(Int32 cell, Int32 stream);
        Double[] GetInputStreamPhase(Int32 cell);
        Double GetInputRfFrequency(Int32 cell);
        /// <summary>
        /// State is written as an Int32 through SetInputState but read back as CellState.
        /// </summary>
        CellState GetInputState(Int32 cell);
        Boolean GetInputAoAState(Int32 cell);
        /// <summary>
        /// Returns an array even though SetInputLinkAoA links a single id per call.
        /// </summary>
        Int32[] GetInputLinkAoA(Int32 cell);
        Double[] GetInputAoARelGains(Int32 aoaUl);

        Double GetOutputRfFrequency(Int32 cell);
        /// <summary>
        /// Reads back SetOutputTechnologyPeriod as one Int32 array, whereas the setter takes packet
        /// and sample as separate unsigned values.
        /// </summary>
        Int32[] GetOutputTechnologyPeriod(Int32 cell);
        CellState GetOutputState(Int32 cell);
        Double[] GetPower(Int32 cell);
        Double[] GetActualPower(Int32 cell);
        Double GetMinPower(Int32 cell);
        Double GetMaxPower(Int32 cell);
        Boolean IsInputCellDefined(Int32 cell);
        Boolean IsOutputCellDefined(Int32 cell);
        String[] GetDefinedCells();
        Int32[] GetOutputStreamsDefined(Int32 cell);
        Double GetOutputFrequency(Int32 cell);
        Double GetBackoff(Int32 cell);
        Boolean GetCorrelation(Int32 cell);
        Double GetDigitalPower(Int32 cell, Int32 stream);
        Double GetPower(Int32 cell, Int32 streamId);
        Double GetActualPower(Int32 cell, Int32 streamId);
        Double GetMinPower(Int32 cell, Int32 streamId);
        Double GetMaxPower(Int32 cell, Int32 streamId);
        Int32 GetOpRange();
        Boolean GetOutputAoAState(Int32 cell);
        Int32[] GetOutputLinkAoA(Int32 cell);
        Double[] GetOutputAoARelGains(Int32 aoaDl);
    }

    /// <summary>
    /// Adds bandwidth-aware overloads of define and reconfigure, per-cell bandwidth and gain reads,
    /// output connector mapping, AoA object definition and per-cell compensation delay. The
    /// bandwidth-less forms inherited from IInstrumentTs stay callable alongside them.
    /// </summary>
    public interface IInstrumentTs2 : IInstrumentTs
    {
        void DefineInputCell(Int32 cellId, Int32[] streams, Double bandwidth);
        void DefineOutputCell(Int32 cellId, Int32[] streams, Double bandwidth);
        void ReconfigureInputCell(Int32 cellId, Int32[] streams, Double bandwidth);
        void ReconfigureOutputCell(Int32 cellId, Int32[] streams, Double bandwidth);

        Double GetInputCellBandwidth(int cell);
        Double GetOutputCellBandwidth(int cell);

        void MappingOutputCell(Int32 cellId, Int32[] connectors);

        void DefineInputAoA(Int32 aoaUl, Int32[] connectors, Double freq);
        void DefineOutputAoA(Int32 aoaDl, Int32[] connectors, Double freq);

        /// <summary>
        /// Mirrors DefineOutputAoA: the connectors come back as the return value and the frequency
        /// through the out parameter.
        /// </summary>
        Int32[] GetOutputAoADefinition(Int32 aoaDl, out Double freq);
        Int32[] GetInputAoADefinition(Int32 aoaUl, out Double freq);

        Double GetGains(Int32 cell, Int32 streamId);
        Double[] GetGains(Int32 cell);
        /// <summary>
        /// These per-cell overloads sit beside the board-wide SetCompensationDelay and
        /// GetCompensationDelay inherited from IInstrumentTs.
        /// </summary>
        void SetCompensationDelay(Int32 cellid, Int32 delay);
        Int32 GetCompensationDelay(Int32 cellId);
    }

    /// <summary>
    /// Trigger settings are keyed by an Int32 connector and grouped into timed, GSignal, MtOut, and
    /// general delay, width and polarity controls. Timed and GSignal starts can each be set by
    /// system counter, by packet and sample, by sample alone, or by partition counters.
    /// TriggerGenerated reports with an Int32 payload.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IInstrumentTtg : IInstrumentBase
    {
        event EventHandler<Int32> TriggerGenerated;

        void SetTriggerState(Int32 connector, Boolean state);
        Boolean GetTriggerState(Int32 connector);
        void SetTriggerType(Int32 connector, TrigType type);
        TrigType GetTriggerType(Int32 connector);

        void SetTimedDelay(Int32 connector, Int32 delay);
        Int32 GetTimedDelay(Int32 connector);
        void SetTimedPeriod(Int32 connector, Int32 period);
        Int32 GetTimedPeriod(Int32 connector);
        void SetTimedWidth(Int32 connector, Int32 width);
        Int32 GetTimedWidth(Int32 connector);
        void SetTimedTriggerSystemCounter(Int32 connector, UInt64 counter);
        void SetTimedTriggerPacketCounter(Int32 connector, UInt32 packet, UInt32 sample);
        void SetTimedTriggerSampleCounter(Int32 connector, UInt32 sample);
        /// <summary>
        /// One read-back serves every start-time setter form: counterType reports the counter kind
        /// and counter holds its value as 64 bits.
        /// </summary>
        void GetTimedTriggerTime(Int32 connector, out CounterType counterType, out UInt64 counter);

        void SetGSignalDelay(Int32 connector, Int32 delay);
        Int32 GetGSignalDelay(Int32 connector);
        void SetGSignalPattern(Int32 connector, Boolean[] pattern);
        Boolean[] GetGSignalPattern(Int32 connector);
        void SetGSignalTriggerSystemCounter(Int32 connector, UInt64 counter);
        void SetGSignalTriggerPacketCounter(Int32 connector, UInt32 packet, UInt32 sample);
        void SetGSignalTriggerSampleCounter(Int32 connector, UInt32 sample);
        void GetGSignalTriggerTime(Int32 connector, out CounterType counterType, out UInt64 counter);

        Int32 GetMtOutWidth(Int32 connector);
        void SetMtOutWidth(Int32 connector, Int32 width);
        /// <summary>
        /// Mode is set as a Boolean but read back as an Int32.
        /// </summary>
        Int32 GetMtOutMode(Int32 connector);
        void SetMtOutMode(Int32 connector, Boolean mode);
        Int32 GetMtOutDelay();

        /// <summary>
        /// Partition form: a 16-bit packet and partition size plus a 32-bit sample.
        /// </summary>
        void SetGSignalTriggerPsPartitionCounter(Int32 connector, UInt16 packet, UInt16 partitionSize, UInt32 sample);
        void SetTimedTriggerPsPartitionCounter(Int32 connector, UInt16 packet, UInt16 partitionSize, UInt32 sample);

        void SetTriggerExtraWidth(Int32 connector, Int32 width);
        void SetTriggerPolarity(Int32 connector, Boolean polarity);
        void SetTriggerDelay(Int32 connector, Int32 delay);
        Int32 GetTriggerExtraWidth(Int32 connector);
        Boolean GetTriggerPolarity(Int32 connector);
        Int32 GetTriggerDelay(Int32 connector);
        /// <summary>
        /// Sets delay, extra width and polarity in one call; the same three values also have
        /// individual setters above.
        /// </summary>
        void SetProtocolTriggerConfiguration(Int32 connector, Int32 delay, Int32 ewidth, Boolean polarity);
    }

    /// <summary>
    /// Adds an overall instrument state, capture channel mapping for MtIn and MtOut connectors,
    /// reads of the first-trigger event and condition registers with an operation mask, and
    /// per-connector technology packet and sample periods.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IInstrumentTtg2 : IInstrumentTtg
    {
        void SetInstrumentState(Boolean b);

        void SetMtInChannel(Int32 connector, Int32 captureChannel);
        Int32 GetMtInChannel(Int32 connector);
        void SetMtOutChannel(Int32 connector, Int32 captureChannel);
        Int32 GetMtOutChannel(Int32 connector);

        Int32 GetFirstTriggerEventRegister();

        Int32 GetFirstTriggerOperCondRegister();

        /// <summary>
        /// Unlike the other setters in these interfaces, this returns an Int32.
        /// </summary>
        Int32 SetFirstTriggerOperationMask(Int32 mask);

        void SetTriggerTechnologies(Int32 connInt, Int32 technologyPacketPeriod, Int32 technologySamplePeriod);

        /// <summary>
        /// Reads back as a String what SetTriggerTechnologies accepts as two Int32 periods.
        /// </summary>
        String GetTriggerTechnologies(Int32 connInt);
    }

    /// <summary>
    /// Controls one source, so no call takes a channel index. CW or AWG is chosen with
    /// SetSourceType, and the source is mapped to one UInt32 connector and given a trigger setup.
    /// The sequence is described by type, size, powers, frequencies and times. Start and Stop run
    /// it, and GetSequenceStatus polls it.
    /// </summary>
    public interface IInstrumentUECal : IInstrumentBase
    {
        void SetServiceState(Boolean state);
        Boolean GetServiceState();

        void SetSourceType(SourceType type);
        SourceType GetSourceType();

        void SetMapping(UInt32 connector);
        UInt32 GetMapping();

        #region Trigger setup

        void SetTriggerType(TriggerCondition type);
        TriggerCondition GetTriggerType();

        void SetTriggerDelay(UInt32 delay);
        UInt32 GetTriggerDelay();

        void SetTriggerTimeout(UInt32 timeout);
        UInt32 GetTriggerTimeout();

        void SetTriggerTimeStamp(UInt32 timeStamp);
        UInt32 GetTriggerTimeStamp();

        void SetTriggerOutput(TriggerOutput outputTrigger);

        #endregion

        #region AWG setup

        void LoadSequenceConfiguration(String filePath);

        #endregion

        void Start();

        void Stop();

        void SetSequenceType(SequenceType type);
        SequenceType GetSequenceType();

        void SetSequenceSize(UInt32 size);
        UInt32 GetSequenceSize();

        void SetSequencePowers(Double[] powers);
        Double[] GetSequencePowers();

        void SetSequenceFrequencies(Double[] frequencies);
        Double[] GetSequenceFrequencies();

        /// <summary>
        /// Times are written as UInt32 values, but GetSequenceTimes returns Double.
        /// </summary>
        void SetSequenceTimes(UInt32[] times);
        Double[] GetSequenceTimes();

        void SetSequenceTimeTransition(UInt32 offset);
        UInt32 GetSequenceTimeTransition();

        void SetSequenceStepDuration(UInt32 duration);
        UInt32 GetSequenceStepDuration();

        /// <summary>
        /// Returns a UInt32 and reports the SequenceStatus through the out parameter.
        /// </summary>
        UInt32 GetSequenceStatus(out SequenceStatus status);

        void SetArbStepsDuration(UInt32[] durations);
    }

    /// <summary>
    /// Exposes only the system time, as a Double.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IInstrumentSync : IInstrumentBase
    {
        Double GetSystemTime();
    }

    #endregion

    /// <summary>
    /// Numbering starts at 1, so UL1 to UL4 are 1 to 4, and the default value 0 names no member.
    /// </summary>
    public enum UplinkCell
    {
        UL1 = 1,
        UL2,
        UL3,
        UL4
    }

    public enum TrigType
    {
        GSIG,
        MTIN,
        MTO,
        TIM,
        PTO
    }

    /// <summary>
    /// The trigger source that IAwgGen.ChangeTriggerMode selects per channel.
    /// </summary>
    public enum TrigSource
    {
        OUTP,
        TIM
    }

    public enum SourceType
    {
        CW,
        AWG
    }

    public enum SequencePlayMode
    {
        SING,
        REP
    }

    /// <summary>
    /// Returned by IInstrumentUECal.GetSequenceStatus. IUECalGenerator instead aliases a
    /// SequenceStatus from the Common.Domain namespace, so the two are distinct types.
    /// </summary>
    public enum SequenceStatus
    {
        STOPPED,
        WAITING,
        RUNNING,
        EXECUTED,
        ERROR
    }

    public enum SequenceType
    {
        PERIODIC,
        ARBITRARY
    }

    public enum TriggerCondition
    {
        IMM,
        INT,
        VID,
        RFB,
        TS
    }

    public enum TriggerLevelMode
    {
        SINGL,
        REP
    }

    public enum TriggerMode
    {
        SINGLE,
        REPEAT
    }

    public enum TriggerOutput
    {
        NONE,
        INT
    }

    public enum TtgSource
    {
        EXT,
        HOLD,
        IMM,
        TIM
    }

    /// <summary>
    /// Each value is the number in the member name times 1000; for example, Sample_122_88 is
    /// 122880. Casting a member to int therefore yields that figure rather than a 0-based position.
    /// </summary>
    public enum SampleRate
    {
        Sample_30_72 = 30720,
        Sample_122_88 = 122880,
        Sample_1228_8 = 1228800
    }

    public enum TxFrontEndOutputMode
    {
        FE_SPLIT,
        FE_COMB1,
        FE_COMB2,
        ATC
    }

    public enum InputPort
    {
        RF_CARRIER,
        RF_INPUT
    }

    /// <summary>
    /// Power-adjust status registers: event and condition reads, plus an enable mask that can be
    /// set and read. Unlike the other interfaces here, it does not derive from IInstrumentBase.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IInstrumentStatus
    {
        Int32 GetAdjustPowerQuestRegEvent();

        Int32 GetAdjustPowerQuestRegCond();

        void SetAdjustPowerQuestRegEnable(Int32 mask);

        Int32 GetAdjustPowerQuestRegEnable();
    }

    public enum RfmHardwareVersion
    {
        Proto1, Proto2
    }

    /// <summary>
    /// Values double from one member to the next: 30720, 61440, 122880, 245760, 491520. The enum
    /// repeats two of SampleRate's values but is a separate type.
    /// </summary>
    public enum SeqSamplingFrequency
    {
        Sample_30_72 = 30720,
        Sample_61_44 = 61440,
        Sample_122_88 = 122880,
        Sample_245_76 = 245760,
        Sample_491_52 = 491520
    }

    public enum PowerPath
    {
        LPP,
        HPP
    }
}
