/*
 * Drives the DAQ capture service through its whole cycle over WCF and over SCPI: map, configure,
 * enable, trigger, initiate, wait for capture-ready callbacks, then fetch. It also checks that
 * broken trigger, link and ordering rules are refused. CaptureEvents queues the capture-ready
 * callbacks for a subscribed duplex client and ignores every other callback kind. The start time
 * of fetched data follows from the trigger set, and the size of the IQ file follows from the
 * sample count.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Xunit;

namespace Instruments.Tests
{
    /// <summary>Records the capture-ready callbacks a duplex client receives.</summary>
    public class CaptureEvents : IPlatformServiceEvents
    {
        /// <summary>
        /// A thread-safe queue that the test drains with timeouts while callbacks come in.
        /// </summary>
        public readonly BlockingCollection<CaptureData> Received = new BlockingCollection<CaptureData>();
        public void OnCaptureReady(CaptureData data) => Received.Add(data);
        public void CwOnPowerChange(ChannelId channel) { }
        public void GngOnPowerChange(int channel) { }
        public void OnTriggerGenerated(TrigConnector connector) { }
        public void TSOnPowerChange(OutputCellId cellId) { }
        public void AwgOnPowerChange(ChannelId channel) { }
        public void OnConnectorStateChange(ConnectorId connector, Direction direction) { }
    }

    [Collection("debug")]
    public class DaqTests
    {
        private readonly DebugService service;

        public DaqTests(DebugService service) { this.service = service; }

        [Fact]
        public void ChannelsAreConfiguredTriggeredCapturedAndFetchedOverWcf()
        {
            var events = new CaptureEvents();
            var subscriber = service.Wcf<IDaq>(events);
            // Subscribing comes before Initiate, so the callbacks of that capture reach events.
            subscriber.SubscribesToCaptureReady();
            var daq = service.Wcf<IDaq>();
            Assert.Contains(RxChannelId.Channel103, daq.GetAvailableChannels());
            daq.SetMapping(RxChannelId.Channel3, ConnectorId.Connector6);
            daq.SetMapping(RxChannelId.Channel103, ConnectorId.Connector14);
            daq.ConfigureChannels(new[]
            {
                new ChannelConfig { Channel = RxChannelId.Channel3, EIP = -20, RfFrequency = 1e9, FrequencyOffset = 0 },
                new ChannelConfig { Channel = RxChannelId.Channel103, EIP = -10, RfFrequency = 2e9, FrequencyOffset = 0 },
            });
            // Channel3 takes 1000 samples and Channel103 takes 500, both at the same rate.
            daq.EnableChannels(new[]
            {
                new ChannelProperties { Channel = RxChannelId.Channel3, Samples = 1000, Rate = SamplingRate.Rate122880k },
                new ChannelProperties { Channel = RxChannelId.Channel103, Samples = 500, Rate = SamplingRate.Rate122880k },
            });
            // Channel3 gets a timer trigger at system counter 5000 with delay 7, and Channel103
            // gets an external trigger with delay 2.
            daq.ConfigureTriggers(new DaqTrigger[]
            {
                new TimerEventTrigger { Channel = RxChannelId.Channel3, SystemCounter = 5000, Delay = 7 },
                new ExternalTrigger { Channel = RxChannelId.Channel103, Delay = 2 },
            });
            Assert.Equal(5000UL, Assert.IsType<TimerEventTrigger>(daq.GetTriggerConfig(RxChannelId.Channel3)).SystemCounter);
            daq.SetChannelTechnologyPeriod(new[] { new TechnologyCounters { Channel = RxChannelId.Channel3, PacketPeriod = 10, SamplePeriod = 20 } });
            Assert.Equal(20U, daq.GetChannelTechnologyPeriod(RxChannelId.Channel3).SamplePeriod);
            daq.ConfigureCaptureCompensationDelay(6, 0);
            Assert.Equal(6, daq.GetCaptureCompensationDelay(0));

            daq.Initiate(new[] { RxChannelId.Channel3, RxChannelId.Channel103 }, 1);
            // Waits up to 5 s for each of two callbacks, drops timeouts and sorts by channel.
            // Arrival order does not matter, and a missing callback shows up as a shorter array.
            var ready = Enumerable.Range(0, 2).Select(_ => events.Received.TryTake(out var d, 5000) ? d : null).Where(d => d != null).OrderBy(d => d.Channel).ToArray();
            subscriber.UnsubscribesToCaptureReady();
            Assert.Equal(new[] { RxChannelId.Channel3, RxChannelId.Channel103 }, ready.Select(d => d.Channel).ToArray());

            var data = daq.FetchData(new[] { RxChannelId.Channel3, RxChannelId.Channel103 }).ToArray();
            // For the timer trigger, the start time is counter plus delay, 5000 + 7 = 5007. For
            // the external trigger it is the delay alone, 2.
            Assert.Equal(new[] { 5007UL, 2UL }, data.Select(d => d.StartTime));
            // The IQ file path is relative to the service folder; 1000 samples giving 4000 bytes
            // is 4 bytes per sample.
            Assert.Equal(4000, new FileInfo(Path.Combine(service.Folder, data[0].IqFilePath)).Length);
            Assert.Single(data[1].Gains);
            // Unsubscribed, the client hears nothing of a later capture.
            daq.Initiate(new[] { RxChannelId.Channel3 }, 1);
            // A second capture on Channel3 after unsubscribing leaves the queue empty for a full
            // second.
            Assert.False(events.Received.TryTake(out _, 1000));

            daq.DisableChannel(new[] { RxChannelId.Channel3, RxChannelId.Channel103 });
            daq.AbortAll(1);
            // With both channels disabled and captures aborted, fetching Channel103 faults; the
            // refused call goes through a new client.
            Assert.ThrowsAny<FaultException>(() => service.Wcf<IDaq>().FetchDataChannel(RxChannelId.Channel103));
        }

        [Fact]
        public void ChannelIsCapturedAndFetchedOverScpi()
        {
            // One reply comes per query: the fetch, the two error reads and the disable query. The
            // setters and CAPT:INIT return none, so replies has four entries.
            var replies = service.Scpi("CONF:CHAN:MAP 4,6;:CONF:CHAN:EIP 4,-20;:CONF:CHAN:RFFR 4,1.5e9;:CONF:CHAN:ENAB 4,300,RATE122880K",
                "TRIG:DAQ4:SOUR TIM;TRIG:DAQ4:TIM:EVEN 9000;TRIG:DAQ4:DEL 3", "CAPT:INIT 4,1", "CAPT:FETC? 4",
                "CAPT:INIT 102,1", "SYST:ERR?", "SYST:ERR?", "CONF:CHAN:DIS 4;DIS? 4");
            // The start time 9003 is the timer event 9000 plus delay 3.
            Assert.StartsWith("StartTime: 9003, Rate: Rate122880k, IqFile: ", replies[0]);
            // Channel 102 was never enabled, so its initiate leaves this error in the queue.
            Assert.Contains("not enabled", replies[1]);
            // The first error read emptied the queue, so the second finds no error.
            Assert.Equal("0,\"No error\"", replies[2]);
            // A disabled channel reads as disabled, though its sample count stays set.
            Assert.Equal("1", replies[3]);
        }

        [Fact]
        public void TriggerKindsLinkRulesAndFetchingBeforeCapture()
        {
            var daq = service.Wcf<IDaq>();
            // A format trigger travels to the service and is kept as given.
            daq.ConfigureTrigger(new PRACHTrigger { Channel = RxChannelId.Channel2, Technology = FormatTechnology.NR, CellId = 1, Delay = 4 });
            Assert.Equal(4, Assert.IsType<PRACHTrigger>(daq.GetTriggerConfig(RxChannelId.Channel2)).Delay);
            // Timer counters need a timer trigger first.
            Assert.Contains("first change to TimerPeriodTrigger", service.Scpi("TRIG:DAQ2:SOUR IMM;TRIG:DAQ2:TIM:PER 1,2,3", "SYST:ERR?").Single());
            // Once the source is a timer, the same command is accepted and the counters read back
            // as sent.
            Assert.Equal("4,5,6", service.Scpi("TRIG:DAQ2:SOUR TIM;TRIG:DAQ2:TIM:PER 4,5,6;TRIG:DAQ2:TIM:PER?").Single());
            // A linked channel takes power and frequency from its cell and refuses its own.
            daq.ConfigureLink(new LinkUL { Channel = RxChannelId.Channel2, CellId = InputCellId.Cell2, StreamPosition = 1 });
            Assert.IsType<LinkUL>(daq.GetLinkConfiguration(RxChannelId.Channel2));
            // Refused because channel 2 is now linked, even though the values are plain.
            Assert.ThrowsAny<FaultException>(() => service.Wcf<IDaq>().ConfigureChannel(new ChannelConfig { Channel = RxChannelId.Channel2, EIP = -5, RfFrequency = 1e9 }));
            daq.DisableLink(RxChannelId.Channel2);
            // After DisableLink, the link disable query for channel 2 reads 1.
            Assert.Equal("1", service.Query("CONF:CHAN:LINK:DIS? 2"));
            // Fetching before any capture, and initiating a channel never enabled, are refused.
            Assert.ThrowsAny<FaultException>(() => service.Wcf<IDaq>().FetchDataChannel(RxChannelId.Channel104));
            Assert.ThrowsAny<FaultException>(() => service.Wcf<IDaq>().Initiate(new[] { RxChannelId.Channel104 }, 1));
            // Channel 2 goes back to an immediate trigger, so the PRACH and timer settings made
            // here do not reach later tests of the collection.
            daq.ConfigureTrigger(new ImmediateTrigger { Channel = RxChannelId.Channel2 });
        }
    }
}
