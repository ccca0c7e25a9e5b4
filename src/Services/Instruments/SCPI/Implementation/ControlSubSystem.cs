/*
 * Implements the CTRL SCPI commands and queries by turning 1-based SCPI suffix indexes into
 * ConnectorId values and forwarding each call to one of three injected services.
 * IndexToMMWConnector and IndexToCiuChannelCard do the mapping and throw ArgumentException for
 * indexes they don't recognise. Per-head and per-channel-card operations go to the IControl
 * service, and trigger alignment goes to IInternalAlignments. Connector counts and the ALL
 * variants enumerate connectors from IConfiguration. Integer on/off arguments treat 0 as false and
 * anything else as true, and state queries answer 1 or 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Keysight.InstrumentServices.Common.ScpiService;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI;
using Keysight.Uxm.Platform.Services.Instruments.SCPI.Common;

namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    /// <summary>
    /// SCPI Control Subsystem node implementation
    /// </summary>
    public class ControlSubSystem : IControlSubsystem
    {
        /// <summary>
        /// Receives every per-head and per-channel-card setting and query.
        /// </summary>
        private readonly Model.Interface.IControl Svc;
        /// <summary>
        /// Used only by the trigger threshold alignment command.
        /// </summary>
        private readonly Model.Interface.IInternalAlignments SvcAlignment;
        /// <summary>
        /// Supplies the connector list that the counts and the ALL commands filter by connector
        /// type.
        /// </summary>
        private readonly Model.Interface.IConfiguration SvcConfiguration;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="service">Object that implements IControl interface</param>
        /// <param name="serviceAlign">Object that implements IInternalAlignments interface</param>
        /// <param name="serviceConfig">Object that implements IConfiguration interface</param>
        public ControlSubSystem(Model.Interface.IControl service,
            Model.Interface.IInternalAlignments serviceAlign, Model.Interface.IConfiguration serviceConfig)
        {
            // Each null argument throws ObjectDisposedException here, so the methods below use the
            // fields without null checks.
            Svc = service ?? throw new ObjectDisposedException(string.Format("{0} ctor arguments error", this));
            SvcAlignment = serviceAlign ?? throw new ObjectDisposedException(string.Format("{0} ctor arguments error", this));
            SvcConfiguration = serviceConfig ?? throw new ObjectDisposedException(string.Format("{0} ctor arguments error", this));
        }

        [ScpiNodeMapping("CTRL:MMW{0}:MODe {1}")]
        public void ModeCmd(int mmwIndex, RadioHeadMode mode)
        {
            // An index outside 1 to 8 throws ArgumentException here, before the service is called.
            ConnectorId mmwId = IndexToMMWConnector(mmwIndex);
            Svc.HeadsSetMode(mmwId, mode);
        }

        [ScpiNodeMapping("CTRL:MMW{0}:MODe?")]
        public RadioHeadMode ModeQuery(int mmwIndex)
        {
            ConnectorId mmwId = IndexToMMWConnector(mmwIndex);
            return Svc.HeadsGetMode(mmwId);
        }

        public void Reset()
        {
            
        }

        [ScpiNodeMapping("CTRL:MMW{0}:TTG:THReshold {1}")]
        public void TriggerThrsholdCmd(int mmwIndex, int value)
        {
            ConnectorId mmwId = IndexToMMWConnector(mmwIndex);
            // The value is cast to uint; in an unchecked context -1 becomes 4294967295.
            Svc.HeadsSetTriggerThreshold(mmwId, (uint)value);
        }

        [ScpiNodeMapping("CTRL:MMW{0}:TTG:ALIGn")]
        /// <summary>
        /// Set RRH internal calibration data.
        /// </summary>
        /// <seealso cref="Alignments.SetInternalRrhTriggerDacThreslhold"/>
        public void TriggerThrsholdAlignmentCmd(int mmwIndex)
        {
            ConnectorId mmwId = IndexToMMWConnector(mmwIndex);

            try
            {
                // Passes the numeric value of the ConnectorId enum member, not the SCPI index the
                // caller gave.
                this.SvcAlignment.SetInternalRrhTriggerDacThreslhold((uint)mmwId);
            }
            catch (Exception ex)
            {
                // Any failure from the alignment service is rethrown as InvalidOperationException
                // with the same message.
                throw new InvalidOperationException(ex.Message);
            }
        }

        [ScpiNodeMapping("CTRL:MMW:NUMBer?")]
        /// <summary>
        /// Gets the number of available RRHs.
        /// </summary>
        public int AvailableRRHsQuery()
        {
            // Counts only connectors whose Type is MmWave; CIU and other connector types are
            // ignored.
            return SvcConfiguration.GetAvailableConnectors().Count(x => x.Type == ConnectorType.MmWave);
        }

        [ScpiNodeMapping("CTRL:CIU:NUMBer?")]
        /// <summary>
        /// Gets the number of available CIUs.
        /// </summary>
        public int AvailableCIUsQuery()
        {
            // Same count as the RRH query, but filtered on the Ciu type.
            return SvcConfiguration.GetAvailableConnectors().Count(x => x.Type == ConnectorType.Ciu);
        }

        [ScpiNodeMapping("CTRL:MMW{0}:MODEM:TESTmode {1}")]
        public void ModemTestModeCmd(int mmwIndex, ModemTestMode testMode)
        {
            ConnectorId mmwId = IndexToMMWConnector(mmwIndex);
            Svc.HeadsSetModemTestMode(mmwId, testMode);
        }

        [ScpiNodeMapping("CTRL:MMW{0}:MODEM:RSSI?")]
        public string ModemRssiQuery(int mmwIndex)
        {
            ConnectorId mmwId = IndexToMMWConnector(mmwIndex);
            // The RSSI collection is copied to an array and formatted into one response string by
            // SCPIUtils.ListToString.
            return Keysight.Uxm.Platform.Services.Instruments.SCPI.Common.SCPIUtils.ListToString(Svc.HeadsGetModemRssi(mmwId).ToArray());
        }

        [ScpiNodeMapping("CTRL:MMW{0}:MODEM:RSSI:INSTant?")]
        public string ModemCiuInstantRssiQuery(int mmwIndex)
        {
            ConnectorId mmwId = IndexToMMWConnector(mmwIndex);
            // The instant RSSI value is returned through its ToString form.
            return Svc.GetInstantModemCiuRssi(mmwId).ToString();
        }

        [ScpiNodeMapping("CTRL:MMW{0}:STATus?")]
        public string MessageStatusQuery(int mmwIndex)
        {
            ConnectorId mmwId = IndexToMMWConnector(mmwIndex);
            // A null status from the service is answered as an empty string rather than null.
            return Svc.GetRRHMessageStatus(mmwId) ?? "";
        }

        [ScpiNodeMapping("CTRL:MMW{0}:TEMP:COMPensation {1}")]
        public void TempCompensationStateCmd(int mmwIndex, int state)
        {
            ConnectorId mmwId = IndexToMMWConnector(mmwIndex);
            // 0 disables compensation; any other value, for example 2 or -1, enables it.
            Svc.HeadsSetTempCompensationState(mmwId, (state == 0) ? false : true);
        }

        [ScpiNodeMapping("CTRL:MMW{0}:TEMPerature:COMPensation?")]
        public int TempCompensationStateQuery(int mmwIndex)
        {
            ConnectorId mmwId = IndexToMMWConnector(mmwIndex);
            // Maps the service's bool back to the SCPI integer form: true gives 1, false gives 0.
            return (Svc.HeadsGetTempCompensationState(mmwId) == true) ? 1 : 0;
        }

        [ScpiNodeMapping("CTRL:CIU{0}:CHCard{1}:CALibration {2}")]
        public void CiuCalibrationStateCmd(int ciuIndex, int ciuChannelCardIndex, int enable)
        {
            // Only CIU 1 with card 1 or 2 maps; for example CIU1:CHCard3 or CIU2:CHCard1 throws
            // ArgumentException.
            ConnectorId ciuChannelCardId = IndexToCiuChannelCard(ciuIndex, ciuChannelCardIndex);
            Svc.CiuSetCalibrationState(ciuChannelCardId, (enable == 0) ? false : true);
        }

        [ScpiNodeMapping("CTRL:CIU{0}:CHCard{1}:CALibration?")]
        public int CiuCalibrationStateQuery(int ciuIndex, int ciuChannelCardIndex)
        {
            ConnectorId ciuChannelCardId = IndexToCiuChannelCard(ciuIndex, ciuChannelCardIndex);
            return (Svc.CiuGetCalibrationState(ciuChannelCardId) == true) ? 1 : 0;
        }

        [ScpiNodeMapping("CTRL:MMW{0}:FLATness {1}")]
        public void HeadFlatnessCompensationCmd(int mmwIndex, int enable)
        {
            ConnectorId mmwId = IndexToMMWConnector(mmwIndex);
            // Same 0-is-off, nonzero-is-on rule as the other state commands.
            Svc.SetSpectralFlatnessCompensationState(mmwId, (enable == 0) ? false : true);
        }

        [ScpiNodeMapping("CTRL:MMW{0}:FLATness?")]
        public int HeadFlatnessCompensationQuery(int mmwIndex)
        {
            ConnectorId mmwId = IndexToMMWConnector(mmwIndex);
            return (Svc.GetSpectralFlatnessCompensationState(mmwId) == true) ? 1 : 0;
        }

        [ScpiNodeMapping("CTRL:MMW{0}:FLATness:ALL")]
        public void HeadFlatnessCompensationAllCmd(int mmwIndex, int enable)
        {
            // Applies the same state to every available mmWave connector, one service call per
            // connector.
            foreach (var rrh in SvcConfiguration.GetAvailableConnectors().Where(x => x.Type == ConnectorType.MmWave))
            {
                Svc.SetSpectralFlatnessCompensationState((ConnectorId)rrh.Id, (enable == 0) ? false : true);
            }
        }

        [ScpiNodeMapping("CTRL:MMW{0}:FIRMware {1}")]
        public void HeadUpdateFirmwareCmd(int mmwIndex, string filePath)
        {
            ConnectorId mmwId = IndexToMMWConnector(mmwIndex);
            // The single head is wrapped in a one-element list because HeadUpdateFirmware takes a
            // list of connectors.
            Svc.HeadUpdateFirmware(new List<ConnectorId> { mmwId }, filePath);
        }

        [ScpiNodeMapping("CTRL:MMW{0}:FIRMware?")]
        public string HeadUpdateFirmwareQuery(int mmwIndex)
        {
            ConnectorId mmwId = IndexToMMWConnector(mmwIndex);
            // Returns whatever version string the service reports for this head.
            return Svc.HeadGetFirmwareVersion(mmwId);
        }

        [ScpiNodeMapping("CTRL:MMW{0}:FIRMware:ALL {1}")]
        public void HeadUpdateFirmwareAllCmd(int mmwIndex, string filePath)
        {
            // Collects the ids of all available mmWave connectors so one HeadUpdateFirmware call
            // updates them together.
            List<ConnectorId> mmws =
                SvcConfiguration.GetAvailableConnectors().Where(x => x.Type == ConnectorType.MmWave).Select(c => c.Id).
                    ToList();
            Svc.HeadUpdateFirmware(mmws, filePath);
        }
        
        /// <summary>
        /// Utility methods
        /// </summary>
        private static Model.Interface.ConnectorId IndexToMMWConnector(int mmwIndex)
        {
            // This initial value is always overwritten by a case below or discarded by the
            // throwing default branch.
            ConnectorId mmwId = ConnectorId.mmWave1;

            // For example, index 3 gives mmWave3, while 0 or 9 reach the default branch and throw.
            switch (mmwIndex)
            {
                case 1: mmwId = ConnectorId.mmWave1; break;
                case 2: mmwId = ConnectorId.mmWave2; break;
                case 3: mmwId = ConnectorId.mmWave3; break;
                case 4: mmwId = ConnectorId.mmWave4; break;
                case 5: mmwId = ConnectorId.mmWave5; break;
                case 6: mmwId = ConnectorId.mmWave6; break;
                case 7: mmwId = ConnectorId.mmWave7; break;
                case 8: mmwId = ConnectorId.mmWave8; break;
                default: throw new ArgumentException(string.Format("Connector {0} not supported", mmwIndex));
            }

            return mmwId;
        }

        private static Model.Interface.ConnectorId IndexToCiuChannelCard(int ciuIndex, int ciuChannelCardIndex)
        {
            // Map index to ConnectorId
            ConnectorId ciuChannelCardId = ConnectorId.ChannelCard1;
            // CIU 1 is the only CIU this mapping accepts; any other CIU index throws before the
            // card index is examined.
            if(ciuIndex == 1)
            {
                switch (ciuChannelCardIndex)
                {
                    // Card 1 maps to ChannelCard1 and card 2 to ChannelCard2.
                    case 1: ciuChannelCardId = ConnectorId.ChannelCard1; break;
                    case 2: ciuChannelCardId = ConnectorId.ChannelCard2; break;
                    default: throw new ArgumentException(string.Format("CIU channel card {0} is not supported", ciuChannelCardIndex));
                }
            }
            else
            {
                throw new ArgumentException(string.Format("CIU {0} is not supported", ciuIndex));
            }
       

            return ciuChannelCardId;
        }
    }
}
