/*
 * Runs UECal source and analyzer sequences in the shared debug program and checks statuses,
 * mappings and fetched gains. Sequences come either from files the SequenceFile helper writes into
 * the program's UECal folder or from SequenceData. Source and analyzer keep separate state, so a
 * run on one leaves the other's status unchanged. Reset is called after runs so a later test finds
 * the services stopped.
 */
using System.IO;
using System.Linq;
using System.ServiceModel;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Xunit;
using ConnectorId = Keysight.Uxm.Platform.Services.Instruments.Model.Interface.ConnectorId;
using SeqSamplingFrequency = Keysight.Uxm.Platform.Boards.Interfaces.SeqSamplingFrequency;

namespace Instruments.Tests
{
    [Collection("debug")]
    public class UECalTests
    {
        private readonly DebugService service;

        public UECalTests(DebugService service) { this.service = service; }

        /// <summary>Writes a sequence file into the program's UECal folder; gives its name.</summary>
        private string SequenceFile(string name, string connector, uint duration, params string[] powers)
        {
            // Each power string becomes one <string> element of PowerList; Size is always 3 and
            // the three frequencies are fixed, so only the connector, duration and powers vary.
            File.WriteAllText(Path.Combine(service.Folder, "UECal", name),
                $"<SequenceFileModel><ConnectorId>{connector}</ConnectorId><Configuration><SeqType>Stepped</SeqType><Size>3</Size>" +
                $"<Duration>{duration}</Duration><Offset>0</Offset><PowerList>{string.Concat(powers.Select(p => $"<string>{p}</string>"))}</PowerList>" +
                "<FrequencyList><string>1e9;2e9;3e9</string></FrequencyList></Configuration></SequenceFileModel>");
            return name;
        }

        [Fact]
        public void SourceAndAnalyzerRunSequenceFilesAndAnalyzerFetchesTheirData()
        {
            var source = service.Wcf<IUECalSource>();
            var analyzer = service.Wcf<IUECalAnalyzer>();
            source.ReadSequenceFile(SequenceFile("j20src.xml", "Connector3", 10, "-10;-20;-30"));
            source.ConfigureTriggerSequence(new ServiceTrigger { InputSource = TriggerInputSource.Sync, Delay = 5 });
            source.ConfigureARBSignal(new SourceSequenceSignal { Signal = new MemoryStream(new byte[] { 1, 2, 3 }), Fs = SamplingFrequency.Fs_61_44M });
            source.SetServiceState(true);
            source.StartSequence();
            Assert.Equal(ConnectorId.Connector3, source.GetMapping());
            Assert.True(source.GetServiceState());
            // Executed with 3 steps, the Size the helper writes.
            Assert.Equal(SequenceStatus.EXECUTED, source.GetExecutionStatus(out uint sourceSteps));
            Assert.Equal(3u, sourceSteps);
            source.StopSequence();

            // The powers are split over two strings, "-1.5;" and "-2.5;-3.5", yet FetchIqData
            // reports exactly three gains, so the trailing empty piece adds no step.
            analyzer.ReadSequenceFile(SequenceFile("j20an.xml", "Connector4", 10, "-1.5;", "-2.5;-3.5"));
            analyzer.SetAcqSampleFrequency(ServiceSamplingFrequency.Fs_61_44M);
            analyzer.ConfigurePmParameters(2, 100);
            analyzer.StartSequence();
            Assert.Equal(ConnectorId.Connector4, analyzer.GetMapping());
            // The analyzer's service state was never set, so it reads false even though its
            // sequence has been started.
            Assert.False(analyzer.GetServiceState());
            var iq = analyzer.FetchIqData(5000);
            Assert.Equal(new[] { -1.5, -2.5, -3.5 }, iq.Gains);
            Assert.Equal(SeqSamplingFrequency.Sample_61_44, iq.Rate);
            // IqFilePath is relative to the program's folder, and the file it names has three
            // lines.
            Assert.Equal(3, File.ReadAllLines(Path.Combine(service.Folder, iq.IqFilePath)).Length);
            // Steps count from 0 and both bounds are inclusive: steps 1 to 2 give -2.5 and -3.5,
            // and 1 to 1 gives -2.5 alone.
            Assert.Equal(new[] { -2.5, -3.5 }, analyzer.FetchPartialIqData(1, 2, 5000).Gains);
            Assert.Equal(new[] { -1.5, -2.5, -3.5 }, analyzer.FetchPmData(5000));
            Assert.Equal(new[] { -2.5 }, analyzer.FetchPmPartialData(1, 1, 5000));

            Assert.Contains("does not exist", Assert.ThrowsAny<FaultException>(() => analyzer.ReadSequenceFile("j20none.xml")).Message);
            analyzer.Reset();
            source.Reset();
            // After the resets the analyzer is stopped, with a step count of 0.
            Assert.Equal(SequenceStatus.STOPPED, analyzer.GetExecutionStatus(out uint analyzerSteps));
            Assert.Equal(0u, analyzerSteps);
        }
        [Fact]
        public void SequenceFileErrorsLeaveTheMappingAsItWas()
        {
            var source = service.Wcf<IUECalSource>();
            source.SetMapping(ConnectorId.Connector2);
            // j20out.xml sits beside the UECal folder, so "../j20out.xml" reaches outside the
            // sequence repository.
            File.WriteAllText(Path.Combine(service.Folder, "j20out.xml"), "x");
            File.WriteAllText(Path.Combine(service.Folder, "UECal", "j20bad.xml"), "<Sequence/>");
            // Files pair with errors by index: a path outside the repository, invalid XML, the
            // internal Connector7 and ChannelCard1.
            var files = new[] { "../j20out.xml", "j20bad.xml", SequenceFile("j20int.xml", "Connector7", 10, "1"), SequenceFile("j20cc.xml", "ChannelCard1", 10, "1") };
            var errors = new[] { "not located in the sequence repository", "error in XML document", "not an external connector", "not supported in this connector" };
            for (int i = 0; i < files.Length; i++)
                Assert.Contains(errors[i], Assert.ThrowsAny<FaultException>(() => source.ReadSequenceFile(files[i])).Message);
            // None of the refused files changed the Connector2 mapping set beforehand.
            Assert.Equal(ConnectorId.Connector2, source.GetMapping());
        }

