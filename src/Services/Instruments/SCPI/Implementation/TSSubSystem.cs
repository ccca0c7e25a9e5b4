namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Interfaces.SCPI;
    using Logging;
    using Model.Interface;
    using Common;
    using InstrumentServices.Common;
    using InstrumentServices.Common.Domain;
    using InstrumentServices.Common.ScpiService;
    using InstrumentServices.Common.ScpiService.Group;
    using Model.TS;
    using WCF.Signals;
    using ConnectorId = InstrumentServices.Common.Domain.ConnectorId;

    /// <summary>
    /// TS subSystem.
    /// </summary>
    public partial class TSSubSystem : ITSSubsystem
    {
        /// <summary>
        /// The logger.
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("TS");

        private readonly DLTsModel DLModel;

        private readonly ULTsModel ULModel;

        /// <summary>
        /// Instantiates a new instance of the <see cref="TSSubSystem"/> class.
        /// </summary>
        /// <exception cref="ArgumentNullException">Model should be not null</exception>
        public TSSubSystem(DLTsModel dlModel, ULTsModel uLModel)
        {
            DLModel = dlModel ?? throw new ArgumentNullException(nameof(dlModel));
            ULModel = uLModel ?? throw new ArgumentNullException(nameof(uLModel));
        }

        // Input
        /// <summary>
        /// Compensation delay command.
        /// </summary>
        /// <param name="newDelay">the delay</param>
        [ScpiNodeMapping("INPut:CDELay {0}")]
        public void CDELayCmd(int newDelay)
        {
            ULModel.SetCompensationDelay(newDelay);
        }

        /// <summary>
        /// Compensation delay query.
        /// </summary>
        /// <returns>delay</returns>
        [ScpiNodeMapping("INPut:UL:CDELay?")]
        public int CDELayQuery()
        {
            return ULModel.GetCompensationDelay();
        }

        /// <summary>
        /// Set for this cell, the propagation delay used for channel emulation reporting.
        /// </summary>
        /// <param name="cellId">The cell id.</param>
        /// <param name="cDelay">The length between 16 and 1024.</param>
        [ScpiNodeMapping("INPut:UL{0}:CDELay {1}")]
        public void InputCDELayCmd(int cellId, int cDelay)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            ULModel[cellId].CompensationDelay = cDelay;
        }

        /// <summary>
        /// Gets the propagation delay used for channel emulation reporting for this cell.
        /// </summary>
        /// <param name="cellId">The cell id.</param>
        /// <returns>the delay</returns>
        [ScpiNodeMapping("INPut:UL{0}:CDELay?")]
        public int InputCDELayQuery(int cellId)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            return ULModel[cellId].CompensationDelay;
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentException">The cell is not an UL cell</exception>
        public Filter InputFILTerQuery(InstrumentCellId cellId)
        {
            if (IsUplink(cellId))
            {
                var ulCellId = ConvertToUL(cellId);

                // Any filter other than None is reported as Uplink.
                return ULModel[ulCellId].Filter != InputFilter.None ? Filter.Uplink : Filter.None;
            }

            throw new ArgumentException("Query INPut:UL:FILTer is only available for UL cells");
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentException">The cell is not an UL cell</exception>
        public void InputFILTerCmd(InstrumentCellId cellId, Filter filt)
        {
            if (IsUplink(cellId))
            {
                var ulCellId = ConvertToUL(cellId);
                // Any requested filter other than None is stored as the uplink filter.
                ULModel[ulCellId].Filter = filt == Filter.None ? InputFilter.None : InputFilter.Uplink;
                return;
            }

            throw new ArgumentException("Command INPut:UL:FILTer is only available for UL cells");
        }

        /// <summary>
        /// Define for this cell phases of all the streams.
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        /// <param name="streams">The streams id.</param>
        /// <param name="phases">The phases in degree</param>
        [ScpiNodeMapping("INPut:UL{0}:PHASe {1}, {2}")]
        public void InputPhaseCmd(int cellId, string streams, string phases)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            ULModel[cellId].SetPhases(
                Utils.GetInternalIndex(SCPIUtils.StringToList(streams), 16).ToList(),
                SCPIUtils.StringToDoubleList(phases).ToList());
        }

        /// <summary>
        /// Gets the phases of the cell.
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        /// <returns>the phases</returns>
        [ScpiNodeMapping("INPut:UL{0}:PHASe?")]
        public string InputPhaseQuery(int cellId)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            var ulCell = ULModel[cellId];
            return SCPIUtils.EnumListToString(ulCell.Streams.Select(x => Utils.FromInternalIndex(x.Channel, 16))) + "," +
                   SCPIUtils.ListToString(ulCell.Streams.Select(x => ((ULStream)x).Phase).ToList());
        }

        /// <summary>
        ///  Define for this cell the frequency offset.
        /// </summary>
        /// <param name="cellId">The cell id.</param>
        /// <param name="freq">Must be between -200MHz and 200MHz</param>
        /// <remarks>Frequency resolution is 1Hz.</remarks>
        [ScpiNodeMapping("INPut:UL{0}:FREQuency {1}")]
        public void InputFREQuencyCmd(int cellId, double freq)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            ULModel[cellId].FrequencyOffset = freq;
        }

        /// <summary>
        /// Gets the frequency offset of a cell
        /// </summary>
        /// <param name="cellId">The cell id.</param>
        /// <returns>The frequency offset</returns>
        [ScpiNodeMapping("INPut:UL{0}:FREQuency?")]
        public double InputFREQuencyQuery(int cellId)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            return ULModel[cellId].FrequencyOffset;
        }

        /// <summary>
        /// Define for this cell a list of associated stream id and the accompanying list of connector id.
        /// </summary>
        /// <param name="cellId">The cell id.</param>
        /// <param name="stStreams">The list of stream id .</param>
        /// <param name="stConnectors">The connector pin id</param>
        [ScpiNodeMapping("INPut:UL{0}:CONNect {1}, {2}")]
        public void InputConnectCmd(int cellId, string stStreams, string stConnectors)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            var streams = SCPIUtils.StringToList(stStreams);
            var connectors = SCPIUtils.StringToList(stConnectors);
            // Streams and connectors pair up by position, so their counts must match. Stream
            // numbers are turned into internal indexes with base 16 before they are passed to the
            // model.
            if (streams.Count() != connectors.Count())
            {
                throw new ArgumentException("Streams and connectors must have the same length");
            }

            // The connector list is passed as parsed, without an index conversion, unlike the
            // stream list.
            ULModel[cellId].Connect(
                Utils.GetInternalIndex(streams, 16).ToList(),
                connectors);
        }

        /// <summary>
        /// Query the association between streams and connectors
        /// </summary>
        /// <param name="cellId">The cell id.</param>
        /// <returns>List of connector pin id associated to streams</returns>
        [ScpiNodeMapping("INPut:UL{0}:CONNect?")]
        public string InputConnectQuery(int cellId)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            return SCPIUtils.EnumListToString(ULModel[cellId].Streams.Select(x => x.Connector).ToArray().Cast<Model.Interface.ConnectorId>());
        }

        /// <summary>
        /// Disconnects the streams of the input cell.
        /// </summary>
        /// <param name="cellId">The cell id.</param>
        [ScpiNodeMapping("INPut:UL{0}:DISConnect")]
        public void InputDisconnectCmd(int cellId)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            // Disconnecting goes through the model by internal index, unlike the downlink path,
            // which calls Disconnect on the cell.
            var internalId = Utils.GetInternalIndex(cellId, 16);
            ULModel.DisconnectCell(internalId);
        }

        /// <summary>
        /// Define for this cell the effective isotropic power expressed in dBm.
        /// </summary>
        /// <param name="cellId">The cell id.</param>
        /// <param name="eip">Must be -70 to 100 dbm.</param>
        /// <remarks>Eip resolution 1mdBm.</remarks>
        [ScpiNodeMapping("INPut:UL{0}:EIP {1}")]
        public void InputEipCmd(int cellId, double eip)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            ULModel[cellId].SetEIP(eip);
        }

        /// <summary>
        /// Gets the effective isotropic power used to compute the noise figure of a cell.
        /// </summary>
        /// <param name="cellId">The cell id.</param>
        /// <returns>Effective Isotropic Power.</returns>
        [ScpiNodeMapping("INPut:UL{0}:EIP?")]
        public double InputEipQuery(int cellId)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            return ULModel[cellId].GetEIP();
        }

        /// <summary>
        /// Define for this cell the effective isotropic power expressed in dBm with the connectors
        /// </summary>
        /// <param name="cellId">The cell id.</param>
        /// <param name="connectors">Selection list of connectors to set EIP</param>
        /// <param name="eips">Values for each connectors values between -70 and 100 dbm</param>
        /// <exception cref="ArgumentException">the connectors are not compatible with the cell</exception>
        [ScpiNodeMapping("INPut:UL{0}:EIP:CONNector {1}, {2}")]
        public void InputEipByConnectorCmd(int cellId, string connectors, string eips)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            List<ConnectorId> connectorId =
                SCPIUtils.StringToEnum<ConnectorId>(connectors).ToList();
            List<double> eip = SCPIUtils.StringToDoubleList(eips).ToList();
            // Connector ids are checked against the cell before any EIP is written, so an
            // incompatible list leaves the cell unchanged. The EIP list length is not compared
            // with the connector list here.
            if (!Utils.CheckConnectorsCompatibility(cellId, connectorId.Cast<int>()))
            {
                throw new ArgumentException($"Cell Id {cellId} is not compatible with the given connectors Id");
            }

            ULModel[cellId].SetEIPbyConnector(connectorId, eip);
        }

        /// <summary>
        /// Gets the effective isotropic power expressed in dBm for all connectors on the input cell.
        /// </summary>
        /// <param name="cellId">The cell id.</param>
        /// <returns>Effective Isotropic Powers by connectors separated by a comma</returns>
        [ScpiNodeMapping("INPut:UL{0}:EIP:CONNector?")]
        public string InputEipByConnectorQuery(int cellId)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            List<EipByConnector> eip = new List<EipByConnector>();
            var uplinkCell = ULModel[cellId];
            foreach (var stream in uplinkCell.Streams)
            {
                eip.Add(new EipByConnector
                {

                    Connector = (Model.Interface.ConnectorId)stream.Connector,
                    Eip = stream.Power
                });
            }

            // Returns all connectors first and then all EIP values, as one flat comma-separated
            // list. For example: 1,2,-10,-10.
            return SCPIUtils.EnumListToString(eip.Select(x => x.Connector)) + "," + SCPIUtils.EnumListToString(eip.Select(x => x.Eip));
        }

        /// <summary>
        /// Activate or deactivate all input streams.
        /// </summary>
        /// <param name="cellId">The cell id.</param>
        /// <param name="state">Only ON and OFF are configurable</param>
        [ScpiNodeMapping("INPut:UL{0}:STATe {1}")]
        public void InputStateCmd(int cellId, bool state)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            ULModel[cellId].Enabled = state;
        }

        /// <summary>
        /// State of all input streams.
        /// </summary>
        /// <param name="cellId">The cell id.</param>
        /// <returns>State of the cell</returns>
        [ScpiNodeMapping("INPut:UL{0}:STATe?")]
        public bool InputStateQuery(int cellId)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            return ULModel[cellId].Enabled;
        }

        /// <summary>
        /// Set the RF frequency in hertz.
        /// </summary>
        /// <param name="cellId">the cellId</param>
        /// <param name="freq">Must be between 1000MHz and 7000Mhz.</param>
        /// <remarks>Rf frequency resolution 1Hz.</remarks>
        [ScpiNodeMapping("INPut:UL{0}:RFFRequency {1}")]
        public void InputRFFRequencyCmd(int cellId, double freq)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            ULModel[cellId].Frequency = freq;
        }

        /// <summary>
        /// Gets the RF frequency in hertz.
        /// </summary>
        /// <param name="cellId">the cellId</param>
        /// <returns>RF Frequency in hertz</returns>
        [ScpiNodeMapping("INPut:UL{0}:RFFRequency?")]
        public double InputRFFRequencyQuery(int cellId)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            return ULModel[cellId].Frequency;
        }

        /// <summary>
        /// Set the RF frequency time based in hertz.
        /// </summary>
        /// <param name="cellId">the cellId</param>
        /// <param name="rfFreq">Must be between 1000MHz and 7000Mhz.</param>
        /// <param name="systemCounter">system counter</param>
        /// <remarks>Rf frequency resolution 1Hz.</remarks>
        [ScpiNodeMapping("INPut:UL{0}:RFFRequency:SYSTem {1}, {2}")]
        public void InputRFFRreqSystemCmd(int cellId, double rfFreq, ulong systemCounter)
        {
            SCPIUtils.ValidateCellArgument(cellId);

            ULModel[cellId].RFFrequencyTimer(rfFreq, new TimeCounter { SystemCounter = systemCounter });
        }

        /// <summary>
        /// Gets the gains applied in the cell
        /// </summary>
        /// <param name="cellId">the cellId</param>
        /// <returns>Gains associated to streams</returns>
        [ScpiNodeMapping("INPut:UL{0}:GAIN?")]
        public string InputGainsQuery(int cellId)
        {
            SCPIUtils.ValidateCellArgument(cellId);

            var ulCell = ULModel[cellId];
            // Returns channels first and then gains, in stream order. The cast assumes every
            // uplink stream is a ULStream.
            return SCPIUtils.EnumListToString(ulCell.Streams.Select(x => Utils.FromInternalIndex(x.Channel, 16))) + "," +
                   SCPIUtils.ListToString(ulCell.Streams.Select(x => ((ULStream)x).Gain).ToList());
        }

        /// <summary>
        /// Enable or Disable the AoA result on the input cell.
        /// Coherent data are computed if the stream are in the same cell;
        /// otherwise computations are done on the stream 1 of each cell
        /// up to Nc cells (Nc = multi AoA QEC Config Max Nbr)
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        /// <param name="state">Only ON and OFF are configurable</param>
        [ScpiNodeMapping("INPut:UL{0}:AOA:ENABle {1}")]
        public void InputAoAStateCmd(int cellId, bool state)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            ULModel[cellId].AoAEnabled = state;
        }

        /// <summary>
        /// Returns the AoA state on the input cell (enable/disable)
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        /// <returns>state</returns>
        [ScpiNodeMapping("INPut:UL{0}:AOA:ENABle?")]
        public bool InputAoAEnableQuery(int cellId)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            return ULModel[cellId].AoAEnabled;
        }

        /// <summary>
        /// Link AoA Object to the input cell. The connectors of the AoA object must be
        /// consistents with the connectors of the cell.
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        /// <param name="objectAoAId">The aoa object id.</param>
        /// <exception cref="ArgumentException">The connectors are not consistent</exception>
        [ScpiNodeMapping("INPut:UL{0}:AOA:LINK {1}")]
        public void InputLinkAoAObjectCmd(int cellId, InstrumentAoAObjectId objectAoAId)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            // Uplink AoA object ids sit 100 above the ids stored in ULModel.AoADatas. For example,
            // an object id of 105 is looked up as 5. The definition, link and delete paths all
            // apply the same offset.
            int aoaObject = (int)objectAoAId - 100;
            if (!ULModel.AoADatas.Exists(x => x.Id.Equals(aoaObject)))
            {
                throw new ArgumentException($"UL AoA object with id {aoaObject} is not defined");
            }

            // Single throws if more than one object has this id. The Exists check above already
            // guarantees that at least one does.
            if (!Utils.CheckConnectorsCompatibility(cellId, ULModel.AoADatas.Single(x => x.Id.Equals(aoaObject)).Connectors.Cast<int>()))
            {
                throw new ArgumentException($"Cell Id {cellId} is not compatible with the given connectors Id");
            }

            // The 16 is the same internal-index base used for uplink streams in InputConnectCmd
            // and InputDisconnectCmd.
            ULModel.LinkAoA(aoaObject, Utils.GetInternalIndex(cellId, 16));
        }

        /// <summary>
        /// Disconnects the streams of the output cell.
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        [ScpiNodeMapping("OUTPut:DL{0}:DISConnect")]
        public void OutputDisconnectCmd(int cellId)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            DLModel[cellId].Disconnect();
        }

        /// <summary>
        /// Define a mapping between streams id and connectors id on the cell
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        /// <param name="connectors">List of connector id. 1..N..8</param>
        [ScpiNodeMapping("OUTPut:DL{0}:MAPping {1}")]
        public void OutputMappingCmd(int cellId, string connectors)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            int[] con = SCPIUtils.StringToList(connectors).ToArray();
            DLModel[cellId].Mapping(con);
        }

        /// <summary>
        /// Gets the mapping between streams id and connectors id.
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        [ScpiNodeMapping("OUTPut:DL{0}:MAPping?")]
        public string OutputMappingQuery(int cellId)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            return string.Join(",", DLModel[cellId].Streams.Select(x => x.Connector));
        }

        /// <summary>
        /// Enable or disable the traffic outputs on the cell.
        /// When enabled, the external trigger is set up if a cell is above 6 GHz.
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        /// <param name="state">Is on or off</param>
        [ScpiNodeMapping("OUTPut:DL{0}:STATe {1}")]
        public void OutputStateCmd(int cellId, bool state)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            DLModel[cellId].Enabled = state;
            if (state)
            {
                // Enabling any downlink cell sets up the external trigger when any defined
                // downlink cell, not only this one, is above 6 GHz. Only the first such cell's
                // connectors are used. Disabling a cell never tears the trigger down here.
                if (DLModel.Cells.Exists(x => x.Frequency > 6000000000))
                {
                    var cell = DLModel.Cells.Where(x => x.Frequency > 6000000000)
                        .First();
                    DLModel.SetUpExternalTrigger(cell.Streams.Select(x => x.Connector));
                }
            }
        }

        /// <summary>
        /// Gets the output state of the cell.
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        [ScpiNodeMapping("OUTPut:DL{0}:STATe?")]
        public bool OutputStateQuery(int cellId)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            return DLModel[cellId].Enabled;
        }

        /// <summary>
        /// Activate the AoA on the output cell.
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        /// <param name="state">Is on or off</param>
        [ScpiNodeMapping("OUTPut:DL{0}:AOA:ENABle {1}")]
        public void OutputAoAStateCmd(int cellId, bool state)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            DLModel[cellId].AoAEnabled = state;
        }

        /// <summary>
        /// Gets the AoA state of the output cell
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        [ScpiNodeMapping("OUTPut:DL{0}:AOA:ENABle?")]
        public bool OutputAoAEnableQuery(int cellId)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            return DLModel[cellId].AoAEnabled;
        }

        /// <summary>
        /// Link AoA Object to the output cell.
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        /// <param name="objectAoAId">The aoa object number.</param>
        /// <exception cref="ArgumentException">The connectors are not consistent</exception>
        [ScpiNodeMapping("OUTPut:DL{0}:AOA:LINK {1}")]
        public void OutputLinkAoAObjectCmd(int cellId, InstrumentAoAObjectId objectAoAId)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            // Downlink AoA ids are stored without an offset, unlike the uplink path, which
            // subtracts 100.
            int aoaObject = (int)objectAoAId;
            if (!DLModel.AoADatas.Exists(x => x.Id.Equals(aoaObject)))
            {
                throw new ArgumentException($"UL AoA object with id {aoaObject} is not defined");
            }

            if (!Utils.CheckConnectorsCompatibility(cellId, DLModel.AoADatas.Single(x => x.Id.Equals(aoaObject)).Connectors.Cast<int>()))
            {
                throw new ArgumentException($"Cell Id {cellId} is not compatible with the given connectors Id");
            }

            DLModel.LinkAoA(aoaObject, Utils.GetInternalIndex(cellId, 16));
        }

        /// <summary>
        /// Define the RF (downlink of the EUT)  and inject power for a set of streams on the cell n. 
        /// For an edge block cell, the maximum level of power corresponds to a multi-stream consideration.
        /// A 10*log10(n) dB is removed for n active streams.
        /// The command is rejected if 
        /// the value is out of scope
        /// the number of streams is below two or above Max 
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        /// <param name="stStreams">The stream id to apply power.</param>
        /// <param name="stDigitalPower">The digital power to inject into the stream.</param>
        /// <param name="stRfPower">The rf power (RF downlink of EUT) to apply.</param>
        [ScpiNodeMapping("SOURce:DL{0}:POWer {1}, {2}, {3}")]
        public void SourcePowerCmd(int cellId, string stStreams, string stDigitalPower, string stRfPower)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            var rfPowers = SCPIUtils.StringToDoubleList(stRfPower).ToArray();
            var dgPowers = SCPIUtils.StringToDoubleList(stDigitalPower).ToArray();
            var streamId = SCPIUtils.StringToEnum<OutputStreamId>(stStreams).ToArray();

            // All three lists must have one entry per stream, in the same order. Element i of each
            // list describes the same stream.
            if (rfPowers.Length != dgPowers.Length || rfPowers.Length != streamId.Length)
            {
                throw new ArgumentException("One or more list have not the same lenght");
            }

            List<OutputStream> outputStreams = new List<OutputStream>();
            for (int i = 0; i < streamId.Length; i++)
            {
                outputStreams.Add(new OutputStream
                {
                    Id = streamId[i],
                    RfPower = rfPowers[i],
                    DigitalPower = dgPowers[i],
                });
            }

            // The timer is cleared so this power change is not tied to a counter left over from an
            // earlier POWer:SYSTem or POWer:TECHnology command. It must be set before SetPower.
            DLModel[cellId].TimerCounter = null;
            DLModel[cellId].SetPower(outputStreams);
        }

        /// <summary>
        /// Define the RF (downlink of the EUT) and inject power for a set of streams on the cell id with system counter. 
        /// For an edge block cell, the maximum level of power corresponds to a multi-stream consideration.
        /// A 10*log10(n) dB is removed for n active streams.
        /// The command is rejected if 
        /// the value is out of scope
        /// the number of streams is below two or above Max 
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        /// <param name="systemCounterStr">The system counter.</param>
        /// <param name="stStreams">The stream id to apply power.</param>
        /// <param name="stDigitalPower">The digital power to inject into the stream.</param>
        /// <param name="stRfPower">The rf power (RF downlink of EUT) to apply.</param>
        [ScpiNodeMapping("SOURce:DL{0}:POWer:SYSTem {1}, {2}, {3}, {4}")]
        public void SourcePowerSystemCounterCmd(
            int cellId,
            string systemCounterStr,
            string stStreams,
            string stDigitalPower,
            string stRfPower)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            var rfPowers = SCPIUtils.StringToDoubleList(stRfPower).ToArray();
            var dgPowers = SCPIUtils.StringToDoubleList(stDigitalPower).ToArray();
            var streamId = SCPIUtils.StringToEnum<OutputStreamId>(stStreams).ToArray();

            if (rfPowers.Length != dgPowers.Length || rfPowers.Length != streamId.Length)
            {
                throw new ArgumentException("One or more list have not the same lenght");
            }
            List<OutputStream> outputStreams = new List<OutputStream>();

            for (int i = 0; i < streamId.Length; i++)
            {
                outputStreams.Add(new OutputStream
                {
                    Id = streamId[i],
                    RfPower = rfPowers[i],
                    DigitalPower = dgPowers[i],
                });
            }

            // Convert.ToUInt64 throws on text that is not a non-negative integer within ulong
            // range. The counter is assigned before SetPower, so the power change is tied to it.
            DLModel[cellId].TimerCounter = new TimeBasedCounter { SystemCounter = Convert.ToUInt64(systemCounterStr) };
            DLModel[cellId].SetPower(outputStreams);
        }

        /// <summary>
        /// Define the RF (downlink of the EUT) and inject power for a set of streams on the cell id with technology counter. 
        /// For an edge block cell, the maximum level of power corresponds to a multi-stream consideration.
        /// A 10*log10(n) dB is removed for n active streams.
        /// The command is rejected if 
        /// the value is out of scope
        /// the number of streams is below two or above Max 
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        /// <param name="technologyCounter">The technological counter list.</param>
        /// <param name="stStreams">The stream id to apply power.</param>
        /// <param name="stDigitalPower">The digital power to inject into the stream.</param>
        /// <param name="stRfPower">The rf power (RF downlink of EUT) to apply.</param>
        [ScpiNodeMapping("SOURce:DL{0}:POWer:TECHnology {1}, {2}, {3}, {4}")]
        public void SourcePowerTechnologyCounterCmd(
            int cellId,
            string technologyCounter,
            string stStreams,
            string stDigitalPower,
            string stRfPower)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            var rfPowers = SCPIUtils.StringToDoubleList(stRfPower).ToArray();
            var dgPowers = SCPIUtils.StringToDoubleList(stDigitalPower).ToArray();
            var streamId = SCPIUtils.StringToEnum<OutputStreamId>(stStreams).ToArray();
            // The technology counter list is read as packet first, then sample. Fewer than two
            // values throws an index exception when the timer is built below. Values past the
            // first two are ignored.
            var tech = SCPIUtils.StringToList(technologyCounter).ToArray();

            if (rfPowers.Length != dgPowers.Length || rfPowers.Length != streamId.Length)
            {
                throw new ArgumentException("One or more list have not the same lenght");
            }
            List<OutputStream> outputStreams = new List<OutputStream>();

            for (int i = 0; i < streamId.Length; i++)
            {
                outputStreams.Add(new OutputStream
                {
                    Id = streamId[i],
                    RfPower = rfPowers[i],
                    DigitalPower = dgPowers[i],
                });
            }

            // Negative list values wrap when cast to uint. For example, -1 becomes 4294967295.
            DLModel[cellId].TimerCounter = new TimeBasedCounter()
            {
                Packet = (uint)tech[0],
                Sample = (uint)tech[1],
            };
            DLModel[cellId].SetPower(outputStreams);
        }

        /// <summary>
        /// Gets configured output powers on the cell id.
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        [ScpiNodeMapping("SOURce:DL{0}:POWer?")]
        public string SourcePowerQuery(int cellId)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            List<StreamBase> streams = DLModel[cellId].Streams;
            string stStreams = SCPIUtils.EnumListToString(streams.Select(x => Utils.FromInternalIndex(x.Channel, 32)));
            // The cast assumes every downlink stream is a DLStream. The fields are ordered
            // channels, then digital powers, then RF powers.
            string stDgPowers = SCPIUtils.ListToString(streams.Select(x => ((DLStream)x).DigitalPower).ToList());
            string stRfPowers = SCPIUtils.ListToString(streams.Select(x => x.Power).ToList());
            return stStreams + "," + stDgPowers + "," + stRfPowers;
        }

        /// <summary>
        /// Define for this cell the RF frequency in hertz as downlink EUT
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        /// <param name="freq">Must be between 1000MHz and 7000MHz.</param>
        /// <remarks>Frequency resolution is 1Hz</remarks>
        [ScpiNodeMapping("SOURce:DL{0}:RFFRequency {1}")]
        public void SourceRFFRequencyCmd(int cellId, double freq)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            DLModel[cellId].Frequency = freq;
        }

        /// <summary>
        /// Gets the RF Frequency of a cell in hertz as downlink EUT
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        [ScpiNodeMapping("SOURce:DL{0}:RFFRequency?")]
        public double SourceRFFRequencyQuery(int cellId)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            return DLModel[cellId].Frequency;
        }

        /// <summary>
        ///  Define for this cell the frequency offset.
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        /// <param name="freq">Must be between -200MHz and 200MHz</param>
        /// <remarks>Frequency resolution is 1Hz.</remarks>
        [ScpiNodeMapping("SOURce:DL{0}:FREQuency {1}")]
        public void SourceFREQuencyCmd(int cellId, double freq)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            DLModel[cellId].FrequencyOffset = freq;
        }

        /// <summary>
        /// Gets the frequency offset of a cell
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        [ScpiNodeMapping("SOURce:DL{0}:FREQuency?")]
        public double SourceFREQuencyQuery(int cellId)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            return DLModel[cellId].FrequencyOffset;
        }

        /// <summary>
        ///  Define the frequency based on system counter.
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        /// <param name="frequency">the frequency</param>
        /// <param name="systemCounter">the system counter</param>
        [ScpiNodeMapping("SOURce:DL{0}:FREQuency:SYSTem {1}, {2}")]
        public void SourceFREQuencySystemCmd(int cellId, double frequency, double systemCounter)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            // A fractional or negative counter is truncated by the cast to ulong.
            DLModel[cellId].SetFrequencyOffsetTimer(frequency, new TimeCounter { SystemCounter = (ulong)systemCounter });
        }

        /// <summary>
        ///  Define the frequency based on technology counter for the offset.
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        /// <param name="frequency">the frequency</param>
        /// <param name="sampleCounter">the sample </param>
        /// <param name="packetCounter">the packet counter</param>
        [ScpiNodeMapping("SOURce:DL{0}:FREQuency:TECHnology {1}, {2}, {3}")]
        public void SourceFREQuencyTechCmd(int cellId, double frequency, double sampleCounter, double packetCounter)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            DLModel[cellId].SetFrequencyOffsetTimer(frequency, new TimeCounter
            {
                Packet = (uint)packetCounter,
                Sample = (uint)sampleCounter
            });
        }

        /// <summary>
        /// Define for this cell the Back-Off in magnitude.
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        /// <param name="backoff">Must be from 0 dB to 40 dB.</param>
        /// <remarks>Back Off resolution is 1mdB.</remarks>
        [ScpiNodeMapping("SOURce:DL{0}:POWer:BACKoff {1}")]
        public void SourcePowerBackoffCmd(int cellId, double backoff)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            DLModel[cellId].BackOff = backoff;
        }

        /// <summary>
        /// Gets back off of a cell
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        [ScpiNodeMapping("SOURce:DL{0}:POWer:BACKoff?")]
        public double SourcePowerBackoffQuery(int cellId)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            return DLModel[cellId].BackOff;
        }

        /// <summary>
        /// Set the correlation flag
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        /// <param name="correlation">if true the correlation among streams is true</param>
        [ScpiNodeMapping("SOURce:DL{0}:POWer:CORRelation {1}")]
        public void SourcePowerCorrelationCmd(int cellId, bool correlation)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            DLModel[cellId].Correlation = correlation;
        }

        /// <summary>
        /// Gets the correlation state
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        [ScpiNodeMapping("SOURce:DL{0}:POWer:CORRelation?")]
        public bool SourcePowerCorrelationQuery(int cellId)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            return DLModel[cellId].Correlation;
        }

        /// <summary>
        /// Gets the actual cell powers 
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        /// <returns>the string list</returns>
        [ScpiNodeMapping("SOURce:DL{0}:POWer:ACTual?")]
        public string SourcePowerActualQuery(int cellId)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            List<StreamBase> streams = DLModel[cellId].Streams;
            string stStreams = SCPIUtils.EnumListToString(streams.Select(x => Utils.FromInternalIndex(x.Channel, 32)));
            // Powers are formatted with 3 decimals here, unlike SourcePowerQuery, which uses the
            // ListToString default.
            string stDgPowers = SCPIUtils.ListToString(streams.Select(x => Utils.DoubleToString(((DLStream)x).DigitalPower, 3)).ToList());
            string stRfPowers = SCPIUtils.ListToString(streams.Select(x => Utils.DoubleToString(x.Power, 3)).ToList());
            return stStreams + "," + stDgPowers + "," + stRfPowers;
        }

        /// <summary>
        /// Gets the maximum allowed downlink power for a cell id
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        [ScpiNodeMapping("SOURce:DL{0}:POWer:MAX?")]
        public string SourcePowerMaxQuery(int cellId)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            List<StreamBase> streams = DLModel[cellId].Streams;
            string stStreams = SCPIUtils.EnumListToString(streams.Select(x => Utils.FromInternalIndex(x.Channel, 32)));
            string stMaxPowers = SCPIUtils.ListToString(streams.Select(x => Utils.DoubleToString(x.MaxPower, 3)).ToList());
            return stStreams + "," + stMaxPowers;
        }

        /// <summary>
        /// Gets the minimum allowed downlink power for a cell id
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        [ScpiNodeMapping("SOURce:DL{0}:POWer:MIN?")]
        public string SourcePowerMinQuery(int cellId)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            List<StreamBase> streams = DLModel[cellId].Streams;
            string stStreams = SCPIUtils.EnumListToString(streams.Select(x => Utils.FromInternalIndex(x.Channel, 32)));
            string stMinPowers = SCPIUtils.ListToString(streams.Select(x => Utils.DoubleToString(x.MinPower, 3)).ToList());
            return stStreams + "," + stMinPowers;
        }

        /// <summary>
        /// Define for this cell the RF frequency in hertz as downlink EUT based on a system counter
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        /// <param name="freq">Must be between 1000MHz and 7000MHz.</param>
        /// <param name="systemCounter">The system counter</param>
        /// <remarks>Frequency resolution is 1Hz</remarks>
        [ScpiNodeMapping("SOURce:DL{0}:RFFRequency:SYSTem {1}, {2}")]
        public void SourceRFFRequencySystemCmd(int cellId, double freq, ulong systemCounter)
        {
            SCPIUtils.ValidateCellArgument(cellId);
            DLModel[cellId].RFFrequencyTimer(freq, new TimeCounter { SystemCounter = systemCounter });
        }

        /// <summary>
        /// Define for a cell a stream list and the bandwidth.
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        /// <param name="stStreams">The stream list</param>
        /// <param name="bw">The bandwidth for dl off referential else for ul 2.5/5/10/20 Mhz</param>
        [ScpiNodeMapping("INSTrument:DEFine {0}, {1}, {2}")]
        public void InstrumentDefineCellCmd(InstrumentCellId cellId, string stStreams, double bw)
        {
            var streams = SCPIUtils.StringToList(stStreams);
            int internalId = 0;

            if (IsUplink(cellId))
            {
                // Uplink stream numbers are validated and indexed with base 16, downlink ones with
                // base 32.
                SCPIUtils.ValidateIndexArgument(streams, 16);

                var ulCellId = ConvertToUL(cellId);
                internalId = Utils.GetInternalIndex(ulCellId);
                DefineCell(internalId, Utils.GetInternalIndex(streams, 16), bw, ULModel);
            }
            else
            {
                SCPIUtils.ValidateIndexArgument(streams, 32);

                var dlCellId = ConvertToDL(cellId);
                internalId = Utils.GetInternalIndex(dlCellId);
                DefineCell(internalId, Utils.GetInternalIndex(streams, 32), bw, DLModel);
            }
        }

        /// <summary>
        /// Creates the cell, maps its streams and defines its bandwidth as one step. If any of the
        /// three throws, the partly built cell is removed before the exception is rethrown, so a
        /// failed INSTrument:DEFine never leaves a half-defined cell in the model.
        /// </summary>
        private void DefineCell(int id, IEnumerable<int> streams, double bandwidth, TsModelBase model)
        {
            try
            {
                model.CreateCell(id);
                model.MappingCell(id, streams);
                model[id].Define(bandwidth);
            }
            catch (Exception)
            {
                // Logs first and then removes the cell. The bare throw keeps the original
                // exception and stack trace for the caller.
                Logger.Warning($"cell {id} is removed from memory as exception is thrown.");
                model.RemoveCell(id);
                throw;
            }
        }

        /// <summary>
        /// Queries if "a cell" exits orelse get the cell properties.
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        [ScpiNodeMapping("INSTrument:DEFine? {0}")]
        public string InstrumentDefineCellQuery(InstrumentCellId cellId)
        {
            System.Collections.Generic.List<StreamBase> streams;
            var max = IsUplink(cellId) ? 16 : 32;

            if (IsUplink(cellId))
            {
                var ulCellId = Utils.GetInternalIndex(ConvertToUL(cellId));
                if (!ULModel.IsCellDefined(ulCellId))
                {
                    // An undefined cell returns empty text instead of an error.
                    return "";
                }

                streams = ULModel[ulCellId].Streams;
            }
            else
            {
                var dlCellId = Utils.GetInternalIndex(ConvertToDL(cellId));
                if (!DLModel.IsCellDefined(dlCellId))
                {
                    return "";
                }

                streams = DLModel[dlCellId].Streams;
            }

            // A 20 MHz bandwidth, taken from the first stream, is the default and is reported as a
            // channel list only. Any other bandwidth gets a suffix; for example, 10e6 gives ",10
            // MHz". A defined cell with no streams makes First throw.
            if (MathUtils.Equals(streams.First().Bandwidth, 20e6))
            {
                return SCPIUtils.EnumListToString(streams.Select(x => Utils.FromInternalIndex(x.Channel, max))) ?? "";
            }

            return FormattableString.Invariant($"{SCPIUtils.EnumListToString(streams.Select(x => Utils.FromInternalIndex(x.Channel, max)))},{streams.First().Bandwidth / 1e6} MHz");
        }

        /// <summary>
        /// Deletes a cell or all cells based on cell id
        /// </summary>
        /// <param name="cellId">The cell number.</param>
        [ScpiNodeMapping("INSTrument:DELete {0}")]
        public void InstrumentDeleteCell(InstrumentCellId cellId)
        {
            if (cellId == InstrumentCellId.All)
            {
                // Each cell is deleted in its signal model before it is removed from the
                // collection, for both links. The external trigger and spectral flatness are then
                // reset once for all cells.
                foreach (var cell in DLModel.Cells.ToList())
                {
                    DLModel[cell.Id].Delete();
                    DLModel.RemoveCell(cell.Id);
                }

                foreach (var cell in ULModel.Cells.ToList())
                {
                    ULModel[cell.Id].Delete();
                    ULModel.RemoveCell(cell.Id);
                }

                DLModel.DisconnectExternalTrigger();
                DLModel.DisableSpectralFlatness();
                return;
            }

            if (IsUplink(cellId))
            {
                var id = Utils.GetInternalIndex(ConvertToUL(cellId));
                ULModel[id].Delete();
                ULModel.RemoveCell(id);
            }
            else
            {
                var id = Utils.GetInternalIndex(ConvertToDL(cellId));
                DLModel[id].Delete();
                DLModel.RemoveCell(id);
                // The shared external trigger and spectral flatness are released only after the
                // last downlink cell is gone.
                if (!DLModel.Cells.Any())
                {
                    DLModel.DisconnectExternalTrigger();
                    DLModel.DisableSpectralFlatness(id);
                }
            }
        }

        /// <summary>
        /// Command to set the profile of the added tones
        /// </summary>
        /// <param name="cellId">the cell</param>
        /// <param name="m">crest factor</param>
        /// <param name="n">number of tones added in one cell</param>
        public void InstrumentOrderCmd(InstrumentCellId cellId, int m, int n)
        {
            // not for UL
            if (!IsUplink(cellId))
            {
                // Uplink ids are ignored without an error. CreateCell runs before SetOrder, so a
                // cell exists to hold the order.
                var id = Utils.GetInternalIndex(ConvertToDL(cellId));
                DLModel.CreateCell(id);
                DLModel[id].SetOrder(m, n);
            }
        }

        /// <summary>
        /// Return the list of existing dl cell
        /// </summary>
        /// <returns>A string with the list of dl and the list of UL cells</returns>
        [ScpiNodeMapping("INSTrument:CATalog?")]
        public string InstrumentCatalogQuery()
        {
            // Internal cell ids are mapped back with base 16 on both links and cast to the names
            // INSTrument:DEFine takes (DL1 for a downlink cell, Cell1 for an uplink cell). The downlink list comes first, and a separating comma is added
            // only when both lists are non-empty.
            string dlCatalog = string.Join(",", Utils.FromInternalIndex(DLModel.Cells.Select(x => x.Id), 16).Cast<InstrumentCellId>());
            string ulCatalog = string.Join(",", Utils.FromInternalIndex(ULModel.Cells.Select(x => x.Id), 16).Cast<InputCellId>());

            return string.IsNullOrEmpty(dlCatalog) ? ulCatalog : string.IsNullOrEmpty(ulCatalog) ? dlCatalog : string.Join(",", dlCatalog, ulCatalog);
        }

        /// <summary>
        /// Define AoA Object with Connectors and Rf Freq
        /// </summary>
        /// <param name="objectAoAId">aoa object id</param>
        /// <param name="connectors">The pins of the connectors whose the relative gains are equals to [0dB,0dB] </param>
        /// <param name="freq">Rf Frequency</param>
        [ScpiNodeMapping("INSTrument:AOA:DEFine {0}, {1}, {2}")]
        public void InstrumentDefineAoAObjectCmd(
            InstrumentAoAObjectId objectAoAId,
            string connectors,
            double freq)
        {
            var conn = SCPIUtils.StringToEnum<Model.Interface.ConnectorId>(connectors).ToArray();
            AoaData aoaData;
            if (IsUplink(objectAoAId))
            {
                // The uplink object is stored under its id minus 100, so it matches the lookups in
                // InputLinkAoAObjectCmd and InstrumentDeleteAoAObjectCmd.
                aoaData = new AoaData(
                                      (int)objectAoAId - 100,
                                      conn.Select(c => (ConnectorId)c).ToList())
                {
                    // Every newly defined AoA object starts with two relative gains of 0 dB.
                    RelativeGains = new List<double>() { 0d, 0d },
                    RfFrequency = freq
                };

                ULModel.DefineAoA(aoaData);
            }
            else
            {
                aoaData = new AoaData((int)objectAoAId, conn.Select(c => (ConnectorId)c).ToList())
                {
                    RelativeGains = new List<double>() { 0d, 0d },
                    RfFrequency = freq
                };

                DLModel.DefineAoA(aoaData);
            }
        }

        /// <summary>
        /// Delete the AoAObject
        /// </summary>
        /// <param name="objectAoAId">The aoa object id</param>
        [ScpiNodeMapping("INSTrument:AOA:DELete {0}")]
        public void InstrumentDeleteAoAObjectCmd(InstrumentAoAObjectId objectAoAId)
        {
            if (IsUplink(objectAoAId))
            {
                var aoaObjectId = (int)objectAoAId - 100;
                ULModel.DeleteAoA(aoaObjectId);
            }
            else
            {
                int aoaObjectId = (int)objectAoAId;
                DLModel.DeleteAoA(aoaObjectId);
            }
        }

        /// <summary>
        /// Query Determines If The AoA Object Is Virtual
        /// </summary>
        /// <param name="objectAoAId">The AoA Object ID.</param>
        /// <returns>Virtual aoa list in string format</returns>
        [ScpiNodeMapping("INSTrument:AOA:VIRTual? {0}")]
        public string InstrumentVirtualAoAQuery(InstrumentAoAObjectId objectAoAId)
        {
            // The argument does not filter the result. All virtual uplink AoA objects are listed
            // by their stored ids, without the 100 offset.
            return SCPIUtils.ListToString(ULModel.AoADatas.FindAll(x => x.IsVirtual).Select(x => x.Id).Cast<InputAoAObjectId>());
        }

        /// <summary>
        /// The method resets the TS model.
        /// </summary>
        [ScpiNodeMapping("SYST:TS:RES")]
        public void Reset()
        {
            // The downlink is reset before the uplink.
            DLModel.Reset();
            ULModel.Reset();
        }

        /// <summary>
        /// The method resets the TS model
        /// </summary>
        /// <param name="unitId">unit id. if int.MinValue resets all</param>
        [ScpiNodeMapping("SYST:TS:RES {0}")]
        public void Reset(int unitId)
        {
            // int.MinValue is the marker for resetting every unit on both links. Any other value
            // resets that unit on the downlink and then the uplink.
            if (unitId.Equals(int.MinValue))
            {
                Reset();
                return;
            }

            DLModel.Reset(unitId);
            ULModel.Reset(unitId);
        }

        private static InputCellId ConvertToUL(InstrumentCellId instrumentCellId)
        {
            if (!IsUplink(instrumentCellId))
            {
                throw new ArgumentException($"{instrumentCellId} is not an UL cell");
            }

            // Uplink instrument cell ids sit 1000 above the InputCellId values. For example, an
            // instrument id of 1003 becomes input cell 3. The shifted value is validated before
            // the cast.
            SCPIUtils.ValidateCellArgument((int)instrumentCellId - 1000);
            return (InputCellId)((int)instrumentCellId - 1000);
        }

        private static OutputCellId ConvertToDL(InstrumentCellId instrumentCellId)
        {
            if (IsUplink(instrumentCellId))
            {
                throw new ArgumentException($"{instrumentCellId} is not an DL cell");
            }

            // Downlink instrument ids are used as they are, with no offset, and are validated the
            // same way as plain cell numbers.
            SCPIUtils.ValidateCellArgument((int)instrumentCellId);
            return (OutputCellId)instrumentCellId;
        }

        private static bool IsUplink(InstrumentCellId cellId)
        {
            // An id counts as uplink only when its enum name also exists in InputCellId. The check
            // is done by name, not by numeric value, so InstrumentCellId and InputCellId must keep
            // matching member names for uplink cells.
            return Enum.TryParse(cellId.ToString(), out InputCellId _);
        }

        private static bool IsUplink(InstrumentAoAObjectId aoaObjectId)
        {
            // Same name-based test for AoA objects: an id is uplink when its name parses as an
            // InputAoAObjectId.
            return Enum.TryParse(aoaObjectId.ToString(), out InputAoAObjectId _);
        }
    }
}
