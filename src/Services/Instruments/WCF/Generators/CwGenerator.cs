/*
 * Adapts a CW instrument to the generator interfaces by turning each caller channel into the
 * instrument's own index with Utils.GetUXMCompensatedIndex(…, 8) before forwarding it to
 * Instrument. Mappings and power events coming back are shifted by UnitId * 8 to give unit-wide
 * numbers. SetConfiguration sends only the signal fields flagged as changed. PowerChanged is
 * raised for instrument power adjustments only while the handler added by
 * SubscribesToPowerAdjustedChange stays attached.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Keysight.HiSlip.Client.Exceptions;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Boards.Interfaces;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals;

namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Generators
{
    internal class CwGenerator : GeneratorBase<CwTxSignal>, ICwGen
    {
        internal IInstrumentCw2 Instrument;

        public event EventHandler<int> PowerChanged;

        public CwGenerator(IInstrumentCw2 instrument, int rol)
            : base(rol)
        {
            Instrument = instrument ?? throw new ArgumentNullException(nameof (instrument));
        }

        public override void SetConfiguration(CwTxSignal signal)
        {
            int channel = Utils.GetUXMCompensatedIndex(signal.Channel, 8);
            // A NaN value is skipped even when flagged as changed, so the instrument keeps its
            // current setting.
            if (signal.FrequencyOffsetChanged && !double.IsNaN(signal.FrequencyOffset))
                Instrument.SetFrequencyOffset(channel, signal.FrequencyOffset);
            // Negative infinity is sent as -140.0 rather than as an infinite value.
            if (signal.PowerChanged && !double.IsNaN(signal.SourcePower))
                Instrument.SetPower(channel, double.IsNegativeInfinity(signal.SourcePower) ? -140.0 : signal.SourcePower);
            if (signal.FrequencyChanged && !double.IsNaN(signal.SourceFrequency))
                Instrument.SetRfFrequency(channel, signal.SourceFrequency);
            // State is applied after offset, power and frequency.
            if (signal.StateChanged)
                Instrument.SetState(channel, signal.State);
        }

        public void SetMapping(Signal txSignal)
        {
            // Throws InvalidCastException for any Signal that is not a CwTxSignal.
            CwTxSignal signal = (CwTxSignal)txSignal;
            Utils.UpdateFrequency(signal);
            int channel = Utils.GetUXMCompensatedIndex(signal.Channel, 8);
            int[] array = Utils.GetUXMCompensatedConnectors(new ConnectorId[1] { txSignal.SourceConnector.Id }).ToArray();
            Instrument.SetMapping(channel, array);
        }

        /// <summary>
        /// Example: with UnitId 2 and an instrument mapping of 3, the result is connector 3 + 16 =
        /// 19.
        /// </summary>
        public ConnectorId GetMapping(int channel) => (ConnectorId)(Instrument.GetMapping(Utils.GetUXMCompensatedIndex(channel, 8)) + UnitId * 8);

        public void Reset()
        {
            Logger.Debug("Reset " + Instrument.Address + " instrument...");
            Instrument.Reset();
        }

        public override Range<double> GetFrequencyRange(int channel)
        {
            channel = Utils.GetUXMCompensatedIndex(channel, 8);
            // The range comes from the instrument's frequency offset limits, not from absolute
            // frequencies.
            return new Range<double>((double)Instrument.GetMinFrequencyOffset(channel), (double)Instrument.GetMaxFrequencyOffset(channel));
        }

        /// <summary>
        /// Fixed limits, the same for every channel.
        /// </summary>
        public override Range<double> GetPowerRange(int channel) => new Range<double>(-110.0, 5.0);

        public bool GetState(int channel)
        {
            int channel1 = Utils.GetUXMCompensatedIndex(channel, 8);
            return Instrument.GetState(channel1);
        }

        public void SubscribesToPowerAdjustedChange() => Instrument.PowerAdjusted += new EventHandler<int>(Instrument_PowerAdjusted);

        /// <summary>
        /// A new delegate for the same method and instance compares equal, so this removes the
        /// handler added by the subscribe call.
        /// </summary>
        public void UnsubscribesToPowerAdjustedChange() => Instrument.PowerAdjusted -= new EventHandler<int>(Instrument_PowerAdjusted);

        private void Instrument_PowerAdjusted(object sender, int e)
        {
            // Copying to a local keeps an unsubscribe between the null check and the call from
            // causing a null invocation.
            EventHandler<int> powerChanged = PowerChanged;
            if (powerChanged == null)
                return;
            // Example: e = 5 with UnitId 1 gives 13.
            int num = e + UnitId * 8;
            powerChanged((object)this, num);
        }

        /// <summary>
        /// Runs on a background task, so the caller does not wait, and only HiSlipException is
        /// caught and logged.
        /// </summary>
        private void TryConnect() => Task.Factory.StartNew((Action) (() =>
        {
            try
            {
                Instrument.Connect();
                Logger.Debug(string.Format("CW Generator UnitId:{0} connected successfully.", UnitId));
            }
            catch (HiSlipException ex)
            {
                Logger.Warning(string.Format("CW Generator UnitId:{0} cannot be connected to board. {1}", UnitId, ex));
            }
        }));

        private void onDisconnected()
        {
            OnBoardDisconected();
            // The base class is notified before the reconnect attempt starts.
            TryConnect();
        }

        /// <summary>
        /// Shared by every instance.
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("CW");
    }
}
