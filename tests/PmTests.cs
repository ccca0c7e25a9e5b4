/*
 * Tests the power meter service over WCF and SCPI. Channels are mapped, switched on, configured
 * with expected input power, frequency and length, read back and measured. Bad frequencies and
 * powers, and unmapped or unknown channels, are then refused. Each measurement returns the
 * expected input power that was set, so every expected reading equals its EIP. Each test resets
 * the meter in a finally.
 */
using System.Linq;
using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Xunit;

namespace Instruments.Tests
{
    [Collection("debug")]
    public class PmTests
    {
        private readonly DebugService service;

        public PmTests(DebugService service) { this.service = service; }

        [Fact]
        public void PowerIsMappedConfiguredAndMeasuredOverWcfAndScpi()
        {
            var pm = service.Wcf<IPM>();
            try
            {
                Assert.Contains(RxChannelId.Channel104, pm.GetAvailableChannels());
                // Here the channels are mapped and switched on before Configure sets their levels.
                pm.SetMapping(RxChannelId.Channel1, ConnectorId.Connector1);
                pm.SetMapping(RxChannelId.Channel102, ConnectorId.Connector12);
                pm.SwitchOn(new[] { RxChannelId.Channel1, RxChannelId.Channel102 });
                pm.Configure(new[]
                {
                    new MeasureProperties { Channel = RxChannelId.Channel1, EIP = -10, RfFrequency = 1e9, FrequencyOffset = 1e6, Length = 100 },
                    new MeasureProperties { Channel = RxChannelId.Channel102, EIP = 0, RfFrequency = 2e9, FrequencyOffset = 0, Length = 50 },
                });

                Assert.Equal(ConnectorId.Connector12, pm.GetMapping(RxChannelId.Channel102));
                var configuration = pm.GetMeasureConfiguration(RxChannelId.Channel1);
                Assert.Equal((-10.0, 1e9, 1e6, 100), (configuration.EIP, configuration.RfFrequency, configuration.FrequencyOffset, configuration.Length));
                Assert.True(pm.GetState(RxChannelId.Channel102) && !pm.GetState(RxChannelId.Channel2));
                // The simulated input arrives at the expected level, with no path correction.
                Assert.Equal(new[] { -10.0, 0.0 }, new[] { pm.Measure(RxChannelId.Channel1), pm.Measure(RxChannelId.Channel102) });
                // Configures channel 102 and measures it in one call, returning its new EIP of
                // -25.
                Assert.Equal(-25.0, pm.ConfigureAndMeasure(new MeasureProperties { Channel = RxChannelId.Channel102, EIP = -25, RfFrequency = 2e9, Length = 50 }));

                // MEAS:CHAN? lists all eight channels, and the setters reply nothing. The six
                // queries echo the values set, with STAT as 1, measuring CHAN4 gives its EIP of
                // -15, and the error queue is empty.
                Assert.Equal(new[] { "Channel1,Channel2,Channel3,Channel4,Channel101,Channel102,Channel103,Channel104", "4", "2100000000", "3000000", "-15", "20", "1", "-15", "0,\"No error\"" },
                    service.Scpi("MEAS:CHAN?", "MEAS:POW:CHAN4:MAP 4;:MEAS:POW:CHAN4:STAT ON;:MEAS:POW:CHAN4:RFFR 2.1e9;:MEAS:POW:CHAN4:FREQ 3e6;:MEAS:POW:CHAN4:EIP -15;:MEAS:POW:CHAN4:LENG 20",
                        "MEAS:POW:CHAN4:MAP?;:MEAS:POW:CHAN4:RFFR?;:MEAS:POW:CHAN4:FREQ?;:MEAS:POW:CHAN4:EIP?;:MEAS:POW:CHAN4:LENG?;:MEAS:POW:CHAN4:STAT?", "MEAS:POW:CHAN4?", "SYST:ERR?"));
                // SYST:PM:RES clears the mappings, so CHAN4 then reads connector 0.
                Assert.Equal("0", service.Scpi("SYST:PM:RES", "MEAS:POW:CHAN4:MAP?").Single());
            }
            finally
            {
                // Runs even when an assertion fails, so later tests find the meter reset.
                pm.Reset();
            }
        }

        [Fact]
        public void OutOfRangeMeasuresUnmappedAndUnknownChannelsAreRefused()
        {
            var pm = service.Wcf<IPM>();
            try
            {
                pm.SetMapping(RxChannelId.Channel3, ConnectorId.Connector2);
                pm.SwitchOn(new[] { RxChannelId.Channel3 });
                // Connector2 takes 380 MHz to 6 GHz and up to 34 dBm.
                Assert.Contains("out of valid range", Assert.ThrowsAny<FaultException>(() =>
                    pm.Configure(new[] { new MeasureProperties { Channel = RxChannelId.Channel3, EIP = -10, RfFrequency = 8e9, Length = 10 } })).Message);
                // 50 dBm is above the 34 dBm the connector takes.
                Assert.Contains("Target power could not be achieved on connectors Connector2", Assert.ThrowsAny<FaultException>(() =>
                    pm.Configure(new[] { new MeasureProperties { Channel = RxChannelId.Channel3, EIP = 50, RfFrequency = 1e9, Length = 10 } })).Message);
                // Channel2 was never mapped, so switching it on faults.
                Assert.Contains("Channel 2 is not connected", Assert.ThrowsAny<FaultException>(() => pm.SwitchOn(new[] { RxChannelId.Channel2 })).Message);
                // Channel0 is refused as an invalid value.
                Assert.Contains("does not match with a valid value", Assert.ThrowsAny<FaultException>(() => pm.Measure(RxChannelId.Channel0)).Message);
                // SCPI channel 5 gives an error numbered -310, whereas channel 4 was accepted
                // above.
                Assert.StartsWith("-310,", service.Scpi("MEAS:POW:CHAN5:STAT ON", "SYST:ERR?").Single());
            }
            finally
            {
                pm.Reset();
            }
        }
    }
}
