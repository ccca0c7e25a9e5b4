/*
 * Drives a TTG trigger board by sending text SCPI commands and queries through the instrument
 * passed to the base class. There is one method per setting, mostly addressed by connector number
 * as TTG:TRG{n}. Setters format values into command strings, and getters parse the reply and throw
 * when it is not in the expected form. Trigger notifications take a separate path: subscribing to
 * TriggerGenerated hooks the injected monitor's register-change event, and onTtgRegisterChange
 * turns set bits in the OPER registers into events carrying connector numbers 1 to 4.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Keysight.HiSlip.Client.Instruments;
using Keysight.Uxm.Platform.Boards.Interfaces;
using Keysight.Uxm.Platform.Logging;

// ReSharper disable once CheckNamespace
namespace Keysight.Uxm.Platform.Boards
{
    public class InstrumentTtg : InstrumentBase, IInstrumentTtg2
    {
        /// <summary>
        /// Shared by all instances; onTtgRegisterChange logs every register snapshot it receives
        /// through it.
        /// </summary>
        protected static System.Diagnostics.TraceSource Logger = TraceManager.Create("TTG");

        /// <summary>
        /// OPER and OPER_COND are created with 15, which covers exactly the four low bits that
        /// onTtgRegisterChange tests. STB bit 128 is related to both OPER registers, while bit 32
        /// leads to ESR.
        /// </summary>
        public static readonly InstrumentRegisterModel RegisterModel = new InstrumentRegisterModel
        (
            new List<InstrumentRegister>
            {
                InstrumentRegister.CreateRegister("STB", 168),
                InstrumentRegister.CreateRegister("ESR", 180), // For PXI errors
                InstrumentRegister.CreateRegister("OPER", 15), // 1,2,3,4 Timed trigger detected
                InstrumentRegister.CreateRegister("OPER_COND", 15) // 1,2,3,4 Timed trigger current cond reg
            },
            new List<InstrumentRegisterRelation>
            {
                new InstrumentRegisterRelation("STB", "ESR", 32), // Error : PXI
                new InstrumentRegisterRelation("STB", "OPER_COND", 128),
                new InstrumentRegisterRelation("STB", "OPER", 128) // 1,2,3,4 Timed trigger detected
            }
        );

        public InstrumentTtg(ISynchronizedInstrument instrument, IInstrumentMonitor monitor):
            base (instrument)
        {
            // The monitor is used only by the TriggerGenerated accessors, so constructing the
            // object starts no monitoring.
            EventSource = monitor;
        }

        public void SetInstrumentState(bool b)
        {
            // This command takes ON/OFF words, while the per-connector state command below sends 1
            // or 0.
            string onOff = b ? "ON" : "OFF";
            Instrument.Command($"TTG:STATE {onOff}");
        }
        public void SetTriggerState(int connector, bool state)
        {
            // Convert.ToInt32 turns true into 1 and false into 0.
            Instrument.Command($"TTG:TRG{connector}:STATe {Convert.ToInt32(state)}");
        }

        public bool GetTriggerState(int connector)
        {
            var ret = Instrument.Query($"TTG:TRG{connector}:STATe?");
            // Only the exact strings "1" and "0" are accepted; any other reply throws
            // ArgumentException instead of being guessed at.
            if (ret != "1" && ret != "0")
            {
                throw new ArgumentException("Incorrect Value in GetState -> " + ret);
            }

            return ret == "1" ? true : false;
        }

        public void SetTriggerType(int connector, TrigType type)
        {
            // The enum is written by its member name, so member names must match the instrument's
            // keywords.
            Instrument.Command($"TTG:TRG{connector}:TYPE {type}");
        }

        public TrigType GetTriggerType(int connector)
        {
            TrigType ret;
            // The TryParse result is not checked, so a reply that matches no member yields
            // default(TrigType) rather than an exception.
            Enum.TryParse(Instrument.Query($"TTG:TRG{connector}:TYPE?"), out ret);
            return ret;
        }

        public void SetTriggerTechnologies(int connInt, int technologyPacketPeriod, int technologySamplePeriod)
        {
            // Both periods travel in one command as a comma-separated pair, with the packet period
            // first.
            Instrument.Command($"TTG:TRG{connInt}:TPERiod {technologyPacketPeriod},{technologySamplePeriod}");
        }

        public string GetTriggerTechnologies(int connInt)
        {
            // The raw reply is returned unparsed, so callers must split the comma-separated pair
            // themselves.
            var ret = Instrument.Query($"TTG:TRG{connInt}:TPERiod?"); // "5,776"
            return ret;
        }

        public void SetGSignalDelay(int connector, int delay)
        {
            Instrument.Command($"TTG:TRG{connector}:GSIG:ODEL {delay}");
        }

        public int GetGSignalDelay(int connector)
        {
            // int.Parse throws FormatException when the reply is not a plain integer; every
            // integer getter in this class behaves the same way.
            return int.Parse(Instrument.Query($"TTG:TRG{connector}:GSIG:ODEL?"));
        }

        public void SetGSignalPattern(int connector, bool[] pattern)
        {
            // Each flag becomes one digit and the digits are sent inside double quotes, so
            // {true,false,true} is sent as "101". An empty array sends an empty quoted string.
            var ptn = new List<int>();
            foreach (bool val in pattern)
            {
                ptn.Add(val ? 1 : 0);
            }

            Instrument.Command($"TTG:TRG{connector}:GSIG:PATT \"{string.Join("", ptn)}\"");
        }

        public bool[] GetGSignalPattern(int connector)
        {
            char[] delimiterChar = { '"' };
            // Trim strips the enclosing double quotes so that only the pattern characters remain.
            var data = Instrument.Query($"TTG:TRG{connector}:GSIG:PATT?").Trim(delimiterChar); // {"0110"} {"x11x01x10100"}

            var ret = new bool[data.Length];
            int i = 0;
            foreach (char x in data)
            {
                // Any character other than '1' reads as false, so "x11x01" gives
                // false,true,true,false,false,true.
                ret[i++] = x == '1' ? true : false;
            }

            return ret;
        }

        public void SetGSignalTriggerSystemCounter(int connector, ulong counter)
        {
            // The 64-bit system counter is sent unchanged, with no packing.
            Instrument.Command($"TTG:TRG{connector}:GSIG:TIME SYST, {counter}");
        }

        public void SetGSignalTriggerPacketCounter(int connector, uint packet, uint sample)
        {
            // Packet goes into the upper 32 bits and sample into the lower 32 bits. For example,
            // packet 5 and sample 776 give 5·2^32 + 776 = 21474837256. The double casts leave uint
            // values unchanged.
            var counter = (Convert.ToInt64((double)packet) << 32) | Convert.ToInt64((double)sample);
            Instrument.Command($"TTG:TRG{connector}:GSIG:TIME PSAM, {counter}");
        }

        public void SetGSignalTriggerSampleCounter(int connector, uint sample)
        {
            // Only the sample count is sent, with no packing.
            Instrument.Command($"TTG:TRG{connector}:GSIG:TIME SAMP, {sample}");
        }

        public void SetGSignalTriggerPsPartitionCounter(int connector, ushort packet, ushort partitionSize, uint sample)
        {
            // PartitionSize goes into bits 48–63, packet into bits 32–47 and sample into bits
            // 0–31. Shifts bind tighter than |, so no extra parentheses are needed. For example,
            // partitionSize 1, packet 2 and sample 3 give 281483566645251.
            var counter = (Convert.ToInt64(partitionSize) << 48) | Convert.ToInt64(packet) << 32 | Convert.ToInt64(sample);
            Instrument.Command($"TTG:TRG{connector}:GSIG:TIME PSP, {counter}");
        }

        public void GetGSignalTriggerTime(int connector, out CounterType counterType, out ulong counter)
        {
            char[] delim = { ' ', ',', 'h', '#' };
            // Splitting on space, comma, 'h' and '#' and dropping empty entries turns "SYST, 0,"
            // into ["SYST","0"]. Any other token count throws.
            var ret = Instrument.Query($"TTG:TRG{connector}:GSIG:TIME?").Split(delim, StringSplitOptions.RemoveEmptyEntries);
            // Only required Array length = 2 "SYST, 0,"

            if (ret.Length != 2)
            {
                throw new ArgumentException("Command SCPI GetTimedTriggerTime error. length must be 2");
            }

            // The first token must parse as a CounterType member, and the second is read as a
            // decimal ulong.
            if (!Enum.TryParse(ret[0], out counterType))
            {
                throw new ArgumentException("Command SCPI GetTimedTriggerTime error. Cannot parse the counter Type");
            }

            // ulong.Parse throws when the counter token is not numeric or does not fit in 64 bits.
            counter = ulong.Parse(ret[1]);
        }

        public void SetTimedDelay(int connector, int delay)
        {
            // The TIM: subtree mirrors the GSIG: methods above and adds period and width; values
            // are sent without range checks.
            Instrument.Command($"TTG:TRG{connector}:TIM:ODEL {delay}");
        }

        public int GetTimedDelay(int connector)
        {
            return int.Parse(Instrument.Query($"TTG:TRG{connector}:TIM:ODEL?"));
        }

        public void SetTimedPeriod(int connector, int period)
        {
            Instrument.Command($"TTG:TRG{connector}:TIM:PER {period}");
        }

        public int GetTimedPeriod(int connector)
        {
            return int.Parse(Instrument.Query($"TTG:TRG{connector}:TIM:PER?"));
        }

        public void SetTimedWidth(int connector, int width)
        {
            Instrument.Command($"TTG:TRG{connector}:TIM:WIDT {width}");
        }

        public int GetTimedWidth(int connector)
        {
            return int.Parse(Instrument.Query($"TTG:TRG{connector}:TIM:WIDT?"));
        }

        public void SetTimedTriggerSystemCounter(int connector, ulong counter)
        {
            Instrument.Command($"TTG:TRG{connector}:TIM:TIME SYST, {counter}");
        }

        public void SetTimedTriggerPacketCounter(int connector, uint packet, uint sample)
        {
            // This uses the same 32/32 packing as the GSIG packet counter.
            var counter = (Convert.ToInt64((double)packet) << 32) | Convert.ToInt64((double)sample);
            Instrument.Command($"TTG:TRG{connector}:TIM:TIME PSAM, {counter}");
        }

        public void SetTimedTriggerSampleCounter(int connector, uint sample)
        {
            Instrument.Command($"TTG:TRG{connector}:TIM:TIME SAMP, {sample}");
        }

        public void SetTimedTriggerPsPartitionCounter(int connector, ushort packet, ushort partitionSize, uint sample)
        {
            // This uses the same 16/16/32 bit packing as the GSIG version; the double casts leave
            // these integer values unchanged.
            var counter = (Convert.ToInt64((double)partitionSize) << 48) | Convert.ToInt64((double)packet) << 32 | Convert.ToInt64((double)sample);
            Instrument.Command($"TTG:TRG{connector}:TIM:TIME PSP, {counter}");
        }

        public void GetTimedTriggerTime(int connector, out CounterType counterType, out ulong counter)
        {
            char[] delim = { ' ', ',', 'h', '#' };
            // The reply is parsed exactly like the one in GetGSignalTriggerTime, with the same
            // token-count and enum checks.
            var ret = Instrument.Query($"TTG:TRG{connector}:TIM:TIME?").Split(delim, StringSplitOptions.RemoveEmptyEntries);
            // Only required Array length = 2 "SYST, 0,"

            if (ret.Length != 2)
            {
                throw new ArgumentException("Command SCPI GetTimedTriggerTime error. length must be 2");
            }

            if (!Enum.TryParse(ret[0], out counterType))
            {
                throw new ArgumentException("Command SCPI GetTimedTriggerTime error. Cannot parse the counter Type");
            }

            counter = ulong.Parse(ret[1]);
        }

        public int GetMtOutWidth(int connector)
        {
            return int.Parse(Instrument.Query($"TTG:TRG{connector}:MTO:WIDT?"));
        }

        public void SetMtOutWidth(int connector, int width)
        {
            Instrument.Command($"TTG:TRG{connector}:MTO:WIDT {width}");
        }

        public int GetMtOutMode(int connector)
        {
            // Returns the raw integer, whereas SetMtOutMode takes a bool and sends it as 1 or 0.
            return int.Parse(Instrument.Query($"TTG:TRG{connector}:MTO:CMOD?"));
        }

        public void SetMtOutMode(int connector, bool mode)
        {
            int srqMode = mode ? 1 : 0;
            Instrument.Command($"TTG:TRG{connector}:MTO:CMOD {srqMode}");
        }

        public int GetMtOutDelay()
        {
            // This is the only query here that addresses TTG:TRG without a connector number.
            return int.Parse(Instrument.Query("TTG:TRG:MTO:DEL?"));
        }

        public void SetMtOutChannel(int connector, int captureChannel)
        {
            Instrument.Command($"TTG:TRG{connector}:MTO:CCH {captureChannel}");
        }

        public int GetMtOutChannel(int connector)
        {
            return int.Parse(Instrument.Query($"TTG:TRG{connector}:MTO:CCH?"));
        }

        public void SetMtInChannel(int connector, int captureChannel)
        {
            Instrument.Command($"TTG:TRG{connector}:MTIN:CCH {captureChannel}");
        }

        public int GetMtInChannel(int connector)
        {
            return int.Parse(Instrument.Query($"TTG:TRG{connector}:MTIN:CCH?"));
        }

        public void SetTriggerExtraWidth(int connector, int width)
        {
            Instrument.Command($"TTG:TRG{connector}:PTO:EWID {width}");
        }

        public void SetTriggerPolarity(int connector, bool polarity)
        {
            // Sends 1 for true and 0 for false; GetTriggerPolarity reads any nonzero reply back as
            // true.
            if (polarity)
            {
                Instrument.Command($"TTG:TRG{connector}:POLarity 1");
            }
            else
            {
                Instrument.Command($"TTG:TRG{connector}:POLarity 0");
            }
        }

        public void SetProtocolTriggerConfiguration(int connector, int delay, int ewidth, bool polarity)
        {
            string intPolarity = polarity ? "1" : "0";

            // The four commands are joined with ";:" so that each restarts from the SCPI root.
            // This sets type PTO, polarity, delay and extra width in a single write.
            Instrument.Command($"TTG:TRG{connector}:TYPE PTO;:TTG:TRG{connector}:POLarity {intPolarity};:TTG:TRG{connector}:PTO:DEL {delay};:TTG:TRG{connector}:PTO:EWID {ewidth}");
        }

        public void SetTriggerDelay(int connector, int delay)
        {
            Instrument.Command($"TTG:TRG{connector}:PTO:DEL {delay}");
        }

        public int GetTriggerExtraWidth(int connector)
        {
            // Queries EWIDth, the long form of the EWID keyword that the setter sends.
            return int.Parse(Instrument.Query($"TTG:TRG{connector}:PTO:EWIDth?"));
        }

        public bool GetTriggerPolarity(int connector)
        {
            return int.Parse(Instrument.Query($"TTG:TRG{connector}:POLarity?")) != 0;
        }

        public int GetTriggerDelay(int connector)
        {
            return int.Parse(Instrument.Query($"TTG:TRG{connector}:PTO:DEL?"));
        }
        /// <summary>
        /// This subscription to the monitor's register-change event is added and removed only by
        /// the TriggerGenerated accessors.
        /// </summary>
        private readonly IInstrumentMonitor EventSource;
        /// <summary>
        /// Backing delegate for the explicitly implemented TriggerGenerated event. It is null when
        /// no handler is attached, which is how the remove accessor detects the last unsubscribe.
        /// </summary>
        private event EventHandler<int> privateTriggerGenerated;
        event EventHandler<int> IInstrumentTtg.TriggerGenerated
        {
            add
            {
                // The register handler is attached and monitoring is started only when the monitor
                // is not already running; later subscribers just join the delegate list.
                if (!this.EventSource.IsMonitoring)
                {
                    this.EventSource.OnRegisterChange += this.onTtgRegisterChange;
                    this.EventSource.StartMonitoring();
                }

                this.privateTriggerGenerated += value;
            }

            remove
            {
                this.privateTriggerGenerated -= value;
                // When the last handler leaves, the register handler is detached and monitoring is
                // stopped if it is still running.
                if (this.privateTriggerGenerated == null)
                {
                    this.EventSource.OnRegisterChange -= this.onTtgRegisterChange;
                    if (this.EventSource.IsMonitoring)
                    {
                        this.EventSource.StopMonitoring();
                    }
                }
            }
        }


        /// <summary>
        /// Handles each register-change notification raised by the monitor.
        /// </summary>
        private void onTtgRegisterChange(object sender, InstrumentRegisterModel model)
        {
            var esr = model.FindRegister("ESR");
            var operRegister = model.FindRegister("OPER");
            var operConditionRegister = model.FindRegister("OPER_COND");

            Logger.Info($"onTtgRegisterChange() operEv {operRegister.Value} operCond {operConditionRegister.Value} ESR {esr.Value}");

            // Each of the four low bits maps to one connector, from 0x1 for connector 1 up to 0x8
            // for connector 4. An event fires only when that bit is set in both OPER and
            // OPER_COND. For example, OPER 0x5 with OPER_COND 0x4 raises one event carrying 3.
            // Several matching bits raise several events in connector order, and ESR is only
            // logged.
            if ((operRegister.Value & 0x1) > 0)
            {
                if ((operConditionRegister.Value & 0x1) > 0)
                {
                    this.privateTriggerGenerated?.Invoke(this, 1);
                }
            }

            if ((operRegister.Value & 0x2) > 0)
            {
                if ((operConditionRegister.Value & 0x2) > 0)
                {
                    this.privateTriggerGenerated?.Invoke(this, 2);
                }
            }

            if ((operRegister.Value & 0x4) > 0)
            {
                if ((operConditionRegister.Value & 0x4) > 0)
                {
                    this.privateTriggerGenerated?.Invoke(this, 3);
                }
            }

            if ((operRegister.Value & 0x8) > 0)
            {
                if ((operConditionRegister.Value & 0x8) > 0)
                {
                    this.privateTriggerGenerated?.Invoke(this, 4);
                }
            }

            return;
        }


        public int GetFirstTriggerEventRegister()
        {
            throw new NotImplementedException("NOT IMPLEMENTED. SEE PLT001-ICD-132");
        }

        public int GetFirstTriggerOperCondRegister()
        {
            throw new NotImplementedException("NOT IMPLEMENTED. SEE PLT001-ICD-132");
        }

        public int SetFirstTriggerOperationMask(int mask)
        {
            throw new NotImplementedException("NOT IMPLEMENTED. SEE PLT001-ICD-132");
        }
    }
}
