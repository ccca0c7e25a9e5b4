/*
 * Simulates an analyzer board. Every sequence setting is forwarded into a StubSequence object:
 * frequencies, powers, times, step durations, size, type, trigger type and trigger delay. Mapping,
 * service state, source type, trigger timeout and time stamp, sample frequency and trigger level
 * mode sit in fields of this class. Start and Stop drive that sequence, and Fetch and FetchPower
 * write whatever it reports as measured to files through StubSequence.Write. Reset swaps in a new
 * StubSequence, so everything held by the sequence goes at once, while only the service state and
 * mapping among the class fields return to defaults.
 */
using System;
using System.Linq;
using Keysight.Uxm.Platform.Boards.Interfaces;

namespace Keysight.Uxm.Platform.Services.Instruments.Bootstrap.Stubs
{
    /// <summary>
    /// Keeps its settings and runs its sequence in memory (StubSequence); connecting, status and
    /// disposing are not simulated and throw NotImplementedException.
    /// </summary>
    class StubAnalyzerInstrument : IInstrumentAnalyzer
    {
        /// <summary>
        /// Reset replaces this instance rather than clearing it. Every sequence getter and setter,
        /// the trigger type and delay, Start, Stop and both fetches use whichever instance the
        /// field holds at call time.
        /// </summary>
        private StubSequence sequence = new StubSequence();
        private bool serviceState;
        private uint mapping;
        private SourceType sourceType;
        private uint triggerTimeout, triggerTimeStamp;
        private TriggerOutput triggerOutput;
        private double triggerLevel;
        private TriggerLevelMode triggerLevelMode;
        /// <summary>
        /// GetIqSampleFrequency reports this default until SetAcqSampleFrequency stores another
        /// value, and Reset does not restore it.
        /// </summary>
        private SeqSamplingFrequency acqSampleFrequency = SeqSamplingFrequency.Sample_30_72;
        private uint pmOffset, pmIntegrationTime;

        #region IInstrumentAnalyzer Members

        public string Address { get; set; }

        public bool Connected => throw new NotImplementedException();

        public uint StatusOperCond => throw new NotImplementedException();

        public uint StatusQuesCond => throw new NotImplementedException();

        public StubAnalyzerInstrument(string address)
        {
            Address = address;
        }

        public void Connect()
        {
            throw new NotImplementedException();
        }

        public void Disconnect()
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Both step arguments zero fetch every step done.
        /// </summary>
        public void Fetch(string iqFtpFile, string gainFile, uint initStep = 0, uint lastStep = 0)
        {
            // Each value p becomes sqrt(10^(p/10)/1000) for the IQ file. For example, p = 30 gives
            // sqrt(1000/1000) = 1, p = 10 gives 0.1 and p = 0 gives about 0.0316, so every 20
            // lower divides the amplitude by 10.
            var powers = sequence.Measured(initStep, lastStep);
            // The IQ file holds the amplitude of each step's tone, the gain file each step's power.
            StubSequence.Write(iqFtpFile, powers.Select(p => Math.Sqrt(Math.Pow(10, p / 10) / 1000)));
            // The gain file receives the measured values unconverted, in the same step order as
            // the IQ file.
            StubSequence.Write(gainFile, powers);
        }

        public void FetchPower(string file, uint initStep = 0, uint lastStep = 0)
        {
            // Writes the same measured range that Fetch writes to its gain file, with the same
            // defaults for the step arguments.
            StubSequence.Write(file, sequence.Measured(initStep, lastStep));
        }

        public string GetIDN()
        {
            throw new NotImplementedException();
        }

        public uint GetMapping()
        {
            return mapping;
        }

        public double[] GetSequenceFrequencies()
        {
            // Returns what the current sequence holds, so after Reset this reflects the fresh
            // StubSequence rather than earlier SetSequenceFrequencies calls.
            return sequence.Frequencies;
        }

        public double[] GetSequencePowers()
        {
            return sequence.Powers;
        }

        public uint GetSequenceSize()
        {
            return sequence.Size;
        }

        public uint GetSequenceStatus(out SequenceStatus status)
        {
            // Passes both the returned number and the out status through from the current sequence
            // unchanged.
            return sequence.Status(out status);
        }

        public uint GetSequenceStepDuration()
        {
            return sequence.StepDuration;
        }