        [Fact]
        public void StatesFollowEachDirectionsRunAndFetchesKeepTheirBounds()
        {
            var source = service.Wcf<IUECalSource>();
            var analyzer = service.Wcf<IUECalAnalyzer>();
            analyzer.Reset();
            // A duration of 60000000 keeps the source running through the checks below.
            source.ConfigureSequence(new SequenceData { Type = SequenceType.Stepped, Size = 2, Duration = 60000000, Powers = new[] { 1.0, 2 }, RFFrequencies = new[] { 1e9, 2e9 } });
            source.ConfigureTriggerSequence(new ServiceTrigger { InputSource = TriggerInputSource.Sync });
            source.SetServiceState(true);
            source.StartSequence();
            Assert.Equal(SequenceStatus.RUNNING, source.GetExecutionStatus(out uint steps));
            // The source's run leaves the analyzer's status and service state unchanged.
            Assert.Equal(SequenceStatus.STOPPED, analyzer.GetExecutionStatus(out steps));
            Assert.False(analyzer.GetServiceState());
            source.StopSequence();
            Assert.Equal(SequenceStatus.STOPPED, source.GetExecutionStatus(out steps));
            // Stopping also brings the reported step count back to 0.
            Assert.Equal(0u, steps);
            source.Reset();

            // Duration 1 with powers 1 and 2: fetching step 1 alone gives the second power, 2.0.
            analyzer.ConfigureSequence(new SequenceData { Type = SequenceType.Stepped, Size = 2, Duration = 1, Powers = new[] { 1.0, 2 }, RFFrequencies = new[] { 1e9, 2e9 } });
            analyzer.StartSequence();
            Assert.Equal(new[] { 2.0 }, analyzer.FetchPartialIqData(1, 1, 5000).Gains);
            Assert.Contains("last step cannot be lower than first step", Assert.ThrowsAny<FaultException>(() => analyzer.FetchPartialIqData(2, 1, 5000)).Message);

            // A threshold trigger waits; a fetch that times out or is aborted gives no data.
            analyzer.ConfigureTriggerSequence(new ServiceTrigger { InputSource = TriggerInputSource.Threshold, Level = -20 });
            analyzer.StartSequence();
            Assert.Equal(SequenceStatus.WAITING, analyzer.GetExecutionStatus(out steps));
            // The 700 ms fetch ends with no data while the sequence waits, so Rate is null.
            Assert.Null(analyzer.FetchIqData(700).Rate);
            analyzer.ConfigureSequence(new SequenceData { Type = SequenceType.Stepped, Size = 2, Duration = 60000000, Powers = new[] { 1.0, 2 }, RFFrequencies = new[] { 1e9, 2e9 } });
            analyzer.StartSequence();
            var watch = System.Diagnostics.Stopwatch.StartNew();
            var fetch = System.Threading.Tasks.Task.Run(() => analyzer.FetchPmData(20000));
            System.Threading.Thread.Sleep(1000);
            // The abort comes through a new client while FetchPmData on the first client is still
            // waiting.
            service.Wcf<IUECalAnalyzer>().Abort();
            Assert.Empty(fetch.Result);
            // This is well under the 20 s fetch timeout, so the abort, not the timeout, ended the
            // fetch.
            Assert.True(watch.ElapsedMilliseconds < 10000);
            analyzer.Reset();
        }
    }
}
