/*
 * Drives the AWG and BBIQ parts of the program running in debug mode, through WCF clients and SCPI
 * lines sent by the shared DebugService fixture. Every test talks to the same running program, so
 * each one works on its own channels (3, 102, 2, 104, 1, 5, 6, 7) and BBIQ units to keep one
 * test's mappings, loaded files and triggers out of another's assertions. Waveform loads are
 * checked by reading the copies the program writes under the fixture folder's Shared directory.
 */
using System.IO;
using System.Linq;
using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Xunit;

namespace Instruments.Tests
{
    /// <summary>AWG and BBIQ in debug mode.</summary>
    [Collection("debug")]
    public class AwgBbiqTests
    {
        /// <summary>
        /// One program shared by every test of the "debug" collection; it is started once and
        /// disposed after the collection.
        /// </summary>
        private readonly DebugService service;

        public AwgBbiqTests(DebugService service) { this.service = service; }

        /// <summary>
        /// Only channel, mode, frequency and play mode vary; power -30 dBm, backoff 12 and 245.76
        /// MHz sampling are fixed, and the read-back check below expects exactly those values.
        /// </summary>
        private static AwgSignal Signal(ChannelId channel, AwgMode mode, double frequency, PlayMode play) => new AwgSignal
        {
            Channel = channel, Mode = mode, RfFrequency = frequency, PowerDbm = -30, Backoff = 12,
            Fs = SamplingFrequency.Fs_245_76M, PlayMode = play,
        };

        [Fact]
        public void AwgMapsLoadsConfiguresTriggersSwitchesAndUnloadsOverWcf()
        {
            var awg = service.Wcf<IAwg>();
            Assert.Contains(ChannelId.Channel108, awg.GetAvailableChannels());
            var channels = new[] { ChannelId.Channel3, ChannelId.Channel102 };
            // Channel102 is a second-unit channel, and connector 12 is one it may reach; the
            // refused Channel101 to Connector1 mapping at the end shows the opposite case.
            awg.SetMapping(ChannelId.Channel3, ConnectorId.Connector4);
            awg.SetMapping(ChannelId.Channel102, ConnectorId.Connector12);
            Assert.Equal(ConnectorId.Connector12, awg.GetMapping(ChannelId.Channel102));

            // Each waveform is copied under the shared folder, named by the channel on its unit.
            awg.LoadSignal(new SignalToLoad { Channel = ChannelId.Channel3, Signal = new MemoryStream(new byte[] { 1, 2, 3 }) });
            awg.LoadSignal(new SignalToLoad { Channel = ChannelId.Channel102, Signal = new MemoryStream(new byte[] { 9, 8 }) });
            // The file name keeps only the channel's number on its unit: Channel3 gives
            // AwgSignal_3.wfm, Channel102 gives AwgSignal_2.wfm.
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(service.Folder, "Shared", "AwgSignal_3.wfm")));
            Assert.Equal(new byte[] { 9, 8 }, File.ReadAllBytes(Path.Combine(service.Folder, "Shared", "AwgSignal_2.wfm")));

            awg.ConfigureAwgSignals(new[] { Signal(ChannelId.Channel3, AwgMode.AwgStandard, 1.9e9, PlayMode.Continuous),
                Signal(ChannelId.Channel102, AwgMode.AwgStandard, 2.1e9, PlayMode.Continuous) });
            var config = awg.GetAwgSignalConfiguration(ChannelId.Channel102);
            Assert.Equal((2.1e9, -30.0, 12.0, SamplingFrequency.Fs_245_76M, PlayMode.Continuous), (config.RfFrequency, config.PowerDbm, config.Backoff, config.Fs, config.PlayMode));
            // The power range comes from the channel, not the configured level: its maximum reads
            // -10 even though the signal was set to -30 with 12 dB backoff.
            Assert.Equal(-10, awg.GetPowerRange(ChannelId.Channel3).MaxPower);

