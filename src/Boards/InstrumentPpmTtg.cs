/*
 * Sends trigger-generator and RF connector blanking settings to a second host by wrapping a text
 * command in a telnet proxy query on a HiSLIP instrument. The addresses of the instrument and of
 * that host are both built from the id given to the constructor. The connection is opened lazily:
 * each setter connects first if it is not yet connected, then sends its query.
 */
using Keysight.HiSlip.Client.Instruments;
using Keysight.Uxm.Platform.Boards.Interfaces;
using System.Reflection;

namespace Keysight.Uxm.Platform.Boards
{
	[Obfuscation(Exclude = true)]
	public class InstrumentPpmTtg : IInstrumentPpmTtg
	{
		ISynchronizedInstrument instrument;

		int UxmId;

		public InstrumentPpmTtg(int uxmId)
		{
			UxmId = uxmId;
			string address = $"10.168.{UxmId}.1";
			string port = "hislipTst";

			instrument = new Keysight.Uxm.Platform.Instruments.HiSlipInstrument.InstrumentLogger(new CclSyncInstrument(address, port), "CclSyncInstrument");
		}

		public void SetTriggerExtraWidth(int connector, int extraWidth)
		{
			if (!instrument.Connected)
			{
				instrument.Connect();
			}

			string response = instrument.Query($@":SYSTem:PROXy:TELNet? ""10.168.{UxmId}.2"", ""TechTriggerGenDriver_setExtraWidth {connector},{extraWidth},0"", 5000");
		}

		public void SetConnectorBlankingState(int connector, bool enabled)
		{
			if (!instrument.Connected)
			{
				instrument.Connect();
			}

			// The flag goes out as 1 or 0 in the second argument of the proxied
			// TimeCmd_setRFconnector command.
			int state = enabled ? 1 : 0;
			string response = instrument.Query($@":SYSTem:PROXy:TELNet? ""10.168.{UxmId}.2"", ""TimeCmd_setRFconnector {connector},{state},0"", 5000");
		}
	}
}
