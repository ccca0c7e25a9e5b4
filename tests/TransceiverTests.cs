/*
 * Exercises downlink and uplink cells of the shared debug program through ITs and SCPI, setting
 * each up one way and reading it back the other. Each test deletes the cells it defines, which
 * matters because the unit-reset test expects Cell2 to be the only output cell left. Second-unit
 * ids such as Cell109, Cell110 and stream 120 are used alongside first-unit ones, to check both
 * units and the separation between them.
 */
using System.Linq;
using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Xunit;

namespace Instruments.Tests
{
    /// <summary>The transceiver downlink and uplink, over ITs and the TS SCPI commands.</summary>
    [Collection("debug")]
    public class TransceiverTests
    {
        private readonly DebugService service;

        public TransceiverTests(DebugService service) { this.service = service; }

        /// <summary>
        /// Empty handlers: the object only has to exist to back the duplex ITs subscription.
        /// </summary>
        private class Events : IPlatformServiceEvents
        {
            public void OnTriggerGenerated(TrigConnector connector) { }
            public void GngOnPowerChange(int channel) { }
            public void TSOnPowerChange(OutputCellId cellId) { }
            public void CwOnPowerChange(ChannelId channel) { }
            public void AwgOnPowerChange(ChannelId channel) { }
            public void OnCaptureReady(CaptureData data) { }
            public void OnConnectorStateChange(ConnectorId connector, Direction direction) { }
        }

        [Fact]
        public void DownlinkCellsStreamsPowerAndFrequencyOverWcfAndScpi()
        {
            // Duplex client that subscribes to power-adjusted events and unsubscribes near the
            // end; the plain client ts does the work.
            var events = service.Wcf<ITs>(new Events());
            events.SubscribesToPowerAdjustedChange();
            var ts = service.Wcf<ITs>();
            ts.OutputCell_Define(OutputCellId.Cell9, new[] { OutputStreamId.Stream17, OutputStreamId.Stream18 }, 20e6);
            // Cell109 is a second-unit cell with one stream and is never given a connector
            // mapping.
            ts.OutputCell_Define(OutputCellId.Cell109, new[] { OutputStreamId.Stream117 }, 20e6);
            ts.OutputCell_Mapping(OutputCellId.Cell9, new[] { ConnectorId.Connector3, ConnectorId.Connector4 });
            ts.OutputCell_SetRFFrequency(OutputCellId.Cell9, 2.1e9);
            // Each stream gets its own digital and RF power; WCF reads back only the RF powers,
            // while SCPI returns all three lists.
            ts.OutputCell_SetStreamsPower(OutputCellId.Cell9, new[]
            {
                new OutputStream { Id = OutputStreamId.Stream17, DigitalPower = -10, RfPower = -30 },
                new OutputStream { Id = OutputStreamId.Stream18, DigitalPower = -11, RfPower = -35 },
            });

            // Second-unit ids come back as they were given (internally cell 109 is 25, stream 117 is 49).
            var cells = ts.OutputCell_GetDefinedCells().ToDictionary(c => c.Id);
            Assert.Equal(new[] { OutputStreamId.Stream117 }, cells[OutputCellId.Cell109].Streams.Select(s => s.Id).ToArray());
            Assert.Equal(new[] { ConnectorId.Connector3, ConnectorId.Connector4 }, cells[OutputCellId.Cell9].Connectors);
            Assert.Equal(2.1e9, cells[OutputCellId.Cell9].RfFrequency);
            Assert.Equal(new[] { -30.0, -35.0 }, cells[OutputCellId.Cell9].Streams.Select(s => s.RfPower).ToArray());
            Assert.DoesNotContain(OutputStreamId.Stream117, ts.OutputCell_GetAvailableStreams());
            Assert.DoesNotContain(OutputCellId.Cell109, ts.OutputCell_GetAvailableCells());
            // Power limits come from the mapped connector; an unmapped stream has none.
            Assert.All(ts.Output_GetStreamPowerRange(OutputCellId.Cell9), r => Assert.True(r.Range.From < r.Range.To && r.Range.To < 100));
            // Cell109 was never mapped, so its single stream's upper bound is negative infinity.
            Assert.Equal(double.NegativeInfinity, ts.Output_GetStreamPowerRange(OutputCellId.Cell109).Single().Range.To);

            // The RFFR line holds a setting and a query; Scpi counts one reply for it because only
            // the second ;-separated part ends in ?. Reply 4, the mapping, is not checked.
            var replies = service.Scpi("INST:CAT?", "INST:DEF? DL109", "SOUR:DL9:POW?", "SOUR:DL9:RFFR 2.2GHZ;RFFR?",
                "OUTP:DL9:MAP?", "SYST:ERR?");
            Assert.Contains("DL9", replies[0].Split(','));
            Assert.Contains("DL109", replies[0].Split(','));
            Assert.Equal("(117)", replies[1]);
            // Three groups in order, stream ids, digital powers and RF powers, each in stream
            // order.
            Assert.Equal("(17,18),(-10,-11),(-30,-35)", replies[2]);
            // The query returns the 2.2 GHz set just before it on the same line.
            Assert.Equal("2200000000", replies[3]);
            Assert.Equal("0,\"No error\"", replies[5]);

            // A mistake: a stream already in use can't go into another cell.
            Assert.ThrowsAny<FaultException>(() => ts.OutputCell_Define(OutputCellId.Cell10, new[] { OutputStreamId.Stream17 }, 20e6));
            events.UnsubscribesToPowerAdjustedChange();
            ts.OutputCell_Delete(OutputCellId.Cell9);
            ts.OutputCell_Delete(OutputCellId.Cell109);
            Assert.DoesNotContain(ts.OutputCell_GetDefinedCells(), c => c.Id == OutputCellId.Cell9 || c.Id == OutputCellId.Cell109);
        }