            // A trigger carrying only a channel is an output trigger, which SCPI then reports as
            // source OUTP.
            awg.SetAwgTriggers(channels.Select(c => new OutputTrigger { Channel = c }));
            // A trigger of a second-unit channel is set and read on that channel.
            Assert.Equal(ChannelId.Channel102, Assert.IsType<OutputTrigger>(awg.GetAwgTriggers(ChannelId.Channel102)).Channel);
            Assert.Equal("OUTP", service.Query("TRIG:AWG102:SOUR?"));
            awg.SetTechnologyPacketSamplePeriod(ChannelId.Channel3, 4, 7);
            // The period reply joins its two numbers with a comma and a space.
            Assert.Equal("4, 7", service.Query("TRIG:AWG3:TPER?"));

            var events = new PowerEvents();
            // A second, duplex client carries the callbacks, so the notifications land in events
            // while awg keeps making plain calls.
            var subscriber = service.Wcf<IAwg>(events);
            subscriber.SubscribesToPowerAdjustedChange();
            awg.SwitchOn(channels);
            Assert.True(awg.GetState(ChannelId.Channel102));
            // Switching on sends one notification per channel, and Channel102's arrives before
            // Channel3's even though the list names Channel3 first.
            Assert.Equal(new[] { "AWG Channel102", "AWG Channel3" }, events.Take(2));
            // Unsubscribed, the client hears nothing of a later power change.
            subscriber.UnsubscribesToPowerAdjustedChange();
            service.Scpi("SOUR:AWG3:POW -35");
            // Waits up to one second for any notification; none may come after the unsubscribe.
            Assert.False(events.Received.TryTake(out _, 1000));
            awg.SwitchOff(channels);
            Assert.False(awg.GetState(ChannelId.Channel3));
            awg.UnloadSignal(ChannelId.Channel3);

