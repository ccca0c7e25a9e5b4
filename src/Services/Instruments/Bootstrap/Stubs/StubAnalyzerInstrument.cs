using System;
using Keysight.Uxm.Platform.Boards.Interfaces;

namespace Keysight.Uxm.Platform.Services.Instruments.Bootstrap.Stubs
{
    /// <summary>
    /// Every member except Address throws NotImplementedException, so this stub can only be
    /// constructed and hold an address; callers that connect, query status or dispose it will fail.
    /// </summary>
    class StubAnalyzerInstrument : IInstrumentAnalyzer
    {
        #region IInstrumentAnalyzer Members

        public string Address { get; set; }

        public bool Connected => throw new NotImplementedException();

        public uint StatusOperCond => throw new NotImplementedException();

        public uint StatusQuesCond => throw new NotImplementedException();

        /// <summary>
        /// The address is stored as given, with no check for null or format.
        /// </summary>
        public StubAnalyzerInstrument(string address)
        {
            Address = address;
        }

        /// <summary>
        /// Connect throws here, unlike the fading, sync and PPM stubs, so any start-up path that
        /// connects every instrument will stop at this one.
        /// </summary>
        public void Connect()
        {
            throw new NotImplementedException();
        }

        public void Disconnect()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Dispose also throws, so a using block or a shutdown loop that disposes all instruments
        /// gets an exception from this stub.
        /// </summary>
        public void Dispose()
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// With default step arguments of zero both bounds are zero; the stub does not read them
        /// either way.
        /// </summary>
        public void Fetch(string iqFtpFile, string gainFile, uint initStep = 0, uint lastStep = 0)
        {
            throw new NotImplementedException();
        }

        public void FetchPower(string file, uint initStep = 0, uint lastStep = 0)
        {
            throw new NotImplementedException();
        }

        public string GetIDN()
        {
            throw new NotImplementedException();
        }

        public uint GetMapping()
        {
            throw new NotImplementedException();
        }

        public double[] GetSequenceFrequencies()
        {
            throw new NotImplementedException();
        }

        public double[] GetSequencePowers()
        {
            throw new NotImplementedException();
        }

        public uint GetSequenceSize()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The out parameter is never assigned because the method throws before returning.
        /// </summary>
        public uint GetSequenceStatus(out SequenceStatus status)
        {
            throw new NotImplementedException();
        }

        public uint GetSequenceStepDuration()
        {
            throw new NotImplementedException();
        }

        public double[] GetSequenceTimes()
        {
            throw new NotImplementedException();
        }

        public uint GetSequenceTimeTransition()
        {
            throw new NotImplementedException();
        }

        public SequenceType GetSequenceType()
        {
            throw new NotImplementedException();
        }

        public bool GetServiceState()
        {
            throw new NotImplementedException();
        }

        public SourceType GetSourceType()
        {
            throw new NotImplementedException();
        }

        public uint GetTriggerDelay()
        {
            throw new NotImplementedException();
        }

        public uint GetTriggerTimeout()
        {
            throw new NotImplementedException();
        }

        public uint GetTriggerTimeStamp()
        {
            throw new NotImplementedException();
        }

        public TriggerCondition GetTriggerType()
        {
            throw new NotImplementedException();
        }

        public void LoadSequenceConfiguration(string filePath)
        {
            throw new NotImplementedException();
        }

        public void Reset()
        {
            throw new NotImplementedException();
        }

        public void SetMapping(uint connector)
        {
            throw new NotImplementedException();
        }

        public void SetSequenceFrequencies(double[] frequencies)
        {
            throw new NotImplementedException();
        }

        public void SetSequencePowers(double[] powers)
        {
            throw new NotImplementedException();
        }

        public void SetSequenceSize(uint size)
        {
            throw new NotImplementedException();
        }

        public void SetSequenceStepDuration(uint duration)
        {
            throw new NotImplementedException();
        }

        public void SetSequenceTimes(uint[] times)
        {
            throw new NotImplementedException();
        }

        public void SetSequenceTimeTransition(uint offset)
        {
            throw new NotImplementedException();
        }

        public void SetSequenceType(SequenceType type)
        {
            throw new NotImplementedException();
        }

        public void SetServiceState(bool state)
        {
            throw new NotImplementedException();
        }

        public void SetSourceType(SourceType type)
        {
            throw new NotImplementedException();
        }

        public void SetTriggerDelay(uint delay)
        {
            throw new NotImplementedException();
        }

        public void SetTriggerLevel(double level)
        {
            throw new NotImplementedException();
        }

        public void SetTriggerOutput(TriggerOutput outputTrigger)
        {
            throw new NotImplementedException();
        }

        public void SetTriggerTimeout(uint timeout)
        {
            throw new NotImplementedException();
        }

        public void SetTriggerTimeStamp(uint timeStamp)
        {
            throw new NotImplementedException();
        }

        public void SetTriggerType(TriggerCondition type)
        {
            throw new NotImplementedException();
        }

        public void Start()
        {
            throw new NotImplementedException();
        }

        public void Stop()
        {
            throw new NotImplementedException();
        }

        public void SetAcqSampleFrequency(SeqSamplingFrequency fs)
        {
            throw new NotImplementedException();
        }

        public SeqSamplingFrequency GetIqSampleFrequency()
        {
            throw new NotImplementedException();
        }

        public void SetTriggerLevelMode(TriggerLevelMode mode)
        {
            throw new NotImplementedException();
        }

        public TriggerLevelMode GetTriggerLevelMode()
        {
            throw new NotImplementedException();
        }

        public void SetArbStepsDuration(uint[] durations)
        {
            throw new NotImplementedException();
        }

        public void SetPmParameters(uint offset, uint integrationTime)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