        [Fact]
        public void UplinkCellsStreamsEipAndCaptureDelayOverScpiAndWcf()
        {
            // Cell10 gets streams 10 and 11 on connectors 1 and 2, at 1.9 GHz with offset -2000
            // and EIP -20, and the delay is set to 40. The EIP write lists connector 2 first with
            // -30, then connector 1 with -25, yet it reads back ordered by connector as
            // (1,2),(-25,-30).
            var replies = service.Scpi("INST:DEF CELL10,(10,11);INST:DEF CELL110,(110)", "INP:UL10:CONN (10,11),(1,2)",
                "INP:UL10:RFFR 1.9GHZ;FREQ -2000;EIP -20", "INP:CDEL 40", "INP:CDEL?", "INP:UL10:CONN?",
                "INP:UL10:EIP:CONN?", "INP:UL:FILT? CELL10", "INST:DEF? CELL110", "SYST:ERR?",
                "INP:UL10:EIP:CONN (2,1),(-30,-25)", "INP:UL10:EIP:CONN?", "SYST:ERR?",
                "INP:UL10:PHAS (10,11),(30,60)", "SYST:ERR?", "INP:UL10:PHAS?");
            // Each connector reads its own stream's EIP. The simulated TS refuses a phase, which is then not kept.
            Assert.Equal(new[] { "40", "(1,2)", "(1,2),(-20,-20)", "None", "(110)", "0,\"No error\"", "(1,2),(-25,-30)", "0,\"No error\"",
                "203,\"Device not compatible;Specified method is not supported.\"", "(10,11),(0,0)" }, replies);

            var ts = service.Wcf<ITs>();
            // Fetched once here, so its fields reflect the whole SCPI setup, including the
            // per-connector EIP write.
            var cell = ts.InputCell_GetDefinedCell(InputCellId.Cell10);
            Assert.True(cell.IsDefined);
            Assert.Equal(1.9e9, cell.RfFrequency);
            Assert.Equal(-2000, cell.FrequencyOffset);
            // After the per-connector write, the cell-level EIP reads -25, not the -20 set first.
            Assert.Equal(-25, cell.EIP);
            ts.InputCell_SetEIPByConnector(InputCellId.Cell10, new[] { ConnectorId.Connector1, ConnectorId.Connector2 }, new[] { -12.0, -18 });
            // Per-connector EIPs come back in the order the connectors were given.
            Assert.Equal(new[] { -12.0, -18 }, ts.InputCell_GetEIPByConnector(InputCellId.Cell10).Select(e => e.Eip));
            Assert.Equal(new[] { ConnectorId.Connector1, ConnectorId.Connector2 }, cell.Streams.Select(s => s.ConnectorId).ToArray());
            Assert.Contains(ts.InputCell_GetDefinedCells(), c => c.Id == InputCellId.Cell110 && c.Streams.Single().Id == InputStreamId.Stream110);
            Assert.DoesNotContain(InputStreamId.Stream110, ts.InputCell_GetAvailableStreams());
            // The 40 set by INP:CDEL is the same delay WCF reports.
            Assert.Equal(40, ts.GetCompensationDelay());

            // A mistake: two streams but one connector.
            Assert.Equal(new[] { "-108,\"Parameter not allowed;Streams and connectors must have the same length\"" },
                service.Scpi("INP:UL10:CONN (10,11),(3)", "SYST:ERR?"));
            // Deleting both uplink cells frees Cell110 again.
            service.Scpi("INST:DEL CELL10;INST:DEL CELL110");
            Assert.Contains(InputCellId.Cell110, ts.InputCell_GetAvailableCells());
        }

