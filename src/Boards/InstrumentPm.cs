using Keysight.HiSlip.Client.Instruments;
using Keysight.Uxm.Platform.Boards.Interfaces;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments;
using System;
using System.Diagnostics;

namespace Keysight.Uxm.Platform.Boards
{
    /// <summary>
    /// Wraps the power meter board: per-channel measurement setup plus a disconnect event.
    /// </summary>
    public class InstrumentPm : InstrumentBase, IInstrumentPm2
    {
        /// <summary>
        /// Status register layout for this board. ESR is linked through STB bit 32 and QUES through
        /// STB bit 8.
        /// </summary>
        public static readonly InstrumentRegisterModel AndromedaRegisterModel = new InstrumentRegisterModel(
          new[]
          {
                InstrumentRegister.CreateRegister("STB", 168),
                InstrumentRegister.CreateRegister("ESR", 40),
                InstrumentRegister.CreateRegister("QUES", 256),
                InstrumentRegister.CreateRegister("QUES_COND", 256)
          },
          new[]
          {
                new InstrumentRegisterRelation("STB", "ESR", 32),
                new InstrumentRegisterRelation("STB", "QUES_COND", 8),
                new InstrumentRegisterRelation("STB", "QUES", 8)
          }
        );

        /// <summary>
        /// Logs under the same "GNG" trace source name as InstrumentGng, so messages from the two
        /// classes share one source.
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("GNG");

        private readonly IInstrumentMonitor EventSource;

        public InstrumentPm(ISynchronizedInstrument instrument, IInstrumentMonitor monitor)
          : base(instrument)
        {
            EventSource = monitor;
        }

