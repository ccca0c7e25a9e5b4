using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Xunit;

namespace Instruments.Tests
{
    [Collection("debug")]
    public class AlignmentTests
    {
        private readonly DebugService service;

        public AlignmentTests(DebugService service) { this.service = service; }

        [Fact]
        public void AlignmentsGiveTargetsLoopbackGainsAndLo()
        {
            // mmWave3 (201 + 2): detector target -10 dBm, 10 dB of gain each way; the simulated power
            // meter reads the level it is set to expect.
            var replies = service.Scpi("CAL:ALIG:MMW3:TX:POW? 38e9, -10", "CAL:ALIG:MMW3:TX:LEV? 38e9",
                "CAL:ALIG:MMW3:LOOP:STAT?", "CAL:ALIG:MMW3:LOOP:STAT ON", "CAL:ALIG:MMW3:LOOP:STAT?",
                "CAL:ALIG:MMW3:LOOP:GAIN? 38e9", "CAL:ALIG:MMW3:LOOP:POW? 38e9, -20",
                "CAL:ALIG:IF1:LOOP:STAT ON", "SYST:ERR?");
            Assert.Equal(new[] { "-30", "-10", "0", "1", "20", "-20", "-108,\"Parameter not allowed;Connector 301 is not in the system configuration.\"" }, replies);

            var alignments = service.Wcf<IInternalAlignments>();
            Assert.Equal(-30, alignments.GetDownlinkTargetInputPower(203, 38e9, -10, Direction.Tx));
            Assert.Equal(-25, alignments.GetInternalDownlinkGain(203, 38e9));
            // The simulated power meter reads back the level the uplink alignment expects: 0 dB off.
            Assert.Equal(0, alignments.GetInternalUplinkGain(203, 38e9), 6);
            alignments.SetLoopbackInternalPath(203, false);
            Assert.ThrowsAny<FaultException>(() => alignments.GetInternalLoopbackPathGain(203, 38e9));
            // An unpowered head reads no LO.
            Assert.Equal("-Infinity", alignments.MeasureLo(203, Direction.UplinkEdge));
            var control = service.Wcf<IControl>();
            control.HeadsPowerOn();
            Assert.Equal("0", alignments.MeasureLo(203, Direction.UplinkEdge));
            control.HeadsPowerOff();
            Assert.ThrowsAny<FaultException>(() => alignments.MeasureLoopbackReceiverPower(203, 0, -20));
        }
    }
}
