using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Boards.Interfaces;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals.Interfaces;
using ConnectorId = Keysight.Uxm.Platform.Services.Instruments.Model.Interface.ConnectorId;
using Connector = Keysight.InstrumentServices.Common.Domain.Connector;
using Direction = Keysight.InstrumentServices.Common.Domain.Direction;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.AGC
{
	/// <summary>
	/// Per-instrument AGC state: tracks which of the 16 cells have AGC on and the expected input
	/// power range for each, and pushes that state to the instrument.
	/// </summary>
	public class AGCUnit
	{
		private const string AgcCompensation = "AGC";
		private readonly IInstrumentPpmRF Instrument;
		private readonly ISignalPoolContainer SignalPool;
		private bool systemActivated;
		private const double DefaultMaxEIP = 30d;
		private const double DefaultMinEIP = -50d;
		protected static TraceSource Logger = TraceManager.Create("AGC");

		private Dictionary<int, Range> EIPRanges;
		public ConcurrentDictionary<int, bool> CellEnabled { get; private set; }

		public bool SystemActivated
		{
			get { return systemActivated; }
			set
			{
				// Setting the same value twice sends nothing to the instrument; the field only
				// changes after the enable or disable call returns, so a throwing call leaves it
				// unchanged.
				if (systemActivated != value)
				{
					if (value) Instrument.AGC_EnableSystem();
					else Instrument.AGC_DisableSystem();
					systemActivated = value;
				}
			}
		}

		public AGCUnit(IInstrumentPpmRF instrument, ISignalPoolContainer signalPool)
		{
			Instrument = instrument;
			SignalPool = signalPool;
			// The field already starts false, so this assignment is a no-op and never calls
			// AGC_DisableSystem.
			SystemActivated = false;
			EIPRanges = new Dictionary<int, Range>();
			CellEnabled = new ConcurrentDictionary<int, bool>();
			// The cells are the internal uplink cell ids (1-16, 17-32 for Cell101-Cell116), as the
			// signals and the cell commands name them; all are present, so no lookup misses.
			for (var cellId = 1; cellId <= 32; cellId++)
			{
				EIPRanges[cellId] = new Range {From = DefaultMinEIP, To = DefaultMaxEIP};
				CellEnabled[cellId] = false;
			}
		}

		/// <summary>
		/// Apply Automatic gain configuration to the system
		/// </summary>
		public void ApplyConfiguration()
		{
			// With no active signals nothing is sent, and with SystemActivated false the computed
			// lists go unused.
			var activeSignals = SignalPool.FindAll<TsRxSignal>(x => x.State);

			if (activeSignals.Any())
			{
				// One power reading per distinct target connector, in order of first appearance
				// among the active signals.
				var EIPs = activeSignals.Select(s => s.TargetConnector.Id).Distinct().Select(c => SignalPool.GetPower(c, Direction.SYSTEM_RX)).ToList();
				var connectors = activeSignals.Select(s => s.SourceConnector.Id).Distinct().ToList();
				if (SystemActivated)
				{
					// Each enabled cell appears once, even when several active signals share it.
					var cells = activeSignals.Where(c => CellEnabled[c.Cell]).Select(x => x.Cell).Distinct().ToList();
					// All cells are disabled before any is reconfigured and re-enabled only
					// afterwards, so no cell runs AGC while the connector set is being changed.
					foreach (var cell in cells)
					{
						Instrument.AGC_DisableCell(Utils.GetUXMCompensatedIndex(cell, 16));

					}
					foreach (var cell in cells)
					{
						var connectorsArray = connectors.EnumToIntArr();
						Logger.Info($"Applying AGC to UL{cell}, EIP {EIPRanges[cell]}, connectors: ({string.Join(",", connectorsArray)}), EIP: ({string.Join(",", EIPs)})");
						// Max (To) is passed before min (From), the reverse of how the Range is
						// stored.
						Instrument.AGC_ConfigureConnector(Utils.GetUXMCompensatedIndex(cell, 16), EIPRanges[cell].To, EIPRanges[cell].From, connectorsArray, EIPs.ToArray());
					}
					foreach (var cell in cells)
					{
						Instrument.AGC_EnableCell(Utils.GetUXMCompensatedIndex(cell, 16));
					}
				}
			}
		}

		/// <summary>
		/// Configure the AGC over a cell on the UXM 
		/// </summary>
		/// <param name="connectorId">Connector provinding the CELL configured</param>
		/// <param name="EIPStep">Step level to be applied as signal compensation on the CELL</param>
		/// <exception cref="ArgumentException">EIP must be a valid number</exception>
		/// <exception cref="ArgumentNullException">The requested connector is not being used for any active signal</exception>
		internal void Configure(ConnectorId connectorId, double EIPStep)
		{
			// NaN is rejected explicitly because it would otherwise pass the zero check and reach
			// the stored compensation.
			if (double.IsNaN(EIPStep))
				throw new ArgumentException("EIP cannot be NaN");

			// A zero step does nothing at all, not even check that the connector has an active
			// signal.
			if (EIPStep != 0)
			{
				var signals = SignalPool[Direction.SYSTEM_RX].FindAll<TsRxSignal>(s => s.State && (int)s.SourceConnector.Id == (int)connectorId);
				if (!signals.Any())
					throw new ArgumentNullException($"{connectorId} does not match with any active signal.");
				var changedSignals = new List<Connector>();
				foreach (var cell in signals.Where(s => GetCellState(s.Cell)))

				{
					// Steps accumulate: a stored compensation of 2 followed by a step of -0.5
					// leaves 1.5.
					cell.AddCompensation(AgcCompensation, cell.GetCompensation(AgcCompensation) + EIPStep);
					// This adds the target connector of the signal just changed.
					changedSignals.Add(cell.TargetConnector);
					Logger.Debug($"{cell.ToString()} : Apply AGC compensation {cell.GetCompensation(AgcCompensation)} to {cell.Cell}");
				}
				SignalPool[Direction.SYSTEM_RX].ReconfigureSignals(changedSignals);
			}
		}

		/// <summary>
		/// Gets Cell AGC activation state on the UXM 
		/// </summary>
		/// <param name="cellId">Cell identifier</param>
		/// <returns></returns>
		public bool GetCellState(int cellId)
		{
			return CellEnabled[cellId];
		}

		/// <summary>
		/// Enables the AGC on the CELL and applies compensation inmediatly on the signal on this CELL
		/// </summary>
		/// <param name="cellId">Cell identifier</param>
		public void Enable(int cellId)
		{
			CellEnabled[cellId] = true;
			ApplyConfiguration();
		}

		/// <summary>
		/// Disables the AGC on the CELL and clears signal compensation on the UXM 
		/// </summary>
		/// <param name="cellId">Cell identifier</param>
		public void Disable(int cellId)
		{
			//change the enable State
			CellEnabled.AddOrUpdate(cellId, false, (c, x) =>
			{
				Instrument.AGC_DisableCell(Utils.GetUXMCompensatedIndex(c, 16));
				return false;
			});

			// Signals on the cell have their AGC compensation reset to 0 and are reconfigured once
			// per distinct target connector.
			var signalsToChange = _CellDisableSystem(cellId);
			SignalPool[Direction.SYSTEM_RX].ReconfigureSignals(signalsToChange.Distinct());
		}

		/// <summary>
		/// Configure the AGC limits on the cells
		/// </summary>
		/// <param name="EIP">the limit of the received power for this CELL</param>
		public void ConfigureSystemRanges(Range EIP)
		{
			// The keys are copied to a list first so each cell can be overwritten while looping.
			foreach (var cell in EIPRanges.Keys.Select(x => x).ToList()) ConfigureSystemRanges(cell, EIP);
		}

		/// <summary>
		/// Configure the AGC limits on a CELL
		/// </summary>
		/// <param name="cellId">Cell identifier</param>
		/// <param name="EIP">the limit of the received power for this CELL</param>
		public void ConfigureSystemRanges(int cellId, Range EIP)
		{
			// No check that From is below To, and a new cell id is added as a key.
			EIPRanges[cellId] = EIP;
		}

		/// <summary>
		/// Reset all AGC capabilities on all cells
		/// </summary>
		public void Reset()
		{
			var cellsToClear = CellEnabled.Where(x => x.Value).Select(x => x.Key).ToList();
			var signalsToChange = new List<Connector>();
			// Only cells that were enabled get their compensation cleared and reconfigured; the
			// loop below then resets ranges and flags for all cells.
			foreach (var cell in cellsToClear)
			{
				signalsToChange.AddRange(_CellDisableSystem(cell));
				EIPRanges[cell] = new Range { From = DefaultMinEIP,	To = DefaultMaxEIP };
				CellEnabled[cell] = false;
			}
			SignalPool[Direction.SYSTEM_RX].ReconfigureSignals(signalsToChange.Distinct());

			for (var cellId = 1; cellId <= 32; cellId++)
			{
				EIPRanges[cellId] = new Range { From = DefaultMinEIP, To = DefaultMaxEIP };
				CellEnabled[cellId] = false;
			}
			// Goes through the property, so AGC_DisableSystem is sent only if the system was
			// active.
			SystemActivated = false;
		}

		private List<Connector> _CellDisableSystem(int cellId)
		{
			Instrument.AGC_DisableCell(Utils.GetUXMCompensatedIndex(cellId, 16));
			var signalsToChange = new List<Connector>();
			// The cast to InputCellId selects signals by cell, with no filter on their active
			// state.
			foreach (var signalToChange in SignalPool[Direction.SYSTEM_RX].FindAll<TsRxSignal>((InputCellId)cellId))
			{
				signalToChange.AddCompensation(AgcCompensation, 0);
				signalsToChange.Add(signalToChange.TargetConnector);
			}
			return signalsToChange;
		}
	}
}
