/*
 * Exercises the TTG trigger service of a shared DebugService, both through WCF clients and through
 * SCPI command strings. TriggerEvents is the duplex callback sink. It queues the connector name of
 * each trigger callback, and its Take method lets a test wait for a given number of them. The
 * tests switch and configure triggers, then read them back. They also check that bad requests
 * fail, as WCF faults or as entries in the SCPI error queue. They confirm that the WCF and SCPI
 * paths act on the same trigger state.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Faults;
using Xunit;

namespace Instruments.Tests
{
    /// <summary>Records the trigger callbacks a duplex client receives.</summary>
    public class TriggerEvents : IPlatformServiceEvents
    {
        /// <summary>
        /// A BlockingCollection lets callback threads add names while the test thread blocks in
        /// TryTake.
        /// </summary>
        public readonly BlockingCollection<string> Received = new BlockingCollection<string>();
        public void OnTriggerGenerated(TrigConnector connector) => Received.Add(connector.ToString());
        /// <summary>
        /// Only trigger callbacks are recorded; the remaining interface members are required but
        /// ignored.
        /// </summary>
        public void CwOnPowerChange(ChannelId channel) { }
        public void GngOnPowerChange(int channel) { }
        public void TSOnPowerChange(OutputCellId cellId) { }
        public void AwgOnPowerChange(ChannelId channel) { }
        public void OnCaptureReady(CaptureData data) { }
        public void OnConnectorStateChange(ConnectorId connector, Direction direction) { }

        /// <summary>
        /// Makes count attempts, each waiting up to 5 seconds, and drops timeouts, so it can return
        /// fewer than count names. Sorting makes arrival order irrelevant: TrigA4 then TrigA2
        /// yields ["TrigA2","TrigA4"].
        /// </summary>
        public string[] Take(int count) =>
            Enumerable.Range(0, count).Select(_ => Received.TryTake(out var e, 5000) ? e : null).Where(e => e != null).OrderBy(e => e).ToArray();
    }

    /// <summary>
    /// The "debug" collection gives these tests the shared DebugService fixture, and xUnit does not
    /// run them in parallel with other classes in that collection.
    /// </summary>
    [Collection("debug")]
    public class TtgTests
    {
        private readonly DebugService service;

        public TtgTests(DebugService service) { this.service = service; }

        [Fact]
        public void TriggersSwitchAndConnectorBlankingOverWcf()
        {
            var ttg = service.Wcf<ITtg>();
            // The two trailing arguments are unit and DCB, matching the UnitId and DCB properties
            // used in Configure below.
            ttg.SwitchOn(new[] { TrigConnector.TrigA5, TrigConnector.TrigA6 }, 1, 1);
            ttg.SwitchOff(new[] { TrigConnector.TrigA5 }, 1, 1);
            Assert.False(ttg.GetState(TrigConnector.TrigA5, 1, 1));
            Assert.True(ttg.GetState(TrigConnector.TrigA6, 1, 1));
            // Blanking is looked up from the connector (unit 1 for connector 10); a connector with no
            // board connector behind it has no unit and is refused.
            ttg.SetConnectorBlankingState(ConnectorId.Connector10, true);
            // The fault detail carries the full type name of the server-side exception, which is
            // how the refusal is told apart from other faults.
            Assert.Equal(typeof(InvalidOperationException).FullName,
                Assert.Throws<FaultException<PlatformSvcFault>>(() => ttg.SetConnectorBlankingState(ConnectorId.IF_1, true)).Detail.ExceptionType);
        }

        [Fact]
        public void ConnectorNumberingAndDcbRules()
        {
            var ttg = service.Wcf<ITtg>();
            // B connectors fold onto the same six TTG triggers as the A connectors.
            ttg.SwitchOn(new[] { TrigConnector.TrigB4 }, 1, 2);
            Assert.True(ttg.GetState(TrigConnector.TrigA4, 1, 2));
            ttg.SwitchOff(new[] { TrigConnector.TrigA4 }, 1, 2);
            Assert.False(ttg.GetState(TrigConnector.TrigB4, 1, 2));
            // Measurement triggers only on DCB 1.
            Assert.ThrowsAny<FaultException>(() => ttg.Configure(new Trigger[] { new MeasurementInTrigger { Connector = TrigConnector.TrigA1, UnitId = 1, DCB = 2 } }));
        }

        [Fact]
        public void TriggersConfigureReadBackTechnologiesResetAndCallBackOverWcfAndScpi()
        {
            var events = new TriggerEvents();
            var subscriber = service.Wcf<ITtg>(events);
            var ttg = service.Wcf<ITtg>();
            // Only the client built with the callback sink subscribes, while commands go through
            // the separate plain client.
            subscriber.SubscribesToTriggerGenerated();
            try
            {
                ttg.Configure(new Trigger[]
                {
                    new TimeTrigger { Connector = TrigConnector.TrigA2, UnitId = 0, DCB = 1, Period = 1000, Delay = 10, Width = 5 },
                    new ProtocolOutTrigger { Connector = TrigConnector.TrigB3, UnitId = 0, DCB = 2, Delay = 20, ExtraWidth = 4, Polarity = true },
                });
                var timed = Assert.IsType<TimeTrigger>(ttg.GetConfiguration(TrigConnector.TrigA2, 0, 1));
                Assert.Equal((1000, 10, 5), (timed.Period, timed.Delay, timed.Width));
                // A B connector is configured and read back on the same TTG trigger as its A twin.
                var protocol = Assert.IsType<ProtocolOutTrigger>(ttg.GetConfiguration(TrigConnector.TrigA3, 0, 2));
                Assert.Equal((20, 4, true), (protocol.Delay, protocol.ExtraWidth, protocol.Polarity));
                ttg.SetTriggerTechnologies(TrigConnector.TrigA2, 5, 776, 0, 1);
                // The two technology values come back as one comma-joined string.
                Assert.Equal("5,776", ttg.GetTriggerTechnologies(TrigConnector.TrigA2, 0, 1));

                ttg.SwitchOn(new[] { TrigConnector.TrigA2, TrigConnector.TrigB4 }, 0, 1);
                // TrigB4 is reported as TrigA4 in the callback, so the folding also applies to
                // events.
                Assert.Equal(new[] { "TrigA2", "TrigA4" }, events.Take(2));
                // Unsubscribed, the client hears nothing of the triggers switched on below.
                subscriber.UnsubscribesToTriggerGenerated();

                // Only query commands produce responses, returned in order. PER? returns the
                // period just set. TIM? reports the timing in packet and sample form. PTO:DEL?
                // returns the 20 configured over WCF. TPER? returns the technology pair. STAT?
                // reads 0 after the unit reset.
                Assert.Equal(new[] { "2000", "Packet: 3, Sample: 16", "20", "10,960", "0" }, service.Scpi(
                    "TTG:TRG2:TIM:PER 2000,0,1", "TTG:TRG2:TIM:PER? 0,1", "TTG:TRG2:TIM:TIM PACKSAMP,12884901904,0,1", "TTG:TRG2:TIM:TIM? 0,1", "TTG:TRG3:PTO:DEL? 0,2",
                    "TTG:TRG4:TPER 10,960,0,2", "TTG:TRG4:TPER? 0,2", "SYST:TTG:RES 0", "TTG:TRG4:STAT? 0,1"));
                // The mistake: a protocol delay asked of a timed trigger.
                service.Scpi("TTG:TRG2:TIM:PER 2000,0,1", " TTG:TRG2:PTO:DEL? 0,1");
                // The failed query does not throw from Scpi; the failure shows up only in the
                // error queue.
                Assert.Contains("Current trigger is", service.Query("SYST:ERR?"));

                ttg.SwitchOn(new[] { TrigConnector.TrigA6 }, 0, 1);
                // Resetting the unit clears the switch state that SwitchOn set a line earlier.
                ttg.ResetUnitId(0);
                Assert.False(ttg.GetState(TrigConnector.TrigA6, 0, 1));
                // The earlier Take consumed both events, so any item here would come from the
                // switch after unsubscribing.
                Assert.False(events.Received.TryTake(out _, 1000));
            }
            finally
            {
                // Unsubscribing in finally keeps a failed assertion from leaving the subscription
                // active for later tests.
                subscriber.UnsubscribesToTriggerGenerated();
            }
        }

        [Fact]
        public void FormatTriggerRulesAndScpiTypeSwitch()
        {
            var ttg = service.Wcf<ITtg>();
            // Format external triggers only on DCB 2, and there only on B1 and B2.
            Assert.ThrowsAny<FaultException>(() => ttg.Configure(new Trigger[] { new PRACHDetectedExternalTrigger { Connector = TrigConnector.TrigB1, UnitId = 0, DCB = 1 } }));
            Assert.ThrowsAny<FaultException>(() => ttg.Configure(new Trigger[] { new PRACHDetectedExternalTrigger { Connector = TrigConnector.TrigB3, UnitId = 0, DCB = 2 } }));
            // A new type replaces the trigger's configuration; the same type keeps it.
            Assert.Equal(new[] { "Timer", "0", "300" }, service.Scpi("TTG:TRG5:TYP TIMer,0,2", "TTG:TRG5:TYP? 0,2",
                "TTG:TRG5:TIM:PER? 0,2", "TTG:TRG5:TIM:PER 300,0,2", "TTG:TRG5:TYP TIMer,0,2", "TTG:TRG5:TIM:PER? 0,2"));
            // The type set over SCPI on TRG5, DCB 2 is read back over WCF through the B5
            // connector.
            Assert.IsType<TimeTrigger>(ttg.GetConfiguration(TrigConnector.TrigB5, 0, 2));
        }
    }
}
