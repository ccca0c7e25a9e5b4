using System;
using System.Linq;
using System.Numerics;
using System.ServiceModel;
using Keysight.HiSlip.Client.Instruments;
using Keysight.HiSlip.Client.Scpi;
using Keysight.Uxm.Platform.Boards;
using Keysight.Uxm.Platform.Services.Instruments;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Xunit;

namespace Instruments.Tests
{
    [Collection("board")]
    public class Job23BoardModeTests
    {
        private readonly BoardService service;

        public Job23BoardModeTests(BoardService service) { this.service = service; }

        // Each value is written by a board class over the HiSLIP client and read back from the board stand-in.
        [Fact]
        public void JobsRunThroughTheBoardClassesAndTheStandIn()
        {
            // BBIQ, AWG, PM and Sync over SCPI; an AWG trigger period never set answers "0", which its parser refuses
            // (no reply: the leading space keeps the fixture from waiting for one).
            Assert.Equal(new[] { "17", "23", "17", "10, 20", "30, 40", "-20", "0" }, service.Scpi(
                "SYST1:TADV 17", "SYST2:TADV 23", "SYST1:TADV?", "SYST2:TADV?", "SYST1:TADV?",
                "TRIG:AWG3:TPER 10, 20", "TRIG:AWG4:TPER 30, 40", "TRIG:AWG3:TPER?", "TRIG:AWG4:TPER?",
                "MEAS:POW:CHAN3:MAP 3", "MEAS:POW:CHAN3:EIP -20", "MEAS:POW:CHAN3:EIP?",
                "SYNC1:SYST?"));
            Assert.Contains("Wrong output message lengh", service.Scpi(" TRIG:AWG5:TPER?", "SYST:ERR?").Last());

            // CW: the tone's power goes to InstrumentCw; the offset range of a board connector is the board's.
            var cw = service.Wcf<ICw>();
            cw.SetMapping(ChannelId.Channel5, ConnectorId.Connector2);
            cw.ConfigureTones(new[] { new Tone { Channel = ChannelId.Channel5, RfFrequency = 2e9, FrequencyOffset = 1e6, PowerDbm = -42.5 } });
            Assert.Equal(-42.5, cw.GetToneConfiguration(ChannelId.Channel5).PowerDbm);
            Assert.Equal(0, cw.GetFrequencyRange(ChannelId.Channel5).MaxFrequency);

            // GNG covariance, TS and DAQ delays, TTG technologies: set and read back through the boards.
            var gng = service.Wcf<IGng>();
            var matrix = new[] { new[] { new Complex(1, 0.5), new Complex(2, -1) }, new[] { new Complex(3, 0), new Complex(4, 2.25) } };
            gng.SetCovarianceMatrix(ChannelId.Channel1, matrix);
            Assert.Equal(matrix.SelectMany(r => r), gng.GetCovarianceMatrix(ChannelId.Channel1).SelectMany(r => r));
            var ts = service.Wcf<ITs>();
            ts.SetCompensationDelay(333);
            Assert.Equal(333, ts.GetCompensationDelay());
            var daq = service.Wcf<IDaq>();
            // The DAQ's first trigger read comes from the board: nothing set, so every field reads "0" (source 0 is EXT).
            var trigger = daq.GetTriggerConfig(RxChannelId.Channel2);
            Assert.Equal("ExternalTrigger 0 0", $"{trigger.GetType().Name} {trigger.Delay} {trigger.ArmDelay}");
            var ttg = service.Wcf<ITtg>();
            ttg.SetTriggerTechnologies(TrigConnector.TrigA2, 5, 776, 0, 1);
            Assert.Equal("5,776", ttg.GetTriggerTechnologies(TrigConnector.TrigA2, 0, 1));
            Assert.Equal(0, service.Wcf<ISync>().GetSystemTime(0));

            // Fading profiles are refused.
            Assert.ThrowsAny<FaultException>(() => service.Wcf<IFading>().ConfigureProfile(
                new[] { new EmulationProfile { CellId = OutputCellId.Cell1, Model = EmulationModel.EPA5, Correlation = Correlation.Low } }, 5, 1));
        }

        // A board class parses the board's reply; a reply not in its form (never set: "0") is refused, and a
        // board that answers a queued error makes the message fail with that error's number.
        [Fact]
        public void BoardClassesParseRepliesAndReportBoardErrors()
        {
            var session = new SynchronizedInstrument("j23.parse", 4880, "hislipAWG");
            var awg = new InstrumentAWG(session, null);
            Assert.Contains("Wrong output message", Assert.Throws<ArgumentException>(() => awg.GetTechnologyPeriod(2, out _, out _)).Message);
            awg.SetTechnologyPeriod(2, 12, 34);
            awg.GetTechnologyPeriod(2, out int packet, out int sample);
            Assert.Equal("12 34", $"{packet} {sample}");
            var gng = new InstrumentGng(new SynchronizedInstrument("j23.parse", 4880, "hislipGng"));
            Assert.Contains("Wrong correlation format", Assert.Throws<ArgumentException>(() => gng.GetCovarianceMatrix()).Message);
            var rf = new InstrumentRF(new SynchronizedInstrument("j23.parse", 4880, "hislipRF"));
            rf.SetPllsPowerState(true);
            Assert.Throws<IndexOutOfRangeException>(() => rf.GetPllsPowerState(out _, out _)); // the board's frequency can't be kept

            var error = Assert.Throws<SCPIException>(() => session.Command("TRIG:AWG2:TPER 1,2;*"));
            Assert.Equal(SCPIDriverError.InstrumentError, error.Reason);
            Assert.Equal(-100, error.ErrorCode);
        }

        // Board mode's licence handler dials the licence service; none can be had, so the call fails and a
        // licensed fading profile is refused, never granted.
        [Fact]
        public void LicenceHandlerOfBoardModeNeverGrants()
        {
            Assert.ThrowsAny<Exception>(() => new LicenseHandler().IsLicenseAvailable("FADE1", "1.000"));
        }
    }
}
