using System;
using System.Linq;
using System.Numerics;
using System.ServiceModel;
using Keysight.HiSlip.Client.Instruments;
using Keysight.HiSlip.Client.Scpi;
using Keysight.Uxm.Platform.Services.Instruments;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Xunit;

namespace Instruments.Tests
{
    [Collection("board")]
    public class BoardModeTests
    {
        private readonly BoardService service;

        public BoardModeTests(BoardService service) { this.service = service; }

        // Each value is written by a board class over the HiSLIP client and read back from the board stand-in.
        [Fact]
        public void JobsRunThroughTheBoardClassesAndTheStandIn()
        {
            // BBIQ, AWG and PM over SCPI; the DAQ timer period is set for a channel and read by a query that names none.
            Assert.Equal(new[] { "17", "23", "17", "10, 20", "30, 40", "-20", "10,20,3" }, service.Scpi(
                "SYST1:TADV 17", "SYST2:TADV 23", "SYST1:TADV?", "SYST2:TADV?", "SYST1:TADV?",
                "TRIG:AWG3:TPER 10, 20", "TRIG:AWG4:TPER 30, 40", "TRIG:AWG3:TPER?", "TRIG:AWG4:TPER?",
                "MEAS:POW:CHAN3:MAP 3", "MEAS:POW:CHAN3:EIP -20", "MEAS:POW:CHAN3:EIP?",
                "TRIG:DAQ3:SOUR TIMER", "TRIG:DAQ3:TIM:PER 10,20,3", "TRIG:DAQ3:TIM:PER?"));

            // CW: a tone is switched on, which reads the PLL state of its unit from the RF board.
            var cw = service.Wcf<ICw>();
            cw.SetMapping(ChannelId.Channel5, ConnectorId.Connector2);
            cw.ConfigureTones(new[] { new Tone { Channel = ChannelId.Channel5, RfFrequency = 2e9, FrequencyOffset = 1e6, PowerDbm = -42.5 } });
            cw.SwitchOn(new[] { ChannelId.Channel5 });
            Assert.True(cw.GetState(ChannelId.Channel5));
            Assert.Equal(-42.5, cw.GetToneConfiguration(ChannelId.Channel5).PowerDbm);
            cw.SwitchOff(new[] { ChannelId.Channel5 });

            // GNG covariance, TS delay and TTG technologies: set and read back through the boards.
            var gng = service.Wcf<IGng>();
            var matrix = new[] { new[] { new Complex(1, 0.5), new Complex(2, -1) }, new[] { new Complex(3, 0), new Complex(4, 2.25) } };
            gng.SetCovarianceMatrix(ChannelId.Channel1, matrix);
            Assert.Equal(matrix.SelectMany(r => r), gng.GetCovarianceMatrix(ChannelId.Channel1).SelectMany(r => r));
            var ts = service.Wcf<ITs>();
            ts.SetCompensationDelay(333);
            Assert.Equal(333, ts.GetCompensationDelay());
            var ttg = service.Wcf<ITtg>();
            ttg.SetTriggerTechnologies(TrigConnector.TrigA2, 5, 776, 0, 1);
            Assert.Equal("5,776", ttg.GetTriggerTechnologies(TrigConnector.TrigA2, 0, 1));
            // A timed trigger configured without a time reads the board's reset time.
            ttg.Configure(new Trigger[] { new TimeTrigger { Connector = TrigConnector.TrigA5, UnitId = 1, DCB = 1, Delay = 10, Width = 5, Period = 1000 } });
            var trigger = Assert.IsType<TimeTrigger>(ttg.GetConfiguration(TrigConnector.TrigA5, 1, 1));
            Assert.Equal("10 5 1000 0", $"{trigger.Delay} {trigger.Width} {trigger.Period} {trigger.Time.SystemCounter}");

            // GNG power events subscribe through the board's register monitor; the phase-noise timer reads back as set.
            var subscriber = service.Wcf<IGng>(new PowerEvents());
            subscriber.SubscribesToPowerAdjustedChange();
            subscriber.UnsubscribesToPowerAdjustedChange();
            Assert.Equal(new[] { "3,4" }, service.Scpi("SOUR:GNG1:PNO:TIME:TECH 3,4", "SOUR:GNG1:PNO:TIME:TECH?"));

            // Uplink stream phases reach the board and read back, over WCF and SCPI.
            ts.InputCell_Define(InputCellId.Cell4, new[] { InputStreamId.Stream7, InputStreamId.Stream8 }, 20e6);
            ts.InputCell_SetPhase(InputCellId.Cell4, new[] { InputStreamId.Stream7, InputStreamId.Stream8 }, new[] { 30.0, 60 });
            Assert.Equal(new[] { 30.0, 60 }, ts.InputCell_GetPhase(InputCellId.Cell4, new[] { InputStreamId.Stream7, InputStreamId.Stream8 }));
            Assert.Equal(new[] { "(7,8),(45,60)" }, service.Scpi("INP:UL4:PHAS (7),(45)", "INP:UL4:PHAS?"));
            ts.InputCell_Delete(InputCellId.Cell4);

            // Fading profiles are refused.
            Assert.ThrowsAny<FaultException>(() => service.Wcf<IFading>().ConfigureProfile(
                new[] { new EmulationProfile { CellId = OutputCellId.Cell1, Model = EmulationModel.EPA5, Correlation = Correlation.Low } }, 5, 1));
        }

        // A board that answers a queued error makes the message fail with that error's number.
        [Fact]
        public void BoardErrorsFailTheMessage()
        {
            var session = new SynchronizedInstrument("j23.parse", 4880, "hislipAWG");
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
