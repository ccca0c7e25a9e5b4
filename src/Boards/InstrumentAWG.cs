/*
 * Wraps one instrument session as per-channel SCPI-style commands and queries, each built from the
 * channel number, for output mapping and state, frequency offset, RF frequency, power and backoff,
 * the loaded signal file, play and stream mode, trigger timing and sample frequency. Numeric
 * setters send nothing for NaN, and getters parse the reply text or throw when it does not fit.
 * Two events share one IInstrumentMonitor. BoardDisconnected relays the monitor's Disconnected
 * event. PowerAdjusted is raised from register-change notifications: when bit 0 of QUES and
 * QUES_COND is set, the adjust-power condition and event registers are queried and one event is
 * raised for each bit set in both.
 */
namespace Keysight.Uxm.Platform.Boards
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using Keysight.HiSlip.Client.Instruments;
    using Keysight.InstrumentServices.Abstractions;
    using Keysight.InstrumentServices.Common;
    using Keysight.Uxm.Platform.Boards.Interfaces;
    using Keysight.Uxm.Platform.Logging;
    using Keysight.Uxm.Platform.Services.Instruments;

    /// <inheritdoc cref="IInstrumentAWG"/>
    public partial class InstrumentAWG : InstrumentBase, IInstrumentAWG2
    {
        /// <summary>
        /// The logger used by instances of this class.
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("AWG");

        /// <summary>
        /// Gets the register model used when registering for event or register change notification
        /// for this board.
        /// </summary>
        public static readonly InstrumentRegisterModel RegisterModel = new InstrumentRegisterModel(
            new[]
            {
                InstrumentRegister.CreateRegister("STB", 0x28),
                InstrumentRegister.CreateRegister("ESR", 0xB4),
                InstrumentRegister.CreateRegister("QUES", 0x1),
                InstrumentRegister.CreateRegister("QUES_COND", 0x1)
            },
            new[]
            {
                new InstrumentRegisterRelation("STB", "ESR", 0x20),
                new InstrumentRegisterRelation("STB", "QUES_COND", 0x8),
                new InstrumentRegisterRelation(
                    "STB",
                    "QUES",
                    0x8)
            });

        /// <summary>
        /// Shared by PowerAdjusted and BoardDisconnected. Both add accessors start it. Each remove
        /// accessor stops it only when the other event's backing delegate is null too.
        /// </summary>
        private readonly IInstrumentMonitor EventSource;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentAWG" /> class.
        /// </summary>
        /// <param name="instrument">
        /// The <see cref="ISynchronizedInstrument" /> that is the instrument host that is actually used
        /// to invoke the instrument.
        /// </param>
        /// <param name="monitor">
        /// The InstrumentMonitor used for obtaining events and notifications.
        /// </param>
        public InstrumentAWG(ISynchronizedInstrument instrument, IInstrumentMonitor monitor)
            : base(instrument)
        {
            // The monitor is only stored here. No handler is attached and monitoring is not
            // started until the first subscriber arrives on either event.
            this.EventSource = monitor;
        }

        /// <summary>
        /// Backing delegate for PowerAdjusted; when it becomes null and BoardDisconnected has no
        /// subscribers, the monitor is stopped.
        /// </summary>
        private event EventHandler<int> privatePowerAdjusted;

        /// <summary>
        /// Occurs when the receiver is signaled with a power-adjust transition.
        /// </summary>
        public event EventHandler<int> PowerAdjusted
        {
            // The handler is hooked while privatePowerAdjusted is still null. A register change
            // that arrives before value is appended finds no subscriber, and the ?. invocation
            // raises nothing.
            add
            {
                // The register handler is hooked once, on the first power subscriber, whether or
                // not BoardDisconnected already started the monitor.
                if (this.privatePowerAdjusted == null)
                {
                    this.EventSource.OnRegisterChange += this.onAWGRegisterChange;
                }

                // IsMonitoring is checked so that a monitor already started by BoardDisconnected
                // is not started again.
                if (!this.EventSource.IsMonitoring)
                {
                    this.EventSource.StartMonitoring();
                }

                // Adding the same handler twice makes it run twice per power event. It must then
                // be removed twice before the register handler is detached.
                this.privatePowerAdjusted += value;
            }

            remove
            {
                this.privatePowerAdjusted -= value;
                // The last power subscriber detaches the register handler; monitoring stops only
                // when no BoardDisconnected subscribers are attached either.
                if (this.privatePowerAdjusted == null)
                {
                    this.EventSource.OnRegisterChange -= this.onAWGRegisterChange;
                    if (this.privateOnDisconnected == null && this.EventSource.IsMonitoring)
                    {
                        this.EventSource.StopMonitoring();
                    }
                }
            }
        }

        /// <summary>
        /// Backing delegate for BoardDisconnected; PowerAdjusted's remove accessor reads it to
        /// decide whether the shared monitor may stop.
        /// </summary>
        private event EventHandler privateOnDisconnected;

        /// <summary>
        /// Occurs when the instrument or communication session is unexpectedly closed.
        /// </summary>
        public event EventHandler BoardDisconnected
        {
            // Unlike PowerAdjusted, the monitor is started before the forwarder is hooked.
            // onBoardDisconnected is attached only for the first subscriber, so it runs once per
            // disconnect however many subscribers there are.
            add
            {
                if (!this.EventSource.IsMonitoring)
                {
                    this.EventSource.StartMonitoring();
                }

                if (this.privateOnDisconnected == null)
                {
                    this.EventSource.Disconnected += this.onBoardDisconnected;
                }

                this.privateOnDisconnected += value;
            }

            remove
            {
                this.privateOnDisconnected -= value;

                // The last subscriber to leave detaches the forwarder and stops the shared
                // monitor, unless PowerAdjusted still has subscribers.
                if (this.privateOnDisconnected == null)
                {
                    this.EventSource.Disconnected -= this.onBoardDisconnected;
                    if (this.privatePowerAdjusted == null && this.EventSource.IsMonitoring)
                    {
                        this.EventSource.StopMonitoring();
                    }
                }
            }
        }

        /// <inheritdoc/>
        public void SetMapping(int channel, int[] connectors)
        {
            // The connector list is rendered by Utils.ArrayToString and appended after MAP;
            // channel goes into the header as is, with no range check.
            this.Instrument.Command($"OUTP:AWG{channel}:MAP {Utils.ArrayToString(connectors)}");
        }

        /// <inheritdoc />
        public int GetMapping(int channel)
        {
            // Convert.ToInt32 needs the whole reply to be one integer and throws FormatException
            // otherwise; a null reply yields 0.
            return Convert.ToInt32(this.Instrument.Query($"OUTP:AWG{channel}:MAP?"));
        }

        /// <inheritdoc />
        public void SetState(int channel, bool b)
        {
            // The command takes ON/OFF text, while GetState expects the reply as 1 or 0.
            var state = b ? "ON" : "OFF";
            this.Instrument.Command($"OUTP:AWG{channel}:STAT {state}");
        }

        /// <inheritdoc/>
        public bool GetState(int channel)
        {
            string state = this.Instrument.Query($"OUTP:AWG{channel}:STAT?");

            // Only the exact strings "1" and "0" pass. Any other reply, including one with
            // surrounding whitespace, throws an ArgumentException that carries the reply text.
            if (!(state == "1" || state == "0"))
            {
                throw new ArgumentException("Incorrect Value in GetState -> " + state);
            }

            return state == "1" ? true : false;
        }

        /// <inheritdoc />
        public void SetFrequencyOffset(int channel, double frequency)
        {
            // A NaN value sends nothing, so the instrument keeps its previous offset and no error
            // is reported.
            if (!double.IsNaN(frequency))
            {
                // The double is formatted with the invariant culture, so the decimal separator is
                // always a point.
                this.Instrument.Command($"SOUR:AWG{channel}:FREQ {frequency.ToString(CultureInfo.InvariantCulture)}");
            }
        }

        /// <inheritdoc />
        public double GetFrequencyOffset(int channel)
        {
            // The reply is parsed by the StringToDouble extension, the same helper used by the
            // other numeric getters here.
            return this.Instrument.Query($"SOUR:AWG{channel}:FREQ?").StringToDouble();
        }

        /// <inheritdoc />
        public void SetRfFrequency(int channel, double rfFrequency)
        {
            // Same NaN rule as SetFrequencyOffset: NaN is skipped with no command and no error.
            if (!double.IsNaN(rfFrequency))
            {
                this.Instrument.Command($"SOUR:AWG{channel}:RFFR {rfFrequency.ToString(CultureInfo.InvariantCulture)}");
            }
        }

        /// <inheritdoc />
        public double GetRfFrequency(int channel)
        {
            return this.Instrument.Query($"SOUR:AWG{channel}:RFFR?").StringToDouble();
        }

        /// <inheritdoc />
        public void SetPower(int channel, double power)
        {
            // A NaN power sends no command and leaves the instrument setting unchanged.
            if (!double.IsNaN(power))
            {
                this.Instrument.Command($"SOUR:AWG{channel}:POW {power.ToString(CultureInfo.InvariantCulture)}");
            }
        }

        /// <inheritdoc />
        public double GetPower(int channel)
        {
            return this.Instrument.Query($"SOUR:AWG{channel}:POW?").StringToDouble();
        }

        /// <inheritdoc />
        public double GetActualPower(int channel)
        {
            // Reads POW:ACT, a different query from the POW? read by GetPower.
            return this.Instrument.Query($"SOUR:AWG{channel}:POW:ACT?").StringToDouble();
        }

        /// <inheritdoc />
        public double GetMaxPower(int channel)
        {
            // Together with GetMinPower this reports the power bounds for the channel; SetPower
            // does not check values against them.
            return this.Instrument.Query($"SOUR:AWG{channel}:POW:MAX?").StringToDouble();
        }

        /// <inheritdoc />
        public double GetMinPower(int channel)
        {
            return this.Instrument.Query($"SOUR:AWG{channel}:POW:MIN?").StringToDouble();
        }

        /// <inheritdoc />
        public void SetBackoff(int channel, double backoff)
        {
            // A NaN backoff is skipped, like the other numeric setters.
            if (!double.IsNaN(backoff))
            {
                this.Instrument.Command($"SOUR:AWG{channel}:POW:BACK {backoff.ToString(CultureInfo.InvariantCulture)}");
            }
        }

        /// <inheritdoc />
        public double GetBackoff(int channel)
        {
            return this.Instrument.Query($"SOUR:AWG{channel}:POW:BACK?").StringToDouble();
        }

        /// <inheritdoc />
        public void LoadSignal(int channel, string fileUri)
        {
            // fileUri is wrapped in double quotes and otherwise sent unchanged.
            this.Instrument.Command($"SOUR:AWG{channel}:LOAD \"{fileUri}\"");
        }

        /// <inheritdoc />
        public bool isSignalLoaded(int channel)
        {
            var signalLoaded = this.Instrument.Query($"SOUR:AWG{channel}:LOAD?");
            // Only the exact reply "0" means not loaded; any other text, such as a file name,
            // counts as loaded.
            if (signalLoaded == "0")
            {
                return false;
            }

            return true;
        }

        /// <inheritdoc />
        public string GetSignalLoadedFile(int channel)
        {
            // Sends the same LOAD? query as isSignalLoaded but returns the reply text without
            // interpreting it.
            return this.Instrument.Query($"SOUR:AWG{channel}:LOAD?");
        }

        /// <inheritdoc />
        public void UnloadSignal(int channel)
        {
            this.Instrument.Command($"SOUR:AWG{channel}:UNL");
        }

        /// <inheritdoc />
        public void SetPlayMode(int channel, AwgPlayMode mode)
        {
            // The enum member name is sent as the argument, so renaming an AwgPlayMode member
            // changes the command text.
            this.Instrument.Command($"SOUR:AWG{channel}:PLAY {mode.ToString()}");
        }

        /// <inheritdoc />
        public AwgPlayMode GetPlayMode(int channel)
        {
            AwgPlayMode result;
            // Enum.TryParse is case-sensitive here, so the reply must spell the member name
            // exactly as declared. Failure throws ArgumentException.
            var success = Enum.TryParse(this.Instrument.Query($"SOUR:AWG{channel}:PLAY?"), out result);
            if (!success)
            {
                throw new ArgumentException("Play mode cannot be parsed");
            }

            return result;
        }

        /// <inheritdoc />
        public void SetMode(int channel, AwgStreamMode mode)
        {
            // Sends the AwgStreamMode member name after MODe, under OUTP rather than SOUR.
            this.Instrument.Command($"OUTP:AWG{channel}:MODe {mode.ToString()}");
        }

        /// <inheritdoc />
        public AwgStreamMode GetMode(int channel)
        {
            AwgStreamMode result;
            // Parsed the same way as GetPlayMode, but against AwgStreamMode.
            var success = Enum.TryParse(this.Instrument.Query($"OUTP:AWG{channel}:MODe?"), out result);
            if (!success)
            {
                throw new ArgumentException("Play mode cannot be parsed");
            }

            return result;
        }

        /// <inheritdoc />
        public void SetTriggerSource(int channel, TrigSource trigSource)
        {
            this.Instrument.Command($"TRIG:AWG{channel}:SOUR {trigSource.ToString()}");
        }

        /// <inheritdoc />
        public TrigSource GetTriggerSource(int channel)
        {
            TrigSource result;
            // Parses the reply into TrigSource; any reply that does not parse throws
            // ArgumentException.
            var success = Enum.TryParse(this.Instrument.Query($"TRIG:AWG{channel}:SOUR?"), out result);
            if (!success)
            {
                throw new ArgumentException("Play mode cannot be parsed");
            }

            return result;
        }

        /// <inheritdoc />
        public void SetTriggerSamplePacketCounters(int channel, uint sampleCounter, uint packetCounter)
        {
            Logger.Debug($"SetTriggerSamplePacketCounters, {sampleCounter}, {packetCounter}");
            // packetCounter goes into the high 32 bits and sampleCounter into the low 32 bits of
            // one 64-bit value. Both are uint, so the two never overlap. Example: packetCounter 2
            // and sampleCounter 5 give 2·2^32 + 5 = 8589934597, which is sent with the PSAM tag.
            var timerSpecialValue = (Convert.ToInt64(packetCounter) << 32) | Convert.ToInt64(sampleCounter);
            this.Instrument.Command($"TRIG:AWG{channel}:TIM {timerSpecialValue},PSAM");
        }

        /// <inheritdoc />
        public void SetTriggerSampleCounters(int channel, uint sampleCounter)
        {
            // The sample counter is sent alone, not packed, tagged SAMP.
            this.Instrument.Command($"TRIG:AWG{channel}:TIM {sampleCounter},SAMP");
        }

        /// <inheritdoc />
        public void SetTriggerPsPartitionCounters(int channel, uint partitionSize, uint packet, uint sample)
        {
            // partitionSize goes at bit 48, packet at bit 32 and sample in the low 32 bits, all
            // combined with OR, so a packet value wider than 16 bits shares bits with
            // partitionSize. Example: 1, 2, 3 give 2^48 + 2·2^32 + 3 = 281483566645251, sent with
            // the PSP tag.
            var timerSpecialValue = (Convert.ToInt64(partitionSize) << 48) | (Convert.ToInt64(packet) << 32) | Convert.ToInt64(sample);
            this.Instrument.Command($"TRIG:AWG{channel}:TIM {timerSpecialValue},PSP");
        }

        /// <inheritdoc />
        public void SetTriggerSystemCounter(int channel, ulong systemCounter)
        {
            // The 64-bit system counter is sent directly, tagged SYST.
            this.Instrument.Command($"TRIG:AWG{channel}:TIM {systemCounter},SYST");
        }

        /// <inheritdoc />
        public string[] GetTriggerTimer(int channel)
        {
            // Both comma and space separate fields and empty entries are dropped, so "5,SAMP" and
            // "5, SAMP" each split into two parts.
            char[] separators = new char[] { ',', ' ' };

            string[] result = this.Instrument.Query($"TRIG:AWG{channel}:TIM?").Split(separators, StringSplitOptions.RemoveEmptyEntries);

            // More than two parts throws ArgumentException; one or two parts are returned as
            // strings without further parsing.
            if (result.Length > 2)
            {
                throw new ArgumentException("Wrong output message lengh in GetTriggerTimer");
            }

            return result;
        }

        /// <inheritdoc />
        public void SetTechnologyPeriod(int channel, int packetPeriod, int samplePeriod)
        {
            // Packet period comes first and sample period second, the order GetTechnologyPeriod
            // reads back.
            this.Instrument.Command($"TRIG:AWG{channel}:TPER {packetPeriod},{samplePeriod}");
        }

        /// <inheritdoc />
        public void GetTechnologyPeriod(int channel, out int packetPeriod, out int samplePeriod)
        {
            string[] result = this.Instrument.Query($"TRIG:AWG{channel}:TPER?").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            // Exactly two comma-separated fields are required. int.Parse then throws
            // FormatException if either field is not an integer.
            if (result.Length != 2)
            {
                throw new ArgumentException("Wrong output message lengh in GetTriggerTimer");
            }

            packetPeriod = int.Parse(result[0]);
            samplePeriod = int.Parse(result[1]);
        }

        /// <inheritdoc />
        public AwgSamplingFrequency GetSampleFrequency(int channel)
        {
            AwgSamplingFrequency result;
            // The reply is multiplied by 1000, rounded to a whole number, and its text is parsed
            // as an enum value, so it must match a defined value. Example: 30.72 gives "30720".
            var success = Enum.TryParse(Math.Round(this.Instrument.Query($"SOUR:AWG{channel}:FS?").StringToDouble() * 1000).ToString(CultureInfo.InvariantCulture), out result);

            // Thrown when Enum.TryParse rejects the scaled, rounded text.
            if (!success)
            {
                throw new ArgumentException("Sampling Frequency cannot be parsed");
            }

            return result;
        }

        /// <inheritdoc />
        public void SetSampleFrequency(int channel, AwgSamplingFrequency fs)
        {
            // Inverse of GetSampleFrequency: the enum's integer value is divided by 1000.0 and
            // formatted with the invariant culture. Example: a member whose value is 30720 is sent
            // as 30.72.
            this.Instrument.Command($"SOUR:AWG{channel}:FS {((int)fs / 1000.0).ToString(CultureInfo.InvariantCulture)}");
        }

        /// <summary>
        /// Logs a warning, then re-raises with this board as sender and empty args, so subscribers
        /// never see the monitor's own sender.
        /// </summary>
        private void onBoardDisconnected(object sender, EventArgs e)
        {
            Logger.Warning("Board disconnected.");
            this.privateOnDisconnected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs on each register-change notification. The gate uses register values carried in
        /// model, but the adjust-power registers come from two further instrument queries.
        /// </summary>
        private void onAWGRegisterChange(object sender, InstrumentRegisterModel model)
        {
            // Bit 0 of both QUES and QUES_COND must be set before the adjust-power registers are
            // queried.
            const uint sStatesMask = 1;

            InstrumentRegister esr = model.FindRegister("ESR");
            InstrumentRegister quesCondReg = model.FindRegister("QUES_COND");
            InstrumentRegister quesRegEv = model.FindRegister("QUES");

            Logger.Info($"onAWGRegisterChange()quesEv {quesRegEv.Value} quesCond {quesCondReg.Value} ESR {esr.Value}");

            if ((quesRegEv.Value & sStatesMask) > 0 && (quesCondReg.Value & sStatesMask) > 0)
            {
                // Both values are read once and reused for all eight bit tests below.
                int quesCondAPowerReg = this.GetAdjustPowerQuestRegCond();
                int quesEvAPowerReg = this.GetAdjustPowerQuestRegEvent();

                // Each bit set in both the condition and event values raises PowerAdjusted once,
                // with bit k (0x1 << k) mapped to k + 1. Example: condition 0x5 and event 0x4
                // share only 0x4, so one event with argument 3 is raised.
                if ((quesCondAPowerReg & 0x1) > 0 && (quesEvAPowerReg & 0x1) > 0)
                {
                    this.privatePowerAdjusted?.Invoke(this, 1);
                }

                if ((quesCondAPowerReg & 0x2) > 0 && (quesEvAPowerReg & 0x2) > 0)
                {
                    this.privatePowerAdjusted?.Invoke(this, 2);
                }

                if ((quesCondAPowerReg & 0x4) > 0 && (quesEvAPowerReg & 0x4) > 0)
                {
                    this.privatePowerAdjusted?.Invoke(this, 3);
                }

                if ((quesCondAPowerReg & 0x8) > 0 && (quesEvAPowerReg & 0x8) > 0)
                {
                    this.privatePowerAdjusted?.Invoke(this, 4);
                }

                if ((quesCondAPowerReg & 0x10) > 0 && (quesEvAPowerReg & 0x10) > 0)
                {
                    this.privatePowerAdjusted?.Invoke(this, 5);
                }

                if ((quesCondAPowerReg & 0x20) > 0 && (quesEvAPowerReg & 0x20) > 0)
                {
                    this.privatePowerAdjusted?.Invoke(this, 6);
                }

                if ((quesCondAPowerReg & 0x40) > 0 && (quesEvAPowerReg & 0x40) > 0)
                {
                    this.privatePowerAdjusted?.Invoke(this, 7);
                }

                // 0x80 maps to 8, the highest bit tested; bits above it are ignored. Several
                // shared bits raise several events in ascending order.
                if ((quesCondAPowerReg & 0x80) > 0 && (quesEvAPowerReg & 0x80) > 0)
                {
                    this.privatePowerAdjusted?.Invoke(this, 8);
                }
            }
        }
    }
}
