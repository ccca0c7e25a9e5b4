/*
 * Exposes radio-head, CIU and spectral-flatness control as a per-session WCF service by turning
 * each interface ConnectorId into the domain ConnectorId and forwarding the call. The constructor
 * takes the first head container and the first CIU component from the RF manager's components.
 * Most methods then look up the matching Connector on that component before delegating to it.
 * Spectral-flatness calls skip that lookup and go straight to the RF manager. Head state-change
 * events are stored as text per connector, and GetRRHMessageStatus reads that text back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Keysight.InstrumentServices.Abstractions;
using Keysight.InstrumentServices.Common.Domain;
using ConnectorId = Keysight.Uxm.Platform.Services.Instruments.Model.Interface.ConnectorId;
using DomainConnectorId = Keysight.InstrumentServices.Common.Domain.ConnectorId;
using FirmwareUpdateState = Keysight.Uxm.Platform.Services.Instruments.Model.Interface.FirmwareUpdateState;
using IControl = Keysight.Uxm.Platform.Services.Instruments.Model.Interface.IControl;
using ModemTestMode = Keysight.Uxm.Platform.Services.Instruments.Model.Interface.ModemTestMode;
using RadioHeadMode = Keysight.Uxm.Platform.Services.Instruments.Model.Interface.RadioHeadMode;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Implementation
{
	/// <summary>
	/// With PerSession, WCF gives each client session its own Control, so each session subscribes
	/// its own handler and keeps its own status dictionary.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Reentrant, IncludeExceptionDetailInFaults = true, IgnoreExtensionDataObject = true)]
	public class Control : IControl
	{
		readonly IRfManager rfManager;
		readonly IPropsimComponent propsim;
		readonly HeadContainerBase heads;
		/// <summary>
		/// Latest status text per domain connector; only Heads_StateChanged writes it and only
		/// GetRRHMessageStatus reads it.
		/// </summary>
		private Dictionary<DomainConnectorId, string> MessagesStatus;
		readonly ICiuComponent cius;

		public Control(IRfManager SyncInstrument)
		{
			rfManager = SyncInstrument ?? throw new ArgumentNullException("SyncInstrument");
			MessagesStatus = new Dictionary<DomainConnectorId, string>();
			// First HeadContainerBase among the RF manager's components, or null when there is
			// none.
			heads = rfManager.Components.OfType<HeadContainerBase>().FirstOrDefault();
			if(heads != null)
			{
				// When the container also holds individual head components, the handler is
				// attached to each head so that the event sender is a single head; otherwise it is
				// attached to the container itself.
				var headComponents = heads as InstrumentContainer<IHeadComponent>;
				if(headComponents != null)
				{   
					foreach(var head in headComponents.Components)
					{
						head.StateChanged += Heads_StateChanged;
					}
				}
				else
				{
					heads.StateChanged += Heads_StateChanged;
				}
			}

			// First ICiuComponent among the components, or null; only the two Ciu methods use it.
			cius = rfManager.Components.OfType<ICiuComponent>().FirstOrDefault();

		}

		public void HeadsPowerOff()
		{
			rfManager.PowerOff();
		}
		
		public void HeadsPowerOn()
		{
			rfManager.PowerOn();
		}
		
		public bool HeadsGetState(ConnectorId connector)
		{
			// The connector is mapped by enum name: ToString yields the member name and TryParse
			// looks for the domain member with that name, throwing ArgumentException when none
			// exists. The LINQ First call then throws InvalidOperationException if the container
			// has no connector with that id. Every per-connector method below repeats this
			// pattern.
			if(!Enum.TryParse(connector.ToString(), out DomainConnectorId rrhConnector))
			{
				throw new ArgumentException($"Invalid RRH connector {connector}");
			}
			return heads.PowerState(heads.Connectors.First(c => c.Id == rrhConnector));
		}
		
		public void HeadsSetMode(ConnectorId connector, RadioHeadMode mode)
		{
			if(!Enum.TryParse(connector.ToString(), out DomainConnectorId rrhConnector))
			{
				throw new ArgumentException($"Invalid RRH connector {connector}");
			}
			heads.SetMode(heads.Connectors.First(c => c.Id == rrhConnector), mode);
		}
		
		public RadioHeadMode HeadsGetMode(ConnectorId connector)
		{
			if(!Enum.TryParse(connector.ToString(), out DomainConnectorId rrhConnector))
			{
				throw new ArgumentException($"Invalid RRH connector {connector}");
			}
			return heads.GetMode(heads.Connectors.First(c => c.Id == rrhConnector));
		}

		public void HeadsSetTriggerThreshold(ConnectorId connector, uint value)
		{
			if(!Enum.TryParse(connector.ToString(), out DomainConnectorId rrhConnector))
			{
				throw new ArgumentException($"Invalid RRH connector {connector}");
			}
			heads.SetTriggerThreshold(heads.Connectors.First(c => c.Id == rrhConnector), value);
		}

		public void HeadsSetModemTestMode(ConnectorId connector, ModemTestMode testMode)
		{
			if(!Enum.TryParse(connector.ToString(), out DomainConnectorId rrhConnector))
			{
				throw new ArgumentException($"Invalid RRH connector {connector}");
			}
			heads.SetModemTestMode(heads.Connectors.First(c => c.Id == rrhConnector), testMode);
		}

		public IEnumerable<sbyte> HeadsGetModemRssi(ConnectorId connector)
		{
			if(!Enum.TryParse(connector.ToString(), out DomainConnectorId rrhConnector))
			{
				throw new ArgumentException($"Invalid RRH connector {connector}");
			}
			return heads.GetModemRssi(heads.Connectors.First(c => c.Id == rrhConnector));
		}

		public sbyte GetInstantModemCiuRssi(ConnectorId connector)
		{
			if(!Enum.TryParse(connector.ToString(), out DomainConnectorId rrhConnector))
			{
				throw new ArgumentException($"Invalid RRH connector {connector}");
			}
			return heads.GetInstantModemCiuRssi(heads.Connectors.First(c => c.Id == rrhConnector));
		}
		public string GetRRHMessageStatus(ConnectorId connector)
        {
			if (!Enum.TryParse(connector.ToString(), out DomainConnectorId rrhConnector))
			{
				throw new ArgumentException($"Invalid RRH connector {connector}");
			}
			// TryGetValue leaves status null when no state event has arrived for this connector,
			// so the caller gets "Unknown.".
			MessagesStatus.TryGetValue(rrhConnector, out var status);
			return status ?? "Unknown.";
		}
		/// <summary>
		/// Stores "&lt;State&gt;. &lt;Message&gt;" under the head's first connector, and each new
		/// event overwrites the previous text. The cast requires the event sender to be an
		/// IHeadComponent.
		/// </summary>
		private void Heads_StateChanged(object sender, InstrumentStateChangedEventArgs args)
        {
			IHeadComponent head = (IHeadComponent)sender;
			MessagesStatus[head.Connectors.First().Id] = $"{args.State}. {args.Message}";
		}
			
		public void HeadsSetTempCompensationState(ConnectorId connector, bool state)
		{
			if(!Enum.TryParse(connector.ToString(), out DomainConnectorId rrhConnector))
			{
				throw new ArgumentException($"Invalid RRH connector {connector}");
			}
			heads.SetTemperatureCompensationState(heads.Connectors.First(c => c.Id == rrhConnector), state);
		}
		
		public bool HeadsGetTempCompensationState(ConnectorId connector)
		{
			if(!Enum.TryParse(connector.ToString(), out DomainConnectorId rrhConnector))
			{
				throw new ArgumentException($"Invalid RRH connector {connector}");
			}
			return heads.GetTemperatureCompensationState(heads.Connectors.First(c => c.Id == rrhConnector));
		}
		
		public void CiuSetCalibrationState(ConnectorId connector, bool state)
		{
			if(!Enum.TryParse(connector.ToString(), out DomainConnectorId ciuConnector))
			{
				throw new ArgumentException($"Invalid CIU connector {connector}");
			}
			// The public calibration state is the inverse of manual calibration usage: passing
			// true calls SetManualCalibrationUsage with false.
			cius.SetManualCalibrationUsage(cius.Connectors.First(c => c.Id == ciuConnector), !state);
		}
		
		public bool CiuGetCalibrationState(ConnectorId connector)
		{			
			if(!Enum.TryParse(connector.ToString(), out DomainConnectorId ciuConnector))
			{
				throw new ArgumentException($"Invalid CIU connector {connector}");
			}
			// The result is inverted in the same way as the setter, so a value that was set reads
			// back unchanged.
			return !cius.GetManualCalibrationUsage(cius.Connectors.First(c => c.Id == ciuConnector));
		}
		
		public void SetSpectralFlatnessCompensationState(ConnectorId connector, bool state)
		{
			if(!Enum.TryParse(connector.ToString(), out DomainConnectorId rrhConnector))
			{
				throw new ArgumentException($"Invalid external connector {connector}");
			}
			// The domain id goes to the RF manager as is, with no Connector lookup, so any parsed
			// id is passed on.
			rfManager.SetSpectralFlatnessState(rrhConnector, state);
		}
				
		public bool GetSpectralFlatnessCompensationState(ConnectorId connector)
		{
			if(!Enum.TryParse(connector.ToString(), out DomainConnectorId rrhConnector))
			{
				throw new ArgumentException($"Invalid external connector {connector}");
			}
			return rfManager.GetSpectralFlatnessState(rrhConnector);
		}
		
		public void HeadUpdateFirmware(IEnumerable<ConnectorId> connectors, string filePath)
		{
			// Every connector is resolved before UpdateFirmware runs, so a bad one throws before
			// any firmware work starts. An empty sequence passes an empty list on.
			var rrhConnectors = new List<Connector>();
			foreach(var connector in connectors)
			{
				if(!Enum.TryParse(connector.ToString(), out DomainConnectorId rrhConnector))
				{
					throw new ArgumentException($"Invalid RRH connector {connector}");
				}
				
				rrhConnectors.Add(heads.Connectors.First(c => c.Id == rrhConnector));
			}
			heads.UpdateFirmware(rrhConnectors, filePath);
		}

		public string HeadGetFirmwareVersion(ConnectorId connector)
		{
			if(!Enum.TryParse(connector.ToString(), out DomainConnectorId rrhConnector))
			{
				throw new ArgumentException($"Invalid RRH connector {connector}");
			}
			
			return heads.GetFirmwareVersion(heads.Connectors.First(c => c.Id == rrhConnector));
		}
	}
}
