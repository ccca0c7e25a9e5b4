/*
 * Drives the analyzer side of an instrument by sending text commands and queries over the
 * inherited Instrument handle; the class keeps no fields of its own. Each setter formats one
 * command string, except SetPmParameters, which sends two. Each getter sends a query ending in "?"
 * and turns the reply into a bool, uint, enum value or double array, throwing ArgumentException
 * where an enum or state reply cannot be read. The code enforces no call order: configuration,
 * Start, Stop and the fetch calls are issued as the caller orders them.
 */
using System;
using System.Globalization;
using System.Linq;

using Keysight.Uxm.Platform.Boards.Interfaces;
using Keysight.Uxm.Platform.Services.Instruments;

using Keysight.HiSlip.Client.Instruments;

namespace Keysight.Uxm.Platform.Boards
{
    public class InstrumentAnalyzer : InstrumentBase, IInstrumentAnalyzer
    {
        /// <summary>
        /// The handle is passed straight to InstrumentBase; nothing is checked or stored here.
        /// </summary>
        public InstrumentAnalyzer(ISynchronizedInstrument instrument)
            :
            base(instrument)
        {
        }

        #region Generator Status

        public void Start()
        {
            Instrument.Command("ANALYZ:SEQ:START");
        }

        public void Stop()
        {
            Instrument.Command("ANALYZ:SEQ:STOP");
        }

        public void SetServiceState(bool state)
        {
            // The setter sends "ON" or "OFF", while GetServiceState expects the reply to be "1" or
            // "0".
            var strStatus = state ? "ON" : "OFF";
            
            Instrument.Command($"ANALYZ:STAT {strStatus}");
        }

        public bool GetServiceState()
        {
            string status = Instrument.Query("ANALYZ:STAT?");

            // The comparison is exact string equality, so a reply with extra whitespace or any
            // text other than "1" or "0" throws rather than being read as false.
            if (status != "1" && status != "0")
                throw new ArgumentException($"Incorrect Value in GetServiceState -> {status}");

            if (status == "1")
                return true;

            return false;
        }
        #endregion

        #region Connector Management

        public void LoadSequenceConfiguration(string filePath)
        {
            // The path is placed between double quotes unchanged, so the instrument receives it as
            // one quoted argument.
            Instrument.Command($"ANALYZ:SEQ:LOAD \"{filePath}\"");
        }

        public void SetMapping(uint connector)
        {
            Instrument.Command($"ANALYZ:MAP {connector}");
        }

        public uint GetMapping()
        {
            // Parsing the reply into a uint is left to the generic Query overload.
            return Instrument.Query<uint>("ANALYZ:MAP?");
        }
        #endregion

        #region Analyzer Sequences

        /// <summary>
        /// The reply is a comma list; empty entries are dropped, so "1e9,,2e9" gives two values and
        /// an empty reply gives an empty array. double.Parse uses the invariant culture.
        /// </summary>
        public double[] GetSequenceFrequencies()
        {
            var result = Instrument.Query($"ANALYZ:SEQuence:LIST:FREQuencies? ").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            return Array.ConvertAll<string, double>(result, s => double.Parse(s, CultureInfo.InvariantCulture));
            
        }

        public double[] GetSequencePowers()
        {
            // Splitting and parsing follow the same rules as GetSequenceFrequencies.
            var result = Instrument.Query($"ANALYZ:SEQuence:LIST:POWers? ").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            return Array.ConvertAll<string, double>(result, s => double.Parse(s, CultureInfo.InvariantCulture));
        }

        public uint GetSequenceSize()
        {
            return Instrument.Query<uint>("ANALYZ:SEQuence:SIZe?");
        }

        public uint GetSequenceStatus(out SequenceStatus status)
        {
            // The reply is read as comma fields: the first names the status and an optional second
            // carries a number.
            var result = Instrument.Query("ANALYZ:SEQuence:status?").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            // Parsing ignores case, and its bool result is not checked, so unreadable text leaves
            // status at default(SequenceStatus) instead of throwing.
            Enum.TryParse(result[0], true, out status);

            // A two-field reply such as "x,3" returns 3, and a one-field reply returns 0;
            // Convert.ToUInt32 throws FormatException if the second field is not an unsigned
            // number.
            return result.Count() == 1 ? 0 : Convert.ToUInt32(result[1]);
        }
        
