using Keysight.Uxm.Platform.Boards.Interfaces;
using System;

namespace Keysight.Uxm.Platform.Services.Instruments.Bootstrap.Stubs
{
    class StubSourceInstrument : IInstrumentSource
    {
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
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns an array of doubles with ARB Steps Power.
        /// </summary>
        public double[] GetSequencePowers()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Get total number of ARB Steps.
        /// </summary>
        public uint GetSequenceSize()
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Get curren Sequence state.
        /// </summary>
        public uint GetSequenceStatus(out SequenceStatus status)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns duration of each activated step of ARB.
        /// </summary>
        public uint GetSequenceStepDuration()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Get the durations of the sequence steps
        /// </summary>
        public double [] GetSequenceTimes()
        {
            throw new NotImplementedException();

        }

        /// <summary>
        /// Returns duration of the transition between steps in the ARB.
        /// </summary>
        public uint GetSequenceTimeTransition()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the ARB type: CW or IQ.
        /// </summary>
        public SequenceType GetSequenceType()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Get current Service definition for ARB
        /// </summary>
        public bool GetServiceState()
        {
            throw new NotImplementedException();
        }

        public uint GetMapping()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets BB-IQ Source Type CW or IQ
        /// </summary>
        /// <returns>Returns current BB-IQ Source Type</returns>
        public SourceType GetSourceType()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets Trigger delay in microseconds.
        /// </summary>
        public uint GetTriggerDelay()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets Trigger timeout counter .
        /// </summary>
        public uint GetTriggerTimeout()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets System frame number to start the trigger.
        /// </summary>
        public uint GetTriggerTimeStamp()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets Trigger activation condition
        /// </summary>
        public TriggerCondition GetTriggerType()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Load ARB file to Source board memory
        /// </summary>
        /// <param name="fileName">Full name of file</param>
        public void LoadAwgFile(string fileName)
        {
            throw new NotImplementedException();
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
            throw new NotImplementedException();
        }

        /// <summary>
        /// Set Play mode for BB-IQ Source 
        /// </summary>
        /// <param name="mode">Play mode: OneShot or Continuous</param>
        public void SetAwgPlayMode(SequencePlayMode mode)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sets the sampling frequency of DAC. This will affect all source modes: CW and IQ
        /// </summary>
        /// <param name="awgSamplingFreq">DAC sampling frequency</param>
        public void SetAwgSampleFrequency(SeqSamplingFrequency awgSamplingFreq)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Set BB-IQ ARB Frequency Steps 
        /// </summary>
        /// <param name="frequencies">Array of frequencies in Hertz</param>
        public void SetSequenceFrequencies(double[] frequencies)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Set BB-IQ ARB power steps 
        /// </summary>
        /// <param name="powers">Array of powers in dB</param>
        public void SetSequencePowers(double[] powers)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Set number of BB-IQ ARB steps
        /// </summary>
        /// <param name="size">Number of steps</param>
        public void SetSequenceSize(uint size)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Set step duration in micro-seconds
        /// </summary>
        /// <param name="duration">duration to be applied for almost steps</param>
        public void SetSequenceStepDuration(uint duration)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sets an array of times for each ARB step
        /// </summary>
        public void SetSequenceTimes(uint[] times)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Set transtion time when ARB step change
        /// </summary>
        /// <param name="offset">transition duration in micro-seconds</param>
        public void SetSequenceTimeTransition(uint offset)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Set ARB type
        /// </summary>
        /// <param name="type">ARB type: CW or IQ</param>
        public void SetSequenceType(SequenceType type)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// State of the BB-IQ ARB module
        /// </summary>
        /// <param name="state">Disable/Enable module with a Service Definition</param>
        public void SetServiceState(bool state)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Accepts any connector and does nothing; GetMapping throws, so the value cannot be read
        /// back.
        /// </summary>
        public void SetMapping(uint connector)
        {
        }

        /// <summary>
        /// Set how BB-IQ Source is going to work: CW or IQ
        /// </summary>
        public void SetSourceType(SourceType type)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Set trigger delay from trigger event to run
        /// </summary>
        public void SetTriggerDelay(uint delay)
        {
            throw new NotImplementedException();
        }

        public void SetTriggerOutput(TriggerOutput outputTrigger)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Set source timeout counter
        /// </summary>
        public void SetTriggerTimeout(uint timeout)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Put the instrument to run at a given System frame number
        /// </summary>
        public void SetTriggerTimeStamp(uint timeStamp)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Set with trigger event will activate ARB to send to air
        /// </summary>
        /// <param name="type">Instrument will wait 'type' to activate: Free Run, System frame, Trigger Event</param>
        public void SetTriggerType(TriggerCondition type)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Start IQ process (Waveform or AWG).
        /// </summary>
        public void Start()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Stop IQ process (Waveform or AWG)
        /// </summary>
        public void Stop()
        {
            throw new NotImplementedException();
        }

        public void SetArbStepsDuration(uint [] durations)
        {
            throw new NotImplementedException();

        }
        #endregion // IInstrumentBase
    }
}
