/*
 * Maps SCPI CALibration commands and queries, bound by their ScpiNodeMapping patterns, onto two
 * compensation services: EXTernal paths go to the external one and INTernal paths to the internal
 * one. Each method casts the port to uint, turns the 1-based CSET number into a CorrectionSet
 * value, and either forwards a set call or returns the result, with lists joined into
 * comma-separated text. The DATA commands parse a comma-separated list of numbers into frequency,
 * gain and phase triples. Reset calls SystemReset on both services.
 */
using System.Collections.Generic;
using System.Linq;
using Keysight.InstrumentServices.Common.ScpiService;
using Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;

namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
	public class CalibrationSubSystem : ICalibrationSubsystem
	{
		
		readonly IControl Svc;
		readonly IInternalCompensation InternalCompensation;
		readonly IExternalCompensation ExternalCompensation;
		
		/// <summary>
		/// CalibrationSubSystem constructor
		/// </summary>
		public CalibrationSubSystem(IControl service, IInternalCompensation intCompensation, IExternalCompensation extCompensation)
		{
			// Any null argument throws ObjectDisposedException, whose message embeds this object's
			// string form; fields after the failing one are never assigned.
			Svc = service ?? throw new System.ObjectDisposedException(string.Format("{0} ctor arguments error", this));
			InternalCompensation = intCompensation ?? throw new System.ObjectDisposedException(string.Format("{0} ctor arguments error", this));
			ExternalCompensation = extCompensation ?? throw new System.ObjectDisposedException(string.Format("{0} ctor arguments error", this));
		}

		/// <summary>
		/// true maps to SystemActivate and false to SystemDeactivate.
		/// </summary>
		[ScpiNodeMapping("CALibration:EXTernal:STATe {0}")]
		public void ExternalStateCmd(bool state)
		{
			if (state)
				ExternalCompensation.SystemActivate();
			else
				ExternalCompensation.SystemDeactivate();
		}
		
		[ScpiNodeMapping("CALibration:EXTernal:RESet")]
		public void ExternalResetCmd()
		{
			ExternalCompensation.SystemReset();
		}

		/// <summary>
		/// string.Join writes each element's string form separated by commas; an empty collection
		/// yields an empty response string.
		/// </summary>
		[ScpiNodeMapping("CALibration:EXTernal:DPORts?")]
		public string ExternalDefinedCsetQuery()
		{
			return string.Join(",", ExternalCompensation.PortsDefinedCSetsGet());
		}

		[ScpiNodeMapping("CALibration:EXTernal:APORts?")]
		public string ExternalACtiveCsetQuery()
		{
			return string.Join(",", ExternalCompensation.PortsActiveCSetsGet());
		}
		
		/// <summary>
		/// The SCPI port suffix is passed through as a uint without any shift, unlike the CSET
		/// number.
		/// </summary>
		[ScpiNodeMapping("CALibration:EXTernal:PORT{0}:RESet")]
		public void ExternalPortResetCmd(int port)
		{
			ExternalCompensation.PortReset((uint)port);
		}
		
		[ScpiNodeMapping("CALibration:EXTernal:PORT{0}:DIRection {1}")]
		public void ExternalPortDirectionCmd(int port, PortDirection direction)
		{
			ExternalCompensation.PortDirectionSet((uint)port, direction);
		}
		
		[ScpiNodeMapping("CALibration:EXTernal:PORT{0}:DIRection?")]
		public PortDirection ExternalPortDirectionQuery(int port)
		{
			return ExternalCompensation.PortDirectionGet((uint)port);
		}
		
		[ScpiNodeMapping("CALibration:EXTernal:PORT{0}:DCSet?")]
		public string ExternalPortDefinedCsetQuery(int port)
		{
			return string.Join(",", ExternalCompensation.PortDefinedCSetsGet((uint)port));
		}
		
		[ScpiNodeMapping("CALibration:EXTernal:PORT{0}:ACSet?")]
		public string ExternalPortActiveCsetQuery(int port)
		{
			return string.Join(",", ExternalCompensation.PortActiveCSetsGet((uint)port));
		}
		
		/// <summary>
		/// Port-level STATe switches every correction set of the port together; the CSET-level
		/// STATe below switches just one.
		/// </summary>
		[ScpiNodeMapping("CALibration:EXTernal:PORT{0}:STATe {1}")]
		public void ExternalPortCorrectionStateCmd(int port, bool state)
		{
			if (state)
				ExternalCompensation.PortEnableAllCSets((uint)port);
			else
				ExternalCompensation.PortDisableAllCSets((uint)port);
		}
		
		/// <summary>
		/// CSET numbers are 1-based in SCPI but CorrectionSet values start at zero: CSET1 becomes
		/// (CorrectionSet)0 and CSET3 becomes (CorrectionSet)2.
		/// </summary>
		[ScpiNodeMapping("CALibration:EXTernal:PORT{0}:CSET{1}:RESet")]
		public void ExternalPortCsetResetCmd(int port, int cset)
		{
			ExternalCompensation.CSetReset((uint)port, (CorrectionSet)(cset - 1));
		}
		
		[ScpiNodeMapping("CALibration:EXTernal:PORT{0}:CSET{1}:DIRection {2}")]
		public void ExternalPortCsetDirectionCmd(int port, int cset, PortDirection direction)
		{
			ExternalCompensation.CSetDirectionSet((uint)port, (CorrectionSet)(cset - 1), direction);
		}
		
		[ScpiNodeMapping("CALibration:EXTernal:PORT{0}:CSET{1}:DIRection?")]
		public PortDirection ExternalPortCsetDirectionQuery(int port, int cset)
		{
			return ExternalCompensation.CSetDirectionGet((uint)port, (CorrectionSet)(cset - 1));
		}
		
		[ScpiNodeMapping("CALibration:EXTernal:PORT{0}:CSET{1}:DATA {2}")]
		public void ExternalPortCsetDataCmd(int port, int cset, string data)
		{
			// Splits on commas, dropping empty entries, and parses each piece with the invariant
			// culture so the decimal mark is always a dot; a non-numeric piece makes double.Parse
			// throw before anything is sent to the service.
			double[] parts = data.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
			List<CorrectionData> correctionData = new List<CorrectionData>();
			// The index advances three times per pass, taking frequency, gain and phase in that
			// order: "1e9,0.5,10,2e9,0.6,12" yields two entries. A count that is not a multiple of
			// three throws IndexOutOfRangeException so nothing is set, and an empty or all-comma
			// string gives an empty list.
			for (int index = 0; index < parts.Length;)
			{
				CorrectionData newItem = new CorrectionData()
				{
					Frequency = parts[index++],
					Gain = parts[index++],
					Phase = parts[index++]
				};
				correctionData.Add(newItem);
			}
			ExternalCompensation.CSetCorrectionDataSet((uint)port, (CorrectionSet)(cset - 1), correctionData);
		}
		
		[ScpiNodeMapping("CALibration:EXTernal:PORT{0}:CSET{1}:DATA?")]
		public string ExternalPortCsetDataQuery(int port, int cset)
		{
			// Each CorrectionData is rendered by its own ToString, so the reply's layout depends
			// on that type rather than on the DATA input format.
			return string.Join(",", ExternalCompensation.CSetCorrectionDataGet((uint)port, (CorrectionSet)(cset - 1)));
		}
		
		[ScpiNodeMapping("CALibration:EXTernal:PORT{0}:CSET{1}:STATe {2}")]
		public void ExternalPortCsetStateCmd(int port, int cset, bool state)
		{
			if (state)
				ExternalCompensation.CSetEnable((uint)port, (CorrectionSet)(cset - 1));
			else
				ExternalCompensation.CSetDisable((uint)port, (CorrectionSet)(cset - 1));			
		}
		
		/// <summary>
		/// INTernal commands mirror the EXTernal ones per port and per CSET, but there is no system
		/// STATe, system RESet or DPORts/APORts query for them.
		/// </summary>
		[ScpiNodeMapping("CALibration:INTernal:PORT{0}:RESet")]
		public void InternalPortResetCmd(int port)
		{
			InternalCompensation.PortReset((uint)port);
		}
		
		[ScpiNodeMapping("CALibration:INTernal:PORT{0}:DIRection {1}")]
		public void InternalPortDirectionCmd(int port, PortDirection direction)
		{
			InternalCompensation.PortDirectionSet((uint)port, direction);
		}
		
		[ScpiNodeMapping("CALibration:INTernal:PORT{0}:DIRection?")]
		public PortDirection InternalPortDirectionQuery(int port)
		{
			return InternalCompensation.PortDirectionGet((uint)port);
		}
		
		[ScpiNodeMapping("CALibration:INTernal:PORT{0}:DCSet?")]
		public string InternalPortDefinedCsetQuery(int port)
		{
			return string.Join(",", InternalCompensation.PortDefinedCSetsGet((uint)port));
		}
		
		[ScpiNodeMapping("CALibration:INTernal:PORT{0}:ACSet?")]
		public string InternalPortActiveCsetQuery(int port)
		{
			return string.Join(",", InternalCompensation.PortActiveCSetsGet((uint)port));
		}
		
		[ScpiNodeMapping("CALibration:INTernal:PORT{0}:STATe {1}")]
		public void InternalPortCorrectionStateCmd(int port, bool state)
		{
			if (state)
				InternalCompensation.PortEnableAllCSets((uint)port);
			else
				InternalCompensation.PortDisableAllCSets((uint)port);
		}
		
		[ScpiNodeMapping("CALibration:INTernal:PORT{0}:CSET{1}:RESet")]
		public void InternalPortCsetResetCmd(int port, int cset)
		{
			InternalCompensation.CSetReset((uint)port, (CorrectionSet)(cset - 1));
		}
		
		[ScpiNodeMapping("CALibration:INTernal:PORT{0}:CSET{1}:DIRection {2}")]
		public void InternalPortCsetDirectionCmd(int port, int cset, PortDirection direction)
		{
			InternalCompensation.CSetDirectionSet((uint)port, (CorrectionSet)(cset - 1), direction);
		}
		
		[ScpiNodeMapping("CALibration:INTernal:PORT{0}:CSET{1}:DIRection?")]
		public PortDirection InternalPortCsetDirectionQuery(int port, int cset)
		{
			return InternalCompensation.CSetDirectionGet((uint)port, (CorrectionSet)(cset - 1));
		}
		
		[ScpiNodeMapping("CALibration:INTernal:PORT{0}:CSET{1}:STATe {2}")]
		public void InternalPortCsetStateCmd(int port, int cset, bool state)
		{
			if (state)
				InternalCompensation.CSetEnable((uint)port, (CorrectionSet)(cset - 1));
			else
				InternalCompensation.CSetDisable((uint)port, (CorrectionSet)(cset - 1));			
		}
		
		[ScpiNodeMapping("CALibration:INTernal:PORT{0}:CSET{1}:DATA {2}")]
		public void InternalPortCsetDataCmd(int port, int cset, string data)
		{
			// Same parsing as the external DATA command: comma-separated frequency, gain and phase
			// triples read with the invariant culture.
			double[] parts = data.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
			List<CorrectionData> correctionData = new List<CorrectionData>();
			for (int index = 0; index < parts.Length;)
			{
				CorrectionData newItem = new CorrectionData()
				{
					Frequency = parts[index++],
					Gain = parts[index++],
					Phase = parts[index++]
				};
				correctionData.Add(newItem);
			}
			InternalCompensation.CSetCorrectionDataSet((uint)port, (CorrectionSet)(cset - 1), correctionData);
		}
		
		[ScpiNodeMapping("CALibration:INTernal:PORT{0}:CSET{1}:DATA?")]
		public string InternalPortCsetDataQuery(int port, int cset)
		{
			return string.Join(",", InternalCompensation.CSetCorrectionDataGet((uint)port, (CorrectionSet)(cset - 1)));
		}
		/// <summary>
		/// Resets the internal service first, then the external one; an exception from the first
		/// call leaves the external state untouched.
		/// </summary>
		public void Reset()
		{
            InternalCompensation.SystemReset();
            ExternalCompensation.SystemReset();
        }
	}
	
}
