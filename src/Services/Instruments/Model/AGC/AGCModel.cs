using System;
using System.Collections.Generic;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Boards.Interfaces;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals.Interfaces;
using ConnectorId = Keysight.InstrumentServices.Common.Domain.ConnectorId;
using Direction = Keysight.InstrumentServices.Common.Domain.Direction;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.AGC
{
	/// <summary>
	/// Holds one AGCUnit per instrument, in array order, so unit index equals instrument index.
	/// </summary>
	public class AGCModel
	{
		private readonly IInstrumentPpmRF[] Instruments;
		private readonly ISignalPoolContainer SignalPool;
		private readonly List<AGCUnit> units;

		public AGCModel(ISignalPoolContainer signalPool, IInstrumentPpmRF[] instruments)
		{
			// A null array is rejected, while a null signal pool is stored as given.
			Instruments = instruments ?? throw new ArgumentNullException(nameof(instruments));
			units = new List<AGCUnit>();
			foreach (var instrument in instruments)
			{
				units.Add(new AGCUnit(instrument, signalPool));
			}
			SignalPool = signalPool;
		}

		/// <summary>
		/// Gets the Rx Units for a UXM
		/// </summary>
		/// <param name="unitId">Unit id</param>
		/// <returns></returns>
		public AGCUnit this[int unitId]
		{
			get
			{
				try
				{
					// An out-of-range index surfaces as IndexOutOfRangeException with the unit
					// number in the message.
					return units[unitId];
				}
				catch (ArgumentOutOfRangeException e)
				{
					throw new IndexOutOfRangeException($"Unit {unitId} is not available in the system", e);
				}
			}
		}

		/// <summary>
		/// Gets the Rx Units for a UXM based on cellId
		/// </summary>
		/// <param name="cellId">The connector cellId</param>
		/// <returns>The AGC Model unit that contains the conenctor</returns>
		public AGCUnit FromCellId(int cellId) => this[((cellId % 100) - 1) / 16];

		/// <summary>
		/// Enable the automatic gain for an specific port
		/// </summary>
		/// <param name="connectorId">Enables the AGC on the given port</param>
		public void Enable(ConnectorId connectorId)
		{
			// Each active signal on the port picks its unit from the source connector, 8
			// connectors per unit from connector 1: connectors 9 to 16 map to unit 1.
			foreach (var signal in SignalPool[Direction.SYSTEM_RX].FindAll<TsRxSignal>(s => s.State && s.TargetConnector.Id == connectorId))
				this[((int)signal.SourceConnector.Id - 1) / 8].Enable(signal.Cell);
		}

		/// <summary>
		/// Disable the automatic gain for an specific port
		/// </summary>
		/// <param name="connectorId">Disables the AGC on the given port</param>
		public void Disable(ConnectorId connectorId)
		{
			// Uses the same 8-connectors-per-unit mapping as Enable, so both reach the same unit
			// for a signal.
			foreach (var signal in SignalPool[Direction.SYSTEM_RX].FindAll<TsRxSignal>(s => s.State && s.TargetConnector.Id == connectorId))
				this[((int)signal.SourceConnector.Id - 1) / 8].Disable(signal.Cell);
		}

		/// <summary>
		/// Apply the limits received as configuration over the cells on the port provided
		/// </summary>
		/// <param name="connectorId">Connectors related to the cells being configured</param>
		/// <param name="EIP">The min and max values of the Expected power on the port</param>
		internal void ConfigureSystemRanges(ConnectorId connectorId, Range EIP)
		{
			// Only cells with an active signal on the port get the new range; other cells keep
			// theirs.
			foreach (var signal in SignalPool[Direction.SYSTEM_RX].FindAll<TsRxSignal>(s => s.State && s.TargetConnector.Id == connectorId))
				this[((int)signal.SourceConnector.Id - 1) / 8].ConfigureSystemRanges(signal.Cell, EIP);
		}

		/// <summary>
		/// Clears all AGC and returns the UXM to the initial state
		/// </summary>
		public void Reset()
		{
			foreach (var agcUnit in units)
			{
				agcUnit.Reset();
			}
		}
	}
}
