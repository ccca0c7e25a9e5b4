/*
 * Holds the settings of one GNG transmit channel: type, a stream exposed as File, noise delay and
 * period, system time and two noise values. Each setter flags ConfigurationNeeded on change.
 * ClearSignal writes its defaults straight to the fields and ends with the flag cleared.
 */
using Keysight.Uxm.Platform.Boards.Interfaces;
using System.IO;
using System.Numerics;
using Keysight.InstrumentServices.Common.Domain;

namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Signals
{
    public class GngTxSignal : Signal
    {
        private double bandwidth;
        private GngType type;
        private MemoryStream file;
        private double cdelay;
        private double speriod;
        private double systemTime;
        private double noiseSample;
        private double noisePacket;

        public GngTxSignal(int channel) : base(channel, Direction.Tx) { }
        public GngType Type { get => type; set { if (type != value) { type = value; ConfigurationNeeded = true; } } }
        /// <summary>
        /// File makes no comparison, so any assignment, whether the same stream or null, flags
        /// configuration.
        /// </summary>
        public MemoryStream File { get => file; set { file = value; ConfigurationNeeded = true; } }
        /// <summary>
        /// The doubles are compared with exact !=, so even the smallest difference counts as a
        /// change.
        /// </summary>
        public double NoiseCDelay { get => cdelay; set { if (cdelay != value) { cdelay = value; ConfigurationNeeded = true; } } }
        public double NoiseSPeriod { get => speriod; set { if (speriod != value) { speriod = value; ConfigurationNeeded = true; } } }
        public double SystemTime { get => systemTime; set { if (systemTime != value) { systemTime = value; ConfigurationNeeded = true; } } }
        public double NoiseTechSample { get => noiseSample; set { if (noiseSample != value) { noiseSample = value; ConfigurationNeeded = true; } } }
        public double NoiseTechPacket { get => noisePacket; set { if (noisePacket != value) { noisePacket = value; ConfigurationNeeded = true; } } }

        public override void ClearSignal()
        {
            base.ClearSignal();
            // Fields are written directly, bypassing the setters. File is not touched and keeps
            // its stream across a reset.
            type = GngType.CONS;
            cdelay = 100;
            speriod = 314572800;
            systemTime = 0;
            noisePacket = 0;
            noiseSample = 0;
            ConfigurationNeeded = false;

        }

        public override string ToString()
        {
            return $"{nameof(GngTxSignal)}({Channel})";
        }

    }
}
