/*
 * Maps RF board operations onto SCPI text sent through the shared synchronized instrument: setters
 * build a command and send it with Command, and getters send a query with Query and parse the
 * reply. Floating-point values are formatted and parsed with the invariant culture. Enums are sent
 * as upper-cased names and read back with case-insensitive Enum.Parse, and boolean replies count
 * as true only when they equal "1". Comma-separated replies are split and read by position, so a
 * reply with too few fields throws IndexOutOfRangeException. The only state is the cached hardware
 * version, which decides whether front-end input configuration uses three or four values.
 */
using System;
using System.Globalization;
using System.Reflection;
using Keysight.HiSlip.Client.Instruments;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.InstrumentServices.Common;
using Keysight.Uxm.Platform.Boards.Interfaces;
using Keysight.Uxm.Platform.Instruments;
using Keysight.Uxm.Platform.Messages.Configuration;
using Keysight.Uxm.Platform.Messages.Hardware;
using Keysight.Uxm.Platform.Services.Instruments;
using static System.String;

namespace Keysight.Uxm.Platform.Boards
{
	[Obfuscation(Exclude = true)]
	public class InstrumentRF : InstrumentBase, IInstrumentRf2
	{
		/// <summary>
		/// This cache is per instance, so each InstrumentRF keeps the version read from its
		/// own instrument.
		/// </summary>
		private RfmHardwareVersion? versionCache;

		public InstrumentRF(ISynchronizedInstrument instrument) : base(instrument)
		{
		}

		/// <summary>
		/// Returns the reply text as received, with no trimming or parsing.
		/// </summary>
		public string GetRadioServiceState()
		{
			return Instrument.Query("RADIO:STAT?");
		}

		public string GetRadioStatus()
		{
			return Instrument.Query("RADIO:STATUS?");
		}

		/// <summary>
		/// The integer is sent as given with no unit, unlike the frequency setters, which append
		/// Mhz.
		/// </summary>
		public void SetBW(int p)
		{
			Instrument.Command(Format("INP:BWID {0}", p));
		}

