/*
 * Drives the signal source side of an instrument over the inherited Instrument handle, using the
 * same command-per-setter and query-per-getter pattern as InstrumentAnalyzer but with SOURC/SOURCe
 * commands. The class keeps no fields of its own. Besides service state, mapping, sequence lists
 * and trigger settings, it loads AWG files and sets AWG play mode and sampling frequency. The code
 * enforces no order among these calls.
 */
using System;
using System.Globalization;
using System.Linq;

using Keysight.Uxm.Platform.Boards.Interfaces;
using Keysight.Uxm.Platform.Services.Instruments;

using Keysight.HiSlip.Client.Instruments;

namespace Keysight.Uxm.Platform.Boards
{
    public class InstrumentSource : InstrumentBase, IInstrumentSource
    {
        /// <summary>
        /// The handle is passed unchanged to InstrumentBase.
        /// </summary>
        public InstrumentSource(ISynchronizedInstrument instrument)
            :
            base(instrument)
        {
        }

        #region Generator Status

        public void Start()
        {
            Instrument.Command("SOURC:SEQ:START");
        }

        public void Stop()
        {
            Instrument.Command("SOURC:SEQ:STOP");
        }

        public void SetServiceState(bool state)
        {
            // "ON" or "OFF" is sent, while the matching getter accepts only "1" or "0" in reply.
            var strStatus = state ? "ON" : "OFF";
            
            Instrument.Command($"SOURC:STAT {strStatus}");
        }

        public bool GetServiceState()
        {
            string status = Instrument.Query("SOURC:STAT?");

            // The reply must match "1" or "0" exactly; any other text, including surrounding
            // whitespace, throws ArgumentException.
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
            // The file path is sent unchanged between double quotes.
            Instrument.Command($"SOURC:SEQ:LOAD \"{filePath}\"");
        }

        public void SetMapping(uint connector)
        {
            Instrument.Command($"SOURC:MAP {connector}");
        }

        public uint GetMapping()
        {
            return Instrument.Query<uint>("SOURC:MAP?");
        }
        #endregion

        #region Generator Sequences

        public SourceType GetSourceType()
        {
            // The match is case-sensitive, and numeric text is also accepted; any other reply
            // throws ArgumentException.
            if (!Enum.TryParse<SourceType>(Instrument.Query("SOURCe:TYPe?"), out var uECalType))
                throw new ArgumentException("UECal type cannot be parsed");

            return uECalType;
        }

        public void SetSourceType(SourceType type)
        {
            // The enum is written as its member name.
            Instrument.Command($"SOURCe:TYPe {type}");
        }

        /// <summary>
        /// Empty entries in the comma reply are skipped, so an empty reply gives an empty array;
        /// parsing follows the invariant culture.
        /// </summary>
        public double[] GetSequenceFrequencies()
        {
            var result = Instrument.Query($"SOURCe:SEQuence:LIST:FREQuencies? ").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            return Array.ConvertAll<string, double>(result, s => double.Parse(s, CultureInfo.InvariantCulture));

        }

        public double[] GetSequencePowers()
        {
            // The reply is split on commas with empty entries dropped, then each entry is parsed
            // with the invariant culture.
            var result = Instrument.Query($"SOURCe:SEQuence:LIST:POWers? ").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            return Array.ConvertAll<string, double>(result, s => double.Parse(s, CultureInfo.InvariantCulture));
        }
        public uint GetSequenceSize()
        {
            return Instrument.Query<uint>("SOURCe:SEQuence:SIZe?");
        }

        public uint GetSequenceStatus(out SequenceStatus status)
        {
            // The first comma field is the status and an optional second field is a number.
            var result = Instrument.Query("SOURCe:SEQuence:status?").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            // Case is ignored and the bool result is not checked, so an unreadable status leaves
            // the out value at default(SequenceStatus).
            Enum.TryParse(result[0], true, out status);

            // A reply like "x,7" returns 7; a single field returns 0.
            return result.Count() == 1 ? 0 : Convert.ToUInt32(result[1]);

        }

        public uint GetSequenceStepDuration()
        {
            return Instrument.Query<uint>("SOURCe:SEQuence:DURation?");
        }

        public double[] GetSequenceTimes()
        {
            var result = Instrument.Query($"SOURCe:SEQuence:LIST:TIMes? ").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            // The times are parsed as doubles, although SetSequenceTimes takes uint values.
            return Array.ConvertAll(result, s => double.Parse(s, CultureInfo.InvariantCulture));
        }

