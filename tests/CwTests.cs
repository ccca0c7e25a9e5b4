/*
 * Tests the CW tone service end to end on the shared debug service. One duplex client, built with
 * a PowerEvents sink, collects power-change callbacks while a second client maps, configures and
 * switches tones. The settings are then read back, and the same steps are repeated over SCPI. Each
 * test calls Reset in a finally, so state left by a failing assertion does not carry into the next
 * test of the "debug" collection. Callbacks are counted only while subscribed. After
 * unsubscribing, a one-second wait checks that no callback arrives.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Xunit;

namespace Instruments.Tests
{
    /// <summary>Records the power-change callbacks a duplex client receives.</summary>
    public class PowerEvents : IPlatformServiceEvents
    {
        /// <summary>
        /// A thread-safe queue, since callbacks can arrive on threads other than the test's while
        /// the test drains it with timeouts.
        /// </summary>
        public readonly BlockingCollection<string> Received = new BlockingCollection<string>();
        public void CwOnPowerChange(ChannelId channel) => Received.Add("CW " + channel);
        public void GngOnPowerChange(int channel) => Received.Add("GNG " + channel);
        /// <summary>
        /// The interface requires every callback kind; only CW, GNG and AWG power changes are
        /// recorded, and the rest are accepted and dropped.
        /// </summary>
        public void OnTriggerGenerated(TrigConnector connector) { }
        public void TSOnPowerChange(OutputCellId cellId) { }
        public void AwgOnPowerChange(ChannelId channel) => Received.Add("AWG " + channel);
        public void OnCaptureReady(CaptureData data) { }
        public void OnConnectorStateChange(ConnectorId connector, Direction direction) { }

        /// <summary>The callbacks received within a few seconds, until <paramref name="count"/> have come.</summary>
        public string[] Take(int count) =>
            Enumerable.Range(0, count).Select(_ => Received.TryTake(out var e, 5000) ? e : null).Where(e => e != null).OrderBy(e => e).ToArray();
    }

    /// <summary>
    /// xUnit runs the tests of one collection one after another and injects the collection's shared
    /// DebugService through the constructor, so all these classes act on one service's state.
    /// </summary>
    [Collection("debug")]
    public class CwTests
    {
        private readonly DebugService service;

        public CwTests(DebugService service) { this.service = service; }

        [Fact]
        public void TonesAreMappedConfiguredSwitchedAndReportedOverWcfAndScpi()
        {
            var events = new PowerEvents();
            // The client built with the events sink receives callbacks, and the plain client
            // issues the commands.
            var subscriber = service.Wcf<ICw>(events);
            var cw = service.Wcf<ICw>();
            try
            {
                subscriber.SubscribesToPowerAdjustedChange();
                Assert.Contains(ChannelId.Channel108, cw.GetAvailableChannels());
                cw.SetMapping(ChannelId.Channel1, ConnectorId.Connector5);
                cw.SetMapping(ChannelId.Channel101, ConnectorId.Connector10);
                cw.ConfigureTones(new[]
                {
                    new Tone { Channel = ChannelId.Channel1, RfFrequency = 1e9, FrequencyOffset = 2e6, PowerDbm = -20 },
                    new Tone { Channel = ChannelId.Channel101, RfFrequency = 2e9, FrequencyOffset = -1e6, PowerDbm = -30 },
                });
                cw.SwitchOn(new[] { ChannelId.Channel1, ChannelId.Channel101 });

                // Take sorts the strings, so the two callbacks may arrive in either order; a
                // missing one shows up as a shorter array.
                Assert.Equal(new[] { "CW Channel1", "CW Channel101" }, events.Take(2));
                // Unsubscribed, the client hears nothing of the changes below.
                subscriber.UnsubscribesToPowerAdjustedChange();
                Assert.Equal(ConnectorId.Connector10, cw.GetMapping(ChannelId.Channel101));
                var tone = cw.GetToneConfiguration(ChannelId.Channel101);
                Assert.Equal((2e9, -1e6, -30.0), (tone.RfFrequency, tone.FrequencyOffset, tone.PowerDbm));
                Assert.True(cw.GetState(ChannelId.Channel1) && cw.GetState(ChannelId.Channel101) && !cw.GetState(ChannelId.Channel2));
                var frequencies = cw.GetFrequencyRange(ChannelId.Channel1);
                var powers = cw.GetPowerRange(ChannelId.Channel101);
                // For these channels, offsets span -100 MHz to 100 MHz and power spans -110 dBm to
                // 5 dBm.
                Assert.Equal((-100e6, 100e6, -110.0, 5.0), (frequencies.MinFrequency, frequencies.MaxFrequency, powers.MinPower, powers.MaxPower));

                // Only queries produce replies. The first argument's five setters return nothing,
                // and the second argument's seven queries give seven answers: 1.5e9 reads back as
                // 1500000000, STAT reads back as 1, and the maxima are 100 MHz and 5 dBm.
                // SYST:ERR? gives the eighth answer, an empty error queue.
                Assert.Equal(new[] { "3", "1500000000", "1000000", "-40", "1", "100000000", "5", "0,\"No error\"" },
                    service.Scpi("OUTP:CW3:MAP 3;:SOUR:CW3:RFFR 1.5e9;:SOUR:CW3:FREQ 1e6;:SOUR:CW3:POW -40;:OUTP:CW3:STAT ON",
                        "OUTP:CW3:MAP?;:SOUR:CW3:RFFR?;:SOUR:CW3:FREQ?;:SOUR:CW3:POW?;:OUTP:CW3:STAT?;:SOUR:CW3:FREQ:MAX?;:SOUR:CW3:POW:MAX?", "SYST:ERR?"));
                // SYST:CW:RES clears the mappings, so CW3 then reads back connector 0.
                Assert.Equal("0", service.Scpi("SYST:CW:RES", "OUTP:CW3:MAP?").Single());
                // CW3 was switched on over SCPI after unsubscribing, and a second's wait with
                // nothing queued shows no callback came.
                Assert.False(events.Received.TryTake(out _, 1000));
            }
            finally
            {
                // Runs even when an assertion fails, so later tests in the collection start from a
                // reset service.
                cw.Reset();
            }
            // Checked after the finally: Reset leaves Channel1 without a connector.
            Assert.Equal(ConnectorId.Unknown, cw.GetMapping(ChannelId.Channel1));
        }

        [Fact]
        public void OutOfRangeTonesUnmappedAndUnknownChannelsAreRefused()
        {
            var cw = service.Wcf<ICw>();
            try
            {
                // A working channel is set up first, so each refusal below comes from the bad
                // value alone.
                cw.SetMapping(ChannelId.Channel4, ConnectorId.Connector5);
                cw.ConfigureTones(new[] { new Tone { Channel = ChannelId.Channel4, RfFrequency = 1e9, FrequencyOffset = 0, PowerDbm = -20 } });
                cw.SwitchOn(new[] { ChannelId.Channel4 });

                // Connector5 goes up to 6 GHz and 5 dBm.
                var frequency = Assert.Throws<FaultException<Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Faults.PlatformSvcFault>>(() =>
                    cw.ConfigureTones(new[] { new Tone { Channel = ChannelId.Channel4, RfFrequency = 7e9, FrequencyOffset = 0, PowerDbm = -20 } }));
                // 7e9 Hz is past Connector5's 6 GHz limit.
                Assert.Contains("out of valid range", frequency.Message);
                var power = Assert.Throws<FaultException<Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Faults.PlatformSvcFault>>(() =>
                    cw.ConfigureTones(new[] { new Tone { Channel = ChannelId.Channel4, RfFrequency = 1e9, FrequencyOffset = 0, PowerDbm = 20 } }));
                // 20 dBm is above the 5 dBm the connector reaches.
                Assert.Contains("Target power could not be achieved on connectors Connector5", power.Message);

                // Channel5 was never mapped, so switching it on faults.
                Assert.Contains("Channel 5 is not connected", Assert.ThrowsAny<FaultException>(() => cw.SwitchOn(new[] { ChannelId.Channel5 })).Message);
                // ChannelId.None is refused as an invalid value, not as an unmapped channel.
                Assert.Contains("does not match with a valid value", Assert.ThrowsAny<FaultException>(() => cw.GetState(ChannelId.None)).Message);

                // Setters return nothing, so errors holds just the three SYST:ERR? replies, in
                // this order: the 9 GHz frequency on CW6, switching on the unmapped CW7, and the
                // command for CW9.
                var errors = service.Scpi("OUTP:CW6:MAP 4;:SOUR:CW6:RFFR 1e9;:OUTP:CW6:STAT ON", "SOUR:CW6:RFFR 9e9", "SYST:ERR?", "OUTP:CW7:STAT ON", "SYST:ERR?", "OUTP:CW9:STAT ON", "SYST:ERR?");
                Assert.Contains("out of valid range", errors[0]);
                Assert.Contains("Channel 7 is not connected", errors[1]);
                // CW9 yields an error numbered -310, whereas CW3, CW6 and CW7 were taken as
                // channels.
                Assert.StartsWith("-310,", errors[2]);
            }
            finally
            {
                cw.Reset();
            }
        }
    }
}