		public double GetGain(Antenna antenna)
		{
			string res = Instrument.Query($"INPut{(int) antenna}:GAIN?");
			if (res == "NINF" || res == "NINFinity")
				return double.NegativeInfinity;
			return Convert.ToDouble(res, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The antenna's integer value selects the input, so an Antenna whose value is 2 produces
		/// INP2:EIP:IMM followed by the power.
		/// </summary>
		public void SetEIP(Antenna antenna, double power)
		{
			Instrument.Command(FormattableString.Invariant($"INP{(int) antenna}:EIP:IMM {power}"));
		}

		public void SetRxFreq(double freq)
		{
			// The frequency is interpolated with the invariant culture and always sent in MHz, so
			// callers pass MHz values.
			Instrument.Command(FormattableString.Invariant($"INP:FREQ {freq} Mhz"));
		}

		public void SetConfigMode(Antenna antenna, ConfMode confMode)
		{
			// The enum name is upper-cased and sent as the OUTSel argument. The parameterless
			// ToUpper uses the current culture.
			Instrument.Command($"OUTP{(int) antenna}:OUTSel {confMode.ToString().ToUpper()}");
		}

		/// <summary>
		/// Sends the same state to inputs 1 and 2 as two separate commands, so if the second call
		/// throws, the first input is already changed.
		/// </summary>
		public void SetRxMuteState(bool p)
		{
			string v = p ? "ON" : "OFF";
			Instrument.Command($"INP1:MUTE {v}");
			Instrument.Command($"INP2:MUTE {v}");
		}

		/// <summary>
		/// Same two-step pattern as SetRxMuteState, but applied to outputs 1 and 2.
		/// </summary>
		public void SetTxMuteState(bool p)
		{
			string v = p ? "ON" : "OFF";
			Instrument.Command($"OUTP1:MUTE {v}");
			Instrument.Command($"OUTP2:MUTE {v}");
		}

		/// <summary>
		/// Like SetRxFreq, formats the value invariantly and always tags it as MHz.
		/// </summary>
		public void SetTxFreq(double freq)
		{
			Instrument.Command(FormattableString.Invariant($"OUTP:FREQ {freq} Mhz"));
		}

		public void DisableRFTransceivers()
		{
			Instrument.Command("RAD:RF 0");
		}

		/// <summary>
		/// The raw form appends the upper-cased path name after the frequency and adds no unit,
		/// unlike SetTxFreq.
		/// </summary>
		public void SetOuputFreqRaw(UInt32 connId, double Freq, FrequencyPath path)
        {
			string scpi = string.Format(CultureInfo.InvariantCulture, "OUTPut{0}:FREQuency:RAW {1},{2}", connId, Freq, path.ToString().ToUpper());
			Instrument.Command(scpi);
		}

        /// <summary>
        /// The result comes back through the out parameter after the reply is trimmed and converted
        /// with the invariant culture.
        /// </summary>
        public void GetOutputFreq(UInt32 connId, out double freq)
        {
			string scpi = string.Format("OUTPut{0}:FREQuency?", connId);
			string res = Instrument.Query(scpi);
			freq = Convert.ToDouble(res.Trim(), CultureInfo.InvariantCulture);
		}

        public double GetOutputGain(UInt32 connId)
        {
			string scpi = string.Format("OUTPut{0}:GAIN?", connId);
			string res = Instrument.Query(scpi);
			return Double.Parse(res, CultureInfo.InvariantCulture);
		}

        public void SetOutputGain(UInt32 connId, double value)
        {
			string scpi = string.Format(CultureInfo.InvariantCulture, "OUTPut{0}:GAIN {1}", connId, value);
			Instrument.Command(scpi);
		}

        /// <summary>
        /// Expects three comma-separated fields: attenuation, bandwidth and path. Bandwidth decodes
        /// as Bw100MHz only when the trimmed field is exactly 100, so any other text, such as 800
        /// or 100.0, becomes Bw800MHz.
        /// </summary>
        public void GetInputRfbConfig(UInt32 connId, out double att, out Bandwidth bw, out FrequencyPath path)
        {
			string scpi = string.Format("INPut{0}:RFB:CONFiguration:LOWL?", connId);
			string[] res = Instrument.Query(scpi).Split(',');
			att = Double.Parse(res[0].Trim(), CultureInfo.InvariantCulture);
			bw = res[1].Trim() == "100" ? Bandwidth.Bw100MHz : Bandwidth.Bw800MHz;
			// Case is ignored, so the upper-cased name the setter sends maps back to the enum
			// member. An unknown name throws ArgumentException, while a numeric text is accepted
			// as the underlying value.
			path = (FrequencyPath)Enum.Parse(typeof(FrequencyPath), res[2].Trim(), true);
		}

        public void SetInputRfbConfig(UInt32 connId, double att, Bandwidth bw, FrequencyPath path)
        {
			// Only two bandwidths are encoded. Any Bandwidth value other than Bw100MHz is sent as
			// 800.
			int dBw = bw == Bandwidth.Bw100MHz ? 100 : 800;

			// For example, connector 1, att 10.5 and Bw100MHz produce
			// INPut1:RFB:CONFiguration:LOWL 10.5,100, followed by the upper-cased path name.
			string scpi = string.Format(CultureInfo.InvariantCulture, "INPut{0}:RFB:CONFiguration:LOWL {1},{2},{3}", connId, att, dBw, path.ToString().ToUpper());
			Instrument.Command(scpi);
		}

        /// <summary>
        /// Builds exactly the same command text as SetInputFrequencyRaw, so either method can be
        /// used.
        /// </summary>
        public void SetInputFreqRaw(UInt32 connId, double freq, FrequencyPath path)
        {
			string scpi = string.Format(CultureInfo.InvariantCulture, "INPut{0}:FREQuency:RAW {1},{2}", connId, freq, path.ToString().ToUpper());
			Instrument.Command(scpi);
		}

        /// <summary>
        /// The reply is parsed untrimmed, and Double.Parse with a format provider allows leading
        /// and trailing white space.
        /// </summary>
        public double GetExpectedInputPower(UInt32 connId)
        {
			string scpi = string.Format("INPut{0}:EIP?", connId);
			return Double.Parse(Instrument.Query(scpi), CultureInfo.InvariantCulture);
		}

        /// <summary>
        /// Writes INPut&lt;n&gt;:EIP without the IMM node, whereas SetEIP sends
        /// INP&lt;n&gt;:EIP:IMM and takes an Antenna instead of a connector number.
        /// </summary>
        public void SetExpectedInputPower(UInt32 connId, double value)
        {
			string scpi = string.Format(CultureInfo.InvariantCulture, "INPut{0}:EIP {1}", connId, value);
			Instrument.Command(scpi);
		}

        /// <summary>
        /// The untrimmed reply is parsed as an AntennaMode name, ignoring case. A name that is not
        /// a member throws, and a numeric reply is taken as the underlying value.
        /// </summary>
        public AntennaMode GetOutputRfioAntennaDlConfig(uint connId)
        {
            string scpi = string.Format("OUTPut:RFIO:CONNector{0}:CONFiguration:MODE?", connId);
            return (AntennaMode)Enum.Parse(typeof(AntennaMode), Instrument.Query(scpi), true);
        }

        /// <summary>
        /// Sends the upper-cased mode name, which the getter above reads back case-insensitively.
        /// </summary>
        public void SetOutputRfioAntennaDlConfig(uint connId, AntennaMode mode)
        {
            string scpi = string.Format("OUTPut:RFIO:CONNector{0}:CONFiguration:MODE {1}", connId, mode.ToString().ToUpper());
            Instrument.Command(scpi);
        }

        /// <summary>
        /// Sends the mode, then the two power paths, each as an upper-cased enum name.
        /// GetOutputRfioFeConfig reads the same three fields back in that order.
        /// </summary>
        public void SetOutputRfioFeConfig(uint frontEndId, TxFrontEndOutputMode mode, PowerPath p1, PowerPath p2)
        {
            string scpi = string.Format("OUTPut:RFIO:FRONtend{0}:CONFiguration {1},{2},{3}", 
				frontEndId, mode.ToString().ToUpper(), p1.ToString().ToUpper(), p2.ToString().ToUpper());

            Instrument.Command(scpi);
        }

        public void GetOutputRfioFeConfig(uint frontEndId, out TxFrontEndOutputMode mode, out PowerPath p1, out PowerPath p2)
        {
            string scpi = string.Format("OUTPut:RFIO:FRONtend{0}:CONFiguration?", frontEndId);
            // Needs at least three fields: fewer throws IndexOutOfRangeException, and any extra
            // fields are ignored.
            string[] res = Instrument.Query(scpi).Split(',');
            mode = (TxFrontEndOutputMode)Enum.Parse(typeof(TxFrontEndOutputMode), res[0].Trim(), true);
            p1 = (PowerPath)Enum.Parse(typeof(PowerPath), res[1].Trim(), true);
            p2 = (PowerPath)Enum.Parse(typeof(PowerPath), res[2].Trim(), true);
        }

		/// <summary>
		/// Not cached, so each read sends a new query, unlike RfVersion.
		/// </summary>
		public bool OscillatorStatus
		{
			get
			{
				return Instrument.Query("OUTPut:RFB:STATus?") == "1";
			}
		}

        /// <summary>
        /// The hardware version selects the command form. Proto1 sends the path and two
        /// attenuations and drops att3, while Proto2 sends all three. For example, front end 1 with
        /// 5, 6 and 7 ends in ,5,6 on Proto1 and in ,5,6,7 on Proto2. The first call on an instance
        /// also triggers the version query.
        /// </summary>
        public void SetInputRfioFrontEndConfig(uint rxFrontEndId, PowerPath path, double att1, double att2, double att3 = 0.00)
        {
			string scpi = RfVersion == RfmHardwareVersion.Proto1
				? string.Format(CultureInfo.InvariantCulture, "INPut:RFIO:FRONtend{0}:CONFiguration {1},{2},{3}", rxFrontEndId, path.ToString().ToUpper(), att1, att2)
				: string.Format(CultureInfo.InvariantCulture, "INPut:RFIO:FRONtend{0}:CONFiguration {1},{2},{3},{4}", rxFrontEndId, path.ToString().ToUpper(), att1, att2, att3)	;

			Instrument.Command(scpi);
        }

        public void GetInputRfioFrontEndConfig(uint rxFrontEndId, out PowerPath path, out double att1, out double att2, out double att3)
		{
			string scpi = $"INPut:RFIO:FRONtend{rxFrontEndId}:CONFiguration?";
			string[] res = Instrument.Query(scpi).Split(new [] {','});
			path = (PowerPath)Enum.Parse(typeof(PowerPath), res[0].Trim(), true);
			att1 = Double.Parse(res[1].Trim(), CultureInfo.InvariantCulture);
			att2 = Double.Parse(res[2].Trim(), CultureInfo.InvariantCulture);
			att3 = 0.00;
			// Mirrors the setter: only Proto2 replies are read for a fourth field, and on Proto1
			// att3 is reported as 0. A Proto2 reply with only three fields throws
			// IndexOutOfRangeException.
			if (RfVersion == RfmHardwareVersion.Proto2)
				att3 = Double.Parse(res[3].Trim(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes ON or OFF to the same MODE header that SetInputRfioConnectorMode writes as 1 or
        /// 0. Both getters count only an exact reply of 1 as true.
        /// </summary>
        public void SetInputRfioConnectorConfig(uint connectorId, bool b)
        {
			string v = b ? "ON" : "OFF";
			string scpi = string.Format("INPut:RFIO:CONNector{0}:CONFiguration:MODE {1}", connectorId, v);
            Instrument.Command(scpi);
        }

        /// <summary>
        /// Sends exactly the same query as GetInputRfioConnectorMode and returns the same result.
        /// </summary>
        public bool GetInputRfioConnectorConfig(uint connectorId)
        {
			string scpi = string.Format("INPut:RFIO:CONNector{0}:CONFiguration:MODE?", connectorId);
			return Instrument.Query(scpi) == "1";
        }

        public bool GetOuputRfbAmplifierStatus(uint dacId)
        {
            string scpi = string.Format("OUTPut{0}:RFB:AMPLifier:STATus?", dacId);
            return Instrument.Query(scpi) == "1";
        }

        /// <summary>
        /// Sends three attenuations followed by the path, and GetOutputRfbConfig expects its reply
        /// in the same four-field order.
        /// </summary>
        public void SetOutputRfbConfig(uint dacId, double att1, double att2, double att3, FrequencyPath path)
        {
			string scpi = string.Format(CultureInfo.InvariantCulture, "OUTPut{0}:RFB:CONFiguration:LOWL {1},{2},{3},{4}", dacId, att1, att2, att3, path.ToString().ToUpper());
            Instrument.Command(scpi);
        }

        public void GetOutputRfbConfig(uint dacId, out double att1, out double att2, out double att3, out FrequencyPath path)
        {
			string scpi = string.Format("OUTPut{0}:RFB:CONFiguration:LOWL?", dacId);
			// Needs four fields, with the path last. A shorter reply throws
			// IndexOutOfRangeException.
			string[] res = Instrument.Query(scpi).Split(',');
			att1 = Double.Parse(res[0].Trim(), CultureInfo.InvariantCulture);
			att2 = Double.Parse(res[1].Trim(), CultureInfo.InvariantCulture);
			att3 = Double.Parse(res[2].Trim(), CultureInfo.InvariantCulture);
			path = (FrequencyPath)Enum.Parse(typeof(FrequencyPath), res[3].Trim(), true);
		}

        /// <summary>
        /// The result comes back through the out parameter, parsed from the untrimmed reply.
        /// </summary>
        public void GetInputFrequency(uint adcId, out double freq)
        {
			string scpi = string.Format("INPut{0}:FREQuency?", adcId);
			freq = Double.Parse(Instrument.Query(scpi), CultureInfo.InvariantCulture);
        }

        public void SetInputFrequencyRaw(uint adcId, double freq, FrequencyPath path)
        {
			string scpi = string.Format(CultureInfo.InvariantCulture, "INPut{0}:FREQuency:RAW {1},{2}", adcId, freq, path.ToString().ToUpper());
			Instrument.Command(scpi);
        }

        public double GetOutputDigitalGain(uint dacId)
        {
			string scpi = string.Format("OUTPut{0}:DIGital:DSF:CONF?", dacId);
			return Double.Parse(Instrument.Query(scpi), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes to the same DIGital:DSF:CONF header that GetOutputDigitalGain queries, with the
        /// value formatted invariantly.
        /// </summary>
        public void SetOutputDigitalGain(uint dacId, double value)
        {
			string scpi = string.Format(CultureInfo.InvariantCulture, "OUTPut{0}:DIGital:DSF:CONF {1}", dacId, value);
			Instrument.Command(scpi);
        }

        public bool GetInputRfioConnectorMode(uint connectorId)
        {
			string scpi = string.Format("INPut:RFIO:CONNector{0}:CONFiguration:MODE?", connectorId);
			return Instrument.Query(scpi) == "1";
        }

        public void SetInputRfioConnectorMode(uint connectorId, bool value)
        {
			string v = value ? "1" : "0";
			string scpi = string.Format("INPut:RFIO:CONNector{0}:CONFiguration:MODE {1}", connectorId, v);
			Instrument.Command(scpi);
        }

        /// <summary>
        /// Takes an int connector id, unlike the uint ids used elsewhere, and sends 1 or 0 to that
        /// connector's IQSWAP setting.
        /// </summary>
        public void SetSpectrumInversion(int connectorId, bool inversion)
        {
			string v = inversion ? "1" : "0";
			string scpi = string.Format("RADio:CONNector{0}:IQSWAP {1}", connectorId, v);
			Instrument.Command(scpi);
        }

        public bool GetSpectrumInversion(int connectorId)
        {
			string scpi = string.Format("RADio:CONNector{0}:IQSWAP?", connectorId);
			return Instrument.Query(scpi) == "1";
        }

        
        /// <summary>
        /// A reply of exactly 1 gives Proto2, and any other reply text gives Proto1. Either result
        /// is cached, so whatever the first reply says holds for the life of the instance.
        /// </summary>
        public RfmHardwareVersion RfVersion
		{
			get
			{
				// The version is queried once per instance, and all later reads return the cached
				// value.
				if (versionCache != null)
				{
					return (RfmHardwareVersion)versionCache;
				}
				const string scpiQuery = "rad:msb1:hwversion?";
				versionCache = Instrument.Query(scpiQuery) == "1"
                    ? RfmHardwareVersion.Proto2
                    : RfmHardwareVersion.Proto1;
				return (RfmHardwareVersion)versionCache;
			}
		}

        /// <summary>
        /// Sends only the on/off state, although the matching query also returns a frequency.
        /// </summary>
        public void SetPllsPowerState(bool state)
        {
            var s = state ? "1" : "0";
            Instrument.Command("RADio:STATe:PLLs " + s);
        }

        /// <summary>
        /// Expects a state,frequency reply. The frequency is parsed as a double, and
        /// Convert.ToUInt32 then rounds it to the nearest integer, with halves going to even, so
        /// 2.5 gives 2 and 3.5 gives 4. A value that rounds below zero or above UInt32.MaxValue
        /// throws OverflowException.
        /// </summary>
        public void GetPllsPowerState(out uint frequency, out bool state)
        {
            var res = Instrument.Query("RADio:STATe:PLLs?").Split(',');
            state = res[0].Trim() == "1";
            var freq = res[1].Trim();
            frequency = Convert.ToUInt32(Convert.ToDouble(freq, CultureInfo.InvariantCulture));
        }
    }
}