        public double MeasurePower(int channel)
        {
            var meas = Instrument.Query($"MEASure:POWer? {channel}");
            // Only the first comma-separated field is parsed, with the invariant culture.
            return double.Parse(meas.Split(',')[0], System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// set the number of windows over which the power is integrated
        /// </summary>
        /// <param name="windows">number of windows to average the power</param>
        public void PowerAverageCount(int windows)
        {
            Instrument.Command($"MEASure:POWer:AVERage:COUNt {windows}");
        }

        /// <summary>
        /// set the number of windows over which the power is integrated
        /// </summary>
        /// <param name="windows">number of windows to average the power</param>
        public void PowerChannelAverageCount(int channel, int windows)
        {
            Instrument.Command($"MEASure:POWer:CHANnel:AVERage:COUNt {channel}, {windows}");
        }

        /// <summary>
        /// set the equivalent isotropic power of the channel measurement
        /// </summary>
        /// <param name="channel">channel ID</param>
        /// <param name="eip">eip radiated power in dBm</param>
        public void PowerChannelEIP(int channel, double eip)
        {
            Instrument.Command(FormattableString.Invariant($"MEASure:POWer:CHANnel:EIP {channel},{eip}"));
        }

        /// <summary>
        /// gets the radiated power of the channel measurement (eip)
        /// </summary>
        /// <param name="channel">channel ID</param>
        /// <returns>eip power measured in dBm</returns>
        public double GetPowerChannelEIP(int channel)
        {
            return Utils.StringToDouble(Instrument.Query($"MEASure:POWer:CHANnel:EIP? {channel}"));
        }

        /// <summary>
        /// Set the Frequency of this channel. Must be inside of the power measurement defined
        /// bandwidth, interval [Frequency - 0.5 * Bandwidth, Frequency + 0.5 * Bandwidth]
        /// </summary>
        /// <param name="channel">Measurement channel ID</param>
        /// <param name="freq">frequency in Hz </param>
        public void PowerChannelFrequency(int channel, double freq)
        {
            Instrument.Command(FormattableString.Invariant($"MEASure:POWer:CHANnel:FREQuency {channel},{freq}"));
        }

        /// <summary>
        /// query the frequency of the power channel measurement
        /// </summary>
        /// <param name="channel">channel in the range 1 to 32</param>
        /// <returns>the power channel measurement frequency in Hz</returns>
        public double GetPowerChannelFrequency(int channel)
        {
            return Utils.StringToDouble(Instrument.Query($"MEASure:POWer:CHANnel:FREQuency? {channel}"));
        }

        /// <summary>
        /// set the length of this channel
        /// </summary>
        /// <param name="channel">channel in the range 1 to 32</param>
        /// <param name="length">the power channel measurement length in samples</param>
        public void PowerChannelLength(int channel, int length)
        {
            Instrument.Command($"MEASure:POWer:CHANnel:LENGth {channel}, {length}");
        }

        /// <summary>
        /// gets the length of this channel
        /// </summary>
        /// <param name="channel">channel</param>
        /// <returns>the power channel measurement length in samples</returns>
        public int GetPowerChannelLength(int channel)
        {
            // int.Parse throws on a reply that is not a plain integer.
            return int.Parse(Instrument.Query($"MEASure:POWer:CHANnel:LENGth? {channel}"));
        }

        /// <summary>
        /// set the path between a channel of measure and the antenna connector
        /// </summary>
        /// <param name="channel">channel ID</param>
        /// <param name="antennaconnector">antennaConnector, 0 if output path disabled</param>
        public void SetMapping(int channel, int antennaconnector)
        {
            // The extra space after the header is sent as it is, written inside the command
            // string.
            Instrument.Command($"MEASure:POWer:CHANnel:MAPping  {channel}, {antennaconnector}");
        }

        /// <summary>
        /// get the path for a channel of measure
        /// </summary>
        /// <param name="channel">channel ID</param>
        /// <returns>antennConnector,, 0 if output path disabled</returns>
        public int GetMapping(int channel)
        {
            String str = Instrument.Query($"MEASure:POWer:CHANnel:MAPping? {channel}");
            return Convert.ToInt32(str);
        }

        /// <summary>
        /// Set the RFFrequency that the frequency of the measurement is added on to it.
        /// </summary>
        /// <param name="channel">channel in the range 1 to 32</param>
        /// <param name="freq">RF frequency in Hz</param>
        public void PowerChannelRFFreq(int channel, double freq)
        {
            Instrument.Command(FormattableString.Invariant($"MEASure:POWer:CHANnel:RFFRequency {channel},{freq}"));
        }

        /// <summary>
        /// Query the RFFrequency that the frequency of the measurement is added on to it.
        /// </summary>
        /// <param name="channel">channel in the range 1 to 32</param>
        /// <returns>RF frequency in Hz</returns>
        public double GetPowerChannelRFFreq(int channel)
        {
            return Utils.StringToDouble(Instrument.Query($"MEASure:POWer:CHANnel:RFFRequency? {channel}"));
        }

        /// <summary>
        /// set the state of this channel
        /// </summary>
        /// <param name="channel">channel ID</param>
        /// <param name="state">state of the power channel measurement</param>
        public void PowerChannelState(int channel, bool state)
        {
            string stat = state ? "ON" : "OFF";
            Instrument.Command($"MEASure:POWer:CHANnel:STATe {channel},{stat}");
        }

        /// <summary>
        /// Query the state of this Channel
        /// </summary>
        /// <param name="channel">channel ID</param>
        public bool GetPowerChannelState(int channel)
        {
            string state = Instrument.Query($"MEASure:POWer:CHANnel:STATe? {channel}");
            // Only the exact replies "1" and "0" are accepted. Any other text throws.
            if (state != "1" && state != "0")
                throw new ArgumentException("Incorrect Value in GetState -> " + state);

            if (state == "1")
                return true;

            return false;
        }
    
        /// <summary>
        /// Set the global frequency of the power measurement
        /// </summary>
        /// <param name="freq">Frequency in Hz</param>
        public void PowerFrequency(double freq)
        {
            Instrument.Command(FormattableString.Invariant($"MEASure:POWer:FREQuency {freq}"));
        }

        /// <summary>
        /// set the global length of the power measurement
        /// </summary>
        /// <param name="length">length of averaging windows in samples</param>
        public void PowerLength(double length)
        {
            // Length is a double, so a fractional value is sent as written.
            Instrument.Command(FormattableString.Invariant($"MEASure:POWer:LENGth {length}"));
        }

        /// <summary>
        /// Query the gain of a channel
        /// </summary>
        /// <param name="channel">channel</param>
        /// <returns>gain of the channel</returns>
        public double GetChannelGain(int channel)
        {
            // The lowercase "gain" keyword relies on SCPI headers being case-insensitive.
            return Utils.StringToDouble(Instrument.Query($"MEASure:POWer:CHANnel:gain? {channel}"));
        }
        #region SCPI Status

        private event EventHandler privateOnDisconnected;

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
                if (privateOnDisconnected == null)
                {
                    EventSource.Disconnected -= onBoardDisconnected;
                    if (EventSource.IsMonitoring)
                        EventSource.StopMonitoring();
                }
            }
        }

        private void onBoardDisconnected(object sender, EventArgs e)
        {
            Logger.Warning("Board Disconnected.");
            privateOnDisconnected?.Invoke(this, EventArgs.Empty);
        }

        #endregion SCPI Status
    }
}
