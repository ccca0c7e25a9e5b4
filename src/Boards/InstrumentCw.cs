/*
 * Sends per-channel SCPI-style commands and queries under OUTP:CW and SOUR:CW for output state,
 * antenna mapping, frequency offset with its limits, RF frequency, and power with its limits and
 * actual value. It also reads and writes the instrument-wide adjust-power questionable registers
 * under STAT:QUES:APOW. Numeric setters skip NaN, and parsing getters throw on replies that do not
 * fit. PowerAdjusted and BoardDisconnected share one IInstrumentMonitor, which is started by the
 * first subscriber of either and stopped only when both have none. Register changes with bit 0 of
 * QUES and QUES_COND set trigger queries of the adjust-power condition and event registers, and
 * PowerAdjusted is raised once per bit common to both.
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

    /// <inheritdoc cref="IInstrumentCw2"/>
    public class InstrumentCw : InstrumentBase, IInstrumentCw2
    {
        /// <summary>
        /// The logger used by instances of this class.
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("CW");

        /// <summary>
        /// Gets the register model used when registering for event or register change
        /// notification for this board.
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
        /// Shared by both events; whichever remove accessor runs last stops it, since each checks
        /// the other event's delegate.
        /// </summary>
        private readonly IInstrumentMonitor EventSource;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentCw"/> class.
        /// </summary>
        /// <param name="instrument">
        /// The <see cref="ISynchronizedInstrument"/> that is the instrument host that is actually used to invoke the instrument.
        /// </param>
        /// <param name="monitor">
        /// The InstrumentMonitor used for obtaining events and notifications.
        /// </param>
        public InstrumentCw(ISynchronizedInstrument instrument, IInstrumentMonitor monitor)
            : base(instrument)
        {
            // Only stored; handlers are attached lazily by the event accessors.
            this.EventSource = monitor;
        }

        /// <summary>
        /// Backing delegate for PowerAdjusted; BoardDisconnected's remove accessor checks it before
        /// stopping the monitor.
        /// </summary>
        private event EventHandler<int> privatePowerAdjusted;

        /// <inheritdoc />
        public event EventHandler<int> PowerAdjusted
        {
            add
            {
                // onCwRegisterChange is hooked once, on the first power subscriber, whether or not
                // BoardDisconnected already started the monitor.
                if (this.privatePowerAdjusted == null)
                {
                    this.EventSource.OnRegisterChange += this.onCwRegisterChange;
                }

                // Skipped when BoardDisconnected has already started monitoring.
                if (!this.EventSource.IsMonitoring)
                {
                    this.EventSource.StartMonitoring();
                }

                // Duplicate subscriptions are kept as separate entries, each needing its own
                // removal.
                this.privatePowerAdjusted += value;
            }

            remove
            {
                this.privatePowerAdjusted -= value;
                // The last power subscriber detaches the register handler; the monitor stops only
                // when no BoardDisconnected subscribers remain.
                if (this.privatePowerAdjusted == null)
                {
                    this.EventSource.OnRegisterChange -= this.onCwRegisterChange;
                    if (this.privateOnDisconnected == null && this.EventSource.IsMonitoring)
                    {
                        this.EventSource.StopMonitoring();
                    }
                }
            }
        }

        /// <summary>
        /// Backing delegate for BoardDisconnected, also read by PowerAdjusted's remove accessor.
        /// </summary>
        private event EventHandler privateOnDisconnected;

       /// <summary>
        /// Occurs when the instrument or communication session is unexpectedly closed.
        /// </summary>
        public event EventHandler BoardDisconnected
        {
            add
            {
                // Monitoring starts before the Disconnected forwarder is hooked, the reverse of
                // the order PowerAdjusted uses.
                if (!this.EventSource.IsMonitoring)
                {
                    this.EventSource.StartMonitoring();
                }

                if (this.privateOnDisconnected == null)
                {
                    // Hooked only for the first subscriber, so each monitor disconnect reaches
                    // onBoardDisconnected once.
                    this.EventSource.Disconnected += this.onBoardDisconnected;
                }

                this.privateOnDisconnected += value;
            }

            remove
            {
                this.privateOnDisconnected -= value;

                // The last disconnect subscriber detaches the forwarder and stops the monitor,
                // unless PowerAdjusted is still subscribed.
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

        /// <inheritdoc />
        public void SetState(int channel, bool b)
        {
            var state = b ? "ON" : "OFF";
            this.Instrument.Command($"OUTP:CW{channel}:STAT {state}");
        }

        /// <inheritdoc />
        public bool GetState(int channel)
        {
            var state = this.Instrument.Query($"OUTP:CW{channel}:STAT?");
            // Any reply other than exactly "1" or "0" throws an ArgumentException quoting the
            // reply.
            if (!(state == "1" || state == "0"))
            {
                throw new ArgumentException("Incorrect Value in GetState -> " + state);
            }

            return state == "1";
        }

        /// <inheritdoc  />
        public void SetMapping(int channel, int[] antennaConnectors)
        {
            // The antenna connector list is formatted by Utils.ArrayToString and appended after
            // MAP.
            this.Instrument.Command($"OUTP:CW{channel}:MAP {Utils.ArrayToString(antennaConnectors)}");
        }

        /// <inheritdoc />
        public int GetMapping(int channel)
        {
            // The reply must be a single integer; Convert.ToInt32 throws FormatException
            // otherwise.
            return Convert.ToInt32(this.Instrument.Query($"OUTP:CW{channel}:MAP?"));
        }

        /// <inheritdoc />
        public double GetFrequencyOffset(int channel)
        {
            return this.Instrument.Query($"SOUR:CW{channel}:FREQ?").StringToDouble();
        }

        /// <inheritdoc />
        public double GetMaxFrequencyOffset(int channel)
        {
            // The minimum and maximum offsets are only reported; SetFrequencyOffset does not check
            // values against them.
            return this.Instrument.Query($"SOUR:CW{channel}:FREQ:MAX?")
              .StringToDouble();
        }

        /// <inheritdoc />
        public double GetMinFrequencyOffset(int channel)
        {
            return this.Instrument.Query($"SOUR:CW{channel}:FREQ:MIN?")
              .StringToDouble();
        }

        /// <inheritdoc />
        public void SetFrequencyOffset(int channel, double freq)
        {
            // NaN frequencies are dropped with no command and no error. Other values are sent with
            // a point as decimal separator, through the invariant culture.
            if (!double.IsNaN(freq))
            {
                this.Instrument.Command($"SOUR:CW{channel}:FREQ {freq.ToString(CultureInfo.InvariantCulture)}");
            }
        }

        /// <inheritdoc />
        public void SetRfFrequency(int channel, double rfFrequency)
        {
            // Same NaN rule for the RF frequency.
            if (!double.IsNaN(rfFrequency))
            {
                this.Instrument.Command($"SOUR:CW{channel}:RFFR {rfFrequency.ToString(CultureInfo.InvariantCulture)}");
            }
        }

        /// <inheritdoc />
        public double GetRfFrequency(int channel)
        {
            return this.Instrument.Query($"SOUR:CW{channel}:RFFR?").StringToDouble();
        }

        /// <inheritdoc />
        public void SetPower(int channel, double power)
        {
            // A NaN power is skipped, leaving the instrument setting as it was.
            if (!double.IsNaN(power))
            {
                this.Instrument.Command($"SOUR:CW{channel}:POW {power.ToString(CultureInfo.InvariantCulture)}");
            }
        }

        /// <inheritdoc />
        public double GetPower(int channel)
        {
            return this.Instrument.Query($"SOUR:CW{channel}:POW?").StringToDouble();
        }

        /// <inheritdoc />
        public double GetActualPower(int channel)
        {
            // Queries POW:ACT, a different query from the POW? used by GetPower.
            return this.Instrument.Query($"SOUR:CW{channel}:POW:ACT?").StringToDouble();
        }

        /// <inheritdoc />
        public double GetMaxPower(int channel)
        {
            return this.Instrument.Query($"SOUR:CW{channel}:POW:MAX?")
              .StringToDouble();
        }

        /// <inheritdoc />
        public double GetMinPower(int channel)
        {
            return this.Instrument.Query($"SOUR:CW{channel}:POW:MIN?")
              .StringToDouble();
        }

        /// <inheritdoc />
        public void SetAdjustPowerQuestRegEnable(int mask)
        {
            // The mask applies to the whole instrument; no channel appears in the command.
            this.Instrument.Command($"STAT:QUES:APOW:ENAB {mask}");
        }

         /// <inheritdoc />
        public int GetAdjustPowerQuestRegEnable()
        {
            var maskString = this.Instrument
              .Query("STAT:QUES:APOW:ENAB?");

            // int.Parse throws FormatException on a non-integer reply and OverflowException
            // outside the Int32 range.
            return int.Parse(maskString);
        }

         /// <inheritdoc />
        public int GetAdjustPowerQuestRegEvent()
        {
            var maskString = this.Instrument
            .Query("STAT:QUES:APOW:EVEN?");

            return int.Parse(maskString);
        }

         /// <inheritdoc />
        public int GetAdjustPowerQuestRegCond()
        {
            // onCwRegisterChange calls this together with GetAdjustPowerQuestRegEvent and tests
            // their bits in pairs.
            var maskString = this.Instrument
              .Query("STAT:QUES:APOW:COND?");

            return int.Parse(maskString);
        }

        private void onBoardDisconnected(object sender, EventArgs e)
        {
            Logger.Warning("Board Disconnected.");

            // Re-raised with this board as sender and empty args, not the monitor's own sender and
            // arguments.
            this.privateOnDisconnected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs for every register-change notification, but queries the instrument only when bit 0
        /// of both QUES and QUES_COND in the given model is set.
        /// </summary>
        private void onCwRegisterChange(object sender, InstrumentRegisterModel model)
        {
            const uint sStatesMask = 1;

            InstrumentRegister esr = model.FindRegister("ESR");
            InstrumentRegister questCondReg = model.FindRegister("QUES_COND");
            InstrumentRegister questRegEv = model.FindRegister("QUES");

            Logger.Info($"onCwRegisterChange()quesEv {questRegEv.Value} quesCond {questCondReg.Value} ESR {esr.Value}");

            if ((questRegEv.Value & sStatesMask) > 0 && (questCondReg.Value & sStatesMask) > 0)
            {
                // Two extra queries per qualifying notification; both values are reused across all
                // eight bit tests.
                int updatedCoder = this.GetAdjustPowerQuestRegCond();
                int quesEvAPowerReg = this.GetAdjustPowerQuestRegEvent();

                // A bit set in both values raises PowerAdjusted with the bit index plus one.
                // Example: condition 0x3 and event 0x2 share only 0x2, so one event with argument
                // 2 is raised.
                if ((updatedCoder & 0x1) > 0 && (quesEvAPowerReg & 0x1) > 0)
                {
                    this.privatePowerAdjusted?.Invoke(this, 1);
                }

                if ((updatedCoder & 0x2) > 0 && (quesEvAPowerReg & 0x2) > 0)
                {
                    this.privatePowerAdjusted?.Invoke(this, 2);
                }

                if ((updatedCoder & 0x4) > 0 && (quesEvAPowerReg & 0x4) > 0)
                {
                    this.privatePowerAdjusted?.Invoke(this, 3);
                }

                if ((updatedCoder & 0x8) > 0 && (quesEvAPowerReg & 0x8) > 0)
                {
                    this.privatePowerAdjusted?.Invoke(this, 4);
                }

                if ((updatedCoder & 0x10) > 0 && (quesEvAPowerReg & 0x10) > 0)
                {
                    this.privatePowerAdjusted?.Invoke(this, 5);
                }

                if ((updatedCoder & 0x20) > 0 && (quesEvAPowerReg & 0x20) > 0)
                {
                    this.privatePowerAdjusted?.Invoke(this, 6);
                }

                if ((updatedCoder & 0x40) > 0 && (quesEvAPowerReg & 0x40) > 0)
                {
                    this.privatePowerAdjusted?.Invoke(this, 7);
                }

                // 0x80 maps to 8. Several shared bits raise several events in ascending order, and
                // bits above 0x80 raise none.
                if ((updatedCoder & 0x80) > 0 && (quesEvAPowerReg & 0x80) > 0)
                {
                    this.privatePowerAdjusted?.Invoke(this, 8);
                }
            }
        }
    }
}
