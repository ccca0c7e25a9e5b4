/*
 * Checks external and internal compensation correction sets per port through SCPI and WCF, along
 * with the duplex callback that reports correction-set changes. The Events class queues connector
 * state changes in a blocking collection, so the tests can wait on it with timeouts. One test
 * starts its own program and restarts it to show that sets stored for an IF port are loaded again
 * at startup.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Xunit;

namespace Instruments.Tests
{
    [Collection("debug")]
    public class CompensationTests
    {
        private readonly DebugService service;

        public CompensationTests(DebugService service) { this.service = service; }

        /// <summary>
        /// Callbacks run on WCF's own threads instead of being posted to the caller's
        /// synchronization context, which the test thread holds while it blocks on Changes.
        /// </summary>
        [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
        public class Events : IPlatformServiceEvents
        {
            public readonly BlockingCollection<Tuple<ConnectorId, Direction>> Changes = new BlockingCollection<Tuple<ConnectorId, Direction>>();
            /// <summary>
            /// Of all the callbacks, only connector state changes are recorded.
            /// </summary>
            public void OnConnectorStateChange(ConnectorId connector, Direction direction) => Changes.Add(Tuple.Create(connector, direction));
            public void OnTriggerGenerated(TrigConnector connector) { }
            public void GngOnPowerChange(int channel) { }
            public void TSOnPowerChange(OutputCellId cellId) { }
            public void CwOnPowerChange(ChannelId channel) { }
            public void AwgOnPowerChange(ChannelId channel) { }
            public void OnCaptureReady(CaptureData data) { }
        }

        [Fact]
        public void CorrectionSetsLoadApplyReportAndCallBack()
        {
            var events = new Events();
            var subscriber = service.Wcf<IExternalCompensation>(events);
            subscriber.SubscribesToCorrectionSetChange();
            var external = service.Wcf<IExternalCompensation>();

            // Set data is triples of frequency, gain and a third value; the internal CSET4 check
            // below reads 7 as the gain of "1e9,7,0".
            var replies = service.Scpi("CAL:EXT:PORT8:RES", "CAL:EXT:STAT ON",
                "CAL:EXT:PORT8:CSET1:DATA \"1e9,1,0,3e9,3,0\"", "CAL:EXT:PORT8:CSET1:DIR OUTP",
                "CAL:EXT:PORT8:CSET2:DATA \"1e9,0.5,0,2e9,0.5,0,3e9,1.5,0\"", "CAL:EXT:PORT8:CSET2:DIR OUTP",
                "CAL:EXT:PORT8:STAT ON", "CAL:INT:PORT8:CSET4:DATA \"1e9,7,0\"",
                "CAL:EXT:PORT8:ACS?", "CAL:EXT:PORT8:CSET1:DATA?", "CAL:EXT:PORT8:CSET2:DIR?", "SYST:ERR?");
            // Frequencies come back as integers, and the internal set written on port 8 leaves no
            // error.
            Assert.Equal(new[] { "CSET1,CSET2", "1000000000,1,0,3000000000,3,0", "Output", "0,\"No error\"" }, replies);

            // The Output profile adds up the enabled sets, interpolated between their points.
            Assert.True(external.GetSystemState());
            Assert.Contains(8u, external.PortsActiveCSetsGet());
            var output = external.GetProfileData(8, PortDirection.Output).PathCorrectionData;
            // Linear interpolation summed over both sets: at 2e9 CSET1 gives 2 and CSET2 gives
            // 0.5, so 2.5; at 2.5e9 CSET1 gives 2.5 and CSET2 gives 1.0 (halfway from 0.5 to 1.5),
            // so 3.5.
            Assert.Equal(2.5, output.InterpolateGain(2e9, false), 6);
            Assert.Equal(3.5, output.InterpolateGain(2.5e9, false), 6);
            // Both sets were turned to Output, so the Input profile has none.
            Assert.Empty(external.GetProfileData(8, PortDirection.Input).CorrectionSets);

            // The subscribed client hears of the changes on connector 8 (a new set is Input
            // until it is turned to Output).
            Tuple<ConnectorId, Direction> change;
            // Skips the earlier Input-direction changes, waiting up to 10 s for each; if the wait
            // runs out, change holds no Output change and the assert below fails.
            while (events.Changes.TryTake(out change, TimeSpan.FromSeconds(10)) && change.Item2 != Direction.Out) { }
            Assert.Equal(Tuple.Create(ConnectorId.Connector8, Direction.Out), change);

            // Internal compensation keeps its own sets.
            var internalCompensation = service.Wcf<IInternalCompensation>();
            Assert.Equal(CorrectionSet.CSET4, internalCompensation.PortDefinedCSetsGet(8).Single());
            Assert.Equal(7, internalCompensation.CSetCorrectionDataGet(8, CorrectionSet.CSET4).Single().Gain);
            Assert.DoesNotContain(CorrectionSet.CSET4, external.PortDefinedCSetsGet(8));

            // Unsubscribed, the client hears nothing of the reset.
            while (events.Changes.TryTake(out change, 500)) { }
            subscriber.UnsubscribesToCorrectionSetChange();
            service.Scpi("CAL:EXT:PORT8:CSET1:RES", "CAL:EXT:PORT8:RES", "CAL:INT:PORT8:RES", "CAL:EXT:STAT OFF");
            Assert.False(events.Changes.TryTake(out change, 1000));
            Assert.Empty(external.PortDefinedCSetsGet(8));
            Assert.False(external.GetSystemState());
        }

        [Fact]
        public void SetsOfAnIfPortAreLoadedAgainAtTheNextStart()
        {
            // Its own program, so the restart leaves the shared one alone; Restart reuses the same
            // folder, which is what lets stored sets survive.
            using (var own = new DebugService())
            {
                var data = new List<CorrectionData> { new CorrectionData { Frequency = 1e9, Gain = 2 } };
                // The IF connector's enum value is used as the port number.
                own.Wcf<IExternalCompensation>().CSetCorrectionDataSet((uint)ConnectorId.IF_1, CorrectionSet.CSET1, data);
                own.Restart();
                Assert.Equal(CorrectionSet.CSET1, own.Wcf<IExternalCompensation>().PortDefinedCSetsGet((uint)ConnectorId.IF_1).Single());
            }
        }

        [Fact]
        public void PortDirectionDropsOppositeSetsIgnoresIncompatibleOnesAndIsRefusedWhileSetsAreActive()
        {
            // Only the queries reply: DIR INP keeps only the Input set CSET2, the Output CSET4 is
            // not created, and DIR OUTP is refused while CSET2 is active.
            var replies = service.Scpi("CAL:EXT:PORT7:RES",
                "CAL:EXT:PORT7:CSET1:DATA \"1e9,1,0\"", "CAL:EXT:PORT7:CSET1:DIR OUTP",
                "CAL:EXT:PORT7:CSET2:DATA \"1e9,2,0\"", "CAL:EXT:PORT7:CSET3:DATA \"1e9,3,0\"", "CAL:EXT:PORT7:CSET3:DIR OUTP",
                // Input drops both Output sets, keeps the Input one.
                "CAL:EXT:PORT7:DIR INP", "SYST:ERR?", "CAL:EXT:PORT7:DIR?", "CAL:EXT:PORT7:DCS?",
                // An Output set can't be made on an Input port.
                "CAL:EXT:PORT7:CSET4:DIR OUTP", "CAL:EXT:PORT7:DCS?",
                "CAL:EXT:PORT7:CSET2:STAT ON", "CAL:EXT:PORT7:DIR OUTP", "SYST:ERR?", "CAL:EXT:PORT7:DIR?",
                "CAL:EXT:PORT7:RES", "CAL:EXT:PORT7:DIR?", "CAL:EXT:PORT7:DCS?");
            // After a reset, the port's direction reads Both and it has no defined sets, so the
            // reply is empty.
            Assert.Equal(new[]
            {
                "0,\"No error\"", "Input", "CSET2", "CSET2",
                "-200,\"Execution error;7 direction cannot be changed because it has active correction set(s).\"", "Input",
                "Both", "",
            }, replies);
        }
    }
}