        public uint GetSequenceStepDuration()
        {
            return Instrument.Query<uint>("ANALYZ:SEQuence:DURation?");
        }

        public double[] GetSequenceTimes()
        {
            var result = Instrument.Query($"ANALYZ:SEQuence:LIST:TIMes? ").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            // The times come back as doubles even though SetSequenceTimes sends them as uint
            // values.
            return Array.ConvertAll(result, s => double.Parse(s, CultureInfo.InvariantCulture));
        }

        public uint GetSequenceTimeTransition()
        {
            return Instrument.Query<uint>("ANALYZ:SEQuence:OFFSets?");
        }

        public SourceType GetSourceType()
        {
            // Enum.TryParse is case-sensitive here and also accepts numeric text, so "1" maps to
            // whatever member has value 1; any other unreadable reply throws ArgumentException.
            if (!Enum.TryParse<SourceType>(Instrument.Query("ANALYZ:TYPe?"), out var uECalType))
                throw new ArgumentException("UECal type cannot be parsed");

            return uECalType;
        }

        public void SetSourceType(SourceType type)
        {
            // Interpolating the enum writes its member name, not its numeric value.
            Instrument.Command($"ANALYZ:TYPe {type}");
        }

        public SequenceType GetSequenceType()
        {
            if (!Enum.TryParse<SequenceType>(Instrument.Query("ANALYZ:SEQuence:TYPe?"), out var sequenceType))
                throw new ArgumentException("Sequence type cannot be parsed");

            return sequenceType;
        }

        public void SetSequenceFrequencies(double[] frequencies)
        {
            // The array is wrapped in parentheses; the separator and number format come from
            // Utils.ArrayToString.
            Instrument.Command($"ANALYZ:SEQuence:LIST:FREQuencies ({Utils.ArrayToString(frequencies)})");
        }

        public void SetSequencePowers(double[] powers)
        {
            Instrument.Command($"ANALYZ:SEQuence:LIST:POWers ({Utils.ArrayToString(powers)})");
        }

        public void SetSequenceSize(uint size)
        {
            Instrument.Command($"ANALYZ:SEQuence:SIZe {size}");
        }

        public void SetSequenceStepDuration(uint duration)
        {
            Instrument.Command($"ANALYZ:SEQuence:DURation {duration}");
        }

        public void SetSequenceTimes(uint[] times)
        {
            Instrument.Command($"ANALYZ:SEQuence:LIST:TIMes ({Utils.ArrayToString(times)})");
        }

        public void SetSequenceTimeTransition(uint offset)
        {
            Instrument.Command($"ANALYZ:SEQuence:OFFSet {offset}");
        }

        public void SetSequenceType(SequenceType type)
        {
            Instrument.Command($"ANALYZ:SEQuence:TYPE {type}");
        }

        public void SetArbStepsDuration(uint[] durations)
        {
            Instrument.Command($"ANALYZ:SEQuence:LIST:DURation ({Utils.ArrayToString(durations)})");
        }

        #endregion

        #region Analyzer Power Measurement

        public void SetPmParameters(uint offset, uint integrationTime)
        {
            // The offset and the integration interval go out as two separate commands, offset
            // first, so a failure on the second leaves only the offset applied.
            Instrument.Command($"ANALYZ:ACQ:PM:OFFSet {offset}");
            Instrument.Command($"ANALYZ:ACQ:PM:INTerval {integrationTime}");
        }
        #endregion

        #region Trigger management

        public uint GetTriggerDelay()
        {
            return Instrument.Query<uint>("ANALYZ:SETup:TRIGger:DELay?");
        }

        public uint GetTriggerTimeout()
        {
            return Instrument.Query<uint>("ANALYZ:SETup:TRIGger:TIMEOut?");
        }

        public uint GetTriggerTimeStamp()
        {
            return Instrument.Query<uint>("ANALYZ:SETup:TRIGger:TS?");
        }

        public TriggerCondition GetTriggerType()
        {
            // Same parse rule as GetSourceType: case-sensitive names or numeric text, otherwise
            // ArgumentException.
            if (!Enum.TryParse<TriggerCondition>(Instrument.Query("ANALYZ:SETup:TRIGger?"), out var triggerCondition))
                throw new ArgumentException("Trigger type cannot be parsed");

            return triggerCondition;
        }