        [Fact]
        public void CellIdsTellDownlinkFromUplinkAndDeletingFreesStreams()
        {
            // DL12 and CELL12 are two cells; an undefined cell can't be deleted; a stream in use
            // is refused until its cell is deleted, and a stream of the other unit never fits.
            var replies = service.Scpi("INST:DEF DL12,(20);INST:DEF CELL12,(12)", "INST:DEF DL13,(20)", "SYST:ERR?",
                "INST:DEF DL14,(120)", "SYST:ERR?", "INST:DEL DL12", "INST:DEF? CELL12", "INST:DEF? DL12",
                "INST:DEF DL13,(20)", "INST:DEF? DL13", "INST:DEL CELL13", "SYST:ERR?", "INST:DEL DL13;INST:DEL CELL12", "SYST:ERR?",
                "INST:DEF DL13,(20);INST:DEF CELL12,(12)", "SYST:ERR?", "INST:DEL DL13;INST:DEL CELL12");
            Assert.Equal(new[]
            {
                "-108,\"Parameter not allowed;DL Stream 20 is not available in the system.\"",
                "-108,\"Parameter not allowed;Cell 14 is not compatible with the given streams 52\"",
                "(12)", "", "(20)",
                "-108,\"Parameter not allowed;Cell 13 not defined\"",
                "0,\"No error\"",
                "0,\"No error\"",
            }, replies);

            // Deleting all cells removes the downlink and uplink ones alike.
            Assert.Equal(new[] { "0,\"No error\"", "", "" },
                service.Scpi("INST:DEF DL12,(20);INST:DEF CELL12,(12);INST:DEL ALL", "SYST:ERR?", "INST:DEF? DL12", "INST:DEF? CELL12"));
        }

        [Fact]
        public void ResettingOneUnitKeepsTheOtherUnitsCells()
        {
            var ts = service.Wcf<ITs>();
            ts.OutputCell_Define(OutputCellId.Cell2, new[] { OutputStreamId.Stream2 }, 20e6);
            ts.OutputCell_Define(OutputCellId.Cell102, new[] { OutputStreamId.Stream102 }, 20e6);
            // Resetting unit 1 removes Cell102 and keeps Cell2.
            ts.ResetUnitId(1);
            // Exact equality also requires that no other test left an output cell defined in the
            // shared program.
            Assert.Equal(new[] { OutputCellId.Cell2 }, ts.OutputCell_GetDefinedCells().Select(c => c.Id).ToArray());
            ts.OutputCell_Delete(OutputCellId.Cell2);
        }
    }
}
