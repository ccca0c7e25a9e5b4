/*
 * Tests the configuration, control, system-control, components and status services of the "debug"
 * collection's service, using WCF proxies from `service.Wcf` and SCPI message lists from
 * `service.Scpi`. Tests that change heads, CIU channel cards, firmware or CW mappings put them
 * back in finally blocks, because each test here gets the same service instance. The status test
 * passes a callback object to `Wcf`, subscribes it, and checks which change events reach its
 * queue.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Keysight.InstrumentServices.Common.StatusReporting;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Faults;
using Xunit;
using Domain = Keysight.InstrumentServices.Common.Domain;

namespace Instruments.Tests
{
    /// <summary>Connectors, heads and CIU, system control and components, status.</summary>
    [Collection("debug")]
    public class ControlStatusTests
    {
        /// <summary>
        /// The service is injected by the collection, so state left behind by one test is seen by
        /// the next.
        /// </summary>
        private readonly DebugService service;

        public ControlStatusTests(DebugService service) { this.service = service; }

        [Fact]
        public void ConfigurationGivesExternalConnectorsAndSourcesByDirection()
        {
            var configuration = service.Wcf<IConfiguration>();
            var available = configuration.GetAvailableConnectors().ToList();
            // Checks one limit per connector; Connector7 must be absent from the available list
            // while the channel card is present.
            Assert.Equal(24.25e9, available.Single(c => c.Id == ConnectorId.mmWave1).MinFreq);
            Assert.Equal(5, available.Single(c => c.Id == ConnectorId.Connector5).MaxPower);
            Assert.DoesNotContain(available, c => c.Id == ConnectorId.Connector7);
            Assert.Contains(available, c => c.Id == ConnectorId.ChannelCard1);

            // Reduces the source connectors of a connector to their ids so the order can be
            // compared.
            ConnectorId[] Sources(ConnectorId id) => configuration.GetSourceConnectors(id).Select(c => c.Id).ToArray();
            Assert.Equal(new[] { ConnectorId.Connector5 }, Sources(ConnectorId.Connector5)); // Tx only
            Assert.Equal(new[] { ConnectorId.Connector6 }, Sources(ConnectorId.Connector6)); // Rx only
            // mmWave3 is fed by two connectors, 8 and 16, in that order; IF_1 has no source.
            Assert.Equal(new[] { ConnectorId.Connector8, ConnectorId.Connector16 }, Sources(ConnectorId.mmWave3));
            Assert.Empty(Sources(ConnectorId.IF_1));
        }

        [Fact]
        public void ControlDrivesHeadsAndCiuOverWcf()
        {
            var control = service.Wcf<IControl>();
            // The firmware files go into the service folder; the version reported after an update
            // is the file name without its extension, e.g. "RRH_4.2".
            File.WriteAllText(Path.Combine(service.Folder, "RRH_4.2.bin"), "firmware");
            File.WriteAllText(Path.Combine(service.Folder, "3.1.bin"), "firmware");
            try
            {
                // Powering on gives the heads a state, an RSSI of -60 and an "On" message; after
                // power-off the RSSI reads sbyte.MinValue.
                control.HeadsPowerOn();
                Assert.True(control.HeadsGetState(ConnectorId.mmWave1));
                Assert.Equal(new sbyte[] { -60 }, control.HeadsGetModemRssi(ConnectorId.mmWave2));
                Assert.Equal("On. RRH1 powered on", control.GetRRHMessageStatus(ConnectorId.mmWave1));
                control.HeadsSetMode(ConnectorId.mmWave2, RadioHeadMode.Calibration);
                Assert.Equal(RadioHeadMode.Calibration, control.HeadsGetMode(ConnectorId.mmWave2));
                control.HeadsSetTempCompensationState(ConnectorId.mmWave3, true);
                Assert.True(control.HeadsGetTempCompensationState(ConnectorId.mmWave3));
                Assert.False(control.HeadsGetTempCompensationState(ConnectorId.mmWave4));
                control.CiuSetCalibrationState(ConnectorId.ChannelCard2, false);
                Assert.False(control.CiuGetCalibrationState(ConnectorId.ChannelCard2));
                Assert.True(control.CiuGetCalibrationState(ConnectorId.ChannelCard1));
                control.HeadUpdateFirmware(new[] { ConnectorId.mmWave1, ConnectorId.mmWave2 }, Path.Combine(service.Folder, "RRH_4.2.bin"));
                Assert.Equal("RRH_4.2", control.HeadGetFirmwareVersion(ConnectorId.mmWave2));
                // mmWave3 was left out of the update, so it keeps 3.1, the version the finally
                // block re-flashes onto mmWave1 and mmWave2.
                Assert.Equal("3.1", control.HeadGetFirmwareVersion(ConnectorId.mmWave3));
                // The stand-in's FileNotFoundException is not a known type of the fault: it comes as its message.
                Assert.Equal("Firmware file not found.", Assert.Throws<FaultException<PlatformSvcFault>>(() => control.HeadUpdateFirmware(new[] { ConnectorId.mmWave1 }, "missing.bin")).Detail.Message);
            }
            finally
            {
                // Restores the settings changed above in case an assertion failed midway; the
                // powered-off checks follow the restore.
                control.HeadUpdateFirmware(new[] { ConnectorId.mmWave1, ConnectorId.mmWave2 }, Path.Combine(service.Folder, "3.1.bin"));
                control.CiuSetCalibrationState(ConnectorId.ChannelCard2, true);
                control.HeadsSetTempCompensationState(ConnectorId.mmWave3, false);
                control.HeadsPowerOff();
            }
            Assert.False(control.HeadsGetState(ConnectorId.mmWave1));
            Assert.Equal(new sbyte[] { sbyte.MinValue }, control.HeadsGetModemRssi(ConnectorId.mmWave2));
        }

        [Fact]
        public void ControlSubsystemOverScpi()
        {
            // Only queries add a reply, so nine queries give nine strings. *CLS empties the error
            // queue first, so the first SYST:ERR? returns the -108 from CHC3 and the second
            // returns "0,No error". Short forms (TEMP:COMP) and mixed-case long forms
            // (TEMPerature:COMPensation) reach the same node.
            Assert.Equal(new[] { "4", "2", "Normal", "1", "0", "1", "3.1", "-108,\"Parameter not allowed;CIU channel card 3 is not supported\"", "0,\"No error\"" },
                service.Scpi("*CLS", "CTRL:MMW:NUMB?", "CTRL:CIU:NUMB?",
                    "CTRL:MMW4:MODe NORM", "CTRL:MMW4:MODe?",
                    "CTRL:MMW4:TEMP:COMP 1", "CTRL:MMW4:TEMPerature:COMPensation?", "CTRL:MMW4:TEMP:COMP 0",
                    "CTRL:CIU1:CHC1:CAL 0", "CTRL:CIU1:CHCard1:CALibration?", "CTRL:CIU1:CHC1:CAL 1",
                    "CTRL:MMW4:FLAT 1", "CTRL:MMW4:FLATness?", "CTRL:MMW4:FLAT 0",
                    "CTRL:MMW4:FIRM?",
                    "CTRL:CIU1:CHC3:CAL 1", "SYST:ERR?", "SYST:ERR?"));
        }

        [Fact]
        public void HeadConnectorNamesMapAcrossEnumsAndErrorsComeAsPlatformFaults()
        {
            var control = service.Wcf<IControl>();
            // MMW_2 and mmWave2 name the same head, so both calls give the same state.
            Assert.Equal(control.HeadsGetState(ConnectorId.mmWave2), control.HeadsGetState(ConnectorId.MMW_2));
            // Names the domain enum doesn't have are rejected; known names without a head aren't found.
            var unknown = Assert.Throws<FaultException<PlatformSvcFault>>(() => control.HeadsGetState(ConnectorId.IF_1));
            // IF_1 has no head name in the domain enum, so it fails as an ArgumentException rather
            // than a not-found error.
            Assert.Equal(typeof(ArgumentException).FullName, unknown.Detail.ExceptionType);
            Assert.Equal("Invalid RRH connector IF_1", unknown.Detail.Message);
            // MMW_6, mmWave8 and Connector1 map to valid names but have no head here, giving
            // InvalidOperationException.
            foreach (var id in new[] { ConnectorId.MMW_6, ConnectorId.mmWave8, ConnectorId.Connector1 })
                Assert.Equal(typeof(InvalidOperationException).FullName, Assert.Throws<FaultException<PlatformSvcFault>>(() => control.HeadsGetState(id)).Detail.ExceptionType);
            // A head connector passed to a CIU call is also not found.
            Assert.Equal(typeof(InvalidOperationException).FullName, Assert.Throws<FaultException<PlatformSvcFault>>(() => control.CiuGetCalibrationState(ConnectorId.mmWave1)).Detail.ExceptionType);
        }

        [Fact]
        public void SystemControlListsSignalsAndRollsLogsAndComponentsAreListed()
        {
            var cw = service.Wcf<ICw>();
            // Saves the current mapping so the finally block can restore it; Unknown means there
            // was none to restore.
            var mapped = cw.GetMapping(ChannelId.Channel104);
            cw.SetMapping(ChannelId.Channel104, ConnectorId.Connector12);
            try
            {
                var signals = service.Wcf<ISystemControl>().GetSignals().ToList();
                Assert.Equal(new[] { "CW", "AWG", "GNG", "PM", "DAQ", "TS" }, signals.Select(s => s.Instrument).Distinct());
                // The signal list reports the new mapping using the Domain enum's connector id,
                // not the WCF contract's.
                Assert.Contains(signals, s => s.Instrument == "CW" && s.Channel == 12 && s.TargetConnector == Domain.ConnectorId.Connector12);
            }
            finally { if (mapped != ConnectorId.Unknown) cw.SetMapping(ChannelId.Channel104, mapped); }
            service.Wcf<ISystemControl>().RollupLogs();
            // RollupLogs is checked only by the message it writes to the service output.
            Assert.Contains("Logs rolled up", service.Output);

            var components = service.Wcf<IComponentsInformation>();
            components.UpdateComponentList();
            // Components keep their listed order. Name lookup is case-sensitive, so "rrh3" returns
            // null.
            Assert.Equal(new[] { "CIU1", "RRH1", "RRH2", "RRH3", "RRH4" }, components.GetComponents().Select(c => c.Name));
            Assert.Equal(new[] { "ChannelCard1", "ChannelCard2", "LoCard1", "CIU Driver" }, components.GetComponent("CIU1").Components.Select(c => c.Name));
            Assert.Equal("RRH-0003", components.GetComponent("RRH3").SerialNumber);
            Assert.Null(components.GetComponent("rrh3"));
        }

        [Fact]
        public void StatusObserversReportHeadsAndCiuAndDeliverChangesToSubscribers()
        {
            var events = new StatusEvents();
            var status = service.Wcf<IExtInstrumentStatus>();
            // GetReporters takes a group name; the name of a single reporter such as RRH1 returns
            // null.
            Assert.Equal(new[] { "CIU1" }, status.GetReporters("CIU"));
            Assert.Equal(new[] { "RRH1", "RRH2", "RRH3", "RRH4" }, status.GetReporters("RRH"));
            Assert.Null(status.GetReporters("RRH1"));
            Assert.ThrowsAny<FaultException>(() => status.GetStatus("RRH9"));

            var control = service.Wcf<IControl>();
            var subscriber = service.Wcf<IExtInstrumentStatus>(events);
            subscriber.SubscribeToStatusChanges("RRH");
            try
            {
                control.HeadsPowerOn();
                // Callbacks arrive on another thread, so the test waits up to ten seconds for the
                // "RRH=Ok" entry.
                Assert.True(SpinWait.SpinUntil(() => events.Received.Contains("RRH=Ok"), 10000));
                Assert.Equal(ComponentState.Ok, status.GetStatus("RRH"));
                Assert.Equal(ComponentState.Ok, status.GetStatus("RRH2"));
            }
            finally
            {
                subscriber.UnsubscribeFromStatusChanges("RRH");
                control.HeadsPowerOff();
            }
            // Once the heads are powered off, the group status falls back to Unknown.
            Assert.Equal(ComponentState.Unknown, status.GetStatus("RRH"));
            // Unsubscribed, the client hears nothing of a later power-on (after the callbacks sent
            // before the unsubscribe have come).
            Thread.Sleep(500);
            // Drains any late callbacks so that only events after the unsubscribe can make the
            // queue non-empty.
            while (events.Received.TryDequeue(out _)) { }
            control.HeadsPowerOn();
            // SpinUntil must time out: after two seconds the queue is expected to be still empty.
            Assert.False(SpinWait.SpinUntil(() => !events.Received.IsEmpty, 2000));
            control.HeadsPowerOff();
        }

        /// <summary>
        /// With no synchronization context, callbacks are not posted to the test thread, which
        /// blocks in SpinUntil and Sleep. Multiple concurrency lets callbacks run at the same time.
        /// </summary>
        [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
        private sealed class StatusEvents : IStatusEvents
        {
            /// <summary>
            /// A concurrent queue, because WCF threads enqueue while the test thread dequeues.
            /// </summary>
            public readonly ConcurrentQueue<string> Received = new ConcurrentQueue<string>();
            public void OnStatusChanged(string componentName, ComponentState state) => Received.Enqueue(componentName + "=" + state);
        }
    }
}
