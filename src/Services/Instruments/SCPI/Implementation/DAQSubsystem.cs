/*
 * Maps SCPI-style set and query calls onto per-channel state held in a DaqModel. Each method looks
 * up a receive channel by number with GetRxChannel<DaqChannel>, then either writes a property or
 * calls a configuration method on it, or reads the value back. Replies that carry several values
 * are joined with commas. The model is the only state, and every method shares it, so a setting
 * written by one command is what the matching query later returns. Call order matters in
 * EnableCaptureCmd: a channel with no link needs its power and RF frequency set first.
 */
namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    using Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI;
    using Keysight.Uxm.Platform.Services.Instruments.Model.DAQ;
    using System;

    public class DAQSubSystem : IDAQSubsystem
    {
        /// <summary>
        /// Every command and query reads or writes through this model; the class keeps no channel
        /// data of its own.
        /// </summary>
        private readonly DaqModel model;

        public DAQSubSystem(DaqModel model)
        {
            // A null model is rejected at construction, so the methods below never check it.
            this.model = model ?? throw new ArgumentNullException("model");
        }

        public void Reset()
        {
            this.model.Reset();
        }

        public void ConfigureEIPCmd(int channel, double eip)
        {
            this.model.GetRxChannel<DaqChannel>(channel).Power = eip;
        }

        public double ConfigureEIPQuery(int channel)
        {
            return this.model.GetRxChannel<DaqChannel>(channel).Power;
        }

        public void ConfigureMappingCmd(int channel, int connector)
        {
            // The int is cast straight to the ConnectorId enum with no range check, so any number
            // is stored.
            this.model.GetRxChannel<DaqChannel>(channel).Connector = (InstrumentServices.Common.Domain.ConnectorId)connector;
        }

        public int ConfigureMappingQuery(int channel)
        {
            return (int)this.model.GetRxChannel<DaqChannel>(channel).Connector;
        }

        public void ConfigureRFFrequencyCmd(int channel, double rfFreq)
        {
            this.model.GetRxChannel<DaqChannel>(channel).Frequency = rfFreq;
        }

        public double ConfigureRFFrequencyQuery(int channel)
        {
            return this.model.GetRxChannel<DaqChannel>(channel).Frequency;
        }

        public void ConfigureFreqOffsetCmd(int channel, double frequency)
        {
            this.model.GetRxChannel<DaqChannel>(channel).FrequencyOffset = frequency;
        }

        public double ConfigureFreqOffsetQuery(int channel)
        {
            return this.model.GetRxChannel<DaqChannel>(channel).FrequencyOffset;
        }

        public void PacketSamplePeriodCmd(int channel, int packet, int sample)
        {
            // A new Counters object replaces the old one, so packet and sample period are always
            // set together; both ints are cast to uint with no range check here.
            this.model.GetRxChannel<DaqChannel>(channel)
                .Counters = new Model.Interface.TechnologyCounters() { PacketPeriod = (uint)packet, SamplePeriod = (uint)sample };
        }

        public string PacketSamplePeriodQuery(int channel)
        {
            var samplingRate = this.model.GetRxChannel<DaqChannel>(channel).Counters;

            // For example, a packet period of 10 and a sample period of 2 give "10,2".
            return string.Format("{0},{1}", samplingRate.PacketPeriod, samplingRate.SamplePeriod);
        }

        public void EnableCaptureCmd(int channelId, int sample, Model.Interface.SamplingRate rate)
        {
            var rxChannel = this.model.GetRxChannel<DaqChannel>(channelId);

            // Only a channel with no link is checked: NaN power or frequency means it was never
            // configured, and zero samples is also refused. A linked channel skips the whole
            // check, so it can be enabled with NaN values or zero samples.
            if (rxChannel.Link == null)
            {
                if (double.IsNaN(rxChannel.Power) || double.IsNaN(rxChannel.Frequency) || sample == 0)
                    throw new NotSupportedException(
                        $"Channel cannot be enabled without configure it first. Some of this values are not configured: EIP = {rxChannel.Power}, RfFreq = {rxChannel.Frequency}, Samples = {sample}");
            }

            // The settings are made inside the object from BeginTransaction, and the using block
            // disposes it even if a setter throws.
            using (rxChannel.BeginTransaction())
            {
                rxChannel.Samples = sample;
                rxChannel.Rate = rate;
                // At the 1228800 Hz rate any earlier frequency offset is cleared to NaN, so
                // ConfigureFreqOffsetQuery then returns NaN until the offset is set again.
                if (rxChannel.Rate == Model.Interface.SamplingRate._1228800HZ)
                    rxChannel.FrequencyOffset = double.NaN;
                // Enabled is set last, after samples, rate and offset are in place.
                rxChannel.Enabled = true;
            }
        }

        public string EnableCaptureQuery(int channel)
        {
            var rxChannel = this.model.GetRxChannel<DaqChannel>(channel);

            // The rate is an enum, so the reply holds its member name; 1000 samples at _1228800HZ
            // give "1000,_1228800HZ".
            return string.Format("{0},{1}", rxChannel.Samples, rxChannel.Rate);
        }

        public void DisableCaptureCmd(int channel)
        {
            this.model.GetRxChannel<DaqChannel>(channel).Enabled = false;
        }

        public string DisableCaptureQuery(int channel)
        {
            // The answer is "0" while the channel is enabled and "1" once it is disabled.
            if (this.model.GetRxChannel<DaqChannel>(channel).Enabled)
                return "0";

            return "1";
        }

        /// <summary>
        /// The number is read as a connector id and stored in a new LinkDL that replaces any link
        /// already on the channel, uplink included.
        /// </summary>
        public void EnableDlLinkCmd(int channel, Model.Interface.OutputCellId cellId, int streamOrconnector)
        {
            var rxChannel = this.model.GetRxChannel<DaqChannel>(channel);

            var DlLink = new Model.Interface.LinkDL()
            {
                Channel = (Model.Interface.RxChannelId)channel,
                CellId = cellId,
                ConnectorId = (Model.Interface.ConnectorId)streamOrconnector,
            };

            rxChannel.Link = DlLink;
        }

        /// <summary>
        /// Returns an empty string when there is no link. A downlink answers "cell,connector" and
        /// an uplink "cell,stream position". Any other link type throws InvalidCastException.
        /// </summary>
        public string EnableLinkQuery(int channel)
        {
            var link = this.model.GetRxChannel<DaqChannel>(channel).Link;

            if (link == null)
                return string.Empty;

            var linkDL = link as Model.Interface.LinkDL;
            if (linkDL != null)
            {
                return string.Format("{0},{1}", linkDL.CellId, linkDL.ConnectorId);
            }

            Model.Interface.LinkUL linkUL = link as Model.Interface.LinkUL;
            if (linkUL != null)
            {
                return string.Format("{0},{1}", linkUL.CellId, linkUL.StreamPosition);
            }

            throw new InvalidCastException();
        }

        /// <summary>
        /// Here the number is a stream position, not a connector, and the new LinkUL replaces any
        /// existing link.
        /// </summary>
        public void EnableUlLinkCmd(int channel, Model.Interface.InputCellId cellId, int streamOrconnector)
        {
            var rxChannel = this.model.GetRxChannel<DaqChannel>(channel);

            var UlLink = new Model.Interface.LinkUL()
            {
                Channel = (Model.Interface.RxChannelId)channel,
                CellId = cellId,
                StreamPosition = streamOrconnector,
            };

            rxChannel.Link = UlLink;
        }

        public void DisableLinkCmd(int channel)
        {
            var rxChannel = this.model.GetRxChannel<DaqChannel>(channel);

            // Once the link is removed, EnableCaptureCmd again requires the channel's power and
            // frequency to be set.
            rxChannel.Link = null;
        }

        /// <summary>
        /// Same inverted sense as DisableCaptureQuery: "0" while a link is present, "1" once it is
        /// removed.
        /// </summary>
        public string DisableLinkQuery(int channel)
        {
            if (null != this.model.GetRxChannel<DaqChannel>(channel).Link)
                return "0";

            return "1";

        }

        public void ArmDelayCmd(int channel, int armDelay)
        {
            this.model.GetRxChannel<DaqChannel>(channel).ConfigureTriggerArmDelay(armDelay);
        }

        public int ArmDelayQuery(int channel)
        {
            return (int)this.model.GetRxChannel<DaqChannel>(channel).Trigger.ArmDelay;
        }

        public void DelayCmd(int channel, int delay)
        {
            this.model.GetRxChannel<DaqChannel>(channel).ConfigureTriggerDelay(delay);
        }

        public int DelayQuery(int channel)
        {
            return (int)this.model.GetRxChannel<DaqChannel>(channel).Trigger.Delay;
        }

        public void PretriggerCmd(int channel, int pretrig)
        {
            this.model.GetRxChannel<DaqChannel>(channel).ConfigureTriggerPretrigger(pretrig);
        }

        public int PretriggerQuery(int channel)
        {
            return (int)this.model.GetRxChannel<DaqChannel>(channel).Trigger.Pretrigger;
        }

        public void TimerPeriodCmd(int channel, int packet, int sample, int actCounter)
        {
            this.model.GetRxChannel<DaqChannel>(channel).SetPeriodicTriggerConfig(packet, sample, actCounter);
        }

        /// <summary>
        /// The three out values are joined in order, so packet 100, sample 4 and counter 1 give
        /// "100,4,1".
        /// </summary>
        public string TimerPeriodQuery(int channel)
        {
            int packet, sample, counter;
            this.model.GetRxChannel<DaqChannel>(channel).GetPeriodicTriggerConfig(out packet, out sample, out counter);

            return string.Format("{0},{1},{2}", packet, sample, counter);
        }

        public void TimerEventCmd(int channel, double systemTime)
        {
            // The double is cast to Int64, which drops any fractional part toward zero: 12.9 is
            // stored as 12.
            this.model.GetRxChannel<DaqChannel>(channel).SetSingleEventTriggerConfig((Int64)systemTime);
        }

        public double TimerEventQuery(int channel)
        {
            return this.model.GetRxChannel<DaqChannel>(channel).GetSingleEventTriggerConfig();
        }

        public void InitCmd(int channel, int timeout)
        {
            this.model.GetRxChannel<DaqChannel>(channel).Initiate(timeout);
        }

        public void AbortCmd(int channel)
        {
            this.model.GetRxChannel<DaqChannel>(channel).Abort();
        }

        public string FetchData(int channel)
        {
            var archivedDataPacket = this.model.GetRxChannel<DaqChannel>(channel).Fetch();

            // The fetched packet is sent back as its ToString text.
            return archivedDataPacket.ToString();
        }

        /// <summary>
        /// Each call builds a new trigger object for the chosen source, and Timer always means a
        /// periodic trigger. An unknown source throws ArgumentException before the channel is
        /// touched.
        /// </summary>
        public void SourceCmd(int channel, DAQTriggerSource source)
        {
            Model.Interface.DaqTrigger daqTrigger;

            switch (source)
            {
                case DAQTriggerSource.Imm:
                    daqTrigger = new Model.Interface.ImmediateTrigger();
                    break;

                case DAQTriggerSource.Ext1:
                    daqTrigger = new Model.Interface.ExternalTrigger();
                    break;

                case DAQTriggerSource.Hold:
                    daqTrigger = new Model.Interface.HoldTrigger();
                    break;

                case DAQTriggerSource.Timer:
                    daqTrigger = new Model.Interface.TimerPeriodTrigger();
                    break;

                default:
                    throw new ArgumentException($"Unknown type of trigger {source}");
            }

            this.model.GetRxChannel<DaqChannel>(channel).ConfigureTriggerSource(daqTrigger);
        }

        /// <summary>
        /// Both timer trigger types read back as Timer, so a single-event timer cannot be told from
        /// a periodic one here. A null trigger matches none of the is checks and ends in the
        /// ArgumentException.
        /// </summary>
        public DAQTriggerSource SourceQuery(int channel)
        {
            var trigger = this.model.GetRxChannel<DaqChannel>(channel).Trigger;

            if (trigger is Model.Interface.ImmediateTrigger)
                return DAQTriggerSource.Imm;

            if (trigger is Model.Interface.ExternalTrigger)
                return DAQTriggerSource.Ext1;

            if (trigger is Model.Interface.TimerPeriodTrigger)
                return DAQTriggerSource.Timer;

            if (trigger is Model.Interface.TimerEventTrigger)
                return DAQTriggerSource.Timer;

            if (trigger is Model.Interface.HoldTrigger)
                return DAQTriggerSource.Hold;

            throw new ArgumentException("Unrecognised type of trigger " + trigger);
        }
    }
}
