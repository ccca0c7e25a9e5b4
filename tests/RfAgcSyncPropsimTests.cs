/*
 * Drives the running debug program over the IRF, IGng, IAGC, ISync and IPropsim WCF contracts and
 * over SCPI lines, and asserts the values read back, the faults and the callbacks. RfEvents
 * collects connector-state callbacks from a duplex IRF client. The first test polls that list
 * under lock, then checks that it stays empty after unsubscribing. Classes in the "debug"
 * collection share one program, and Scpi returns replies only for queries, in order. AgcBoardTests
 * checks unit-scoped AGC reset against the separate board program, which is started without
 * --debug.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.SystemModel;
using Xunit;

namespace Instruments.Tests
{
    /// <summary>Keeps the connector-state callbacks of IRF.</summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class RfEvents : IPlatformServiceEvents
    {
        /// <summary>
        /// Filled on WCF callback threads, because the behavior allows concurrent calls outside any
        /// synchronization context, so every add and read, here and in the test, is done under a
        /// lock on the list.
        /// </summary>
        public readonly List<string> Got = new List<string>();
        public void OnTriggerGenerated(TrigConnector connector) { }
        public void GngOnPowerChange(int channel) { }
        public void TSOnPowerChange(OutputCellId cellId) { }
        public void CwOnPowerChange(ChannelId channel) { }
        public void AwgOnPowerChange(ChannelId channel) { }
        public void OnCaptureReady(CaptureData data) { }
        /// <summary>
        /// Records entries such as "Connector11/Transmit", the connector and direction names joined
        /// by a slash, which the test matches as plain strings.
        /// </summary>
        public void OnConnectorStateChange(ConnectorId connector, Direction direction) { lock (Got) Got.Add(connector + "/" + direction); }
    }

    [Collection("debug")]
    public class RfAgcSyncPropsimTests
    {
        private readonly DebugService service;

        public RfAgcSyncPropsimTests(DebugService service) { this.service = service; }

        [Fact]
        public void RfReadsEipAppliesFlatnessAndInversionAndReportsConnectorState()
        {
            var events = new RfEvents();
            // Duplex client whose callbacks land in events; it subscribes before any connector
            // changes, and a second plain client makes the calls.
            var subscriber = service.Wcf<IRF>(events);
            subscriber.SubscribesToConnectorStateChange();
            var rf = service.Wcf<IRF>();
            Assert.Equal(double.NegativeInfinity, rf.GetConnectorEIP(ConnectorId.mmWave1));
            Assert.Equal(11, rf.GetSpectralFlatness(ConnectorId.mmWave1, 28e9, 10e6, 1, Direction.Out).Count);
            rf.ApplySpectralFlatness(ConnectorId.mmWave1, 28e9, 10e6, 1, Direction.Out);
            rf.ApplySpectralFlatness(ConnectorId.mmWave3, 38e9, 10e6, 1, Direction.In);
            rf.EnableSpectralFlatness(ConnectorId.mmWave1);
            rf.DisableSpectralFlatness(ConnectorId.mmWave1);
            rf.ApplySpectrumInversion(ConnectorId.Connector4);
            rf.ApplySpectrumInversion(ConnectorId.Connector12);
            rf.DeactivateSpectrumInversion(ConnectorId.Connector4);

            // A noise channel on Connector11.
            var gng = service.Wcf<IGng>();
            gng.SetMapping(ChannelId.Channel105, ConnectorId.Connector11);
            gng.SwitchOn(new[] { ChannelId.Channel105 });
            // With only the noise output running, the Both query reads enabled while the In query
            // does not.
            Assert.True(rf.IsConnectorEnabled(ConnectorId.Connector11, Direction.Both));
            Assert.False(rf.IsConnectorEnabled(ConnectorId.Connector11, Direction.In));
            // The Transmit callback awaited below may come from the switch-on or from this
            // switch-off; the test only needs one to arrive within 10 s.
            rf.DisableSignals(ConnectorId.Connector11, Direction.Out);
            Assert.False(rf.IsConnectorEnabled(ConnectorId.Connector11, Direction.Out));
            Assert.True(System.Threading.SpinWait.SpinUntil(() => { lock (events.Got) return events.Got.Contains("Connector11/Transmit"); }, 10000));
            subscriber.UnsubscribeToConnectorStateChange();
            // Callbacks sent before the unsubscribe may still be on their way.
            System.Threading.Thread.Sleep(500);
            lock (events.Got) events.Got.Clear();

            // Unsubscribed, the client hears nothing of a noise channel switched on on Connector12.
            gng.SetMapping(ChannelId.Channel106, ConnectorId.Connector12);
            gng.SwitchOn(new[] { ChannelId.Channel106 });
            // Two SCPI settings, each followed by an error query that must read clean; with
            // Connector12's channel also switched on, these are changes that would raise callbacks
            // if the client were still subscribed.
            Assert.Equal(new[] { "0,\"No error\"", "0,\"No error\"" }, service.Scpi("RF:SIGN:DIS 11", "SYST:ERR?", "SYST:RF:RES", "SYST:ERR?"));
            // Any entry within 1 s means a callback still reached the unsubscribed client.
            Assert.False(System.Threading.SpinWait.SpinUntil(() => { lock (events.Got) return events.Got.Count > 0; }, 1000));
        }

        [Fact]
        public void RfRefusesEipOfBoardConnectorsAndFlatnessOfConnectorsWithoutData()
        {
            var rf = service.Wcf<IRF>();
            // Each refusal is checked only by a fragment of the fault message.
            Assert.Contains("Only IF or MMW are supported", Assert.ThrowsAny<FaultException>(() => rf.GetConnectorEIP(ConnectorId.Connector1)).Message);
            Assert.Contains("mmWave5 has no Out path", Assert.ThrowsAny<FaultException>(() => rf.ApplySpectralFlatness(ConnectorId.mmWave5, 28e9, 10e6, 1, Direction.Out)).Message);
            Assert.Contains("Invalid RRH connector IF_1", Assert.ThrowsAny<FaultException>(() => rf.ApplySpectralFlatness(ConnectorId.IF_1, 28e9, 10e6, 1, Direction.Out)).Message);
        }

        [Fact]
        public void AgcEnablesCellsOfBothUnitsAndSetsRanges()
        {
            var agc = service.Wcf<IAGC>();
            // Cells not yet touched read as disabled, on either unit.
            Assert.False(agc.GetCellState(InputCellId.Cell16));
            Assert.False(agc.GetCellState(InputCellId.Cell115));
            agc.EnableCell(InputCellId.Cell15);
            agc.EnableCell(InputCellId.Cell115);
            Assert.True(agc.GetCellState(InputCellId.Cell115));
            agc.ConfigureSystemEIPRange(1, new Range { From = -40, To = 10 });
            agc.ConfigureEIPRangeByCell(InputCellId.Cell115, new Range { From = -30, To = 0 });
            agc.ConfigureEIPRangeByConnector(ConnectorId.Connector14, new Range { From = -30, To = 0 });
            agc.EnableConnector(ConnectorId.Connector14);
            // Unit 7 is refused by the system-range call, while unit 1 above is accepted.
            Assert.ThrowsAny<FaultException>(() => agc.ConfigureSystemEIPRange(7, new Range { From = -40, To = 10 }));

            // Only the four queries reply: Cell115, enabled over WCF above, reads 1; untouched
            // Cell114 reads 0; and the CELL14 enable, the three EIP ranges and the connector
            // enable leave the error queue clean.
            Assert.Equal(new[] { "1", "0", "0,\"No error\"", "0,\"No error\"" },
                service.Scpi("AGC:CELL115:STAT?", "AGC:CELL114:STAT?", "AGC:CELL14:ENAB", "AGC:CELL14:EIP -40, 10", "AGC:CONN:EIP 14, -40, 10", "AGC:SYST:EIP 1, -40, 10", "SYST:ERR?", "AGC:CONN:ENAB 14", "SYST:ERR?"));
            // This separate connection sees the SCPI enable of CELL14 because Scpi waits on *OPC?
            // before closing.
            Assert.Equal("1", service.Query("AGC:CELL14:STAT?"));
            // Unknown cells and connectors go to the error queue.
            Assert.StartsWith("-2", service.Scpi("AGC:CELL50:ENAB", "SYST:ERR?")[0]);
            Assert.StartsWith("-2", service.Scpi("AGC:CONN:ENAB 77", "SYST:ERR?")[0]);
        }

        [Fact]
        public void AgcActivatesUnitsAndDisablesCellsOfBothUnits()
        {
            // Cell 7 takes a signal on Connector3, so its AGC is configured on the board when enabled.
            service.Scpi("INST:DEF CELL7,(7)", "INP:UL7:CONN (7),(3)", "INP:UL7:RFFR 1.9GHZ", "INP:UL7:STAT ON");
            var agc = service.Wcf<IAGC>();
            agc.ActivateSystem(0);
            agc.EnableCell(InputCellId.Cell7);
            agc.EnableCell(InputCellId.Cell107);
            agc.DisableCell(InputCellId.Cell107);
            Assert.True(agc.GetCellState(InputCellId.Cell7));
            Assert.False(agc.GetCellState(InputCellId.Cell107));
            // Cell7 reads off afterwards, its stream having been mapped to Connector3.
            agc.DisableConnector(ConnectorId.Connector3);
            Assert.False(agc.GetCellState(InputCellId.Cell7));
            agc.Reset(0);

            // Replies in order: after enabling, Cell108 and Cell7 read 1 and 1; after disabling
            // Cell108 and connector 3, both read 0; the closing reset, switch-off and deletion
            // leave no error.
            Assert.Equal(new[] { "1", "1", "0", "0", "0,\"No error\"" }, service.Scpi("AGC:SYST:ACT 1", "AGC:CELL108:ENAB", "AGC:CELL7:ENAB",
                "AGC:CELL108:STAT?", "AGC:CELL7:STAT?", "AGC:CELL108:DIS", "AGC:CONN:DIS 3", "AGC:CELL108:STAT?", "AGC:CELL7:STAT?",
                "SYST:AGC:RES 1", "INP:UL7:STAT OFF", "INST:DEL CELL7", "SYST:ERR?"));
        }

        [Fact]
        public void SyncGivesSystemTimeOverWcfAndScpi()
        {
            var sync = service.Wcf<ISync>();
            // Units count from 0 over WCF and from 1 as SCPI suffixes; the second unit reads too.
            Assert.Equal(12354.0, sync.GetSystemTime(0));
            Assert.Equal(12354.0, sync.GetSystemTime(1));
            Assert.Equal(new[] { "12354", "12354" }, service.Scpi("SYNC:SYST?", "SYNC2:SYST?"));
            Assert.Contains("Unit 2 is not available", Assert.ThrowsAny<FaultException>(() => sync.GetSystemTime(2)).Message);
        }

        [Fact]
        public void PropsimGivesGainAndFrequencyAndTakesPowers()
        {
            var propsim = service.Wcf<IPropsim>();
            Assert.Equal(4e9, propsim.GetUxmCentralFreq(ConnectorId.mmWave3, 38e9, Direction.In));
            Assert.Equal(0.0, propsim.GetPropsimGain(ConnectorId.ChannelCard2));
            propsim.SetPropsimInputPower(ConnectorId.ChannelCard2, -20);
            Assert.Equal(-20.0, propsim.GetPropsimOutputPower(ConnectorId.ChannelCard2));
            // Capping the maximum output at -10 moves the gain to -5, so the -20 input now comes
            // out at -20 + -5 = -25.
            propsim.SetPropsimMaximumOutputPower(ConnectorId.ChannelCard2, -10);
            Assert.Equal(-25.0, propsim.GetPropsimOutputPower(ConnectorId.ChannelCard2));
            Assert.Equal(-5.0, propsim.GetPropsimGain(ConnectorId.ChannelCard2));
            // Setting the remote radio head input power to Power2 lowers the output by a further
            // 10, to -35.
            propsim.SetRemoteRadioHeadInputPower(ConnectorId.ChannelCard2, PropsimPower.Power2);
            Assert.Equal(-35.0, propsim.GetPropsimOutputPower(ConnectorId.ChannelCard2));
            Assert.ThrowsAny<FaultException>(() => propsim.SetPropsimInputPower(ConnectorId.mmWave1, -20));
        }
    }

    [Collection("board")]
    public class AgcBoardTests
    {
        private readonly BoardService service;

        public AgcBoardTests(BoardService service) { this.service = service; }

        [Fact]
        public void AgcActivatesUnitsAndResetsOnlyTheUnitOfTheCell()
        {
            var agc = service.Wcf<IAGC>();
            agc.ActivateSystem(0);
            agc.ActivateSystem(1);
            agc.EnableCell(InputCellId.Cell2);
            agc.EnableCell(InputCellId.Cell102);
            agc.Reset(1);
            Assert.True(agc.GetCellState(InputCellId.Cell2));
            Assert.False(agc.GetCellState(InputCellId.Cell102));
            agc.DisableCell(InputCellId.Cell2);
            agc.DeactivateSystem(0);
            Assert.False(agc.GetCellState(InputCellId.Cell2));
            // The same pattern over SCPI: after SYST:AGC:RES 1, the newly enabled CELL103 reads 0,
            // and the only other reply is a clean error queue.
            Assert.Equal(new[] { "0", "0,\"No error\"" }, service.Scpi("AGC:SYST:ACT 1", "AGC:CELL103:ENAB", "SYST:AGC:RES 1", "AGC:CELL103:STAT?", "SYST:ERR?"));
        }
    }
}