        public uint GetSequenceTimeTransition()
        {
            return Instrument.Query<uint>("SOURCe:SEQuence:OFFSet?");
        }

        public SequenceType GetSequenceType()
        {
            // The same case-sensitive parse is used as in GetSourceType, with ArgumentException on
            // failure.
            if (!Enum.TryParse<SequenceType>(Instrument.Query("SOURCe:SEQuence:TYPe?"), out var sequenceType))
                throw new ArgumentException("Sequence type cannot be parsed");

            return sequenceType;
        }

        public void SetSequenceFrequencies(double[] frequencies)
        {
            // The list goes in parentheses; the element format comes from Utils.ArrayToString.
            Instrument.Command($"SOURCe:SEQuence:LIST:FREQuencies ({Utils.ArrayToString(frequencies)})");
        }

        public void SetSequencePowers(double[] powers)
        {
            Instrument.Command($"SOURCe:SEQuence:LIST:POWers ({Utils.ArrayToString(powers)})");
        }

        public void SetSequenceSize(uint size)
        {
            Instrument.Command($"SOURCe:SEQuence:SIZe {size}");
        }

        public void SetSequenceStepDuration(uint duration)
        {
            Instrument.Command($"SOURCe:SEQuence:DURation {duration}");
        }

        public void SetSequenceTimes(uint[] times)
        {
            Instrument.Command($"SOURCe:SEQuence:LIST:TIMes ({Utils.ArrayToString(times)})");
        }

        public void SetSequenceTimeTransition(uint offset)
        {
            Instrument.Command($"SOURCe:SEQuence:OFFSet {offset}");
        }

        public void SetSequenceType(SequenceType type)
        {
            Instrument.Command($"SOURCe:SEQuence:TYPE {type}");
        }

        public void SetArbStepsDuration(uint[] durations)
        {
            Instrument.Command($"SOURCe:SEQuence:LIST:DURation ({Utils.ArrayToString(durations)})");
        }
        #endregion

        #region Trigger management

        public uint GetTriggerDelay()
        {
            return Instrument.Query<uint>("SOURCe:SETup:TRIGger:DELay?");
        }

        public uint GetTriggerTimeout()
        {
            return Instrument.Query<uint>("SOURCe:SETup:TRIGger:TIMEOut?");
        }

        public uint GetTriggerTimeStamp()
        {
            return Instrument.Query<uint>("SOURCe:SETup:TRIGger:TS?");
        }

        public TriggerCondition GetTriggerType()
        {
            // The trigger condition is parsed case-sensitively; if the reply cannot be parsed,
            // ArgumentException is thrown.
            if (!Enum.TryParse<TriggerCondition>(Instrument.Query("SOURCe:SETup:TRIGger?"), out var triggerCondition))
                throw new ArgumentException("Trigger type cannot be parsed");

            return triggerCondition;
        }

        public void SetTriggerDelay(uint delay)
        {
            Instrument.Command($"SOURCe:SETup:TRIGger:DELay {delay}");
        }

        public void SetTriggerOutput(TriggerOutput outputTrigger)
        {
            Instrument.Command($"SOURCe:SETup:TRIGger:OUTPut {outputTrigger}");
        }

        public void SetTriggerTimeout(uint timeout)
        {
            Instrument.Command($"SOURCe:SETup:TRIGger:TIMEOut {timeout}");
        }

        public void SetTriggerTimeStamp(uint timeStamp)
        {
            Instrument.Command($"SOURCe:SETup:TRIGger:TS {timeStamp}");
        }

        public void SetTriggerType(TriggerCondition type)
        {
            Instrument.Command($"SOURCe:SETup:TRIGger {type}");
        }
        #endregion

        #region Instrument operations

        public void LoadAwgFile(string fileName)
        {
            // The AWG file name is sent as one quoted argument, unchanged.
            Instrument.Command($"SOURCe:AWG:LOAD \"{fileName}\"");
        }

        public void SetAwgPlayMode(SequencePlayMode mode)
        {
            // The play mode is sent by its enum member name.
            Instrument.Command($"SOURCe:AWG:SETup:PLAYmode {mode}");
        }

        public void SetAwgSampleFrequency(SeqSamplingFrequency awgSamplingFreq)
        {
            // The enum's value is divided by 1000 and formatted invariantly, so a member with
            // value 245760 is sent as 245.76 in every locale.
            Instrument.Command(FormattableString.Invariant($"SOURce:AWG:SETup:FS {(double)awgSamplingFreq / 1000}"));
        }
        #endregion
    }
}
