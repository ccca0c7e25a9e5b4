/*
 * Performs internal alignments of a port's paths. The downlink gain is found by steering a CW
 * source's power until the port's detector reads its target level. The uplink gain builds on that
 * by measuring a PM receiver through the internal loopback path. Ports arrive as uint and are cast
 * to connector ids, and most thin methods just forward to the RF manager. The CW and PM channels
 * are chosen from the port's configured path, and the gain routines reset their models and disable
 * their channels in finally blocks. It also calibrates a head's trigger DAC threshold with a TTG
 * trigger and reads a head's LO power.
 */
using Keysight.InstrumentServices.Abstractions;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.Model.CW;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.Model.PM;
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using ConnectorId = Keysight.InstrumentServices.Common.Domain.ConnectorId;
using static Keysight.InstrumentServices.Common.Domain.ConnectorId;
using static Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Direction;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Implementation
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true,
        InstanceContextMode = InstanceContextMode.PerSession,
        ConcurrencyMode = ConcurrencyMode.Reentrant,
        IgnoreExtensionDataObject = true)]
    public class InternalAlignments : IInternalAlignments
    {
        /// <summary>
        /// Passed as the PAPR to every target input power lookup in the gain routines, so downlink
        /// and uplink alignment share the same target.
        /// </summary>
        private const double PAPR_ALIGN = -15;    //PAPR value used for internal alignments

        protected static TraceSource Logger = TraceManager.Create("InternalAlignments");

        private readonly CwModel CW;
        private readonly PmModel PM;
        private readonly IRfManager RF;
        private readonly ITtg TTG;
        private readonly IHeadComponent heads;
        private readonly ISystemConfiguration configuration;

        /// <summary>
        /// Null arguments throw ArgumentNullException; the head component is taken from the RF
        /// manager's components rather than passed in.
        /// </summary>
        public InternalAlignments(CwModel cwInst, PmModel pmInst, ITtg ttgInst, IRfManager rfManager, ISystemConfiguration configuration)
        {
            CW = cwInst ?? throw new ArgumentNullException(nameof(cwInst));
            PM = pmInst ?? throw new ArgumentNullException(nameof(pmInst));
            RF = rfManager ?? throw new ArgumentNullException(nameof(rfManager));
            TTG = ttgInst ?? throw new ArgumentNullException(nameof(ttgInst));
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));

            // Null when the RF manager holds no head component; only the trigger DAC and LO
            // methods use it.
            heads = rfManager.Components.OfType<IHeadComponent>().FirstOrDefault();
        }

        public double GetDownlinkTargetInputPower(uint port, double frequency, double papr, Direction direction)
        {
            // Enum casts convert by underlying numeric value, so each interface Direction member
            // maps to the domain Direction with the same value; the other forwarders rely on the
            // same mapping.
            return RF.GetDownlinkTargetInputPowerDetectorCal((ConnectorId)port, frequency, papr, (Keysight.InstrumentServices.Common.Domain.Direction)direction);
        }

        public double GetDetectorTargetLevel(uint port, double frequency, Direction direction)
        {
            return RF.GetDetectorTargetLevel((ConnectorId)port, frequency, (Keysight.InstrumentServices.Common.Domain.Direction)direction);
        }

        public void SetLoopbackInternalPath(uint port, bool status)
        {
            RF.SetLoopbackInternalPath((ConnectorId)port, status);
        }

        public double MeasureDetectorLevel(uint port, double frequency, Direction direction)
        {
            return RF.MeasureDetectorLevel((ConnectorId)port, frequency, (Keysight.InstrumentServices.Common.Domain.Direction)direction);
        }

        public double GetInternalLoopbackPathGain(uint port, double frequency)
        {
            return RF.GetInternalLoopbackPathGain((ConnectorId)port, frequency);
        }

        /// <summary>
        /// Reads the PM receiver on the port's uplink source unit at the given frequency, with the
        /// expected input power eip as its power setting and a length of 8192. The finally block
        /// disables the receiver and resets PM even when setup or Measure throws, so no receiver
        /// stays enabled between alignments.
        /// </summary>
        public double MeasureLoopbackReceiverPower(uint port, double frequency, double eip)
        {
            if (frequency <= 0)
            {
                throw new ArgumentOutOfRangeException("frequency", $@"Frequency {frequency} Hz is less than or equal to 0 Hz.");
            }

            var receiver = PM.GetChannel(GetTargetRxChannel(port));

            try
            {
                PM.Reset();

                receiver.Connector = (ConnectorId)port;

                using (receiver.BeginTransaction())
                {
                    receiver.Length = 8192;
                    receiver.Power = eip;
                    receiver.FrequencyOffset = 0;
                    receiver.Frequency = frequency;
                    receiver.Enabled = true;
                }

                return receiver.Measure();
            }
            finally
            {
                receiver.Enabled = false;
                PM.Reset();
            }
        }

        public double GetInternalDownlinkGain(uint port, double frequency)
        {
            // Passes uplinkAlign false, so the CW source is disabled and CW reset once the search
            // ends.
            return GetInternalDownlinkGain(port, frequency, false);
        }

        public double GetInternalUplinkGain(uint port, double frequency)
        {
            if (frequency <= 0)
            {
                throw new ArgumentOutOfRangeException("frequency", $@"Frequency {frequency} Hz is less than or equal to 0 Hz.");
            }

            try
            {
                // With uplinkAlign true the CW source stays enabled at its converged power, which
                // equals the downlink target input power minus downlinkGain; the finally below
                // turns it off.
                var downlinkGain = GetInternalDownlinkGain(port, frequency, true);

                // Ports numbered 200 and up look the loopback gain up at the uplink source
                // frequency returned by the RF manager; lower ports use the requested frequency.
                var hostFrequency = (port >= 200) ? RF.GetSourceFrequency((ConnectorId)port, frequency, Keysight.InstrumentServices.Common.Domain.Direction.Uplink) : frequency;
                
                var loopbackGain = GetInternalLoopbackPathGain(port, hostFrequency);
                
                double measuredPower;

                // A NaN loopback gain drops both gains from the arithmetic and takes the
                // uplink-edge target input power as the generator power.
                if (Double.IsNaN(loopbackGain))
                {
                    measuredPower = GetDownlinkTargetInputPower(port, frequency, PAPR_ALIGN, UplinkEdge);
                    loopbackGain = 0;
                    downlinkGain = 0;
                }
                else
                {
                    measuredPower = GetDownlinkTargetInputPower(port, frequency, PAPR_ALIGN, DownlinkEdge) - downlinkGain;
                }

                // Worked example: a downlink target of -10 dBm and downlinkGain of 20 dB give
                // measuredPower -30 dBm. With loopbackGain -5 dB the receiver expects -15 dBm, and
                // a reading of -12 dBm gives an uplink gain of -12 + 30 - 20 + 5 = 3 dB.
                var measuredRxPower = MeasureLoopbackReceiverPower(port, frequency, measuredPower + downlinkGain + loopbackGain);
                Logger.Debug($@"Generator power: {measuredPower} dBm, Downlink Gain: {downlinkGain} dB, Loopback Gain: {loopbackGain} dB, Receiver power: {measuredRxPower} dBm");
                var measuredUplinkGain = (measuredRxPower - measuredPower) - downlinkGain - loopbackGain;
                
                Logger.Debug($"{(ConnectorId)port} internal uplink gain is {measuredUplinkGain} dB");

                return Math.Round(measuredUplinkGain, 3);
            }
            finally
            {
                // Needed because the downlink search run with uplinkAlign true leaves the source
                // on.
                var source = CW.GetChannel(GetTargetTxChannel(port));
                source.Enabled = false;
                CW.Reset();
            }
        }

        /// <summary>
        /// Configures CIUTRIG2 with an all-true 20-step pattern and switches it on, then reads the
        /// head's trigger DAC noise. It switches the trigger off and reads again, taking each
        /// reading one second after the switch. The reading with the trigger on is treated as the
        /// low level. Only when the low maximum lies below the high minimum is the midpoint written
        /// to the head and returned; otherwise it throws. The finally block switches the trigger
        /// off whatever happens.
        /// </summary>
        public int SetInternalRrhTriggerDacThreslhold(uint port)
        {
            int TriggerDacThreshold = 0;
            uint lowLevelMin = 0;
            uint lowLevelMax = 0;
            uint highLevelMin = 0;
            uint highLevelMax = 0;
            try
            {
                var trigger = new GSignalTrigger()
                {
                    Connector = TrigConnector.CIUTRIG2,
                    DCB = 1,
                    UnitId = 0,
                    Delay = 0,
                    Time = new TimeCounter()
                    {
                        Packet = null,
                        Sample = 0
                    },
                    Pattern = new[] { true, true, true, true, true, true, true, true, true, true,
                                    true, true, true, true, true, true, true, true, true, true }
                };

                TTG.SwitchOff(new[] { trigger.Connector }, 0, 1);
                TTG.Configure(new[] { trigger });
                TTG.SwitchOn(new[] { trigger.Connector }, 0, 1);
                Thread.Sleep(1000);

                var connector = configuration.FindConnector(c => (uint)c.Id == port);
                heads.MeasureTriggerDacNoise(connector, out lowLevelMin, out lowLevelMax);
                Logger.Debug($"Trigger Low level ({lowLevelMin}, {lowLevelMax})");
                TTG.SwitchOff(new[] { trigger.Connector }, 0, 1);
                Thread.Sleep(1000);
                heads.MeasureTriggerDacNoise(connector, out highLevelMin, out highLevelMax);
                Logger.Debug($"Trigger High level ({highLevelMin}, {highLevelMax})");

                if (lowLevelMax < highLevelMin)
                {
                    // Truncating integer midpoint: lowLevelMax 1001 and highLevelMin 3000 give
                    // 4001 / 2 = 2000.
                    TriggerDacThreshold = (int)(lowLevelMax + highLevelMin) / 2;
                    heads.SetTriggerThreshold(connector, (uint)TriggerDacThreshold);
                    heads.UpdateTriggerThreshold(connector, (uint)TriggerDacThreshold);
                }
                else
                {
                    string message = $"Trigger DAC calibration fails for head {(ConnectorId)port}";
                    Logger.Error(message);
                    throw new InvalidOperationException(message);
                }
            }
            finally
            {
                TTG.SwitchOff(new[] { TrigConnector.CIUTRIG2 }, 0, 1);
            }
            return TriggerDacThreshold;
        }

        /// <summary>
        /// Finds the configured connector for the port, then the head connector with the same Id;
        /// First throws when the head has none. The LO reading is an array whose element 1 is
        /// returned for UplinkEdge and element 0 for any other direction, including the default.
        /// </summary>
        public string MeasureLo(uint port, Direction direction = DownlinkEdge)
        {
            var connector = configuration.FindConnector(c => (uint)c.Id == port);

            var loPower = heads.MeasureLo(heads.Connectors.First(c => c.Id == connector.Id)).ToArray();
            if (direction == UplinkEdge)
            {
                return $@"{loPower[1]}";
            }
            return $@"{loPower[0]}";
        }
        #region Private methods
        /// <summary>
        /// Worked example: a first path connector Id of 9 gives unit (9 - 1) / 8 = 1, so channel
        /// 101; Ids 1 to 8 give unit 0 and channel 1.
        /// </summary>
        private ChannelId GetTargetTxChannel(uint port)
        {
            var source = GetSourceUnit((ConnectorId)port, Keysight.InstrumentServices.Common.Domain.Direction.Downlink);
            return (ChannelId)(100 * (source) + 1);
        }

        /// <summary>
        /// Same numbering as the Tx channel, but the unit comes from the port's uplink path.
        /// </summary>
        private RxChannelId GetTargetRxChannel(uint port)
        {
            var source = GetSourceUnit((ConnectorId)port, Keysight.InstrumentServices.Common.Domain.Direction.Uplink);
            return (RxChannelId)(100 * (source) + 1);
        }

        private int GetSourceUnit(Keysight.InstrumentServices.Common.Domain.ConnectorId port, Keysight.InstrumentServices.Common.Domain.Direction direction)
        {
            // Integer division groups path connector ids in blocks of eight starting from id 1,
            // one block per source unit.
            return ((int)configuration.GetPath(port, direction).Connectors.First().Id - 1) / 8;
        }
        #endregion
        /// <summary>
        /// Finds the generator power at which the port's detector reads its target level. It starts
        /// at the downlink target input power and steps by a sign and a table of shrinking step
        /// sizes. The gain is the target input power minus the converged power, so a -10 dBm target
        /// and -30 dBm converged power give 20 dB. With uplinkAlign true the detector is read at
        /// the uplink edge and the source is left enabled for the caller.
        /// </summary>
        private double GetInternalDownlinkGain(uint port, double frequency, bool uplinkAlign)
        {
            if (frequency <= 0)
            {
                throw new ArgumentOutOfRangeException("frequency", $@"Frequency {frequency} Hz is less than or equal to 0 Hz.");
            }

            var source = CW.GetChannel(GetTargetTxChannel(port));
            
            try
            {
                CW.Reset();

                source.Connector = (ConnectorId)port;

                using (source.BeginTransaction())
                {
                    source.Frequency = frequency;
                    source.Power = GetDownlinkTargetInputPower(port, frequency, PAPR_ALIGN, DownlinkEdge);
                    source.FrequencyOffset = 0;
                    source.Enabled = true;
                }

                // Each index pairs a step size with the sweep width allowed without detector
                // change. At index 0 five unchanged 1 dB steps trigger a step back; at index 2
                // twenty 0.1 dB steps do.
                var powerTable = new double[] { 1, .5, .1, .02 };   // power step in dB
                var powerTableStep = new double[] { 5, 3, 2, 1 };   // seach max and min with large step to evaluate search direction
                short powerTableIndex = 0;

                double previousLevel = Double.NaN;
                double targetLevel = Double.NaN;
                int stepSign = 1;
                uint noChangeCount = 0;
                uint angleChange = 0;
                short iterations = 0;
                double result = Double.NegativeInfinity;

                // Measured with the source already on at its start power. The tolerance below,
                // slope × 0.2, is the detector voltage change for 0.2 dB, for example 0.01 V for a
                // 0.05 V/dB slope.
                double detectorSlope = GetDetectorSlope(port, frequency, uplinkAlign);
                Logger.Debug($"Detector slope is {detectorSlope} V/dB");

                do
                {
                    // Each detector read comes 100 ms after the previous power change.
                    Thread.Sleep(100);
                    var measLevel = MeasureDetectorLevel(port, source.SourceFrequency, uplinkAlign ? UplinkEdge : DownlinkEdge);

                    // Double.Equals, unlike ==, treats NaN as equal to NaN, so the target level is
                    // fetched only on the first pass. Ports 200 and up use the source frequency,
                    // others the set frequency.
                    if (targetLevel.Equals(Double.NaN))
                    {
                        targetLevel = GetDetectorTargetLevel(port, (port >= 200) ? source.SourceFrequency : source.Frequency, uplinkAlign ? UplinkEdge : DownlinkEdge);
                    }

                    Logger.Debug($"Generator frequency: {source.SourceFrequency} Hz, detector level: {measLevel} Volts");

                    double limit;
                    // Breaking here keeps the current generator power as the converged value; the
                    // failure counters then stay under their limits.
                    if (IsInsideRange(targetLevel, measLevel, detectorSlope * 0.2, "Checking detector level", out limit))
                    {
                        break;
                    }

                    // On the first pass only the side matters: below the lower limit the sign
                    // becomes negative, so the first step lowers the power; above the upper limit
                    // it stays positive.
                    if (previousLevel.Equals(Double.NaN))
                    {
                        if (measLevel < limit)
                        {
                            stepSign = -1;                  // if first level Iteration
                        }
                    }
                    else
                    {
                        bool stepChange = false;
                        bool incStep = false;

                        // A reading within 0.0001 V of the previous one counts as unchanged. Once
                        // the unchanged steps add up to the table's sweep width, that whole sweep
                        // is taken back and the direction reverses.
                        if (Math.Abs(previousLevel - measLevel) < .0001)
                        {
                            ++noChangeCount;
                            if ((powerTable[powerTableIndex] * noChangeCount) >= powerTableStep[powerTableIndex])
                            {
                                Logger.Debug($"Detector measurement has not changed for {powerTableStep[powerTableIndex]} dB generator power sweep");
                                stepChange = true;
                                noChangeCount = 0;
                                source.Power -= powerTableStep[powerTableIndex] * stepSign;
                            }
                        }
                        else
                        {
                            noChangeCount = 0;

                            // The reading crossed the target downward, so the step moves to the
                            // next finer entry. The last step is taken back when the current
                            // reading is nearer the target, and the direction reverses otherwise.
                            if ((previousLevel > targetLevel) && (measLevel < targetLevel))
                            {
                                incStep = true;
                                var prevDelta = Math.Abs(targetLevel - previousLevel);
                                var levelDelta = Math.Abs(targetLevel - measLevel);

                                if (prevDelta > levelDelta)
                                {
                                    source.Power -= powerTable[powerTableIndex] * stepSign;
                                }
                                else
                                {
                                    stepChange = true;
                                }
                            }
                            else if ((previousLevel < targetLevel) && (measLevel > targetLevel))
                            {
                                // Upward crossing: here the last step is taken back when the
                                // previous reading was nearer the target, and the direction
                                // reverses otherwise; the step also moves to the finer entry.
                                incStep = true;
                                var prevDelta = Math.Abs(targetLevel - previousLevel);
                                var levelDelta = Math.Abs(targetLevel - measLevel);

                                if (prevDelta < levelDelta)
                                {
                                    source.Power -= powerTable[powerTableIndex] * stepSign;
                                }
                                else
                                {
                                    stepChange = true;
                                }
                            }
                            else
                            {
                                // No crossing: if the reading moved further from the target, the
                                // last step is taken back and the direction reverses.
                                var prevDelta = Math.Abs(targetLevel - previousLevel);
                                var levelDelta = Math.Abs(targetLevel - measLevel);
                                if (levelDelta > prevDelta)
                                {
                                    stepChange = true;
                                    source.Power -= powerTable[powerTableIndex] * stepSign;
                                    Logger.Debug($"Previous delta: {prevDelta}, current delta: {levelDelta} => change step sign");
                                }
                            }
                        }

                        // The step size never goes below the last table entry, 0.02 dB.
                        if (incStep && (powerTableIndex != (powerTable.Length - 1)))
                        {
                            ++powerTableIndex;
                        }

                        // angleChange counts consecutive reversals; any pass without one resets it
                        // to zero.
                        if (stepChange)
                        {
                            stepSign = -stepSign;

                            Logger.Debug($"Generator convergence power step sign changed, number of consecutive times changed {angleChange}");

                            ++angleChange;
                        }
                        else
                        {
                            angleChange = 0;
                        }
                    }

                    previousLevel = measLevel;

                    // Applies the current step in the current direction on top of any take-back
                    // made above. The new power must stay within the source's MinPower and
                    // MaxPower, or the search fails with OverflowException.
                    source.Power += powerTable[powerTableIndex] * stepSign;
                    if ((source.Power < source.MinPower) || (source.Power > source.MaxPower))
                    {
                        throw new OverflowException($@"The detector cannot be adjusted for {(ConnectorId)port} at {frequency} Hz. Maximum or minimum generator power reached.");
                    }

                    ++iterations;
                } while ((angleChange < 10) && (iterations <= 250));

                // Reached without convergence only when the loop ran 251 passes or reversed ten
                // times in a row; an in-range break leaves both counters below these limits.
                if ((angleChange >= 10) || (iterations > 250))
                {
                    throw new OverflowException($@"The detector cannot be adjusted for {(ConnectorId)port} at {frequency} Hz. Check {(ConnectorId)port}'s hardware factory calibration.");
                }

                // The target input power is looked up again with the same arguments used for the
                // start power.
                result = GetDownlinkTargetInputPower(port, frequency, PAPR_ALIGN, DownlinkEdge) - source.Power;

                if (!uplinkAlign)
                {
                    Logger.Debug($"{(ConnectorId)port} internal downlink gain is {result} dB");
                }

                return Math.Round(result, 3);
            }
            finally
            {
                // In uplink mode the source is left on, even when the search throws, so the uplink
                // caller's own finally must turn it off.
                if (!uplinkAlign)
                {
                    source.Enabled = false;
                    CW.Reset();
                }
            }
        }

        /// <summary>
        /// Returns the detector change for a 1 dB power drop in volts per dB, so readings of 0.80 V
        /// and 0.75 V give 0.05 V/dB. Absolute values are compared, so the sign of the detector
        /// response is ignored, and the source power is restored afterwards.
        /// </summary>
        private double GetDetectorSlope(uint port, double frequency, bool uplinkAlign)
        {
            var source = CW.GetChannel(GetTargetTxChannel(port));

            var intialLevel = Math.Abs(MeasureDetectorLevel(port, source.SourceFrequency, uplinkAlign ? UplinkEdge : DownlinkEdge));

            source.Power = source.Power - 1; // 1 dB attenuation

            var finalLevel = Math.Abs(MeasureDetectorLevel(port, source.SourceFrequency, uplinkAlign ? UplinkEdge : DownlinkEdge));

            source.Power = source.Power + 1; // restore 1 dB attenuation

            return Math.Abs(finalLevel - intialLevel);
        }

        private bool IsInsideRange(double target, double value, double tolerance, string logInfo, out double limit)
        {
            // Limits round outward and the reading rounds down, all to three decimals: target 0.5
            // with tolerance 0.0123 gives [0.487, 0.513], and a reading of 0.4879 becomes 0.487,
            // which is in range. When out of range, limit holds the bound that was crossed;
            // otherwise it is NaN.
            var upperLimit = RoundUp(target + tolerance, 3);
            var lowerLimit = RoundDown(target - tolerance, 3);
            var measV = RoundDown(value, 3);

            bool result = false;

            if (measV < lowerLimit)
            {
                limit = lowerLimit;
            }
            else if (measV > upperLimit)
            {
                limit = upperLimit;
            }
            else
            {
                limit = Double.NaN;
                result = true;
            }

            Logger.Debug($"{logInfo} -- In Range: {result}, Target: {target}, Value: {measV}, Range: [{lowerLimit} <> {upperLimit}]");

            return result;
        }

        // The scaled value is rounded to 6 decimals first, so that a representation error
        // (0.29 * 100 is 28.999999999999996) does not floor or ceil to the next step.
        public double RoundDown(double number, int decimalPlaces)
        {
            return Math.Floor(Math.Round(number * Math.Pow(10, decimalPlaces), 6)) / Math.Pow(10, decimalPlaces);
        }

        /// <summary>
        /// Ceiling counterpart of RoundDown: RoundUp(0.5121, 3) scales to 512.1, ceils to 513 and
        /// returns 0.513.
        /// </summary>
        public double RoundUp(double number, int decimalPlaces)
        {
            return Math.Ceiling(Math.Round(number * Math.Pow(10, decimalPlaces), 6)) / Math.Pow(10, decimalPlaces);
        }
    }
}