        /// <summary>
        /// This reads the TRIGger:LEVel:MODe? reply and parses it as a level mode, so
        /// it succeeds only when that reply names a TriggerLevelMode member.
        /// </summary>
        public TriggerLevelMode GetTriggerLevelMode()
        {
            if (!Enum.TryParse<TriggerLevelMode>(Instrument.Query("ANALYZer:SETup:TRIGger:LEVel:MODe?"), out var triggerLevelModeType))
                throw new ArgumentException("Trigger Level mode type cannot be parsed");

            return triggerLevelModeType;
        }

        public void SetTriggerDelay(uint delay)
        {
            Instrument.Command($"ANALYZ:SETup:TRIGger:DELay {delay}");
        }

        public void SetTriggerOutput(TriggerOutput outputTrigger)
        {
            Instrument.Command($"ANALYZ:SETup:TRIGger:OUTPut {outputTrigger}");
        }

        public void SetTriggerTimeout(uint timeout)
        {
            Instrument.Command($"ANALYZ:SETup:TRIGger:TIMEOut {timeout}");
        }

        public void SetTriggerTimeStamp(uint timeStamp)
        {
            Instrument.Command($"ANALYZ:SETup:TRIGger:TS {timeStamp}");
        }

        public void SetTriggerType(TriggerCondition type)
        {
            Instrument.Command($"ANALYZ:SETup:TRIGger {type}");
        }
        /// <summary>
        /// The level is formatted with the invariant culture, so "1.5" is sent whatever the
        /// locale.
        /// </summary>
        public void SetTriggerLevel(double level)
        {
            // FormattableString.Invariant governs only the double here; "1.5" would otherwise
            // become "1,5" under a comma-decimal culture.
            Instrument.Command(FormattableString.Invariant($"ANALYZ:SETup:TRIGger:LEVel {level}"));
        }
        public void SetTriggerLevelMode(TriggerLevelMode mode)
        {
            Instrument.Command($"ANALYZer:SETup:TRIGger:LEVel:MODe {mode}");
        }

        #endregion

        #region Instrument operations

        public void SetAcqSampleFrequency(SeqSamplingFrequency fs)
        {
            // The enum's numeric value is divided by 1000 and formatted invariantly, so a member
            // with value 122880 is sent as 122.88.
            Instrument.Command(FormattableString.Invariant($"ANALYZ:ACQ:SETup:FS {(double)fs / 1000}"));
        }

        public SeqSamplingFrequency GetIqSampleFrequency()
        {
            // The reply is multiplied by 1000 and truncated to int, so "122.88" gives 122880 and
            // "1.2345" gives 1234; the enum cast does not check that the result is a defined
            // member.
            return (SeqSamplingFrequency)(int)(Utils.StringToDouble(Instrument.Query("ANALyzer:ACQuisition:SETup:FS?")) * 1000);
        }

        public void Fetch(string iqFtpFile, string gainFile, uint initStep = 0, uint lastStep = 0)
        {
            // Only the pair (0, 0) selects the full fetch. A range such as (0, 5) still takes the
            // slice form below.
            if(initStep == 0 && lastStep == 0)
            {
                // The IQ data is fetched before the gain data, and both replies are discarded.
                Instrument.Query($"ANALyzer:ACQuisition:IQ:FETCh? \"{iqFtpFile}\"");
                Instrument.Query($"ANALyzer:ACQuisition:IQ:GAIN:FETCh? \"{gainFile}\"");

                return;
            }

            // The slice form appends the first and last step numbers after the quoted file name.
            Instrument.Query($"ANALyzer:ACQuisition:IQ:SLICe:FETCh? \"{iqFtpFile}\", {initStep},{lastStep}");
            Instrument.Query($"ANALyzer:ACQuisition:IQ:GAIN:SLICe:FETCh? \"{gainFile}\",{initStep},{lastStep}");
        }

        public void FetchPower(string file, uint initStep = 0, uint lastStep = 0)
        {
            // As in Fetch, only (0, 0) selects the full power fetch; any other pair sends the
            // slice query with both step numbers.
            if (initStep == 0 && lastStep == 0)
            {
                Instrument.Query($"ANALyzer:ACQuisition:PM:FETCh? \"{file}\"");

                return;
            }

            Instrument.Query($"ANALyzer:ACQuisition:PM:SLICe:FETCh? \"{file}\", {initStep}, {lastStep}");
        }
        #endregion
    }
}
