/*
 * Implements the CW subsystem's SCPI handlers on top of a CwModel, with each handler turning one
 * command or query into a write or read of a CwChannel property. Every handler fetches its channel
 * afresh from the model by index through GetTxChannel, so no channel state is held here and all
 * settings live in the model. The ScpiNodeMapping attribute on each method pairs it with a command
 * pattern, where {0} is the channel index and {1} the value that follows it. Reset is the only
 * handler without an index, because it acts on the whole model.
 */
using System;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.InstrumentServices.Common.ScpiService;
using Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI;
using Keysight.Uxm.Platform.Services.Instruments.Model.CW;

namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    public class CWSubSystem : ICWSubsystem
    {
        /// <summary>
        /// Holds every CW channel that the handlers read and write; it is set once and is never
        /// null after construction.
        /// </summary>
        private readonly CwModel model;

        public CWSubSystem(CwModel model)
        {
            this.model = model ?? throw new ArgumentNullException(@"model");
        }

        #region -- SCPI Handlers --

        [ScpiNodeMapping("OUTPut:CW{0}:STATe {1}")]
        public void StateCmd(int cwIndex, bool state)
        {
            // The channel is looked up on each call rather than cached, so a handler always works
            // on whatever channel the model currently returns for that index.
            var cw = this.model.GetTxChannel<CwChannel>(cwIndex);
            cw.Enabled = state;
        }

        [ScpiNodeMapping("OUTPut:CW{0}:STATe?")]
        public bool StateQuery(int cwIndex)
        {
            var cw = this.model.GetTxChannel<CwChannel>(cwIndex);
            return cw.Enabled;
        }

        [ScpiNodeMapping("SOURce:CW{0}:FREQuency {1}")]
        public void FreqOffsetCmd(int cwIndex, double freqOffset)
        {
            var cw = this.model.GetTxChannel<CwChannel>(cwIndex);
            // FREQuency writes FrequencyOffset, while the RFFrequency handler further down writes
            // Frequency; the two are separate properties of the channel.
            cw.FrequencyOffset = freqOffset;
        }

        [ScpiNodeMapping("SOURce:CW{0}:FREQuency:MAX?")]
        public double FrequencyMaxQuery(int cwIndex)
        {
            var cw = this.model.GetTxChannel<CwChannel>(cwIndex);
            // MAX and MIN report the channel's frequency limits and have no setter, which is why
            // only queries are mapped for them.
            return cw.MaxFrequency;
        }

        [ScpiNodeMapping("SOURce:CW{0}:FREQuency:MIN?")]
        public double FrequencytMinQuery(int cwIndex)
        {
            var cw = this.model.GetTxChannel<CwChannel>(cwIndex);
            return cw.MinFrequency;
        }

        [ScpiNodeMapping("SOURce:CW{0}:FREQuency?")]
        public double FreqOffsetQuery(int cwIndex)
        {
            var cw = this.model.GetTxChannel<CwChannel>(cwIndex);
            return cw.FrequencyOffset;
        }

        [ScpiNodeMapping("OUTPut:CW{0}:MAPping {1}")]
        public void MappingCmd(int cwIndex, int connector)
        {
            var cw = this.model.GetTxChannel<CwChannel>(cwIndex);
            // The connector number is cast straight to ConnectorId and MappingQuery casts it back
            // to int, so a value sent as 2 reads back as 2.
            cw.Connector = (ConnectorId)connector;
        }

        [ScpiNodeMapping("OUTPut:CW{0}:MAPping?")]
        public int MappingQuery(int cwIndex)
        {
            var cw = this.model.GetTxChannel<CwChannel>(cwIndex);
            return (int)cw.Connector;
        }

        [ScpiNodeMapping("SOURce:CW{0}:POWer:Actual?")]
        public double PowerActualQuery(int cwIndex)
        {
            var cw = this.model.GetTxChannel<CwChannel>(cwIndex);
            return cw.Power;

        }

        [ScpiNodeMapping("SOURce:CW{0}:POWer:MAX?")]
        public double PowerMaxQuery(int cwIndex)
        {
            var cw = this.model.GetTxChannel<CwChannel>(cwIndex);
            return cw.MaxPower;
        }

        [ScpiNodeMapping("SOURce:CW{0}:POWer:MIN?")]
        public double PowerMinQuery(int cwIndex)
        {
            var cw = this.model.GetTxChannel<CwChannel>(cwIndex);
            return cw.MinPower;
        }

        [ScpiNodeMapping("SOURce:CW{0}:POWer {1}")]
        public void PowerCmd(int cwIndex, double power)
        {
            var cw = this.model.GetTxChannel<CwChannel>(cwIndex);
            cw.Power = power;
        }

        [ScpiNodeMapping("SOURce:CW{0}:POWer?")]
        public double PowerQuery(int cwIndex)
        {
            var cw = this.model.GetTxChannel<CwChannel>(cwIndex);
            return cw.Power;
        }

        [ScpiNodeMapping("SOURce:CW{0}:RFFrequency {1}")]
        public void RFFRequencyCmd(int cwIndex, double frequency)
        {
            var cw = this.model.GetTxChannel<CwChannel>(cwIndex);
            // Sets the channel's RF Frequency itself, unlike FreqOffsetCmd, which changes only the
            // offset.
            cw.Frequency = frequency;
        }

        [ScpiNodeMapping("SOURce:CW{0}:RFFrequency?")]
        public double RFFRequencyQuery(int cwIndex)
        {
            var cw = this.model.GetTxChannel<CwChannel>(cwIndex);
            return cw.Frequency;
        }
        #endregion
        #region -- UXM Common Subsystem Commands -- 
        [ScpiNodeMapping("SYST:CW:RES")]
        public void Reset()
        {
            // Resets the whole model rather than a single channel, so the mapping carries no
            // index.
            this.model.Reset();
        }

        #endregion
    }
}