            // A second-unit channel can't reach a first-unit connector.
            Assert.Contains("cannot be mapped", Assert.ThrowsAny<FaultException>(() => awg.SetMapping(ChannelId.Channel101, ConnectorId.Connector1)).Message);
            // Reset clears the configurations, so the frequency reads back as NaN.
            awg.Reset();
            Assert.True(double.IsNaN(awg.GetAwgSignalConfiguration(ChannelId.Channel3).RfFrequency));
        }

        /// <summary>
        /// The SCPI part reads AWG1's source as OUTP before it is ever set, then as TIM; the timer
        /// value 12884901904 is 3 × 2^32 (12884901888) plus 16, that is packet 3 and sample 16.
        /// </summary>
        [Fact]
        public void AwgTimerTriggersReadBackAndASourceNeverSetIsOutput()
        {
            var awg = service.Wcf<IAwg>();
            // The two timer forms: packet and sample on Channel2, a raw system counter on
            // Channel104 (a second-unit channel).
            awg.SetAwgTriggers(new AwgTrigger[]
            {
                new TimerTrigger { Channel = ChannelId.Channel2, TimeCounter = new TimeCounter { Packet = 5, Sample = 300 } },
                new TimerTrigger { Channel = ChannelId.Channel104, TimeCounter = new TimeCounter { SystemCounter = 123456789 } },
            });
            var timer = Assert.IsType<TimerTrigger>(awg.GetAwgTriggers(ChannelId.Channel2)).TimeCounter;
            Assert.Equal((5u, 300u), (timer.Packet.Value, timer.Sample.Value));
            Assert.Equal(123456789ul, Assert.IsType<TimerTrigger>(awg.GetAwgTriggers(ChannelId.Channel104)).TimeCounter.SystemCounter);
            // Packet 3 above bit 31, sample 16 below.
            Assert.Equal(new[] { "OUTP", "TIM", "12884901904", "0,\"No error\"" }, service.Scpi("TRIG:AWG1:SOUR?", "TRIG:AWG1:SOUR TIM", "TRIG:AWG1:SOUR?",
                "TRIG:AWG1:TIM 12884901904,PACKSAMP", "TRIG:AWG1:TIM?", "SYST:ERR?"));
        }

        [Fact]
        public void AwgScpiSetsAndReadsAChannel()
        {
            var file = Path.Combine(service.Folder, "wave5.bin");
            File.WriteAllBytes(file, new byte[] { 5, 5, 6 });
            // Commands joined by ';' share the SOUR:AWG5 prefix; only the ten queries give
            // replies, and FREQ 1e6 reads back as the integer 1000000.
            Assert.Equal(new[] { "5", file, "2000000000", "-40", "1000000", "CIQPlayOnly", "1", "0", "3, 9", "0,\"No error\"" }, service.Scpi(
                "OUTP:AWG5:MAP 5", "OUTP:AWG5:MAP?", "SOUR:AWG5:LOAD " + file, "SOUR:AWG5:LOAD?",
                "SOUR:AWG5:RFFR 2e9;POW -40;FREQ 1e6;PLAY CIQPlayOnly", "SOUR:AWG5:RFFR?", "SOUR:AWG5:POW?", "SOUR:AWG5:FREQ?", "SOUR:AWG5:PLAY?",
                "OUTP:AWG5:STAT ON", "OUTP:AWG5:STAT?", "OUTP:AWG5:STAT OFF", "OUTP:AWG5:STAT?",
                "TRIG:AWG5:TPER 3,9", "TRIG:AWG5:TPER?", "SOUR:AWG5:UNL", "SYST:AWG:RES", "SYST:ERR?"));
            // The copy under Shared is still there after the unload and the AWG reset.
            Assert.Equal(new byte[] { 5, 5, 6 }, File.ReadAllBytes(Path.Combine(service.Folder, "Shared", "AwgSignal_5.wfm")));
        }

        [Fact]
        public void AwgArbModeForcesContinuousPlayAndModeOffKeepsTheSettings()
        {
            var awg = service.Wcf<IAwg>();
            // ArbWFM mode overrides the requested CIQPlayOnly and reads back Continuous.
            awg.ConfigureAwgSignals(new[] { Signal(ChannelId.Channel6, AwgMode.ArbWFM, 1.8e9, PlayMode.CIQPlayOnly) });
            var config = awg.GetAwgSignalConfiguration(ChannelId.Channel6);
            Assert.Equal((AwgMode.ArbWFM, PlayMode.Continuous), (config.Mode, config.PlayMode));

            // Mode OFF turns the channel off but keeps the earlier settings: the frequency stays
            // 1.8e9, not 2.5e9.
            awg.ConfigureAwgSignals(new[] { Signal(ChannelId.Channel6, AwgMode.OFF, 2.5e9, PlayMode.CIQPlayOnly) });
            config = awg.GetAwgSignalConfiguration(ChannelId.Channel6);
            Assert.Equal((AwgMode.OFF, 1.8e9, PlayMode.Continuous), (config.Mode, config.RfFrequency, config.PlayMode));
            Assert.Equal("OFF", service.Query("OUTP:AWG6:MOD?"));
        }

        [Fact]
        public void AwgScpiLoadOfAMissingFileKeepsTheLoadedOne()
        {
            var file = Path.Combine(service.Folder, "wave7.bin");
            File.WriteAllBytes(file, new byte[] { 7 });
            var missing = Path.Combine(service.Folder, "missing.bin");
            // Only the two queries reply, and the error comes first; after the failed load, LOAD?
            // still names the earlier file.
            Assert.Equal(new[] { $"-108,\"Parameter not allowed;File {missing} containing the samples could not be found.\"", file },
                service.Scpi("SOUR:AWG7:LOAD " + file, "SOUR:AWG7:LOAD " + missing, "SYST:ERR?", "SOUR:AWG7:LOAD?"));
            Assert.Equal(new byte[] { 7 }, File.ReadAllBytes(Path.Combine(service.Folder, "Shared", "AwgSignal_7.wfm")));
        }

        [Fact]
        public void BbiqScpiSetsAndReadsEachUnit()
        {
            // SYST<n> picks the BBIQ unit; unit 5 is not in the system and queues error -310, and
            // the BBIQ reset afterwards leaves no error.
            Assert.Equal(new[] { "1", "4", "12", "00:11:22:33:44:55", "2", "AA:BB:CC:DD:EE:FF",
                    "-310,\"System error;Unit ID 5 is not available in the system\"", "0,\"No error\"" },
                service.Scpi("SYST1:BBIQ?", "SYST1:ANT 4;TADV 12;MADD:LOC 00:11:22:33:44:55", "SYST1:ANT?", "SYST1:TADV?", "SYST1:MADD:LOC?",
                    "SYST2:ANT 2;MADD:REM AA:BB:CC:DD:EE:FF", "SYST2:ANT?", "SYST2:MADD:REM?", "SYST5:ANT 3", "SYST:ERR?", "SYST1:BBIQ:RES", "SYST:ERR?"));
        }
    }
}
