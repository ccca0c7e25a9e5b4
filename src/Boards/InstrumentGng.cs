/*
 * Drives a noise-generator board over SCPI. Each getter sends a query built from the channel
 * number and parses the reply, and each setter sends a command; double arguments are formatted in
 * the invariant culture. The covariance-matrix pair packs and unpacks a 2x2 complex matrix as two
 * parenthesized lists, real parts first and then imaginary parts. PowerAdjusted and
 * BoardDisconnected share one instrument monitor. Their accessors attach handlers to the monitor's
 * register-change and disconnect notifications and start the monitor when it is not running. The
 * monitor is stopped only when neither event has subscribers left. Register changes become numeric
 * codes raised through PowerAdjusted.
 */
using Keysight.HiSlip.Client.Instruments;
using Keysight.Uxm.Platform.Boards.Interfaces;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace Keysight.Uxm.Platform.Boards
{
    /// <summary>
    /// Every command and query goes through the Instrument member inherited from InstrumentBase.
    /// The only state this class adds is the monitor used by the two events.
    /// </summary>
    public class InstrumentGng : InstrumentBase, IInstrumentGng2
    {
        /// <summary>
        /// Six named registers, each with a value, and relations from STB to its child registers,
        /// each with a bit value, kept as given. onGngRegisterChange looks registers up by the
        /// names ESR, QUES and QUES_COND, so those names must stay in step with it.
        /// </summary>
        public static readonly InstrumentRegisterModel RegisterModel = new InstrumentRegisterModel(
            new[]
            {
                InstrumentRegister.CreateRegister("STB", 168),
                InstrumentRegister.CreateRegister("ESR", 180),
                InstrumentRegister.CreateRegister("OPER", 1467),
                InstrumentRegister.CreateRegister("OPER_COND", 1467),
                InstrumentRegister.CreateRegister("QUES", 128),
                InstrumentRegister.CreateRegister("QUES_COND", 128)
            },
            new[]
            {
                new InstrumentRegisterRelation("STB", "ESR", 32),
                new InstrumentRegisterRelation("STB", "OPER_COND", 128),
                new InstrumentRegisterRelation("STB", "OPER", 128),
                new InstrumentRegisterRelation("STB", "QUES_COND", 8),
                new InstrumentRegisterRelation("STB", "QUES", 8)
            }
        );

        /// <summary>
        /// Static, so every instance logs through the same source: register-change information and
        /// disconnect warnings.
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("GNG");

        /// <summary>
        /// Shared by both events. Its monitoring state is switched on and off only from their add
        /// and remove accessors.
        /// </summary>
        private readonly IInstrumentMonitor EventSource;

        public InstrumentGng(ISynchronizedInstrument instrument, IInstrumentMonitor monitor) : base(instrument)
        {
            EventSource = monitor;
        }

        /// <summary>
        /// Reads the 2x2 covariance matrix in the layout SetCovarianceMatrix sends. For a reply
        /// "(1,0,0,1),(0,0.5,-0.5,0)", splitting gives eight numbers. The first four are real parts
        /// and the last four imaginary parts, both in row-major order. So element [0,1] becomes
        /// 0+0.5i and element [1,0] becomes 0-0.5i.
        /// </summary>
        public Complex[,] GetCovarianceMatrix()
        {
            // Parentheses and semicolons are separators too, so grouping marks vanish and empty
            // entries are dropped, leaving only the numbers.
            var sep = new char[] { ',', ';', '(', ')' };
          
            var covariance = Instrument.Query("SOUR:COVM?").Split(sep, StringSplitOptions.RemoveEmptyEntries);
            // Exactly eight fields must remain. A field that is not a number makes double.Parse
            // throw a FormatException.
            if (covariance.Length != 8)
                throw new ArgumentException("Wrong correlation format");
            
            // Element [r,c] takes its real part from field 2r+c and its imaginary part from field
            // 2r+c+4.
            var Mc = new Complex[2, 2]
            {
                { new Complex((double.Parse(covariance[0], CultureInfo.InvariantCulture)), (double.Parse(covariance[4], CultureInfo.InvariantCulture))) , new Complex((double.Parse(covariance[1], CultureInfo.InvariantCulture)),(double.Parse(covariance[5], CultureInfo.InvariantCulture)))},
                { new Complex((double.Parse(covariance[2], CultureInfo.InvariantCulture)), (double.Parse(covariance[6], CultureInfo.InvariantCulture))), new Complex((double.Parse(covariance[3], CultureInfo.InvariantCulture)),(double.Parse(covariance[7], CultureInfo.InvariantCulture)))}
            };

            return Mc;
        }

        /// <summary>
        ///     Query the current GNG bandwidth in Hz
        /// </summary>
        /// <param name="channel">channel in the range 1 to 4</param>
        /// <returns>GNG bandwidth in Hz</returns>
        public double GetCurrentBandwidth(int channel)
        {
            // The channel goes straight into the header, so channel 2 sends "SOUR:GNG2:BWID?". The
            // reply is converted by Utils.StringToDouble.
            return Utils.StringToDouble(Instrument.Query($"SOUR:GNG{channel}:BWID?"));
        }

        /// <summary>
        /// Queries the PSD:ACT form, as opposed to GetRfPsd, which reads back the plain PSD
        /// setting.
        /// </summary>
        public double GetActualRfPsd(int channel)
        {
            return Utils.StringToDouble(Instrument.Query($"SOUR:GNG{channel}:PSD:ACT?"));
        }

        /// <summary>
        ///     Query the current GNG output frequency
        /// </summary>
        /// <param name="channel">channel</param>
        /// <returns>Requested output frequency</returns>
        public double GetFrequencyOffset(int channel)
        {
            return Utils.StringToDouble(Instrument.Query($"SOUR:GNG{channel}:FREQ?"));
        }

        /// <summary>
        /// set the path between a GNG and a the antenna connector
        /// </summary>
        /// <param name="channel">GNG channel</param>
        /// <param name="antennaConnector">antennaConnector, 0 if output path disabled</param>
        public void SetMapping(int channel, int antennaConnector)
        {
            // Channel 1 and connector 3 send "OUTP:GNG1:MAP 3". The value goes out unchecked.
            Instrument.Command($"OUTP:GNG{channel}:MAP {antennaConnector}");
        }

        /// <summary>
        /// get the path for a GNG
        /// </summary>
        /// <param name="channel">GNG channel</param>
        /// <returns>antennConnector,, 0 if output path disabled</returns>
        public int GetMapping(int channel)
        {
            string str = Instrument.Query($"OUTP:GNG{channel}:MAP?");
            // Only the first comma-separated field is converted. An empty reply leaves no field,
            // so indexing [0] throws IndexOutOfRangeException. Non-integer text makes
            // Convert.ToInt32 throw a FormatException.
            return Convert.ToInt32(str.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0]);
        }

        /// <summary>
        ///     Set the GNG bandwidth
        /// </summary>
        /// <param name="channel">channel in the range 1 to 4</param>
        /// <param name="bandwidth">GNG Bandwidth in MHz</param>
        public void SetBandwidth(int channel, double bandwidth)
        {
            // The invariant culture keeps the decimal point, so 20.5 goes out as "SOUR:GNG1:BWID
            // 20.5" under any culture. The value is sent as given, with no unit conversion.
            Instrument.Command(FormattableString.Invariant($"SOUR:GNG{channel}:BWID {bandwidth}"));
        }

        /// <summary>
        ///     Query the max GNG bandwidth in MHz
        /// </summary>
        /// <param name="channel">channel</param>
        /// <returns>GNG max bandwidth</returns>
        public double GetMaxBandwidth(int channel)
        {
            // This limit and the one from GetMinBandwidth are only reported; SetBandwidth does not
            // check against them.
            return Utils.StringToDouble(Instrument.Query($"SOUR:GNG{channel}:BWID:MAX?"));
        }

        /// <summary>
        ///     Query the minimum GNG bandwidth in MHz
        /// </summary>
        /// <param name="channel">channel</param>
        /// <returns>GNG min bandwidth</returns>
        public double GetMinBandwidth(int channel)
        {
            return Utils.StringToDouble(Instrument.Query($"SOUR:GNG{channel}:BWID:MIN?"));
        }

        /// <summary>
        ///     Set the GNG frequency offset in Hz
        /// </summary>
        /// <param name="channel">channel in the range 1 to 2</param>
        /// <param name="freq">GNG frequency offset in Hz</param>
        public void SetFrequencyOffset(int channel, double freq)
        {
            // The offset is formatted with the invariant culture, like every double setter here,
            // and is not checked against the MIN and MAX limits.
            Instrument.Command(FormattableString.Invariant($"SOUR:GNG{channel}:FREQ {freq}"));
        }

        /// <summary>
        ///     Query the maximum GNG frequency offset in Hz
        /// </summary>
        /// <param name="channel">channel</param>
        /// <returns>Max GNG frequency</returns>
        public double GetMaxFrequencyOffset(int channel)
        {
            // Upper limit reported by the instrument for SetFrequencyOffset.
            return Utils.StringToDouble(Instrument.Query($"SOUR:GNG{channel}:FREQ:MAX?"));
        }

        /// <summary>
        ///     Query the minimum GNG frequency offset in Hz
        /// </summary>
        /// <param name="channel">channel</param>
        /// <returns>Min GNG frequency</returns>
        public double GetMinFrequencyOffset(int channel)
        {
            // Lower limit reported by the instrument for SetFrequencyOffset.
            return Utils.StringToDouble(Instrument.Query($"SOUR:GNG{channel}:FREQ:MIN?"));
        }

        /// <summary>
        /// set the GNG spectral density
        /// </summary>
        /// <param name="channel">GNG channel</param>
        /// <param name="PsdDbm">PSD in dBm</param>
        public void SetRfPsd(int channel, double PsdDbm)
        {
            // The PSD is formatted with the invariant culture, so -80.5 is sent as "-80.5".
            Instrument.Command(FormattableString.Invariant($"SOUR:GNG{channel}:PSD {PsdDbm}"));
        }

        /// <summary>
        ///  Query the max available spectral density in dBm
        /// </summary>
        /// <param name="channel">GNG channel</param>
        /// <returns>GNG PSD</returns>
        public double GetMaxRfPsd(int channel)
        {
            // Upper PSD limit. The setter sends its value without comparing it with this limit.
            return Utils.StringToDouble(Instrument.Query($"SOUR:GNG{channel}:PSD:MAX?"));
        }

        /// <summary>
        /// Query the min available spectral density in dBm
        /// </summary>
        /// <param name="channel">GNG channel</param>
        /// <returns>GNG PSD</returns>
        public double GetMinRfPsd(int channel)
        {
            // Lower PSD limit, likewise only reported.
            return Utils.StringToDouble(Instrument.Query($"SOUR:GNG{channel}:PSD:MIN?"));
        }

        /// <summary>
        /// query the spectral density of the GNG
        /// </summary>
        /// <param name="channel">GNG channel</param>
        /// <returns>GNG PSD in dBm</returns>
        public double GetRfPsd(int channel)
        {
            // Reads back the PSD setting. GetActualRfPsd uses the separate ACT query.
            return Utils.StringToDouble(Instrument.Query($"SOUR:GNG{channel}:PSD?"));
        }

        /// <summary>
        /// Walks the matrix row by row, appending each real part to one list and each imaginary
        /// part to another. The identity matrix therefore sends "SOUR:COVM (1,0,0,1),(0,0,0,0)".
        /// Any dimensions are accepted, but only a 2x2 matrix yields the eight fields
        /// GetCovarianceMatrix expects back.
        /// </summary>
        public void SetCovarianceMatrix(Complex[,] covariance)
        {
            var realPart = string.Empty;
            var imagPart = string.Empty;
            for (int row = 0; row < covariance.GetLength(0); row++)
            {
                for (int col = 0; col < covariance.GetLength(1); col++)
                {
                    // Invariant formatting is needed because a comma decimal separator would be
                    // read as an extra field separator.
                    realPart += covariance[row, col].Real.ToString(CultureInfo.InvariantCulture) + ",";
                    imagPart += covariance[row, col].Imaginary.ToString(CultureInfo.InvariantCulture) + ",";
                }
            }
            // Drops the trailing comma left by the loop. An empty matrix produces "SOUR:COVM
            // (),()".
            realPart = realPart.TrimEnd(',');
            imagPart = imagPart.TrimEnd(',');
            Instrument.Command($"SOUR:COVM ({realPart}),({imagPart})");
        }

        public void SetGngChannelType(int channel, GngType type)
        {
            // Sends the enum member's name as text, which GetGngChannelType parses back with
            // Enum.TryParse.
            Instrument.Command($"SOUR:GNG{channel}:TYPE {type.ToString()}");
        }

        public GngType GetGngChannelType(int channel)
        {
            GngType parsed;
            string type;
            type = Instrument.Query($"SOUR:GNG{channel}:TYPE?");

            // The reply must match a GngType name; Enum.TryParse also accepts numeric text. Any
            // other reply throws ArgumentException.
            if (!Enum.TryParse<GngType>(type, out parsed))
                throw new ArgumentException("Incorrect value in GNG channel type");

            return parsed;
        }

        public bool GetState(int channel)
        {
            string state = Instrument.Query($"OUTP:GNG{channel}:STAT?");
            // Only the exact strings "1" and "0" are accepted. Text such as "ON" throws, and so
            // does a reply carrying extra whitespace.
            if (state != "1" && state != "0")
                throw new ArgumentException("Incorrect Value in GetState -> " + state);

            if (state == "1")
                return true;

            return false;
        }

        public void SetState(int channel, bool b)
        {
            // The setter sends ON or OFF, while GetState expects the reply as 1 or 0.
            string Scpiargument = (b) ? "ON" : "OFF";
            Instrument.Command($"OUTP:GNG{channel}:STAT {Scpiargument}");
        }

        public void SetRfFrequency(int channel, double RfFrequency)
        {
            // The RF frequency is formatted with the invariant culture and is not range-checked
            // here.
            Instrument.Command(FormattableString.Invariant($"SOUR:GNG{channel}:RFFR {RfFrequency}"));
        }

        public double GetRfFrequency(int channel)
        {
            return Utils.StringToDouble(Instrument.Query($"SOUR:GNG{channel}:RFFR?"));
        }

        public void SetTPeriod(int channel, int packet, int sample)
        {
            // Packet 10 and sample 5 send "SOUR:GNG1:TPERiod 10,5", the pair that GetTPeriod reads
            // back.
            Instrument.Command($"SOUR:GNG{channel}:TPERiod {packet},{sample}");
        }

        public void GetTPeriod(int channel, out int packetPeriod, out int samplePeriod)
        {
            string[] times;
            string val = Instrument.Query($"SOUR:GNG{channel}:TPERiod?");

            // Empty entries are kept, so the reply must contain exactly one comma. "10,5" gives 10
            // and 5, while "10,5," gives three fields and throws.
            times = val.Split(new char[] { ',' });
            if (times.Length != 2)
                throw new ArgumentException("Error reading TPeriod from GNG Hislip instrument");

            // int.Parse throws a FormatException if either field is not an integer.
            packetPeriod = int.Parse(times[0]);
            samplePeriod = int.Parse(times[1]);
        }

        public int GetPNoiseCDelay(int channel)
        {
            string val = Instrument.Query($"SOUR:GNG{channel}:PNO:CDEL?");
            // Convert.ToInt32 throws a FormatException on text that is not an integer.
            return Convert.ToInt32(val);
        }

        public void SetPNoiseCDelay(int channel, int cDelay)
        {
            Instrument.Command($"SOUR:GNG{channel}:PNO:CDEL {cDelay}");
        }

        public void LoadPNoiseTextFile(int channel, string uri)
        {
            // The URI is wrapped in double quotes and sent as is.
            Instrument.Command($"SOUR:GNG{channel}:LOAD \"{uri}\"");
        }

        public long GetPNoiseSystemTime(int channel)
        {
            string val = Instrument.Query($"SOUR:GNG{channel}:PNO:TIME:SYST?");
            // Parsed as a long, matching the long that SetPNoiseSystemCounter sends.
            return Convert.ToInt64(val);
        }

        public int GetRestartPeriod(int channel)
        {
            string val = Instrument.Query($"SOUR:GNG{channel}:PNO:SPER?");
            // Reads PNO:SPER, the same setting that SetPNoiseRestartPeriod writes.
            return Convert.ToInt32(val);
        }

        public void SetPNoiseRestartPeriod(int channel, int restartPeriod)
        {
            Instrument.Command($"SOUR:GNG{channel}:PNO:SPER {restartPeriod}");
        }

        public void GetPNoiseTechnologyTimer(int channel, out int packet, out int sample)
        {
            string val = Instrument.Query($"SOUR:GNG{channel}:PNO:TIME:TECH?");
            // Unlike GetTPeriod, empty entries are removed here, so "10,,5" still yields exactly
            // two values.
            string[] words = val.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length != 2)
                throw new ArgumentException("Incorrect number of values in GetPNoiseTechnologyTimer");
            packet = Convert.ToInt32(words[0]);
            sample = Convert.ToInt32(words[1]);
        }

        public void SetPNoiseSystemCounter(int channel, long systemTime)
        {
            Instrument.Command($"SOUR:GNG{channel}:PNO:TIME:SYST {systemTime}");
        }

        public void SetPNoiseTechnologyTimer(int channel, int packet, int sample)
        {
            // The two values are sent with a space after the comma, for example "PNO:TIME:TECH 10,
            // 5".
            Instrument.Command($"SOUR:GNG{channel}:PNO:TIME:TECH {packet}, {sample}");
        }

        #region SCPI Status

        public int GetAdjustPowerQuestRegEvent()
        {
            var val = Instrument.Query("STAT:QUES:APOW:COND?");
            // Returns the adjusted-power condition register as an integer. Convert.ToInt32 throws
            // a FormatException on a non-integer reply.
            return Convert.ToInt32(val);
        }

        public int GetAdjustedPowerQuestRegEnable()
        {
            var val = Instrument.Query("STAT:QUES:APOW:ENAB?");
            return Convert.ToInt32(val);
        }

        public void SetAdjustPowerQuestRegEnable(int mask)
        {
            // The mask is sent as a plain decimal integer.
            Instrument.Command($"STAT:QUES:APOW:ENAB {mask}");
        }

        /// <summary>
        /// A null value means PowerAdjusted has no subscribers. Both events' remove accessors test
        /// this to decide when to detach and stop the monitor.
        /// </summary>
        private event EventHandler<int> privatePowerAdjusted;

        /// <summary>
        /// Raises codes 1 to 4, derived in onGngRegisterChange from the QUES registers.
        /// </summary>
        public event EventHandler<int> PowerAdjusted
        {
            add
            {
                // The register handler is attached once, on the first power subscriber, whether or
                // not BoardDisconnected already started the monitor.
                if (privatePowerAdjusted == null)
                    EventSource.OnRegisterChange += onGngRegisterChange;
                // Checked on every subscription, so the monitor is restarted if it is found
                // stopped.
                if (!EventSource.IsMonitoring)
                {
                    EventSource.StartMonitoring();
                }
                privatePowerAdjusted += value;
            }
            remove
            {
                privatePowerAdjusted -= value;
                // The last handler detaches the register handler; monitoring stops only when no
                // BoardDisconnected subscribers remain either.
                if (privatePowerAdjusted == null)
                {
                    EventSource.OnRegisterChange -= onGngRegisterChange;
                    if (EventSource.IsMonitoring && privateOnDisconnected == null)
                        EventSource.StopMonitoring();
                }
            }
        }

        /// <summary>
        ///     Handles the Change event of the InstrumentRegisterModel we report PowerAdjusted event
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="model">Our GNG Register Model from the instrument</param>
        private void onGngRegisterChange(object sender, InstrumentRegisterModel model)
        {
            // Each register is looked up by name on every change. ESR is only used in the log line
            // below.
            var ESR = model.FindRegister("ESR");
            var QUEScond = model.FindRegister("QUES_COND");
            var QUESev = model.FindRegister("QUES");

            Logger.Info($"onTsRegisterChange()quesEv {QUESev.Value} quesCond {QUEScond.Value} ESR {ESR.Value}");

            // Code 1 needs bit value 256 in both QUES and QUES_COND, and code 2 needs 512 in both.
            // Codes 3 and 4 need only 4 or 8 in QUES_COND. One change can raise several codes, in
            // order. For example, QUES 256 with QUES_COND 260 raises 1, then 3.
            if (((QUESev.Value & 256) > 0) && ((QUEScond.Value & 256) > 0))
                privatePowerAdjusted?.Invoke(this, 1);

            if (((QUESev.Value & 512) > 0) && ((QUEScond.Value & 512) > 0))
                privatePowerAdjusted?.Invoke(this, 2);

            if ((QUEScond.Value & 4) > 0)
                privatePowerAdjusted?.Invoke(this, 3);

            if ((QUEScond.Value & 8) > 0)
                privatePowerAdjusted?.Invoke(this, 4);
        }

        private event EventHandler privateOnDisconnected;

        /// <summary>
        /// Unlike PowerAdjusted, the monitor is started before the disconnect handler is attached.
        /// </summary>
        public event EventHandler BoardDisconnected
        {
            add
            {
                if (!EventSource.IsMonitoring)
                    EventSource.StartMonitoring();
                if (privateOnDisconnected == null)
                    EventSource.Disconnected += onBoardDisconnected;
                privateOnDisconnected += value;
            }
            remove
            {
                privateOnDisconnected -= value;
                // When the last subscriber leaves, the handler is unhooked and monitoring stops,
                // unless PowerAdjusted still has subscribers.
                if (privateOnDisconnected == null)
                {
                    EventSource.Disconnected -= onBoardDisconnected;
                    if (EventSource.IsMonitoring && privatePowerAdjusted == null)
                        EventSource.StopMonitoring();
                }
            }
        }

        private void onBoardDisconnected(object sender, EventArgs e)
        {
            Logger.Warning("Board Disconnected.");
            // Re-raised with this board as sender and empty arguments, so the monitor's own sender
            // and arguments are not passed on.
            privateOnDisconnected?.Invoke(this, EventArgs.Empty);
        }
        #endregion SCPI Status
    }
}
