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
    public class Job20UECalTests
    {
        private readonly DebugService service;

        public Job20UECalTests(DebugService service) { this.service = service; }

        /// <summary>Writes a sequence file into the program's UECal folder; gives its name.</summary>
        private string SequenceFile(string name, string connector, uint duration, params string[] powers)
        {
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
            Assert.Equal(SequenceStatus.EXECUTED, source.GetExecutionStatus(out uint sourceSteps));
            Assert.Equal(3u, sourceSteps);
            source.StopSequence();

            analyzer.ReadSequenceFile(SequenceFile("j20an.xml", "Connector4", 10, "-1.5;", "-2.5;-3.5"));
            analyzer.SetAcqSampleFrequency(ServiceSamplingFrequency.Fs_61_44M);
            analyzer.ConfigurePmParameters(2, 100);
            analyzer.StartSequence();
            Assert.Equal(ConnectorId.Connector4, analyzer.GetMapping());
            Assert.False(analyzer.GetServiceState());
            var iq = analyzer.FetchIqData(5000);
            Assert.Equal(new[] { -1.5, -2.5, -3.5 }, iq.Gains);
            Assert.Equal(SeqSamplingFrequency.Sample_61_44, iq.Rate);
            Assert.Equal(3, File.ReadAllLines(Path.Combine(service.Folder, iq.IqFilePath)).Length);
            Assert.Equal(new[] { -2.5, -3.5 }, analyzer.FetchPartialIqData(1, 2, 5000).Gains);
            Assert.Equal(new[] { -1.5, -2.5, -3.5 }, analyzer.FetchPmData(5000));
            Assert.Equal(new[] { -2.5 }, analyzer.FetchPmPartialData(1, 1, 5000));

            Assert.Contains("does not exist", Assert.ThrowsAny<FaultException>(() => analyzer.ReadSequenceFile("j20none.xml")).Message);
            analyzer.Reset();
            source.Reset();
            Assert.Equal(SequenceStatus.STOPPED, analyzer.GetExecutionStatus(out uint analyzerSteps));
            Assert.Equal(0u, analyzerSteps);
        }
    }
}
