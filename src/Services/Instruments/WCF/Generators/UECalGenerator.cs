/*
 * Drives UE calibration sequences on a pair of instruments, one source and one analyzer, each cast
 * to IInstrumentUECal for sequence work. Most methods pick the source for Direction.TX and the
 * analyzer otherwise, then forward the call. A typical use configures the sequence, trigger and
 * mapping, starts it, then calls Fetch or FetchPower. These poll the analyzer until the sequence
 * reports EXECUTED, have it upload results by FTP, and read them back from the shared folder.
 * Fetch and FetchPower share one lock and one cancellation source, which Abort cancels from
 * another thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Keysight.InstrumentServices.Common;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Boards.Interfaces;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
using Domain = Keysight.InstrumentServices.Common.Domain;
using SequenceStatus = Keysight.Uxm.Platform.Boards.Interfaces.SequenceStatus;
using ConnectorId = Keysight.InstrumentServices.Common.Domain.ConnectorId;

namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Generators
{
    /// <summary>
    /// Generator for signals using the hardware->instrument_id via UE Calibrator.
    /// </summary>
    public class UECalGenerator : IUECalGenerator
    {
        #region Fields
        /// <summary>
        /// Read once when the type is first used. Results uploaded by FTP are read back from this
        /// folder under the same file names, so the code assumes it is the location the FTP host
        /// writes to.
        /// </summary>
        private static readonly string PlatformSharedFolder = AppSettings.GetString("PlatformSharedFolder");
        /// <summary>
        /// Host name that is resolved to an address each time an FTP URL is built.
        /// </summary>
        private static readonly string FtpHost = AppSettings.GetString("FtpHostAddress");
        protected static TraceSource Logger = TraceManager.Create("SOURCE");

        /// <summary>
        /// Held by Fetch and FetchPower for a whole acquisition, so within one instance only one of
        /// them runs at a time and myToken belongs to that run.
        /// </summary>
        private readonly object fetchLock = new object();
        /// <summary>
        /// Set only while an acquisition is in progress and null otherwise; Abort reads it without
        /// taking the lock.
        /// </summary>
        private CancellationTokenSource myToken;
        #endregion

        #region Properties
        
        /// <summary>
        /// UxM Logic Rack Id (1-4 normally)
        /// </summary>
        public int UnitId { get; }

        /// <summary>
        /// DCB Board Source (1) or Analyzer (2)
        /// </summary>
        public int DCB { get; }

        /// <summary>
        /// Instrument Source
        /// </summary>
        public IInstrumentSource InstrumentSource { get; private set; }

        /// <summary>
        /// Instrument Analyzer
        /// </summary>
        public IInstrumentAnalyzer InstrumentAnalyzer { get; private set; }
        #endregion

        #region Ctors
        /// <summary>
        /// Initializes a new instance of the <see cref="UECalGenerator"/> class for WCF service.
        /// </summary>
        /// <param name="instrumentSource">The instrument source.</param>
        /// <param name="instrumentAnalyzer">The instrument analyzer.</param>
        /// <param name="rol">The rol.</param>
        public UECalGenerator(IInstrumentSource instrumentSource, IInstrumentAnalyzer instrumentAnalyzer, int rol)
        {            
            InstrumentSource = instrumentSource ?? throw new ArgumentNullException(nameof(instrumentSource));
            InstrumentAnalyzer = instrumentAnalyzer ?? throw new ArgumentNullException(nameof(instrumentAnalyzer));
            // Chosen from the source address text: any address containing the substring "61" gives
            // 1, and every other address gives 2.
            DCB = InstrumentSource.Address.Contains("61") ? 1 : 2;
            UnitId = rol;
        }

        #endregion

        #region Methods

        /// <inheritdoc/>
        public void SetState(bool state, Domain.Direction direction)
        {
            // Both instruments must implement IInstrumentUECal, or the cast throws
            // InvalidCastException. Any direction other than TX goes to the analyzer, here and in
            // the similar methods below.
            if (direction == Domain.Direction.TX)
                ((IInstrumentUECal)InstrumentSource).SetServiceState(state);
            else
                ((IInstrumentUECal)InstrumentAnalyzer).SetServiceState(state);
        }

        /// <inheritdoc/>
        public bool GetState(Domain.Direction direction)
        {
            if (direction == Domain.Direction.TX)
                return ((IInstrumentUECal)InstrumentSource).GetServiceState();
            return ((IInstrumentUECal)InstrumentAnalyzer).GetServiceState();
        }

        /// <inheritdoc/>
        public void StartSequence(Domain.Direction direction)
        {
            if (direction == Domain.Direction.TX)
                ((IInstrumentUECal)InstrumentSource).Start();
            else
                ((IInstrumentUECal)InstrumentAnalyzer).Start();
        }

        /// <inheritdoc/>
        public void StopSequence(Domain.Direction direction)
        {
            if (direction == Domain.Direction.TX)
                ((IInstrumentUECal)InstrumentSource).Stop();
            else
                ((IInstrumentUECal)InstrumentAnalyzer).Stop();
        }

        /// <inheritdoc/>
        public void SetSequenceConfiguration(Domain.Direction direction, SequenceData sequence)
        {
            // The sequence type is converted between the two enums by numeric value, so their
            // values must match. Common fields are sent first, then the step timing that depends
            // on the type.
            if (direction == Domain.Direction.TX)
            {
                ((IInstrumentUECal)InstrumentSource).SetSequenceType((Boards.Interfaces.SequenceType)sequence.Type);
                ((IInstrumentUECal)InstrumentSource).SetSequenceSize(sequence.Size);
                ((IInstrumentUECal)InstrumentSource).SetSequencePowers(sequence.Powers);
                ((IInstrumentUECal)InstrumentSource).SetSequenceFrequencies(sequence.RFFrequencies);
                ((IInstrumentUECal)InstrumentSource).SetSequenceTimeTransition(sequence.StepTransition);
                // Stepped sequences use one duration for every step; any other type takes per-step
                // durations plus the time offset of each step.
                if (sequence.Type == Model.Interface.SequenceType.Stepped)
                    ((IInstrumentUECal)InstrumentSource).SetSequenceStepDuration(sequence.Duration);
                else
                {
                    ((IInstrumentUECal)InstrumentSource).SetArbStepsDuration(sequence.ArbStepDurations);
                    ((IInstrumentUECal)InstrumentSource).SetSequenceTimes(sequence.TimeStepOffset);
                }
            }
            else
            {
                ((IInstrumentUECal)InstrumentAnalyzer).SetSequenceType((Boards.Interfaces.SequenceType)sequence.Type);
                ((IInstrumentUECal)InstrumentAnalyzer).SetSequenceSize(sequence.Size);
                ((IInstrumentUECal)InstrumentAnalyzer).SetSequencePowers(sequence.Powers);
                ((IInstrumentUECal)InstrumentAnalyzer).SetSequenceFrequencies(sequence.RFFrequencies);
                ((IInstrumentUECal)InstrumentAnalyzer).SetSequenceTimeTransition(sequence.StepTransition);
                
                // The analyzer receives the same settings in the same order as the source side.
                if (sequence.Type == Model.Interface.SequenceType.Stepped)
                    ((IInstrumentUECal)InstrumentAnalyzer).SetSequenceStepDuration(sequence.Duration);
                else
                {
                    ((IInstrumentUECal)InstrumentAnalyzer).SetArbStepsDuration(sequence.ArbStepDurations);
                    ((IInstrumentUECal)InstrumentAnalyzer).SetSequenceTimes(sequence.TimeStepOffset);
                }
            }
        }

        /// <inheritdoc/>
        public void SetTriggerConfiguration(Domain.Direction direction, ServiceTrigger trigger)
        {
            // The trigger input source is cast to TriggerCondition by numeric value.
            if (direction == Domain.Direction.TX)
            {
                ((IInstrumentUECal)InstrumentSource).SetTriggerType((TriggerCondition)trigger.InputSource);
                // Delay and timeout are sent only when positive; zero or negative values are not
                // sent, so this call leaves whatever the instrument already holds.
                if (trigger.Delay > 0)
                    ((IInstrumentUECal)InstrumentSource).SetTriggerDelay(trigger.Delay);
                if (trigger.Timeout > 0)
                    ((IInstrumentUECal)InstrumentSource).SetTriggerTimeout(trigger.Timeout);
                // The timestamp applies only to Sync triggers and only when it is positive.
                if (trigger.InputSource == Model.Interface.TriggerInputSource.Sync && trigger.Timestamp > 0)
                    ((IInstrumentUECal)InstrumentSource).SetTriggerTimeStamp(trigger.Timestamp);
                if (trigger.ExternalTrigger)
                    ((IInstrumentUECal)InstrumentSource).SetTriggerOutput(TriggerOutput.INT);
                else
                    ((IInstrumentUECal)InstrumentSource).SetTriggerOutput(TriggerOutput.NONE);
            }
            else
            {
                ((IInstrumentUECal)InstrumentAnalyzer).SetTriggerType((TriggerCondition)trigger.InputSource);
                if (trigger.Delay > 0)
                    ((IInstrumentUECal)InstrumentAnalyzer).SetTriggerDelay(trigger.Delay);
                if (trigger.Timeout > 0)
                    ((IInstrumentUECal)InstrumentAnalyzer).SetTriggerTimeout(trigger.Timeout);
                if (trigger.InputSource == Model.Interface.TriggerInputSource.Sync && trigger.Timestamp > 0)
                    ((IInstrumentUECal)InstrumentAnalyzer).SetTriggerTimeStamp(trigger.Timestamp);
                if (trigger.ExternalTrigger)
                    ((IInstrumentUECal)InstrumentAnalyzer).SetTriggerOutput(TriggerOutput.INT);
                else
                    ((IInstrumentUECal)InstrumentAnalyzer).SetTriggerOutput(TriggerOutput.NONE);

                // Only the analyzer side takes a level: for Threshold and Measure triggers the
                // level and its mode are set through IInstrumentAnalyzer directly, not the UE
                // calibration interface.
                if (trigger.InputSource == TriggerInputSource.Threshold ||
                    trigger.InputSource == TriggerInputSource.Measure)
                {
                    InstrumentAnalyzer.SetTriggerLevel(trigger.Level);
                    InstrumentAnalyzer.SetTriggerLevelMode(trigger.LevelMode);
                } 
            }
        }
        
        /// <inheritdoc/>
        public Keysight.InstrumentServices.Common.Domain.SequenceStatus GetStatus(Domain.Direction direction, out uint lastStep )
        {            
            if (direction == Domain.Direction.TX)
            {
                // The last step comes back as the return value and the status through the out
                // parameter; the status is then cast to the domain enum by numeric value.
                lastStep = ((IInstrumentUECal)InstrumentSource).GetSequenceStatus(out Keysight.Uxm.Platform.Boards.Interfaces.SequenceStatus status);
                return (Domain.SequenceStatus)status;
            }

            lastStep = ((IInstrumentUECal)InstrumentAnalyzer).GetSequenceStatus(out Keysight.Uxm.Platform.Boards.Interfaces.SequenceStatus stat);
            return (Domain.SequenceStatus)stat;
        }

        /// <inheritdoc />
        public void SetSequenceMapping(Domain.Direction direction, ConnectorId connector)
        {
            // The connector is first translated by Utils.GetUXMCompensatedConnector and then sent
            // as an unsigned number.
            if (direction == Domain.Direction.TX)
                ((IInstrumentUECal)InstrumentSource).SetMapping((uint)Utils.GetUXMCompensatedConnector(connector));
            else
                ((IInstrumentUECal)InstrumentAnalyzer).SetMapping((uint)Utils.GetUXMCompensatedConnector(connector));            
        }
        
        /// <inheritdoc/>
        public ConnectorId GetSequenceMapping(Domain.Direction direction)
        {
            // The instrument reports a mapping local to this unit, and adding UnitId * 8 turns it
            // into a ConnectorId. For example, a raw mapping of 3 on UnitId 2 gives 3 + 16 = 19.
            // The -1 start value is always overwritten.
            long id = -1;
            if (direction == Domain.Direction.TX)
                id = ((IInstrumentUECal)InstrumentSource).GetMapping() + (UnitId * 8);
            else
                id = ((IInstrumentUECal)InstrumentAnalyzer).GetMapping() + (UnitId * 8);
         
            return (ConnectorId)id;
        }

        /// <inheritdoc/>
        public void SetAwgSignalConfiguration(SourceSequenceSignal signalToLoad)
        { 
            // A stream that is not a MemoryStream is copied into a new one. The copy leaves its
            // position at the end, which GetUrl handles by seeking to the start before writing.
            MemoryStream mem = signalToLoad.Signal as MemoryStream;
            if (mem == null)
            {
                mem = new MemoryStream();
                signalToLoad.Signal.CopyTo(mem);
            }

            // The waveform is uploaded and loaded before play mode and sample frequency are set;
            // both settings are cast to instrument enums by numeric value.
            InstrumentSource.LoadAwgFile(GetUrl(mem));
            InstrumentSource.SetAwgPlayMode((SequencePlayMode)signalToLoad.PlayMode);
            InstrumentSource.SetAwgSampleFrequency((SeqSamplingFrequency)signalToLoad.Fs);
        }

        /// <inheritdoc/>
        public void SetSourceType(SourceType type)
        {
            ((IInstrumentUECal)InstrumentSource).SetSourceType(type);
        }

        /// <inheritdoc/>
        public SourceType GetSourceType()
        {
            return ((IInstrumentUECal)InstrumentSource).GetSourceType();
        }

        /// <inheritdoc/>
        public IqCaptureData Fetch(uint timeout, uint initStep = 0, uint lastStep = 0)
        {
            // Returns an empty IqCaptureData when the wait is canceled by the timeout or by Abort.
            bool isFetching = false;
            var iq = new IqCaptureData();
            lock (fetchLock)
            {
                TimeSpan timeOut = TimeSpan.FromMilliseconds(timeout);
                // The timeout bounds only the polling loop; once EXECUTED is seen, the FTP fetch
                // and the file reads are not tied to this token. A timeout of 0 cancels at once,
                // so unless the first status read is already EXECUTED, the call ends in the catch.
                myToken = new CancellationTokenSource(timeOut);
                
                try
                {
                    Keysight.Uxm.Platform.Boards.Interfaces.SequenceStatus status;
                    while (!isFetching)
                    {
                        ((IInstrumentUECal)InstrumentAnalyzer).GetSequenceStatus(out status);
                        // Status is polled every 500 ms. Both the delay and its wait watch the
                        // token, so cancellation ends the loop with OperationCanceledException.
                        if (status == Keysight.Uxm.Platform.Boards.Interfaces.SequenceStatus.EXECUTED)
                            isFetching = true;
                        else
                            Task.Delay(500, myToken.Token).Wait(myToken.Token);
                    }
                    
                    // The file names are fixed, so each call overwrites the previous capture
                    // files.
                    var fileNameIq = "iqUeCal.dat";
                    var fileNameGain = "gainUeCal.dat";
                    string fileAddress = Utils.GetHostEntryIp(FtpHost);                    
                    // The analyzer uploads IQ data and gains for steps initStep to lastStep to the
                    // FTP host, and the same file names are then read from PlatformSharedFolder.
                    InstrumentAnalyzer.Fetch($"ftp://{fileAddress}/{fileNameIq}", $"ftp://{fileAddress}/{fileNameGain}", initStep, lastStep);
                    
                    // Gains is empty if the gain file is missing, because ProcessGainFile logs the
                    // error and returns no values in that case.
                    iq = new IqCaptureData
                    {
                        IqFilePath = Path.Combine(PlatformSharedFolder, fileNameIq),
                        Rate = InstrumentAnalyzer.GetIqSampleFrequency(),
                        Gains = ProcessGainFile(Path.Combine(PlatformSharedFolder, fileNameGain))
                    };
                }
                catch (OperationCanceledException)
                {
                    Logger.Debug("Acquisition has been canceled. Reset instrument");
                    // The analyzer is reset after an interrupted wait, and the caller still gets a
                    // result object with no data.
                    InstrumentAnalyzer.Reset();
                }
                finally
                {
                    // Cleared in finally, so an Abort after the call has ended finds null and does
                    // nothing.
                    myToken.Dispose();
                    myToken = null;
                }
                
                return iq;
            }
        }

        public void Abort()
        {
            // Copied to a local because the fetch may set the field to null between the null check
            // and Cancel.
            var token = myToken;
            if (token != null && token.Token.CanBeCanceled)
                token.Cancel();
        }

        public event EventHandler BoardDisconnected;

        // A UE calibration sequence has no channel ranges and no signal-pool configuration: it is
        // configured through SetSequenceConfiguration.
        public Range<double> GetFrequencyRange(int channel) => throw new NotSupportedException("A UE calibration sequence has no channel frequency range.");

        public Range<double> GetPowerRange(int channel) => throw new NotSupportedException("A UE calibration sequence has no channel power range.");

        public void SetConfiguration(Signal signal) => throw new NotSupportedException("A UE calibration sequence is configured with SetSequenceConfiguration.");

        /// <inheritdoc/>
        public IEnumerable<double> FetchPower(uint timeout, uint initStep = 0, uint lastStep = 0)
        {
            // Uses the same wait, cancellation and reset pattern as Fetch, but the analyzer
            // uploads a single power file whose lines are read into doubles. The result is an
            // empty array on cancellation or when the file is missing.
            bool isFetching = false;
            var buffer = new List<double>();                     
            lock (fetchLock)
            {
                TimeSpan timeOut = TimeSpan.FromMilliseconds(timeout);
                myToken = new CancellationTokenSource(timeOut);

                try
                {
                    Keysight.Uxm.Platform.Boards.Interfaces.SequenceStatus status;
                    while (!isFetching)
                    {
                        ((IInstrumentUECal)InstrumentAnalyzer).GetSequenceStatus(out status);
                        if (status == Keysight.Uxm.Platform.Boards.Interfaces.SequenceStatus.EXECUTED)
                            isFetching = true;
                        else
                            Task.Delay(500, myToken.Token).Wait(myToken.Token);
                    }

                    var fileName = "pmUeCal.dat";
                    string fileAddress = Utils.GetHostEntryIp(FtpHost);
                    InstrumentAnalyzer.FetchPower($"ftp://{fileAddress}/{fileName}", initStep, lastStep);
                    buffer = ProcessGainFile(Path.Combine(PlatformSharedFolder, fileName)).ToList();               
                }
                catch (OperationCanceledException)
                {
                    Logger.Debug("Acquisition has been canceled. Reset instrument");
                    InstrumentAnalyzer.Reset();
                }
                finally
                {
                    myToken.Dispose();
                    myToken = null;
                }

                return buffer.ToArray();
            }
        }

        /// <inheritdoc/>
        public void SetAcqSampleFrequency(ServiceSamplingFrequency fs)
        {
            // The service sampling frequency is cast to the instrument enum by numeric value.
            InstrumentAnalyzer.SetAcqSampleFrequency((SeqSamplingFrequency)fs);
        }

        /// <inheritdoc />
        public void Reset(Domain.Direction direction)
        {
            // Unlike the other direction switches, a direction that is neither TX nor RX does
            // nothing here.
            if (direction == Domain.Direction.TX)
                InstrumentSource.Reset();
            else if (direction == Domain.Direction.RX)
                InstrumentAnalyzer.Reset();
        }

        /// <inheritdoc />
        public void SetPmParameters(uint offset, uint powerIntegration)
        {
            // Power measurement parameters apply to the analyzer only.
            InstrumentAnalyzer.SetPmParameters(offset, powerIntegration);
        }

        #endregion

        #region Private Helpers Methods

        /// <summary>
        /// Writes the waveform to a fixed file in the shared folder, replacing any earlier one.
        /// Returns the FTP URL of that file on the first address that DNS gives for the FTP host.
        /// </summary>
        private static string GetUrl(MemoryStream signalToLoad)
        {
            string shared = AppSettings.GetString("PlatformSharedFolder");
            string filename = "AwgSignal.wfm";
            var filepath = Path.Combine(shared, filename);
            if (File.Exists(filepath))
                File.Delete(filepath);
            using (var File = System.IO.File.Open(filepath, FileMode.Create, FileAccess.Write))
            {
                // Rewinds first, because a stream copied in SetAwgSignalConfiguration, or one
                // passed in by the caller, may be positioned at its end.
                signalToLoad.Seek(0, SeekOrigin.Begin);
                signalToLoad.CopyTo(File);
                File.Flush();
            }

            IPHostEntry ipHostInfo = Dns.GetHostEntry(AppSettings.GetString("FtpHostAddress"));
            // Only the first resolved address is used.
            return "ftp://" + ipHostInfo.AddressList.First().ToString() + "/" + filename;
        }

        /// <summary>
        /// Expects one number per line in invariant culture; for example, the lines "1.5" and "-3"
        /// give [1.5, -3]. A missing file is logged and yields an empty array, while a line that is
        /// not a number throws FormatException to the caller.
        /// </summary>
        private double[] ProcessGainFile(string fileName)
        {
            var gains = new System.Collections.Generic.List<double>();
            try
            {
                // Opened with shared read/write access, so the file can be read while another
                // process still holds it open.
                using (var File = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    using (var reader = new StreamReader(File))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            gains.Add(Convert.ToDouble(line, System.Globalization.CultureInfo.InvariantCulture));
                        }
                    }
                }                
            }
            catch (FileNotFoundException)
            {
                Logger.Error("FileNotFoundException: " + fileName + " does not exists");
            }

            return gains.ToArray();
        }

        /// <summary>
        /// Maps NINF and -inf to negative infinity and INF and inf to positive infinity; any other
        /// text goes to double.Parse with the current culture.
        /// </summary>
        private static double ParseGain(string gain)
        {
            if (gain == "NINF" || gain == "-inf")
                return double.NegativeInfinity;
            if (gain == "INF" || gain == "inf")
                return double.PositiveInfinity;
            return double.Parse(gain);
        }

        #endregion
    }
}