        public double[] GetSequenceTimes()
        {
            // Times are set as unsigned integers and widened to double here, giving a new array on
            // each call. Because SetSequenceTimes turns null into an empty array, the result after
            // such a set is empty.
            return Array.ConvertAll(sequence.Times, t => (double)t);
        }

        public uint GetSequenceTimeTransition()
        {
            return sequence.Transition;
        }

        public SequenceType GetSequenceType()
        {
            return sequence.Type;
        }

        public bool GetServiceState()
        {
            return serviceState;
        }

        public SourceType GetSourceType()
        {
            return sourceType;
        }

        public uint GetTriggerDelay()
        {
            return sequence.TriggerDelay;
        }

        public uint GetTriggerTimeout()
        {
            return triggerTimeout;
        }

        public uint GetTriggerTimeStamp()
        {
            return triggerTimeStamp;
        }

        public TriggerCondition GetTriggerType()
        {
            return sequence.Trigger;
        }

        public void LoadSequenceConfiguration(string filePath)
        {
            throw new NotImplementedException();
        }

        public void Reset()
        {
            // Only the sequence, service state and mapping are reset. Source type, trigger timeout
            // and time stamp, sample frequency and trigger level mode keep their values.
            sequence = new StubSequence(); serviceState = false; mapping = 0;
        }

        public void SetMapping(uint connector)
        {
            // Stores the connector number as given, with no range check; Reset sets it back to 0.
            mapping = connector;
        }

        public void SetSequenceFrequencies(double[] frequencies)
        {
            // A null argument is stored as an empty array, so the sequence holds an empty array
            // rather than null. Lengths are not compared with SetSequenceSize or the other arrays.
            sequence.Frequencies = frequencies ?? new double[0];
        }

        public void SetSequencePowers(double[] powers)
        {
            sequence.Powers = powers ?? new double[0];
        }

        public void SetSequenceSize(uint size)
        {
            // Size is stored as given; nothing here checks it against the lengths of the
            // frequency, power or time arrays.
            sequence.Size = size;
        }

        public void SetSequenceStepDuration(uint duration)
        {
            sequence.StepDuration = duration;
        }

        public void SetSequenceTimes(uint[] times)
        {
            sequence.Times = times ?? new uint[0];
        }

        public void SetSequenceTimeTransition(uint offset)
        {
            sequence.Transition = offset;
        }

        public void SetSequenceType(SequenceType type)
        {
            sequence.Type = type;
        }

        public void SetServiceState(bool state)
        {
            serviceState = state;
        }

        public void SetSourceType(SourceType type)
        {
            sourceType = type;
        }

        public void SetTriggerDelay(uint delay)
        {
            sequence.TriggerDelay = delay;
        }

        public void SetTriggerLevel(double level)
        {
            triggerLevel = level;
        }

        public void SetTriggerOutput(TriggerOutput outputTrigger)
        {
            triggerOutput = outputTrigger;
        }

        public void SetTriggerTimeout(uint timeout)
        {
            triggerTimeout = timeout;
        }

        public void SetTriggerTimeStamp(uint timeStamp)
        {
            triggerTimeStamp = timeStamp;
        }

        public void SetTriggerType(TriggerCondition type)
        {
            sequence.Trigger = type;
        }

        public void Start()
        {
            // Acts on the current StubSequence only. After Reset it drives the fresh instance,
            // which holds none of the values set before.
            sequence.Start();
        }

        public void Stop()
        {
            sequence.Stop();
        }

        public void SetAcqSampleFrequency(SeqSamplingFrequency fs)
        {
            // Stored in the field that GetIqSampleFrequency reads back.
            acqSampleFrequency = fs;
        }

        public SeqSamplingFrequency GetIqSampleFrequency()
        {
            return acqSampleFrequency;
        }

        public void SetTriggerLevelMode(TriggerLevelMode mode)
        {
            triggerLevelMode = mode;
        }

        public TriggerLevelMode GetTriggerLevelMode()
        {
            return triggerLevelMode;
        }

        public void SetArbStepsDuration(uint[] durations)
        {
            // Per-step durations go to the sequence apart from the single value of
            // SetSequenceStepDuration; null becomes an empty array.
            sequence.StepDurations = durations ?? new uint[0];
        }

        public void SetPmParameters(uint offset, uint integrationTime)
        {
            pmOffset = offset; pmIntegrationTime = integrationTime;
        }

        #endregion
    }
}
