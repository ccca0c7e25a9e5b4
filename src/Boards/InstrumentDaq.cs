/*
 * Drives a multi-channel capture instrument by sending text commands and parsing text replies
 * through the inherited Instrument. It also turns register changes from an IInstrumentMonitor into
 * per-channel capture-ready events and into board-disconnected events. The CaptureStarted flags,
 * indexed by channel minus one, are set by InitiateCapture and cleared by abort, Reset or a
 * successful Fetch. Fetch refuses a channel whose flag is clear, and capture-ready events are
 * raised only for channels whose flag is set. Monitoring starts when a subscriber is added to
 * either event and stops once neither event has subscribers left.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Keysight.HiSlip.Client.Instruments;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Boards.Interfaces;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments;

namespace Keysight.Uxm.Platform.Boards
{
    public class InstrumentDaq : InstrumentBase, IInstrumentDaq2
    {
        protected static TraceSource Logger = TraceManager.Create("DAQ");

        /// <summary>
        /// Bit mask for each channel in the operation registers: entry i belongs to channel i + 1,
        /// so channel 1 is tested with 16 and channel 3 with 1. OnDaqRegisterChange walks this
        /// array by index, so the order fixes which channel number an event carries.
        /// </summary>
        private static uint[] CHANNEL_MASKS =
        {
            16u,
            128u,
            1u,
            8u
        };

        /// <summary>
        /// Names three status registers and links STB to the two operation registers through a
        /// mask. OnDaqRegisterChange looks registers up by the names "OPER" and "OPER_COND" in the
        /// model the monitor passes in, so those names must be present there.
        /// </summary>
        public static readonly InstrumentRegisterModel RegisterModel =
           new InstrumentRegisterModel(new InstrumentRegister[]
           {
                // STB Registry
                InstrumentRegister.CreateRegister("STB", 128u),
                InstrumentRegister.CreateRegister("OPER", 153u),
                InstrumentRegister.CreateRegister("OPER_COND", 153u)
           },
           new InstrumentRegisterRelation[]
           {
                new InstrumentRegisterRelation(
                    "STB", "OPER", 128u),
                new InstrumentRegisterRelation(
                    "STB", "OPER_COND", 128u)
           });

        /// <summary>
        /// Monitor supplied by the caller that raises register-change and disconnect notifications.
        /// Dispose disposes it, and Clone hands the same monitor to the copy.
        /// </summary>
        private readonly IInstrumentMonitor EventSource;

        /// <summary>
        /// One flag per channel, index channel - 1, consulted by Fetch and by OnDaqRegisterChange;
        /// four entries, so only channels 1 to 4 are valid anywhere a flag is read or written.
        /// </summary>
        private bool[] CaptureStarted;
        /// <summary>
        /// Union of all CHANNEL_MASKS, filled in the constructor; 16 | 128 | 1 | 8 gives 153. It
        /// lets the register handler skip changes that touch no channel bit at all.
        /// </summary>
        private static uint ALL_CHANNEL_MASKS;

        /// <summary>
        /// Backing delegate for BoardDisconnected; whether it is null tells the accessors if
        /// onBoardDisconnected is attached to the monitor's Disconnected event.
        /// </summary>
        private event EventHandler privateOnDisconnected;
        public event EventHandler BoardDisconnected
        {
            // Monitoring is requested on every add, which is harmless because StartMonitoring does
            // nothing while the monitor already runs. The monitor's Disconnected hook is attached
            // only for the first subscriber, so one disconnect reaches each subscriber once.
            add
            {
                StartMonitoring();
                if (privateOnDisconnected == null) EventSource.Disconnected += onBoardDisconnected;
                privateOnDisconnected += value;
            }
            remove
            {
                privateOnDisconnected -= value;
                // Null once the last subscriber is removed. Only then does monitoring stop, and
                // only when no capture-ready subscribers share the same monitor.
                if (privateOnDisconnected == null)
                {
                    EventSource.Disconnected -= onBoardDisconnected;
                    if (privateOnCaptureReady == null) StopMonitoring();
                }
            }
        }

        /// <summary>
        /// Backing delegate for OnCaptureReady; the int argument is the 1-based channel number.
        /// </summary>
        private event EventHandler<int> privateOnCaptureReady;
        public event EventHandler<int> OnCaptureReady
        {
            // No per-event hook is added to the monitor here; capture readiness arrives through
            // OnDaqRegisterChange, which StartMonitoring attaches.
            add
            {
                StartMonitoring();
                privateOnCaptureReady += value;
                Logger.Info($"Added Instrument DAQ OnCaptureReady, TotalCount == {privateOnCaptureReady?.GetInvocationList().Length}");
            }
            remove
            {
                privateOnCaptureReady -= value;
                Logger.Info($"Removed Instrument DAQ OnCaptureReady, TotalCount == {privateOnCaptureReady?.GetInvocationList().Length}");
                // With no capture-ready or disconnect subscribers left, the register-change handler
                // is dropped so the monitor does not keep polling for nobody.
                if (privateOnCaptureReady == null && privateOnDisconnected == null) StopMonitoring();
            }
        }

        /// <summary>
        /// The OR loop only ever sets the same four bits, so running it again for each new instance
        /// leaves the shared static value unchanged.
        /// </summary>
        public InstrumentDaq(ISynchronizedInstrument instrument, IInstrumentMonitor monitor) : base(instrument)
        {
            foreach (var channelMask in CHANNEL_MASKS)
            {
                ALL_CHANNEL_MASKS |= channelMask;
            }
            EventSource = monitor;
            CaptureStarted = new bool[4];
        }

        /// <summary>
        /// Drops every capture-ready subscriber and marks all four channels as not started before
        /// the base reset runs; BoardDisconnected subscribers stay attached.
        /// </summary>
        public override void Reset()
        {
            // The handlers are removed through the public remove accessor, so monitoring stops
            // after the last one goes unless disconnect subscribers remain. Only the first pass of
            // the loop finds any handlers; later
            // passes just clear the flags.
            for (int i = 0; i < 4; i++)
            {
                if (privateOnCaptureReady != null)
                {
                    foreach (EventHandler<int> handler in privateOnCaptureReady.GetInvocationList())
                        OnCaptureReady -= handler;
                }
                CaptureStarted[i] = false;
            }
            base.Reset();
        }

        /// <summary>
        /// One command stops capture on every channel and all four flags are cleared, so Fetch on
        /// any channel throws until capture is initiated again.
        /// </summary>
        public void AbortCapture()
        {
            Instrument.Command("ABOR");
            for (int i = 0; i < 4; i++)
            {
                CaptureStarted[i] = false;
            }
        }

        /// <summary>
        /// Channels are 1-based: {1, 3} sends "ABOR:CHAN 1;CHAN 3" and clears flags 0 and 2. A
        /// channel outside 1 to 4 throws IndexOutOfRangeException from the flag array; flags of
        /// earlier channels are already cleared and no command is sent.
        /// </summary>
        public void AbortCapture(int[] channel)
        {
            List<string> channelList = new List<string>();

            for (int i = 0; i < channel.Length; i++)
            {
                channelList.Add($"CHAN {channel[i]}");
                CaptureStarted[channel[i] - 1] = false; //Index
            }
            string cl = String.Join(";", channelList);
            Instrument.Command(string.Format("ABOR:{0}", cl));
        }

        /// <summary>
        /// Starts capture on all channels and marks all four as started, which enables Fetch and
        /// capture-ready events for each of them.
        /// </summary>
        public void InitiateCapture()
        {
            Instrument.Command("INIT FTFL");
            for (int i = 0; i < 4; i++)
            {
                CaptureStarted[i] = true;
            }
        }

        /// <summary>
        /// {2, 4} sends "INIT:CHAN 2,FTFL;CHAN 4,FTFL" and sets flags 1 and 3. As in AbortCapture,
        /// an out-of-range channel throws before any command is sent.
        /// </summary>
        public void InitiateCapture(int[] channel)
        {
            List<string> channelList = new List<string>();

            for (int i = 0; i < channel.Length; i++)
            {
                channelList.Add($"CHAN {channel[i]},FTFL");
                CaptureStarted[channel[i] - 1] = true; //Index
            }
            string cl = String.Join(";", channelList);
            Instrument.Command(string.Format("INIT:{0}", cl));
        }

        public void SetTriggerCaptureConfig(TtgSource source, ulong armDelay, uint preTrigger, int delay)
        {
            Instrument.Command($"TRIG:SOUR {source.ToString()};ARM {armDelay};PRET {preTrigger};DEL {delay}");
        }

        /// <summary>
        /// A NaN argument skips that setting while the source is always sent. Example: channel 2,
        /// arm 0.5, pretrigger NaN, delay 10 gives "TRIG:SOUR:CHAN 2,&lt;source&gt;;:TRIG:ARM:CHAN
        /// 2,0.5;:TRIG:DEL:CHAN 2,10". The leading colon on later parts restarts each one at the
        /// root of the command tree.
        /// </summary>
        public void SetTriggerCaptureConfig(int channel, TtgSource source, double armDelay, double preTrigger, double delay)
        {
            List<string> opt = new List<string>();
            opt.Add(string.Format("TRIG:SOUR:CHAN {0},{1}", channel, source.ToString()));
            if (!Double.IsNaN(armDelay))
            {
                opt.Add(FormattableString.Invariant($":TRIG:ARM:CHAN {channel},{armDelay}"));
            }
            if (!Double.IsNaN(preTrigger))
            {
                opt.Add(FormattableString.Invariant($":TRIG:PRET:CHAN {channel},{preTrigger}"));
            }
            if (!Double.IsNaN(delay))
            {
                opt.Add(FormattableString.Invariant($":TRIG:DEL:CHAN {channel},{delay}"));
            }
            string allOpt = String.Join(";", opt);
            Instrument.Command(allOpt);
        }

        /// <summary>
        /// Invariant formatting keeps '.' as the decimal separator whatever the process culture, as
        /// in the two setters that follow.
        /// </summary>
        public void SetTriggerCaptureArmDelay(int channel, double armDelay)
        {
            Instrument.Command(FormattableString.Invariant($"TRIG:ARM:CHAN {channel},{armDelay}"));
        }

        public void SetTriggerCaptureDelay(int channel, double delay)
        {
            Instrument.Command(FormattableString.Invariant($"TRIG:DEL:CHAN {channel},{delay}"));
        }

        public void SetTriggerCapturePretrigger(int channel, double pretrigger)
        {
            Instrument.Command(FormattableString.Invariant($"TRIG:PRET:CHAN {channel},{pretrigger}"));
        }

        public void SetTriggerSource(int channel, TtgSource source)
        {
            Instrument.Command($"TRIG:SOUR:CHAN {channel},{source.ToString()}");
        }

        /// <summary>
        /// Reads the four global trigger values from one query split on ';'. A field that does not
        /// parse leaves its output at zero or the enum default, but a reply with fewer than four
        /// fields throws IndexOutOfRangeException.
        /// </summary>
        public void GetTriggerCaptureConfig(out ulong armDelay, out int delay, out uint pretrigger, out TtgSource ttgSource)
        {
            string[] config = Instrument.Query("TRIG:ARM?;DEL?;PRET?;SOUR?").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            ulong.TryParse(config[0], out armDelay);
            int.TryParse(config[1], out delay);
            uint.TryParse(config[2], out pretrigger);
            Enum.TryParse(config[3], out ttgSource);
        }

        /// <summary>
        /// Unlike the global form, the three numbers use Parse and throw FormatException on bad
        /// text, while an unparsable source still falls back to the enum default.
        /// </summary>
        public TriggerConfig GetTriggerCaptureConfig(int channel)
        {
            string[] config = Instrument.Query($"TRIG:ARM:CHAN? {channel};:TRIG:DEL:CHAN? {channel};:TRIG:PRET:CHAN? {channel};:TRIG:SOUR:CHAN? {channel}")
                        .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            Enum.TryParse(config[3], out TtgSource ttgSource);
            TriggerConfig triggerConfig = new TriggerConfig()
            {
                ArmDelay = ulong.Parse(config[0]),
                Delay = int.Parse(config[1]),
                Pretrigger = uint.Parse(config[2]),
                Source = ttgSource
            };
            return triggerConfig;
        }

        /// <summary>
        /// Sample, packet and activation counter go out as one comma-separated list, the order
        /// GetTimerTriggerConfig reads them back in.
        /// </summary>
        public void SetPeriodicTriggerConfig(uint sample, uint packet, uint activatePeriodCounter)
        {
            Instrument.Command($"TRIG:TIM:PER {sample},{packet},{activatePeriodCounter}");
        }

        public void SetPeriodicTriggerConfig(int channel, uint sample, uint packet, uint activatePeriodCounter)
        {
            Instrument.Command($"TRIG:TIM:PER:CHAN {channel},{sample},{packet},{activatePeriodCounter}");
        }

        /// <summary>
        /// Expects a reply like "s,p,a;e": three comma-separated period values, then the event
        /// counter. Every output starts at zero and stays zero when its part is missing or
        /// unparsable, but a first part with fewer than three values throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void GetTimerTriggerConfig(out uint sample, out uint packetPeriod, out uint activationPeriodCounter, out ulong eventSystemCounter)
        {
            string[] triggerConfig = Instrument.Query("TRIG:TIM:PER?;EVEN?")
                                            .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            sample = 0;
            packetPeriod = 0;
            activationPeriodCounter = 0;
            eventSystemCounter = 0;
            if (triggerConfig.Length > 0 && !string.IsNullOrEmpty(triggerConfig[0]))
            {
                var buffPeriodConfig = triggerConfig[0].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                uint.TryParse(buffPeriodConfig[0], out sample);
                uint.TryParse(buffPeriodConfig[1], out packetPeriod);
                uint.TryParse(buffPeriodConfig[2], out activationPeriodCounter);
            }
            if (triggerConfig.Length > 1 && !string.IsNullOrEmpty(triggerConfig[1]))
            {
                ulong.TryParse(triggerConfig[1], out eventSystemCounter);
            }
        }

        /// <summary>
        /// Returns false with all zeros on an empty reply; otherwise parses the three
        /// comma-separated values, each left at zero if unparsable, and returns true.
        /// </summary>
        public bool GetTimerPeriodConfig(int channel, out uint sample, out uint packetPeriod, out uint activationPeriodCounter)
        {
            string[] triggerConfig =
                Instrument.Query("TRIG:TIM:PER?")
                    .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            sample = 0;
            packetPeriod = 0;
            activationPeriodCounter = 0;

            if (triggerConfig.Length == 0 || string.IsNullOrEmpty(triggerConfig[0]))
            {
                return false;
            }

            var buffPeriodConfig = triggerConfig[0].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            uint.TryParse(buffPeriodConfig[0], out sample);
            uint.TryParse(buffPeriodConfig[1], out packetPeriod);
            uint.TryParse(buffPeriodConfig[2], out activationPeriodCounter);
            return true;

        }

        /// <summary>
        /// Returns true only for a parsed counter other than zero, so a reply of "0" and unparsable
        /// text both give false with the counter at zero.
        /// </summary>
        public bool GetTimerEventConfig(int channel, out ulong eventSystemCounter)
        {
            eventSystemCounter = 0;
            string[] triggerConfig =
                Instrument.Query("TRIG:TIM:EVEN?")
                    .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            if (triggerConfig.Length == 0 || string.IsNullOrEmpty(triggerConfig[0]))
            {
                return false;
            }

            ulong.TryParse(triggerConfig[0], out eventSystemCounter);

            return eventSystemCounter != 0;

        }

        public void SetSingleEventTriggerConfig(ulong systemCounter)
        {
            Instrument.Command($"TRIG:TIM:EVEN {systemCounter}");
        }

        public void SetSingleEventTriggerConfig(int channel, ulong systemCounter)
        {
            Instrument.Command($"TRIG:TIM:EVEN:CHAN {channel}, {systemCounter}");
        }

        public void FireTrigger()
        {
            Instrument.Command("TRIG:IMM");
        }

        /// <summary>
        /// {1, 2} sends "TRIG:IMM:CHAN 1;CHAN 2"; the capture flags are neither read nor changed
        /// here.
        /// </summary>
        public void FireTrigger(int[] channel)
        {
            List<string> channelList = new List<string>();
            for (int i = 0; i < channel.Length; i++)
            {
                channelList.Add($"CHAN {channel[i]}");
            }
            string cl = String.Join(";", channelList);
            Instrument.Command($"TRIG:IMM:{cl}");
        }

        public void ConfigureChannel(int channel, int samples, InputPort port)
        {
            throw new NotSupportedException("Method not supported in Andromeda DAQ version 5.0");
        }

        /// <summary>
        /// The rate's enum value is divided by 1000 and sent with invariant formatting, so a value
        /// of 30720 goes out as 30.72; the port is always RF_INPUT. GetChannelParameters multiplies
        /// by 1000 to recover the enum.
        /// </summary>
        public void ConfigureChannel(int channel, int samples, SampleRate rate)
        {
            Instrument.Command(String.Format(CultureInfo.InvariantCulture, "CONF:CHAN:ENAB {0},{1},{2},{3}", channel, samples, "RF_INPUT", (int)rate / 1000.0));
        }

        /// <summary>
        /// An empty reply, even one made only of quotes, means the channel is not configured and
        /// yields size 0 and RF_CARRIER. Otherwise a non-numeric first field throws from int.Parse
        /// and an unknown port name in the second throws FormatException.
        /// </summary>
        public void GetChannelConfig(int channel, out int size, out InputPort bw)
        {
            var buff = Instrument.Query(string.Format("CONF:CHAN? {0}", channel));
            if (buff.Replace("\"", string.Empty) == "")
            {
                size = 0;
                bw = InputPort.RF_CARRIER;
                return;
            }
            string[] conf = buff.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            size = int.Parse(conf[0]);
            if (!Enum.TryParse(conf[1], out bw))
            {
                throw new FormatException($"{conf[1]} cannot be parsed");
            }
        }

        public void ConfigureAllChannel(int samples, string port)
        {
            Instrument.Command($"CONF {samples},{port}");
        }

        /// <summary>
        /// Each channel gets its own full command, joined by ';': {1, 3} sends "CONF:CHAN:DIS
        /// 1;CONF:CHAN:DIS 3". An empty array sends an empty command string.
        /// </summary>
        public void DisableChannel(int[] channel)
        {
            List<string> channelList = new List<string>();
            for (int i = 0; i < channel.Length; i++)
            {
                channelList.Add($"CONF:CHAN:DIS {channel[i]}");
            }
            string cl = String.Join(";", channelList);
            Instrument.Command($"{cl}");
        }

        /// <summary>
        /// An empty configuration reply, once quotes are stripped, counts as disabled; any content
        /// means the channel is configured.
        /// </summary>
        public bool IsChannelDisabled(int channel)
        {
            string channelConfig = Instrument.Query($"CONF:CHAN? {channel}").Replace("\"", string.Empty);
            if (string.IsNullOrEmpty(channelConfig.Replace("\"", string.Empty))) return true;
            return false;
        }

        public void SetChannelEip(int channel, double eip)
        {
            Instrument.Command(string.Format(CultureInfo.InvariantCulture, "CONF:CHAN:EIP {0}, {1}", channel, eip));
        }

        public double GetChannelEip(int channel)
        {
            return Utils.StringToDouble(Instrument.Query(string.Format("CONF:CHAN:EIP? {0}", channel)));
        }

        public void SetChannelFrequencyOffset(int channel, double frequency)
        {
            Instrument.Command(string.Format(CultureInfo.InvariantCulture, "CONF:CHAN:FREQ {0},{1}", channel, frequency));
        }

        public double GetChannelFrequencyOffset(int channel)
        {
            return Utils.StringToDouble(Instrument.Query(string.Format("CONF:CHAN:FREQ? {0}", channel)));
        }

        public void SetChannelRfFrequency(int channel, double rfFrequency)
        {
            Instrument.Command(string.Format(CultureInfo.InvariantCulture, "CONF:CHAN:RFFR {0}, {1}", channel, rfFrequency));
        }

        public double GetChannelRfFrequency(int channel)
        {
            return Utils.StringToDouble(Instrument.Query(string.Format("CONF:CHAN:RFFR? {0}", channel)));
        }

        /// <summary>
        /// Cell and stream travel as one quoted argument, so channel 1, cell "A", stream 2 gives
        /// CONF:CHAN:LINK 1,"A,2".
        /// </summary>
        public void SetChannelLink(int channel, string tsInputCell, uint stream)
        {
            Instrument.Command(string.Format("CONF:CHAN:LINK {0},\"{1},{2}\"", channel, tsInputCell, stream));
        }

        public void SetChannelLink(int channel, string tsInputCell)
        {
            Instrument.Command(string.Format("CONF:CHAN:LINK {0},\"{1}\"", channel, tsInputCell));
        }

        /// <summary>
        /// A first field of "NONe" reads as cell 0; any other must be a number or uint.Parse
        /// throws. The stream is read only when exactly two fields come back, otherwise it stays 0.
        /// </summary>
        public void GetChannelLink(int channel, out uint tsInputCell, out uint stream)
        {
            string[] link = Instrument.Query(string.Format("CONF:CHAN:LINK? {0}", channel)).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            stream = 0;
            tsInputCell = link[0] == "NONe" ? 0 : uint.Parse(link[0]);
            if (link.Length == 2) stream = uint.Parse(link[1]);
        }

        public void SetMapping(int channel, int connector)
        {
            Instrument.Command(string.Format("CONF:CHAN:MAP {0}, {1}", channel, connector));
        }

        public uint GetMapping(int channel)
        {
            return uint.Parse(Instrument.Query(string.Format("CONF:CHAN:MAP? {0}", channel)));
        }

        public void SetChannelTimedPeriod(int channel, uint techPacket, uint techSample)
        {
            Instrument.Command(string.Format("CONF:CHAN:TPER {0}, {1},{2}", channel, techPacket, techSample));
        }

        /// <summary>
        /// Needs at least two comma-separated fields; values that do not parse come back as zero.
        /// </summary>
        public void GetChannelTimedPeriod(int channel, out uint techPacket, out uint techSample)
        {
            var timedPeriod = Instrument.Query(string.Format("CONF:CHAN:TPER? {0}", channel)).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            uint.TryParse(timedPeriod[0], out techPacket);
            uint.TryParse(timedPeriod[1], out techSample);
        }

        /// <summary>
        /// Sends the same command as ConfigureChannel with a SampleRate, but takes the rate as a
        /// plain number divided by 1000 before sending.
        /// </summary>
        public void EnableChannel(int channel, int samples, double rate)
        {
            Instrument.Command(FormattableString.Invariant($"CONF:CHAN:ENAB {channel},{samples},{"RF_INPUT"},{rate/1000.0}"));
        }

        /// <summary>
        /// An empty reply means the channel is off and gives 0 samples at Sample_122_88. Otherwise
        /// exactly three fields are required, and the third is multiplied by 1000 and truncated to
        /// int to rebuild the SampleRate that the configure methods divided.
        /// </summary>
        public DaqParam GetChannelParameters(int channel)
        {
            DaqParam param = new DaqParam();
            string buff = Instrument.Query(string.Format("CONF:CHAN? {0}", channel));
            if (string.IsNullOrEmpty(buff.Replace("\"", string.Empty)))
            {
                param.Samples = 0;
                param.Rate = SampleRate.Sample_122_88;
                return param;
            }

            string[] conf = buff.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (conf.Length != 3)
            {
                throw new FormatException(string.Format("Command CONF:CHAN? {0} did not return expected values", channel));
            }
            param.Samples = int.Parse(conf[0]);
            var rate = Utils.StringToDouble(conf[2]);
            param.Rate = (SampleRate)(int)(rate *1000);
            return param;
        }

        /// <summary>
        /// NaN values are skipped and with all three NaN nothing is sent. Example: channel 1, EIP
        /// -10, offset NaN, RF 2e9 sends "CONF:CHAN:EIP 1,-10;RFFR 1,2000000000".
        /// </summary>
        public void ConfigureChannel(int channel, double EIP, double freqOffset, double rfFreq)
        {
            List<string> channelOptions = new List<string>();

            if (!Double.IsNaN(EIP))
            {
                channelOptions.Add(string.Format(CultureInfo.InvariantCulture, "EIP {0},{1}", channel, EIP));
            }
            if (!Double.IsNaN(freqOffset))
            {
                channelOptions.Add(string.Format(CultureInfo.InvariantCulture, "FREQ {0},{1}", channel, freqOffset));
            }
            if (!Double.IsNaN(rfFreq))
            {
                channelOptions.Add(string.Format(CultureInfo.InvariantCulture, "RFFR {0},{1}", channel, rfFreq));
            }

            if (channelOptions.Count != 0)
            {
                string allConfigOptions = String.Join(";", channelOptions);
                Instrument.Command($"CONF:CHAN:{allConfigOptions}");
            }
        }

        /// <summary>
        /// Throws FormatException unless exactly three ';'-separated parts come back, in the order
        /// EIP, frequency offset, RF frequency.
        /// </summary>
        public void GetChannelConfig(int channel, out double EIP, out double freqOffset, out double rfFreq)
        {
            string[] channelConfig = Instrument.Query(string.Format("CONF:CHAN:EIP? {0};FREQ? {1};RFFR? {2}", channel, channel, channel))
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (channelConfig.Length != 3)
            {
                throw new FormatException("GetChannelConfig query did not return the expected items");
            }
            EIP = Utils.StringToDouble(channelConfig[0]);
            freqOffset = Utils.StringToDouble(channelConfig[1]);
            rfFreq = Utils.StringToDouble(channelConfig[2]);
        }

        /// <summary>
        /// Saves the channel's IQ data to iqFtpFile, then in one query reads the fetch time, saves
        /// gain data to gainFile and reads the gain count. A timeout of zero or less becomes 30000
        /// and is passed to both calls; the result is the first reply field, the answer to
        /// FETC:TIM?.
        /// </summary>
        public ulong Fetch(int channel, string iqFtpFile, string gainFile, int timeout)
        {
            try
            {
                // Channels are 1-based; one outside 1 to 4 throws IndexOutOfRangeException, which
                // the catch below leaves as it is.
                int index = channel - 1;
                timeout = timeout <= 0 ? 30000 : timeout;
                if (!CaptureStarted[index])
                {
                    // Make sure capture is prepared
                    throw new OperationCanceledException($"Channel {channel} was aborted");
                }
                
                Instrument.Command(String.Format("FETC {0},\"{1}\"", channel, iqFtpFile), timeout);
                string analysisResults = Instrument.Query(String.Format("FETC:TIM? {0};GAIN? {1},\"{2}\";GAIN:COUN? {3}", channel, channel, gainFile, channel), timeout);
                string[] gainCountOutput = analysisResults.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                // The reply must split into exactly three parts: time, gain reply and gain count.
                // Any other count, or a gain count of zero, throws ArgumentException and leaves
                // the channel's flag set.
                if (gainCountOutput.Length != 3)
                {
                    throw new ArgumentException($"Fetch data not saved in " + gainFile);
                }
                if (int.Parse(gainCountOutput[2]) == 0)
                {
                    throw new ArgumentException($"Error, no data stored in " + gainFile);
                }
                // Cleared only after both checks pass, so a failed fetch leaves the channel still
                // marked as started.
                CaptureStarted[index] = false; //resetting the flag
                return ulong.Parse(gainCountOutput[0]);
            }
            catch (FormatException)
            {
                // A FormatException from parsing the count or the time is reported the same way as
                // an aborted channel.
                throw new OperationCanceledException($"Channel {channel} was aborted");
            }
        }

        /// <summary>
        /// Detaching disconnect subscribers through the public accessor also removes the monitor's
        /// Disconnected hook. The monitor must implement IDisposable or the cast throws
        /// InvalidCastException.
        /// </summary>
        protected void Dispose()
        {
            AbortCapture();
            StopMonitoring();
            if (privateOnDisconnected != null)
            {
                foreach (EventHandler handler in privateOnDisconnected.GetInvocationList())
                    BoardDisconnected -= handler;
            }
            ((IDisposable)EventSource).Dispose();
            base.Dispose();
        }


        /// <summary>
        /// Attaches the register handler and starts the monitor only while it is stopped, so
        /// repeated calls from the event accessors never attach OnDaqRegisterChange twice. A
        /// monitor already running, such as one shared with a clone, gets no handler from this
        /// instance.
        /// </summary>
        public void StartMonitoring()
        {
            if (!EventSource.IsMonitoring)
            {
                EventSource.OnRegisterChange += OnDaqRegisterChange;
                EventSource.StartMonitoring();
            }
        }

        /// <summary>
        /// Mirrors StartMonitoring: the handler is detached and the monitor stopped only while it
        /// runs.
        /// </summary>
        public void StopMonitoring()
        {
            if (EventSource.IsMonitoring)
            {
                EventSource.OnRegisterChange -= OnDaqRegisterChange;
                EventSource.StopMonitoring();
            }
        }

        /// <summary>
        /// The copy gets a cloned command channel, which must be ICloneable and return an
        /// ISynchronizedInstrument, but the same monitor. Capture flags start cleared and no
        /// subscribers are copied.
        /// </summary>
        public object Clone()
        {
            return new InstrumentDaq((ISynchronizedInstrument)((ICloneable)Instrument).Clone(), EventSource);
        }

        private void onBoardDisconnected(object sender, EventArgs e)
        {
            Logger.Warning($"onBoardDisconnected() Board Disconnected.");
            privateOnDisconnected?.Invoke(sender, e);
        }

        /// <summary>
        /// Args that are not an InstrumentRegisterModel become null and throw on the lookup, which
        /// is logged and rethrown. Example: OPER 16, OPER_COND 17, flags {true, false, true,
        /// false}: bit 16 reports channel 1 and bit 1 reports channel 3.
        /// </summary>
        private void OnDaqRegisterChange(object sender, EventArgs args)
        {
            try
            {
                InstrumentRegisterModel register = args as InstrumentRegisterModel;
                InstrumentRegister operEvn = register.FindRegister("OPER");
                InstrumentRegister operCond = register.FindRegister("OPER_COND");
                Logger.Debug($"onDaqRegisterChange() operEv {operEvn.Value} operCond {operCond.Value}");
                if ((operEvn.Value & (uint)ALL_CHANNEL_MASKS) > 0)
                {
                    for (int i = 0; i < CHANNEL_MASKS.Length; i++)
                    {
                        // Flags are not cleared here, so each later change with the bit still set
                        // reports the channel again until Fetch, an abort or Reset clears it.
                        if (((operCond.Value & (uint)CHANNEL_MASKS[i]) > 0) && CaptureStarted[i])
                        {
                            Logger.Info($"Capture ready in channel {i + 1}");
                            privateOnCaptureReady?.Invoke(sender, i + 1);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Exception in onDaqRegisterChange. {e}");
                throw;
            }
        }
    }
}
