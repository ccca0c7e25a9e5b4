/*
 * Reuses the NR L1 instrument wrapper unchanged for LTE: the constructor only sets Technology to
 * "LTE", and a separate static trace source hides the base class's Logger.
 */
using System.Diagnostics;
using Keysight.HiSlip.Client.Instruments;
using Keysight.Uxm.Platform.Boards.Interfaces;
using Keysight.Uxm.Platform.Instruments;
using Keysight.Uxm.Platform.Logging;

namespace Keysight.Uxm.Platform.Boards
{
	public partial class InstrumentPpmL1_LTE : InstrumentPpmL1_NR, IInstrumentPpmL1
	{
		public string Technology { get;  }
		public InstrumentPpmL1_LTE(ISynchronizedInstrument instrument) : base(instrument)
		{
			Technology = "LTE";
		}
		protected static new TraceSource Logger = TraceManager.Create("PpmL1_LTE");
    }
}
