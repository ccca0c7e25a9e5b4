using Keysight.Uxm.Platform.Boards.Interfaces;
using System;

namespace Keysight.Uxm.Platform.Services.Instruments.Bootstrap.Stubs
{
    class StubSourceInstrument : IInstrumentSource
    {
        private StubSequence sequence = new StubSequence();
        private bool serviceState;
        private uint mapping;
        private SourceType sourceType;
        private uint triggerTimeout, triggerTimeStamp;
        private TriggerOutput triggerOutput;
        private byte[] awgFile;
        private SequencePlayMode playMode;
        private SeqSamplingFrequency awgSampleFrequency = SeqSamplingFrequency.Sample_30_72;

        public bool Connected => throw new NotImplementedException();

        public uint StatusOperCond => throw new NotImplementedException();

        public uint StatusQuesCond => throw new NotImplementedException();

        /// <summary>
        /// Only the address is stored; nothing is validated or opened.
        /// </summary>
        public StubSourceInstrument(string address)
        {
            this.Address = address;
        }
        #region IInstrumentBase

        /// <summary>
        /// Adddress of instrument backend
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Connect to backend.
        /// </summary>
        public void Connect()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Disconnect from backend.
        /// </summary>
        public void Disconnect()
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }

        public string GetIDN()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns an array of doubles with ARB Steps Frequencies.
        /// </summary>
        public double[] GetSequenceFrequencies()
        {
            return sequence.Frequencies;
        }

        /// <summary>
        /// Returns an array of doubles with ARB Steps Power.
        /// </summary>
        public double[] GetSequencePowers()
        {
            return sequence.Powers;
        }

        /// <summary>
        /// Get total number of ARB Steps.
        /// </summary>
        public uint GetSequenceSize()
        {
            return sequence.Size;
        }
        /// <summary>
        /// Get curren Sequence state.
        /// </summary>
        public uint GetSequenceStatus(out SequenceStatus status)
        {
            return sequence.Status(out status);
        }

        /// <summary>
        /// Returns duration of each activated step of ARB.
        /// </summary>
        public uint GetSequenceStepDuration()
        {
            return sequence.StepDuration;
        }

        /// <summary>
        /// Get the durations of the sequence steps
        /// </summary>
        public double [] GetSequenceTimes()
        {
            return System.Array.ConvertAll(sequence.Times, t => (double)t);

        }

        /// <summary>
        /// Returns duration of the transition between steps in the ARB.
        /// </summary>
        public uint GetSequenceTimeTransition()
        {
            return sequence.Transition;
        }

        /// <summary>
        /// Returns the ARB type: CW or IQ.
        /// </summary>
        public SequenceType GetSequenceType()
        {
            return sequence.Type;
        }

        /// <summary>
        /// Get current Service definition for ARB
        /// </summary>
        public bool GetServiceState()
        {
            return serviceState;
        }

        public uint GetMapping()
        {
            return mapping;
        }

        /// <summary>
        /// Gets BB-IQ Source Type CW or IQ
        /// </summary>
        /// <returns>Returns current BB-IQ Source Type</returns>
        public SourceType GetSourceType()
        {
            return sourceType;
        }

        /// <summary>
        /// Gets Trigger delay in microseconds.
        /// </summary>
        public uint GetTriggerDelay()
        {
            return sequence.TriggerDelay;
        }

        /// <summary>
        /// Gets Trigger timeout counter .
        /// </summary>
        public uint GetTriggerTimeout()
        {
            return triggerTimeout;
        }

        /// <summary>
        /// Gets System frame number to start the trigger.
        /// </summary>
        public uint GetTriggerTimeStamp()
        {
            return triggerTimeStamp;
        }

        /// <summary>
        /// Gets Trigger activation condition
        /// </summary>
        public TriggerCondition GetTriggerType()
        {
            return sequence.Trigger;
        }

        /// <summary>
        /// Load ARB file to Source board memory
        /// </summary>
        /// <param name="fileName">Full name of file</param>
        public void LoadAwgFile(string fileName)
        {
            awgFile = System.IO.File.ReadAllBytes(System.IO.Path.Combine(Keysight.InstrumentServices.Common.AppSettings.GetString("PlatformSharedFolder"), fileName.Substring(fileName.LastIndexOf('/') + 1)));
        }

        /// <summary>
        /// Generate samples in RAM to reflect AWG Configuration
        /// </summary>
        /// <param name="filePath">Complete Path to load the file</param>
        public void LoadSequenceConfiguration(string filePath)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Resets the state of both source channels.
        /// </summary>
        public void Reset()
        {
            sequence = new StubSequence(); serviceState = false; mapping = 0; awgFile = null;
        }

