/*
 * Tests the noise generator service over WCF and SCPI. It covers mapping, source configuration,
 * switching and power-change callbacks; bandwidth, PSD and frequency ranges; covariance matrices
 * and pattern sources; and refusal of bad matrix shapes, out-of-range settings and unmapped
 * channels. PSD is the total power spread over the bandwidth, so the PSD window and reading move
 * with it. For example, -120 dBm/Hz over 20 MHz is -120 + 73.01 = -46.99 dBm, and the -10 dBm
 * ceiling gives a PSD maximum of -10 - 73.01 = -83.01 dBm/Hz. PowerEvents from the CW tests
 * records the callbacks, and each test resets the generator in a finally.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Xunit;

namespace Instruments.Tests
{
    [Collection("debug")]
    public class GngTests
    {
        private readonly DebugService service;

        public GngTests(DebugService service) { this.service = service; }

        [Fact]
        public void NoiseIsMappedConfiguredSwitchedAndReportedOverWcfAndScpi()
        {
            var events = new PowerEvents();
            var subscriber = service.Wcf<IGng>(events);
            var gng = service.Wcf<IGng>();
            try
            {
                // Subscribing precedes SwitchOn, so both channels' power changes are heard.
                subscriber.SubscribesToPowerAdjustedChange();
                Assert.Contains(ChannelId.Channel102, gng.GetAvailableChannels());
                gng.SetMapping(ChannelId.Channel2, ConnectorId.Connector3);
                gng.SetMapping(ChannelId.Channel102, ConnectorId.Connector11);
                gng.Source_SetConfiguration(new[]
                {
                    new GngSource { Channel = ChannelId.Channel2, RfFrequency = 1.8e9, FrequencyOffset = 5e6, PowerDbm = -50, Bandwidth = AWGNBandwidth.Bw100Mhz },
                    new GngSource { Channel = ChannelId.Channel102, RfFrequency = 3.5e9, FrequencyOffset = 0, PowerDbm = -60, Bandwidth = AWGNBandwidth.Bw200Mhz },
                });
                gng.SwitchOn(new[] { ChannelId.Channel2, ChannelId.Channel102 });

                // GNG callbacks carry an int channel and Take sorts the strings, so "GNG 102"
                // comes before "GNG 2", because '1' sorts before '2'.
                Assert.Equal(new[] { "GNG 102", "GNG 2" }, events.Take(2));
                // Unsubscribed, the client hears nothing of the changes below.
                subscriber.UnsubscribesToPowerAdjustedChange();
                Assert.Equal(ConnectorId.Connector11, gng.GetMapping(ChannelId.Channel102));
                var source = gng.Source_GetConfiguration(ChannelId.Channel102);
                Assert.Equal((3.5e9, -60.0, AWGNBandwidth.Bw200Mhz), (source.RfFrequency, source.PowerDbm, source.Bandwidth));
                Assert.True(gng.GetState(ChannelId.Channel102) && !gng.GetState(ChannelId.Channel3));
                var bandwidth = gng.GetBandwidthRange(ChannelId.Channel2);
                // The bandwidth range is in MHz: 1.08 to 400, with 100 current for Bw100Mhz.
                Assert.Equal((1.08, 400.0, 100.0), (bandwidth.MinBandwidth, bandwidth.MaxBandwidth, bandwidth.CurrentBandwidth));
                // -50 dBm over 100 MHz is -130 dBm/Hz; the -110..-10 dBm window gives -190..-90 dBm/Hz.
                var psd = gng.GetPsdRange(ChannelId.Channel2);
                Assert.Equal((-190.0, -90.0, -130.0), (psd.MinPsdDbm, psd.MaxPsdDbm, psd.ActualPsdDbm));
                var frequencies = gng.GetFrequencyRange(ChannelId.Channel102);
                // Offsets span ±100 MHz, as for CW tones.
                Assert.Equal((-100e6, 100e6), (frequencies.MinFrequency, frequencies.MaxFrequency));
                gng.SetCovarianceMatrix(ChannelId.Channel2, new[] { new[] { new Complex(1, 0), new Complex(0.5, 0.1) }, new[] { new Complex(0.5, -0.1), new Complex(1, 0) } });
                // Entry [1][0] reads back exactly as it was set.
                Assert.Equal(new Complex(0.5, -0.1), gng.GetCovarianceMatrix(ChannelId.Channel2)[1][0]);
                // A pattern source with timer counters replaces channel 2's settings; the next
                // line shows its -40 dBm took effect.
                gng.Source_SetConfiguration(new[] { new PatternNoise { Channel = ChannelId.Channel2, RfFrequency = 1.8e9, PowerDbm = -40, Bandwidth = AWGNBandwidth.Bw100Mhz, Pattern = new byte[] { 1 }, Timer = new TimeCounter { Packet = 3, Sample = 4 } } });
                Assert.Equal(-40.0, gng.Source_GetConfiguration(ChannelId.Channel2).PowerDbm);

                // -120 dBm/Hz over 20 MHz: the PSD window moves with the bandwidth.
                Assert.Equal(new[] { "4", "2500000000", "-2000000", "20", "-120", "1", "-83.010299956639813", "3,4", "(1,0.5,0.5,1),(0,0.2,-0.2,0)", "0,\"No error\"" },
                    service.Scpi("OUTP:GNG4:MAP 4;:SOUR:GNG4:RFFR 2.5e9;:SOUR:GNG4:FREQ -2e6;:SOUR:GNG4:BWID 20;:SOUR:GNG4:PSD -120;:OUTP:GNG4:STAT 1",
                        "OUTP:GNG4:MAP?;:SOUR:GNG4:RFFR?;:SOUR:GNG4:FREQ?;:SOUR:GNG4:BWID?;:SOUR:GNG4:PSD?;:OUTP:GNG4:STAT?;:SOUR:GNG4:PSD:MAX?",
                        "SOUR:GNG4:PNO:TIME:TECH 3,4;TECH?",
                        "SOUR:COVM (1,0.5,0.5,1),(0,0.2,-0.2,0)", "SOUR:COVM?", "SYST:ERR?"));
                // Twice the bandwidth at the same power: 3 dB less per hertz.
                Assert.Equal(-123.01, Math.Round(double.Parse(service.Scpi("SOUR:GNG4:BWID 40;:SOUR:GNG4:PSD?").Single(), CultureInfo.InvariantCulture), 2));
                // SYST:GNG:RES clears the mappings, so GNG4 then reads connector 0.
                Assert.Equal("0", service.Scpi("SYST:GNG:RES", "OUTP:GNG4:MAP?").Single());
                // The SCPI changes made to GNG4 after unsubscribing produce no callback within a
                // second.
                Assert.False(events.Received.TryTake(out _, 1000));
            }
            finally
            {
                // Runs even when an assertion fails, so the next test finds the generator reset.
                gng.Reset();
            }
        }

        [Fact]
        public void BadCovarianceShapesOutOfRangeNoiseAndUnmappedChannelsAreRefused()
        {
            var gng = service.Wcf<IGng>();
            try
            {
                // A 1×3 matrix is refused, and the message names the [2, 2] shape expected.
                Assert.Contains("Covariance matrix should be [2, 2] and its is [1, 3]", Assert.ThrowsAny<FaultException>(() =>
                    gng.SetCovarianceMatrix(ChannelId.Channel5, new[] { new[] { Complex.One, Complex.Zero, Complex.One } })).Message);
                // Two groups of two values are refused over SCPI with an error numbered -310,
                // whereas four values per group were accepted above.
                Assert.StartsWith("-310,", service.Scpi("SOUR:COVM (1,0.5),(0,0.2)", "SYST:ERR?").Single());

                // Channel5 is made valid first, so each refusal below comes from its one bad
                // field.
                gng.SetMapping(ChannelId.Channel5, ConnectorId.Connector3);
                gng.Source_SetConfiguration(new[] { new GngSource { Channel = ChannelId.Channel5, RfFrequency = 1e9, PowerDbm = -50, Bandwidth = AWGNBandwidth.Bw9_00Mhz } });
                gng.SwitchOn(new[] { ChannelId.Channel5 });
                // 7 GHz is past the connector's range.
                Assert.Contains("out of valid range", Assert.ThrowsAny<FaultException>(() => gng.Source_SetConfiguration(new[]
                    { new GngSource { Channel = ChannelId.Channel5, RfFrequency = 7e9, PowerDbm = -50, Bandwidth = AWGNBandwidth.Bw9_00Mhz } })).Message);
                // The bandwidth is in MHz, its half is added in Hz: 5.99 GHz + 200 MHz is past the 6 GHz connector.
                Assert.Contains("BW/2 200000000)", Assert.ThrowsAny<FaultException>(() => gng.Source_SetConfiguration(new[]
                    { new GngSource { Channel = ChannelId.Channel5, RfFrequency = 5.99e9, PowerDbm = -50, Bandwidth = AWGNBandwidth.Bw400Mhz } })).Message);
                // Channel6 was never mapped.
                Assert.Contains("Channel 6 is not connected", Assert.ThrowsAny<FaultException>(() => gng.SwitchOn(new[] { ChannelId.Channel6 })).Message);
            }
            finally
            {
                gng.Reset();
            }
        }
    }
}
