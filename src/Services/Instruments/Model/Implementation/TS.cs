using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.Model.TS;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals;
using Keysight.Uxm.Platform.Logging;
using DomainConnectorId = Keysight.InstrumentServices.Common.Domain.ConnectorId;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Implementation
{
    /// <summary>
    /// One instance per WCF session, so the cell and AoA state held by DLModel and ULModel is kept
    /// per client session. Reentrant concurrency lets callbacks re-enter while a call is outbound,
    /// so state can change between the steps of one method.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true, ConcurrencyMode = ConcurrencyMode.Reentrant, IgnoreExtensionDataObject = true)]
    public class TS : Interface.ITs
    {
        private readonly DLTsModel DLModel;
        private readonly ULTsModel ULModel;
        private readonly WCF.Generators.Interfaces.ITsGen[] generators;

        protected static TraceSource Logger = TraceManager.Create("TS");

        /// <summary>
        /// Skip(1) drops the first declared enum value, so it is never offered as an available cell
        /// or stream. The ids are kept as ints so they can be compared with the model's integer Id
        /// and Channel values.
        /// </summary>
        private static List<int> allCellsIn = Enum.GetValues(typeof(InputCellId)).Cast<InputCellId>().Skip(1).Cast<int>().ToList();
        private static List<int> allstreamsIn = Enum.GetValues(typeof(InputStreamId)).Cast<InputStreamId>().Skip(1).Cast<int>().ToList();

        private static List<int> allCellsOut = Enum.GetValues(typeof(OutputCellId)).Cast<OutputCellId>().Skip(1).Cast<int>().ToList();
        private static List<int> allstreamsOut = Enum.GetValues(typeof(OutputStreamId)).Cast<OutputStreamId>().Skip(1).Cast<int>().ToList();

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.TS" /> Model class
        /// </summary>
        /// <param name="dlModel">Downlink Model type</param>
        /// <param name="ulModel">Uplink Model type</param>
        public TS(DLTsModel dlModel, ULTsModel ulModel, WCF.Generators.Interfaces.ITsGen[] generators)
        {
            this.generators = generators ?? throw new ArgumentNullException(nameof(generators));
            DLModel = dlModel ?? throw new ArgumentNullException(nameof(dlModel));
            ULModel = ulModel ?? throw new ArgumentNullException(nameof(ulModel));
        }
        #endregion

        #region Common functions
        /// <summary>
        /// Reset downlink and uplink modules state and connection with instrument 
        /// </summary>
        public void Reset()
        {
            DLModel.Reset();
            ULModel.Reset();
        }

        /// <summary>
        /// Reset downlink and uplink modules state and connection with specific unit 
        /// </summary>
        /// <param name="UnitId">The unit id of the fading simulator</param>
        public void ResetUnitId(int UnitId)
        {
            DLModel.Reset(UnitId);
            ULModel.Reset(UnitId);
        }

        /// <summary>
        /// Subscribes to connector power adjusted event
        /// </summary>
        public void SubscribesToPowerAdjustedChange()
        {
            var client = OperationContext.Current.GetCallbackChannel<IPlatformServiceEvents>();
            foreach (var generator in generators) generator.SubscribesToPowerAdjustedChange(client);
        }

        /// <summary>
        /// Unsubscribes to connector power adjusted event
        /// </summary>
        public void UnsubscribesToPowerAdjustedChange()
        {
            var client = OperationContext.Current.GetCallbackChannel<IPlatformServiceEvents>();
            foreach (var generator in generators) generator.UnsubscribesToPowerAdjustedChange(client);
        }
        #endregion

        #region UL partition
        /// <summary>
        /// Set the total compensation delay caused by metrics
        /// </summary>
        /// <param name="CDelay">Total compensation delay</param>
        public void SetCompensationDelay(int CDelay)
        {
            ULModel.SetCompensationDelay(CDelay);
        }

        /// <summary>
        /// Get the total compensation delay
        /// </summary>
        /// <returns>Total compensation delay</returns>
        public int GetCompensationDelay()
        {
            return ULModel.GetCompensationDelay();
        }

        private void OnTsDisconnected()
        { }

        /// <summary>
        /// [deprecated] Configure Uplink cell
        /// </summary>
        /// <param name="cells">Cell parameters to get configured</param>
        public void InputCell_Configure(IEnumerable<InputCell> cells)
        {
            throw new NotImplementedException("Deprecated method");
        }

        /// <summary>
        /// Set the compensation delay per cell
        /// </summary>
        /// <param name="cellId">Cell Id value</param>
        /// <param name="cDelay">Compensation delay value</param>        
        public void InputCell_SetCompensationDelay(InputCellId cellId, int cDelay)
        {
            ULModel[cellId].CompensationDelay = cDelay;
        }

        /// <summary>
        /// Gets the compensation delay value of a particular cell.
        /// </summary>
        /// <param name="cellId">Cell Id value</param>
        /// <returns>Compensation delay value</returns>   
        public int InputCell_GetCompensationDelay(InputCellId cellId)
        {
            return ULModel[cellId].CompensationDelay;
        }

        /// <summary>
        /// Connect streams in a particular cell
        /// </summary>
        /// <param name="cellId">Input uplink cell Id</param>
        /// <param name="streamsId">List of input uplink stream Id to connect</param>
        /// <param name="connectorsId">Mapping connectors Id</param>
        public void InputCell_Connect(InputCellId cellId, InputStreamId[] streamsId, ConnectorId[] connectorsId)
        {
            // Streams and connectors are paired by position, so stream i goes to connector i. A
            // length mismatch is rejected before the model is touched.
            if (streamsId.Length != connectorsId.Length)
            {
                throw new ArgumentException("Streams and connectors must have the same length");
            }

            ULModel[cellId].Connect(streamsId.GetInternalIndex().ToList(), connectorsId.Cast<int>().ToList());
        }

        /// <summary>
        /// Disconnect streams in a particular cell
        /// </summary>
        /// <param name="cellId">Input uplink cell Id</param>
        public void InputCell_Disconnect(InputCellId cellId)
        {
            var id = cellId.GetInternalIndex();
            ULModel.DisconnectCell(id);
        }

        /// <summary>
        /// Define input uplink cell with Streams and bandwidth
        /// </summary>
        /// <param name="cellId">Input uplink cell Id to define. </param>
        /// <param name="streamsId">List of input uplink streams Id to connect in a particular cell</param>
        /// <param name="bandwidth">Bandwidth to define in a particular cell</param>
        public void InputCell_Define(InputCellId cellId, InputStreamId[] streamsId, double bandwidth)
        {
            var id = cellId.GetInternalIndex();

            // Define is all-or-nothing. If creation, stream mapping or Define throws, the
            // half-built cell is removed before the exception is rethrown, so a failed call does
            // not leave the id looking defined.
            try
            {
                ULModel.CreateCell(id);
                ULModel.MappingCell(id, streamsId.GetInternalIndex());
                ULModel[id].Define(bandwidth);
            }
            catch (Exception)
            {
                // The log line is written before RemoveCell. If RemoveCell also throws, that newer
                // exception replaces the one from the define steps.
                Logger.Warning(string.Format("{0} is removed from memory as exception is thrown.", cellId));
                ULModel.RemoveCell(id);
                throw;
            }
        }

        /// <summary>
        /// Delete input uplink cell
        /// </summary>
        /// <param name="cellId">Input uplink cell Id to delete. Cell must be define before to delete it.</param>
        public void InputCell_Delete(InputCellId cellId)
        {
            // The hardware-side Delete runs before the cell leaves the model. If Delete throws,
            // the cell stays registered and the delete can be retried.
            ULModel[cellId].Delete();
            ULModel.RemoveCell(cellId.GetInternalIndex());
        }

        /// <summary>
        /// Get a list of all input uplink cells Id which are not define
        /// </summary>
        /// <returns>List of available input uplink cells</returns>
        public IEnumerable<InputCellId> InputCell_GetAvailableCells()
        {
            // A cell counts as available when its id is an enum member, without the first one, and
            // no model cell has that id. Example: ids 1..4 with cells 2 and 3 defined gives 1 and
            // 4.
            return allCellsIn.Except(Utils.FromInternalIndex(ULModel.Cells.Select(x => x.Id), 16)).Cast<InputCellId>();
        }

        /// <summary>
        /// Get a list of all input uplink streams Id which are not connect a particular input uplink cell
        /// </summary>
        /// <returns>List of available input uplink streams mapping</returns>
        public IEnumerable<InputStreamId> InputCell_GetAvailableStreams()
        {
            // A stream is available when no defined cell uses its channel. This checks all cells
            // at once, not a single cell.
            return allstreamsIn.Except(Utils.FromInternalIndex(ULModel.Cells.SelectMany(x => x.Streams.Select(s => s.Channel)), 16))
                                .Cast<InputStreamId>();
        }

        /// <summary>
        /// Get connectors associated to a particular input uplink cell
        /// </summary>
        /// <param name="cellId">Input uplink cell Id</param>
        /// <returns>List of connector Id to connect a particular uplink cell</returns>
        public ConnectorId[] InputCell_GetConnectors(InputCellId cellId)
        {
            return ULModel[cellId].Streams.Select(x => x.Connector).Cast<ConnectorId>().ToArray();
        }

        /// <summary>
        /// Get a list of all input uplink cells objects being defined and meeting their connection structure.
        /// </summary>
        /// <returns>List of defined input uplink cell</returns>        
        public IEnumerable<InputCell> InputCell_GetDefinedCells()
        {
            List<InputCell> result = new List<InputCell>();
            foreach (var ULCell in ULModel.Cells)
            {
                result.Add(InputCell_GetDefinedCell((InputCellId)Utils.FromInternalIndex(ULCell.Id, 16)));
            }
            return result;
        }

        /// <summary>
        /// Get an input uplink cell object with a particular cellId being defined
        /// Return a cell holding only its Id if the cell is not defined.
        /// </summary>
        /// <returns>Defined input uplink cell</returns>     
        public InputCell InputCell_GetDefinedCell(InputCellId cellId)
        {
            ULCell cell;
            try
            {
                // The indexer throws ArgumentException for an id that is not defined. That is
                // turned into a bare InputCell with only Id set and IsDefined left at its default.
                cell = ULModel[cellId];
            }
            catch (ArgumentException)
            {
                return new InputCell { Id = cellId };
            }

            // Bandwidth comes from the first stream only, so a defined cell must have at least one
            // stream. First() throws InvalidOperationException on a cell with none.
            return new InputCell
            {                
                Bandwidth = cell.Streams.First().Bandwidth,
                Filter = cell.Filter,
                FrequencyOffset = cell.FrequencyOffset,
                EIP = cell.GetEIP(),
                Id = cellId,
                IsDefined = true,
                RfFrequency = cell.Frequency,                
                State = cell.Enabled,
                Streams = InputCell_GetDefinedStreams(cellId).ToArray()
            };
        }

        /// <summary>
        /// Output input uplink streams object with a particular cellId being defined
        /// </summary>
        /// <param name="cellId">Input uplink cell Id value</param>
        /// <returns>Defined input uplink streams</returns>
        public IEnumerable<InputStream> InputCell_GetDefinedStreams(InputCellId cellId)
        {
            var cell = ULModel[cellId];
            List<InputStream> streams = new List<InputStream>();

            foreach (ULStream stream in cell.Streams)
            {
                streams.Add(new InputStream()
                {
                    ConnectorId = (ConnectorId)stream.Connector,
                    Gain = stream.Gain,
                    Id = (InputStreamId)Utils.FromInternalIndex(stream.Channel, 16),
                    Phase = stream.Phase
                });
            }
            return streams;
        }

        /// <summary>
        /// Get the estimated input power (EIP) of a particular input uplink cell.
        /// </summary>
        /// <param name="cellId">Input uplink cell Id</param>
        /// <returns>Estimated input power value</returns>
        public double InputCell_GetEIP(InputCellId cellId)
        {
            return ULModel[cellId].GetEIP();
        }

        /// <summary>
        /// Get the estimated input power (EIP) for a particular uplink cell per connector.
        /// </summary>
        /// <param name="cellId">Uplink cell Id</param>
        /// <returns>EIP Multi Config</returns>      
        public IEnumerable<EipByConnector> InputCell_GetEIPByConnector(InputCellId cellId)
        {
            List<EipByConnector> result = new List<EipByConnector>();
            var cell = ULModel[cellId];
            foreach (var stream in cell.Streams)
            {
                result.Add(new EipByConnector()
                {
                    Connector = (ConnectorId)stream.Connector,
                    Eip = stream.Power
                });
            }
            return result;
        }

        /// <summary>
        /// Get the input filter of a particular input uplink cell
        /// </summary>
        /// <param name="cellId">Input uplink cell Id</param>
        /// <returns>Current input filter value</returns>     
        public InputFilter InputCell_GetFilter(InputCellId cellId)
        {
            return ULModel[cellId].Filter;
        }

        /// <summary>
        /// Get the input frequency offset value of a particular input uplink cell
        /// </summary>
        /// <param name="cellId">Input uplink cell Id</param>
        /// <returns>Input frequency offset value</returns>     
        public double InputCell_GetFrequencyOffset(InputCellId cellId)
        {
            return ULModel[cellId].FrequencyOffset;
        }

        /// <summary>
        /// Get the phase value of a particular input uplink cell
        /// </summary>
        /// <param name="cellId">Input uplink cell Id</param>
        /// <returns>Phase of the cell value</returns>     
        public double[] InputCell_GetPhase(InputCellId cellId, InputStreamId[] streamsId)
        {
            // streamsId is not used. The phases of all streams in the cell come back, in the
            // cell's stream order.
            return ULModel[cellId].Streams.Select(x => ((ULStream)x).Phase).ToArray();
        }

        /// <summary>
        /// Get the uplink cell RF frequency value
        /// </summary>
        /// <param name="cellId">Input uplink cell Id</param>
        /// <returns>Input RF frequency value</returns>     
        public double InputCell_GetRFFrequency(InputCellId cellId)
        {
            return ULModel[cellId].Frequency;
        }

        /// <summary>
        /// Get the state of a particular input uplink cell
        /// </summary>
        /// <param name="cellId">Input uplink cell Id</param>
        /// <returns>State</returns>   
        public bool InputCell_GetState(InputCellId cellId)
        {
            return ULModel[cellId].Enabled;
        }

        /// <summary>
        /// Reconfigure streams in a particular cell with preserving settings.
        /// When adding or removing a stream all connection and settings are lost.
        /// </summary>
        /// <param name="cellId">Input uplink cell Id</param>
        /// <param name="streamsId">List of streams Id to reconfigure in a particular cell</param>
        /// <param name="bandwidth">Bandwidth to define in a particular cell</param>
        public void InputCell_Reconfigure(InputCellId cellId, InputStreamId[] streamsId, double bandwidth)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Set the estimated input power value of a particular input uplink cell
        /// </summary>
        /// <param name="cellId">Input uplink cell Id</param>
        /// <param name="EIP">Estimated input power value</param>        
        public void InputCell_SetEIP(InputCellId cellId, double EIP)
        {
            ULModel[cellId].SetEIP(EIP);
        }

        /// <summary>
        /// Set the estimated input power (EIP) value per connector
        /// </summary>
        /// <param name="cellId">Input uplink cell Id</param>
        /// <param name="connectorsId">list of connector Id</param>
        /// <param name="EIPs">The estimated input power values per connector</param>        
        public void InputCell_SetEIPByConnector(InputCellId cellId, ConnectorId[] connectorsId, double[] EIPs)
        {
            // Connectors that do not fit the cell are rejected before any EIP is written. Pairing
            // of connectorsId and EIPs is left to SetEIPbyConnector; lengths are not checked here.
            if (!Utils.CheckConnectorsCompatibility(cellId, connectorsId.Cast<DomainConnectorId>()))
            {
                throw new ArgumentException(string.Format("Cell Id {0} is not compatible with the given connectors Id", cellId));
            }
            ULModel[cellId].SetEIPbyConnector(connectorsId.Cast<DomainConnectorId>().ToList(), EIPs.ToList());
        }

        /// <summary>
        /// Set the input filter of a particular input uplink cell
        /// </summary>
        /// <param name="cellId">Input uplink cell Id</param>
        /// <param name="filter">Input filter</param>      
        public void InputCell_SetFilter(InputCellId cellId, InputFilter filter)
        {
            ULModel[cellId].Filter = filter;
        }

        /// <summary>
        /// Set the input frequency offset of a particular input uplink cell
        /// </summary>
        /// <param name="cellId">Input uplink cell Id</param>
        /// <param name="frequencyOffset">Input frequency offset value</param>      
        public void InputCell_SetFrequencyOffset(InputCellId cellId, double frequencyOffset)
        {
            ULModel[cellId].FrequencyOffset = frequencyOffset;
        }

        /// <summary>
        /// Set the input uplink phase of a particular input uplink cell
        /// </summary>
        /// <param name="cellId">Input uplink cell Id</param>
        /// <param name="streamsId">List of input uplink streams Id</param>
        /// <param name="phase">Phase of the cell</param>      
        public void InputCell_SetPhase(InputCellId cellId, InputStreamId[] streamsId, double[] phase)
        {
            ULModel[cellId].SetPhases(streamsId.GetInternalIndex().ToList(), phase.ToList());
        }

        /// <summary>
        /// Set the input uplink RF frequency of a particular input uplink cell with a timer
        /// </summary>
        /// <param name="cellId">Input uplink cell Id</param>
        /// <param name="frequency">Input RF frequency value</param>  
        /// <param name="timeCounters">Times counters</param>
        public void InputCell_SetRfFreqTimer(InputCellId cellId, double frequency, TimeCounter timeCounters)
        {
            ULModel[cellId].RFFrequencyTimer(frequency, timeCounters);
        }

        /// <summary>
        /// Set the input uplink RF frequency value of a particular input uplink cell
        /// </summary>
        /// <param name="cellId">Input uplink cell Id</param>
        /// <param name="RFFrequency">Input RF frequency value</param>       
        public void InputCell_SetRFFrequency(InputCellId cellId, double RFFrequency)
        {
            ULModel[cellId].Frequency = RFFrequency;
        }

        /// <summary>
        /// Switch on an input uplink cell to propagate to the next stage
        /// </summary>
        /// <param name="cellId">Input uplink cell Id</param>        
        public void InputCell_SwitchOn(InputCellId cellId)
        {
            ULModel[cellId].Enabled = true;
        }

        /// <summary>
        /// Switch off an input uplink cell which stop the propagation to the next stage
        /// </summary>       
        /// <param name="cellId">Input uplink cell Id value</param>
        public void InputCell_SwitchOff(InputCellId cellId)
        {
            ULModel[cellId].Enabled = false;
        }

        /// <summary>
        /// Get the frequency Range of an input uplink connector. (Static Values)
        /// </summary>
        /// <param name="cellId">Input uplink cell Id value</param>
        public Range Input_GetFrequencyRange(InputCellId cellId)
        {
            var cell = ULModel[cellId];
            // The range is read from the first stream only, which assumes every stream in a cell
            // shares the same limits.
            return new Range() { To = cell.Streams.First().MaxFrequency, From = cell.Streams.First().MinFrequency };
        }

        /// <summary>
        /// Get the frequency Range of an input uplink connector. (Static Values)
        /// </summary>
        /// <param name="cellId">Input uplink cell Id value</param>
        public FrequencyRange GetInputFrequencyRange(InputCellId cellId)
        {
            var cell = ULModel[cellId];
            return new FrequencyRange()
            {
                MaxFrequency = cell.Streams.First().MaxFrequency,
                MinFrequency = cell.Streams.First().MinFrequency
            };
        }
        #endregion

        #region UL AOA
        /// <summary>
        /// Set aoa state
        /// </summary>
        /// <param name="cellId">Cell Id</param>
        /// <param name="state">Cell state</param>
        public void InputCell_SetAoAState(InputCellId cellId, bool state)
        {
            ULModel[cellId].AoAEnabled = state;
        }

        /// <summary>
        /// Get aoa state
        /// </summary>
        /// <param name="cellId">Cell Id</param>
        public bool InputCell_GetAoAState(InputCellId cellId)
        {
            return ULModel[cellId].AoAEnabled;
        }

        /// <summary>
        /// Link a AoA object to an Input cell
        /// </summary>
        /// <param name="cellId">Cell Id</param>
        /// <param name="objAoAId">AoA object Id</param>      
        public void InputCell_LinkAoA(InputCellId cellId, InputAoAObjectId objAoAId)
        {
            // Looking up the AoA object first throws ArgumentException if it is not defined,
            // before the connector check runs.
            var aoa = InputCell_GetDefineAoA(objAoAId);
            if (!Utils.CheckConnectorsCompatibility(cellId, aoa.Connectors.Cast<DomainConnectorId>()))
            {
                throw new ArgumentException(string.Format("Cell Id {0} is not compatible with the given connectors Id", cellId));
            }
            ULModel.LinkAoA((int)objAoAId, cellId.GetInternalIndex());
        }

        ///<Summary>
        /// Define an AoA Object
        ///</summary>
        ///<param name="objAoAId">AoA object Id to define</param>
        ///<param name="connectors">Connectors gonna be added in the AoA object</param>
        ///<param name="freq">RF frequency gonna be added</param>
        public void InputCell_DefineAoA(InputAoAObjectId objAoAId, ConnectorId[] connectors, double freq)
        {
            var data = new AoaData((int)objAoAId,
                                        connectors.Select(c => (DomainConnectorId)c).ToList())
            {
                // A new AoA object starts with two zero relative gains, no matter how many
                // connectors it has.
                RelativeGains = new List<double> { 0, 0 },
                RfFrequency = freq
            };

            ULModel.DefineAoA(data);
        }

        /// <Summary>
        /// Get a defined AoA object
        /// </Summary>
        /// <param name="objAoAId">AoA object Id to get</param>
        public InputAoAObject InputCell_GetDefineAoA(InputAoAObjectId objAoAId)
        {
            // Exists is checked first so an undefined id gives a clear ArgumentException. Single
            // would still throw if the same id were stored twice.
            if (!ULModel.AoADatas.Exists(x => x.Id == (int)objAoAId))
            {
                throw new ArgumentException(string.Format("UL AoA object with id {0} is not defined", objAoAId));
            }
            return ConvertInputAoA(ULModel.AoADatas.Single(x => x.Id == (int)objAoAId));
        }

        /// <summary>
        /// Delete a AoA object 
        /// </summary>
        /// <param name="objAoAId">AoA object Id to delete</param>        
        public void InputCell_DeleteAoA(InputAoAObjectId objAoAId)
        {
            ULModel.DeleteAoA((int)objAoAId);
        }

        /// <summary>
        /// Get all virtuals AoA objects
        /// </summary>
        public IEnumerable<InputAoAObjectId> InputCell_GetVirtualsAoA(InputAoAObjectId objAoAId)
        {
            // The objAoAId parameter is not used. All virtual AoA objects are returned.
            return ULModel.AoADatas.FindAll(x => x.IsVirtual).Select(x => x.Id).Cast<InputAoAObjectId>();
        }

        private static InputAoAObject ConvertInputAoA(AoaData aoa)
        {
            return new InputAoAObject()
            {
                AoAId = (InputAoAObjectId)aoa.Id,
                Connectors = aoa.Connectors.Select(c => (ConnectorId)c).ToArray(),
                RelativeGains = aoa.RelativeGains.ToArray(),
                RfFrequency = aoa.RfFrequency,
                IsVirtual = aoa.IsVirtual
            };
        }
        #endregion

        #region DL
        /// <summary>
        /// Disconnect ts connectors
        /// </summary>
        /// <param name="cellId">DL cell Id</param>       
        public void OutputCell_Disconnect(OutputCellId cellId)
        {
            DLModel[cellId].Disconnect();
        }

        /// <summary>
        /// Configures the downlink cell order
        /// </summary>
        /// <param name="cellId">The cell id</param>
        /// <param name="m">Number of transmit paths</param>
        /// <param name="n">Reception paths</param>
        public void OutputCell_SetCellOrder(OutputCellId cellId, int m, int n)
        {
            // CreateCell is called here so the order can be set before OutputCell_Define. Define
            // only fills in the order when M or N is still 0.
            var id = cellId.GetInternalIndex();

            DLModel.CreateCell(id);

            DLModel[id].SetOrder(m, n);
        }

        /// <summary>
        /// Define a downlink cell 
        /// </summary>
        /// <param name="cellId">Output downlink cell Id to define. Streams are connected to this cell.</param>        
        /// <param name="streamsId">List of input uplink streams to connect to defined cell.</param>
        /// <param name="bandwidth">Bandwidth to define for streams setup</param>
        public void OutputCell_Define(OutputCellId cellId, OutputStreamId[] streamsId, double bandwidth)
        {
            var id = cellId.GetInternalIndex();
            try
            {
                DLModel.CreateCell(id);
                DLModel.MappingCell(id, streamsId.GetInternalIndex());

                var cell = DLModel[id];

                // If no order was set beforehand, it defaults to a square order, one path per
                // stream. For example, 2 streams give order 2x2.
                if (cell.M_Order == 0 || cell.N_Order == 0) cell.SetOrder(streamsId.Count(), streamsId.Count());

                cell.Define(bandwidth);
            }
            catch (Exception)
            {
                // A failed define rolls back by removing the cell, including one that an earlier
                // SetCellOrder call created, so any order set beforehand is lost too.
                Logger.Warning(string.Format("{0} is removed from memory as exception is thrown.", cellId));
                DLModel.RemoveCell(id);
                throw;
            }
        }

        /// <summary>
        /// Delete the defined downlink cell 
        /// </summary>
        /// <param name="cellId">Output downlink cell Id to delete</param>        
        public void OutputCell_Delete(OutputCellId cellId)
        {
            var id = cellId.GetInternalIndex();
            // Delete runs before RemoveCell, so a failed hardware delete leaves the cell in the
            // model.
            DLModel[id].Delete();
            DLModel.RemoveCell(id);

            // The external trigger and spectral flatness are shared. They are torn down only when
            // the last downlink cell is deleted, and the id passed is the one just deleted.
            if (!DLModel.Cells.Any())
            {
                DLModel.DisconnectExternalTrigger();
                DLModel.DisableSpectralFlatness(id);
            }
        }

        /// <summary>
        /// Get a list of downlink cell Id not defined
        /// </summary>
        /// <returns>A list of available TS cell</returns>
        public IEnumerable<OutputCellId> OutputCell_GetAvailableCells()
        {
            return allCellsOut.Except(Utils.FromInternalIndex(DLModel.Cells.Select(x => x.Id), 16)).Cast<OutputCellId>();
        }

        /// <summary>
        /// Get a list of downlink stream Id not connected to a downlink cell
        /// </summary>
        /// <returns>A list of available TS streams</returns>
        public IEnumerable<OutputStreamId> OutputCell_GetAvailableStreams()
        {
            return allstreamsOut.Except(Utils.FromInternalIndex(DLModel.Cells.SelectMany(x => x.Streams.Select(s => s.Channel)), 32))
                    .Cast<OutputStreamId>();
        }

        /// <summary>
        /// Get the backoff value of a particular downlink output cell
        /// </summary>
        /// <param name="cellId">Downlink output cell Id value</param>
        /// <returns>backoff value </returns>
        public double OutputCell_GetBackoff(OutputCellId cellId)
        {
            return DLModel[cellId].BackOff;
        }

        /// <summary>
        /// Get connectors associated to a particular downlink cell
        /// </summary>
        /// <param name="cellId">Downlink cell Id</param>
        /// <returns>List of connector Id associated to a particular output downlink cell</returns>
        public IEnumerable<ConnectorId> OutputCell_GetConnectors(OutputCellId cellId)
        {
            return DLModel[cellId].Streams.Select(x => x.Connector).Cast<ConnectorId>();
        }

        /// <summary>
        /// Get the correlation value of a particular downlink output cell
        /// </summary>
        /// <param name="cellId">Downlink output cell Id value</param>
        /// <returns>correlation value </returns>
        public bool OutputCell_GetCorrelation(OutputCellId cellId)
        {
            return DLModel[cellId].Correlation;
        }

        /// <summary>
        /// Get a downlink cell object with a particular cellId being defined 
        /// Return a cell holding only its Id if the cell is not defined    
        /// </summary>
        /// <returns>Defined downlink cell</returns>        
        public OutputCell OutputCell_GetDefinedCell(OutputCellId cellId)
        {
            DLCell cell;
            try
            {
                cell = DLModel[cellId];
            }
            catch (ArgumentException)
            {
                return new OutputCell { Id = cellId };
            }

            List<OutputStream> streams = new List<OutputStream>();
            foreach (DLStream stream in cell.Streams)
            {
                streams.Add(new OutputStream()
                {
                    Id = (OutputStreamId)Utils.FromInternalIndex(stream.Channel, 32),
                    DigitalPower = stream.DigitalPower,
                    RfPower = stream.Power
                });
            }

            return new OutputCell
            {
                Backoff = cell.BackOff,
                Correlation = cell.Correlation,
                Bandwidth = cell.Streams.First().Bandwidth,
                Connectors = OutputCell_GetConnectors(cellId).ToArray(),
                FrequencyOffset = OutputCell_GetFrequencyOffset(cellId),
                Id = cellId,
                RfFrequency = OutputCell_GetRFFrequency(cellId),
                State = OutputCell_GetState(cellId),
                Streams = streams.ToArray(),
                IsDefined = true
            };
        }

        /// <summary>
        /// Get a list of all downlink cells being defined
        /// Return an empty list if cells are not defined.  
        /// </summary>
        /// <returns>Defined downlink cells</returns>        
        public IEnumerable<OutputCell> OutputCell_GetDefinedCells()
        {
            List<OutputCell> cells = new List<OutputCell>();

            foreach (var DLCell in DLModel.Cells)
            {
                cells.Add(OutputCell_GetDefinedCell((OutputCellId)Utils.FromInternalIndex(DLCell.Id, 16)));
            }
            return cells;
        }

        /// <summary>
        /// Get the stream Ids defined in a particular downlink cell
        /// </summary>
        /// <param name="cellId">Downlink cell Id value</param>
        /// <returns>Defined downlink stream Ids</returns>        
        public IEnumerable<OutputStreamId> OutputCell_GetDefinedStreams(OutputCellId cellId)
        {
            return DLModel[cellId].Streams.Select(s => (OutputStreamId)Utils.FromInternalIndex(s.Channel, 32));
        }

        /// <summary>
        /// Get Frequency Offset
        /// </summary>
        /// <param name="cellId">Downlink cell Id</param>
        /// <returns>Frequency offset value</returns>
        public double OutputCell_GetFrequencyOffset(OutputCellId cellId)
        {
            return DLModel[cellId].FrequencyOffset;
        }

        /// <summary>
        /// Get the RF Frequency on a particular cell
        /// </summary>
        /// <param name="cellId">Downlink cell Id</param>
        /// <returns>An RF frequency value</returns>
        public double OutputCell_GetRFFrequency(OutputCellId cellId)
        {
            return DLModel[cellId].Frequency;
        }

        /// <summary>
        /// Get the state of a particular downlink output cell
        /// </summary>
        /// <param name="cellId">DL cell Id value</param>
        /// <returns>State</returns>   
        public bool OutputCell_GetState(OutputCellId cellId)
        {
            return DLModel[cellId].Enabled;
        }

        /// <summary>
        /// Get the power values of each stream in a output dl cell
        /// </summary>
        /// <param name="cellId">Downlink cell Id</param>
        public IEnumerable<OutputStream> OutputCell_GetStreamsPower(OutputCellId cellId)
        {
            List<OutputStream> streamPower = new List<OutputStream>();
            foreach (DLStream stream in DLModel[cellId].Streams)
            {
                streamPower.Add(new OutputStream()
                {
                    Id = (OutputStreamId)Utils.FromInternalIndex(stream.Channel, 32),
                    DigitalPower = stream.DigitalPower,
                    RfPower = stream.Power
                });
            }
            return streamPower;
        }

        /// <summary>
        /// Map the streams to the connectors  
        /// </summary>
        /// <param name="cellId">Downlink cell Id</param>
        /// <param name="connectorsId">List of connectors Id</param>
        public void OutputCell_Mapping(OutputCellId cellId, ConnectorId[] connectorsId)
        {
            DLModel[cellId].Mapping(connectorsId.Cast<int>());
        }

        /// <summary>
        /// Reconfigure streams in a particular cell with preserving settings.
        /// When adding or removing a stream all connection and settings are lost.
        /// </summary>
        /// <param name="cellId">Output downlink cell Id to reconfigure</param>
        /// <param name="TsStreams">Streams configuration</param>
        /// <param name="bandwidth">Bandwidth to define in reconfigure process</param>
        public void OutputCell_Reconfigure(OutputCellId cellId, OutputStreamId[] TsStreams, double bandwidth)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Set the backoff value of a particular downlink output cell
        /// </summary>
        /// <param name="cellId">Downlink output cell Id value</param>
        /// <param name="backoff">backoff value in dB</param>
        public void OutputCell_SetBackoff(OutputCellId cellId, double backoff)
        {
            DLModel[cellId].BackOff = backoff;
        }

        /// <summary>
        /// Set the correlation value of a particular downlink output cell
        /// </summary>
        /// <param name="cellId">Downlink output cell Id value</param>
        /// <param name="correlation">correlation value</param>
        public void OutputCell_SetCorrelation(OutputCellId cellId, bool correlation)
        {
            DLModel[cellId].Correlation = correlation;
        }

        /// <summary>
        /// Set the frequency offset for current output dl stream
        /// </summary>
        /// <param name="cellId">Downlink cell Id</param>
        /// <param name="frequencyOffset">Frequency offset value</param>
        public void OutputCell_SetFrequencyOffset(OutputCellId cellId, double frequencyOffset)
        {
            DLModel[cellId].FrequencyOffset = frequencyOffset;
        }

        /// <summary>
        /// Set the Rf frequency value on current cell
        /// </summary>
        /// <param name="cellId">Downlink cell Id</param>
        /// <param name="RFFrequency">RF frequency value</param>
        public void OutputCell_SetRFFrequency(OutputCellId cellId, double RFFrequency)
        {
            DLModel[cellId].Frequency = RFFrequency;
        }

        /// <summary>
        /// Set the power values of each stream in a output dl cell
        /// </summary>
        /// <param name="cellId">Output downlink cell Id</param>
        /// <param name="streams">Digital Power value</param>
        public void OutputCell_SetStreamsPower(OutputCellId cellId, OutputStream[] streams)
        {
            DLModel[cellId].SetPower(streams);
        }

        /// <summary>
        /// Get the source power required to generate the requested digital power
        /// </summary>
        /// <param name="cellId">Downlink cell Id</param>
        /// <returns>List of source testset power per stream</returns>
        public List<OutputStream> OutputCell_GetSourcePower(OutputCellId cellId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Given the RF power requested get the source power to set
        /// </summary>
        /// <param name="cellId">Downlink cell Id</param>
        /// <returns>Source RF Power value</returns>
        public double OutputCell_GetSourceFrequency(OutputCellId cellId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Switch on a downlink cell to propagate to the next stage
        /// </summary>
        /// <param name="cellId">Downlink cell Id</param>
        public void OutputCell_SwitchOn(OutputCellId cellId)
        {
            // The cell is enabled before the trigger check. If the trigger setup throws, the cell
            // stays enabled.
            DLModel[cellId].Enabled = true;

            var connectors = DLModel[cellId].Streams.Select(x => x.Connector);

            // The external trigger is set up only when exactly one downlink cell exists. It is
            // skipped when the first connector's name starts with "C". First() throws if the cell
            // has no streams.
            if (DLModel.Cells.Count == 1)
            {
                if (!connectors.First().ToString().StartsWith("C")) 
                    DLModel.SetUpExternalTrigger(connectors);
            }
        }

        /// <summary>
        /// Switch off a downlink cell which stop the propagation to the next stage
        /// </summary>
        /// <param name="cellId">Downlink cell Id</param>
        public void OutputCell_SwitchOff(OutputCellId cellId)
        {
            DLModel[cellId].Enabled = false;
        }

        /// <summary>
        /// Get the frequency Range of output downlink connector
        /// </summary>
        /// <param name="cellId">DL cell Id value</param>
        public Range Output_GetFrequencyRange(OutputCellId cellId)
        {
            var stream = DLModel[cellId].Streams.First();
            return new Range() { To = stream.MaxFrequency, From = stream.MinFrequency };
        }

        /// <summary>
        /// Get the power Range and actual power of each output downlink stream
        /// </summary>
        /// <param name="cellId">DL cell Id value</param>
        public IEnumerable<StreamPower> Output_GetStreamPowerRange(OutputCellId cellId)
        {
            DLCell cell = DLModel[cellId];

            List<StreamPower> range = new List<StreamPower>();

            foreach (var stream in cell.Streams)
            {
                range.Add(new StreamPower()
                {
                    Id = (OutputStreamId)Utils.FromInternalIndex(stream.Channel, 32),
                    ActualPower = stream.Power,
                    Range = new Range { To = stream.MaxPower, From = stream.MinPower }
                });
            }

            return range;
        }

        /// <summary>
        /// Set the frequency offset timer
        /// </summary>
        /// <param name="cellId">Output cell Id to set</param>
        /// <param name="frequency">Frequency value</param>
        /// <param name="counters">Counters values </param>
        public void OutputCell_SetFrequencyOffsetTimer(OutputCellId cellId, double frequency, TimeCounter counters)
        {
            DLModel[cellId].SetFrequencyOffsetTimer(frequency, counters);
        }

        /// <summary>
        /// Set the power timer
        /// </summary>
        /// <param name="cellId">Output cell Id to set</param>
        /// <param name="streams">Power values to set</param>
        /// <param name="counters">Counters values </param>
        public void OutputCell_SetPowerTimer(OutputCellId cellId, OutputStream[] streams, TimeCounter counters)
        {
            // The timer counters must be assigned before SetPower, because SetPower is what
            // applies the power change. Calling them the other way round would apply the power
            // without the timed counter.
            DLModel[cellId].TimerCounter = new TimeBasedCounter
            {
                Packet = counters.Packet,
                Sample = counters.Sample,
                SystemCounter = counters.SystemCounter
            };
            DLModel[cellId].SetPower(streams);
        }

        /// <summary>
        /// Set the rf frequency timer
        /// </summary>
        /// <param name="cellId">Output cell Id to set</param>
        /// <param name="frequency">Frequency value</param>
        /// <param name="counters">Counters values </param>
        public void OutputCell_SetRfFreqTimer(OutputCellId cellId, double frequency, TimeCounter counters)
        {
            DLModel[cellId].RFFrequencyTimer(frequency, counters);
        }
        #endregion

        #region DL AOA
        /// <summary>
        /// Set aoa state
        /// </summary>
        /// <param name="cellId">Cell Id to set</param>
        /// <param name="state">Cell Id state</param>
        public void OutputCell_SetAoAState(OutputCellId cellId, bool state)
        {
            DLModel[cellId].AoAEnabled = state;
        }

        /// <summary>
        /// Get aoa state
        /// </summary>
        /// <param name="cellId">Cell Id to set</param>
        public bool OutputCell_GetAoAState(OutputCellId cellId)
        {
            return DLModel[cellId].AoAEnabled;
        }

        /// <summary>
        /// Link a AoA object to an output cell
        /// </summary>
        /// <param name="cellId">Cell Id</param>
        /// <param name="objAoAId">AoA object Id</param>      
        public void OutputCell_LinkAoAId(OutputCellId cellId, OutputAoAObjectId objAoAId)
        {
            var aoa = OutputCell_GetDefineAoA(objAoAId);
            if (!Utils.CheckConnectorsCompatibility(cellId, aoa.Connectors.Cast<DomainConnectorId>()))
            {
                throw new ArgumentException(string.Format("Cell Id {0} is not compatible with the given connectors Id", cellId));
            }
            DLModel.LinkAoA((int)objAoAId, cellId.GetInternalIndex());
        }

        ///<Summary>
        /// Define an AoA Object 
        ///</summary>
        ///<param name="objAoAId">AoA object Id to define</param>
        ///<param name="connectors">Connectors gonna be added in the AoA object</param>
        ///<param name="freq">RF frequency gonna be added</param>
        public void OutputCell_DefineAoA(OutputAoAObjectId objAoAId, ConnectorId[] connectors, double freq)
        {
            var data = new AoaData((int)objAoAId,
                                        connectors.Select(c => (DomainConnectorId)c).ToList())
            {
                RelativeGains = new List<double> { 0, 0 },
                RfFrequency = freq
            };

            DLModel.DefineAoA(data);
        }

        ///<Summary>
        /// Get a defined DL AoA object
        ///</summary>
        ///<param name="objAoAId">DL AoA object Id to get</param>
        public OutputAoAObject OutputCell_GetDefineAoA(OutputAoAObjectId objAoAId)
        {
            if (!DLModel.AoADatas.Exists(x => x.Id == (int)objAoAId))
            {
                throw new ArgumentException(string.Format("DL AoA object with id {0} is not defined", objAoAId));
            }
            return ConvertOutputAoA(DLModel.AoADatas.Single(x => x.Id == (int)objAoAId));
        }

        ///<Summary>
        /// Delete an AoA Object 
        ///</summary>
        ///<param name="objAoAId">AoA object Id to delete</param>
        public void OutputCell_DeleteAoA(OutputAoAObjectId objAoAId)
        {
            DLModel.DeleteAoA((int)objAoAId);
        }

        private static OutputAoAObject ConvertOutputAoA(AoaData aoa)
        {
            // Unlike the uplink conversion, IsVirtual is not copied here, so downlink AoA objects
            // always report its default.
            return new OutputAoAObject()
            {
                AoAId = (OutputAoAObjectId)aoa.Id,
                Connectors = aoa.Connectors.Select(c => (ConnectorId)c).ToArray(),
                RelativeGains = aoa.RelativeGains.ToArray(),
                RfFrequency = aoa.RfFrequency
            };
        }
        #endregion

        /// <summary>
        /// Get the frequency Range of DL output connector. (Static Values)
        /// </summary>
        /// <param name="cellId">DL cell Id value</param>
        public FrequencyRange GetOutputFrequencyRange(OutputCellId cellId)
        {
            var cell = DLModel[cellId];
            return new FrequencyRange()
            {
                MaxFrequency = cell.Streams.First().MaxFrequency,
                MinFrequency = cell.Streams.First().MinFrequency
            };
        }
    }
}
