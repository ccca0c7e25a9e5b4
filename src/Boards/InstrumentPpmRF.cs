/*
 * Turns uplink AGC requests into single SCPI commands or queries on the wrapped instrument and
 * keeps no state of its own. Per-cell calls put the cell id into an RF:AGC:UL<n> header, while
 * system-wide calls use RF:AGC:ENABLe. Both state queries return true only when the reply is
 * exactly "1", so any other text, including "1" with trailing whitespace, reads as false.
 */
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

namespace Keysight.Uxm.Platform.Boards
{
	[Obfuscation(Exclude = true)]
	public class InstrumentPpmRF : InstrumentBase, IInstrumentPpmRF
	{
		public InstrumentPpmRF(ISynchronizedInstrument instrument) : base(instrument)
		{
		}

		public void AGC_ConfigureConnector(int cellId, double EIPMax, double EIPMin, int[] connectors, double[] EIPs)
		{
			// Invariant culture keeps decimal points as dots in both limits, and the two lists go
			// inside parentheses after them. For example, cell 2 starts with RF:AGC:UL2:CONF,
			// followed by max, min, (connectors), (EIPs).
			string scpi = string.Format(CultureInfo.InvariantCulture, "RF:AGC:UL{0}:CONF {1},{2},({3}),({4})", cellId, EIPMax, EIPMin, Utils.ArrayToString(connectors), Utils.DoubleToString(EIPs, 3));
			Instrument.Command(scpi);
		}

		public void AGC_DisableCell(int cellId)
		{
			string scpi = string.Format("RF:AGC:UL{0}:STATe 0", cellId);
			Instrument.Command(scpi);
		}

		public void AGC_DisableSystem()
		{
			string scpi = "RF:AGC:ENABLe 0";
			Instrument.Command(scpi);
		}

		public void AGC_EnableCell(int cellId)
		{
			string scpi = string.Format("RF:AGC:UL{0}:STATe 1", cellId);
			Instrument.Command(scpi);
		}

		public void AGC_EnableSystem()
		{
			// The enable command carries an extra second argument of 0, which the disable command
			// does not send.
			string scpi = "RF:AGC:ENABLe 1,0";
			Instrument.Command(scpi);
		}

		public bool AGC_GetCellState(int cellId)
		{
			string result;
			string scpi = string.Format("RF:AGC:UL{0}:STATe?", cellId);
			result = Instrument.Query(scpi);
			return result == "1";
		}

		public bool AGC_GetSystemState()
		{
			string result;
			string scpi = "RF:AGC:ENABLe?";
			result = Instrument.Query(scpi);
			return result == "1";
		}
	}
}