        /// <summary>
        /// Set Play mode for BB-IQ Source 
        /// </summary>
        /// <param name="mode">Play mode: OneShot or Continuous</param>
        public void SetAwgPlayMode(SequencePlayMode mode)
        {
            playMode = mode;
        }

        /// <summary>
        /// Sets the sampling frequency of DAC. This will affect all source modes: CW and IQ
        /// </summary>
        /// <param name="awgSamplingFreq">DAC sampling frequency</param>
        public void SetAwgSampleFrequency(SeqSamplingFrequency awgSamplingFreq)
        {
            awgSampleFrequency = awgSamplingFreq;
        }

        /// <summary>
        /// Set BB-IQ ARB Frequency Steps 
        /// </summary>
        /// <param name="frequencies">Array of frequencies in Hertz</param>
        public void SetSequenceFrequencies(double[] frequencies)
        {
            sequence.Frequencies = frequencies ?? new double[0];
        }

        /// <summary>
        /// Set BB-IQ ARB power steps 
        /// </summary>
        /// <param name="powers">Array of powers in dB</param>
        public void SetSequencePowers(double[] powers)
        {
            sequence.Powers = powers ?? new double[0];
        }

        /// <summary>
        /// Set number of BB-IQ ARB steps
        /// </summary>
        /// <param name="size">Number of steps</param>
        public void SetSequenceSize(uint size)
        {
            sequence.Size = size;
        }

        /// <summary>
        /// Set step duration in micro-seconds
        /// </summary>
        /// <param name="duration">duration to be applied for almost steps</param>
        public void SetSequenceStepDuration(uint duration)
        {
            sequence.StepDuration = duration;
        }

        /// <summary>
        /// Sets an array of times for each ARB step
        /// </summary>
        public void SetSequenceTimes(uint[] times)
        {
            sequence.Times = times ?? new uint[0];
        }

        /// <summary>
        /// Set transtion time when ARB step change
        /// </summary>
        /// <param name="offset">transition duration in micro-seconds</param>
        public void SetSequenceTimeTransition(uint offset)
        {
            sequence.Transition = offset;
        }

        /// <summary>
        /// Set ARB type
        /// </summary>
        /// <param name="type">ARB type: CW or IQ</param>
        public void SetSequenceType(SequenceType type)
        {
            sequence.Type = type;
        }

        /// <summary>
        /// State of the BB-IQ ARB module
        /// </summary>
        /// <param name="state">Disable/Enable module with a Service Definition</param>
        public void SetServiceState(bool state)
        {
            serviceState = state;
        }

        public void SetMapping(uint connector)
        {
            mapping = connector;
        }

        /// <summary>
        /// Set how BB-IQ Source is going to work: CW or IQ
        /// </summary>
        public void SetSourceType(SourceType type)
        {
            sourceType = type;
        }

        /// <summary>
        /// Set trigger delay from trigger event to run
        /// </summary>
        public void SetTriggerDelay(uint delay)
        {
            sequence.TriggerDelay = delay;
        }

        public void SetTriggerOutput(TriggerOutput outputTrigger)
        {
            triggerOutput = outputTrigger;
        }

        /// <summary>
        /// Set source timeout counter
        /// </summary>
        public void SetTriggerTimeout(uint timeout)
        {
            triggerTimeout = timeout;
        }

        /// <summary>
        /// Put the instrument to run at a given System frame number
        /// </summary>
        public void SetTriggerTimeStamp(uint timeStamp)
        {
            triggerTimeStamp = timeStamp;
        }

        /// <summary>
        /// Set with trigger event will activate ARB to send to air
        /// </summary>
        /// <param name="type">Instrument will wait 'type' to activate: Free Run, System frame, Trigger Event</param>
        public void SetTriggerType(TriggerCondition type)
        {
            sequence.Trigger = type;
        }

        /// <summary>
        /// Start IQ process (Waveform or AWG).
        /// </summary>
        public void Start()
        {
            sequence.Start();
        }

        /// <summary>
        /// Stop IQ process (Waveform or AWG)
        /// </summary>
        public void Stop()
        {
            sequence.Stop();
        }

        public void SetArbStepsDuration(uint [] durations)
        {
            sequence.StepDurations = durations ?? new uint[0];

        }
        #endregion // IInstrumentBase
    }
}
