/*
 * Manages two families of cells. Input cells are keyed by InputCellId and use InputStreamId
 * streams and InputAoAObjectId objects; output cells are keyed by OutputCellId and use
 * OutputStreamId streams and OutputAoAObjectId objects. The families mirror each other only in
 * part. Output cells alone have backoff, correlation, cell order and stream power, and input cells
 * alone have EIP, filter, phase and a per-cell compensation delay. Lifecycle calls (Define,
 * Reconfigure, Delete, Connect or Mapping, SwitchOn and SwitchOff) sit beside immediate setters
 * and timed setters that take a TimeCounter. The contract enforces no call order, so any such rule
 * lives in the service. The IPlatformServiceEvents callback makes it duplex.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Faults;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface
{
    /// <summary>
    /// WCF contract served by TS; one operation per public method it writes for this service.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IPlatformServiceEvents))]
    public interface ITs
    {
        /// <summary>
        /// Takes no unit, unlike ResetUnitId just below.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void Reset();

        /// <summary>
        /// The int UnitId is passed as is; the contract puts no range on it.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void ResetUnitId(int UnitId);

        /// <summary>
        /// Request-reply rather than one-way, so a declared fault raised while subscribing reaches
        /// the caller.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SubscribesToPowerAdjustedChange();

        /// <summary>
        /// Counterpart of SubscribesToPowerAdjustedChange, also taking no arguments.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void UnsubscribesToPowerAdjustedChange();

        /// <summary>
        /// Contract-wide delay as an int. InputCell_SetCompensationDelay sets a delay per input
        /// cell, and the contract does not say how the two combine.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SetCompensationDelay(int CDelay);

        /// <summary>
        /// Read side of SetCompensationDelay, with no cell argument.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        int GetCompensationDelay();

        /// <summary>
        /// Batch form that takes whole InputCell objects, beside the per-field Define and setter
        /// operations. The sequence becomes an array on the wire.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void InputCell_Configure(IEnumerable<InputCell> cells);

        /// <summary>
        /// Per-cell int delay, read back by InputCell_GetCompensationDelay; output cells have no
        /// matching operation.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void InputCell_SetCompensationDelay(InputCellId cellId, int cDelay);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        int InputCell_GetCompensationDelay(InputCellId cellId);

        /// <summary>
        /// Takes two independent arrays, streams and connectors. The contract ties neither their
        /// lengths nor their order together, so any pairing rule lives in the service.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void InputCell_Connect(InputCellId cellId, InputStreamId[] streamsId, ConnectorId[] connectorsId);

        /// <summary>
        /// Takes only the cell id, so no subset of streams or connectors can be named.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void InputCell_Disconnect(InputCellId cellId);

        /// <summary>
        /// Sets streams and bandwidth in one call. InputCell_Reconfigure has the same signature, so
        /// the two differ only in what the service does with them.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void InputCell_Define(InputCellId cellId, InputStreamId[] streamsId, double bandwidth);

        /// <summary>
        /// Takes only the id; any cleanup of connections or AoA links is the service's concern.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void InputCell_Delete(InputCellId cellId);

        /// <summary>
        /// Returns ids only, while InputCell_GetDefinedCells returns whole InputCell objects.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        IEnumerable<InputCellId> InputCell_GetAvailableCells();

        /// <summary>
        /// Takes no cell id, so it can only list streams for the whole service.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        IEnumerable<InputStreamId> InputCell_GetAvailableStreams();

        /// <summary>
        /// Returns an array, while OutputCell_GetConnectors returns an IEnumerable. Both arrive as
        /// arrays on the wire.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        ConnectorId[] InputCell_GetConnectors(InputCellId cellId);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        IEnumerable<InputCell> InputCell_GetDefinedCells();

        /// <summary>
        /// Single-cell form of InputCell_GetDefinedCells, one round trip per cell.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        InputCell InputCell_GetDefinedCell(InputCellId cellId);

        /// <summary>
        /// Returns InputStream objects, whereas the output-side counterpart returns only
        /// OutputStreamId values.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        IEnumerable<InputStream> InputCell_GetDefinedStreams(InputCellId cellId);

        /// <summary>
        /// One double for the whole cell. InputCell_GetEIPByConnector gives a per-connector
        /// breakdown as EipByConnector items.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        double InputCell_GetEIP(InputCellId cellId);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        IEnumerable<EipByConnector> InputCell_GetEIPByConnector(InputCellId cellId);

        /// <summary>
        /// Filter is read and written as one InputFilter object; InputCell_SetFilter is the write
        /// side.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        InputFilter InputCell_GetFilter(InputCellId cellId);

        /// <summary>
        /// Offset and RF frequency are separate doubles with separate getters and setters.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        double InputCell_GetFrequencyOffset(InputCellId cellId);

        /// <summary>
        /// Takes the streams to query and returns a double array. The contract does not promise the
        /// result matches streamsId in length or order.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        double[] InputCell_GetPhase(InputCellId cellId, InputStreamId[] streamsId);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        double InputCell_GetRFFrequency(InputCellId cellId);

        /// <summary>
        /// One bool per cell, so checking several cells costs one round trip each.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        bool InputCell_GetState(InputCellId cellId);

        /// <summary>
        /// Same arguments as InputCell_Define: cell id, stream array and bandwidth.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void InputCell_Reconfigure(InputCellId cellId, InputStreamId[] streamsId, double bandwidth);

        /// <summary>
        /// Sets one EIP for the whole cell. InputCell_SetEIPByConnector instead sends parallel
        /// connector and value arrays.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void InputCell_SetEIP(InputCellId cellId, double EIP);

        /// <summary>
        /// Parallel arrays of connectors and EIP values whose matching lengths the contract does
        /// not enforce.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void InputCell_SetEIPByConnector(InputCellId cellId, ConnectorId[] connectorsId, double[] EIPs);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void InputCell_SetFilter(InputCellId cellId, InputFilter filter);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void InputCell_SetFrequencyOffset(InputCellId cellId, double frequencyOffset);

        /// <summary>
        /// Another pair of parallel arrays, stream ids and phases; matching lengths are not
        /// enforced by the contract.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void InputCell_SetPhase(InputCellId cellId, InputStreamId[] streamsId, double[] phase);

        /// <summary>
        /// Timed variant of InputCell_SetRFFrequency that also carries a TimeCounter. The two names
        /// differ in capitalisation, and WCF uses each exact name as its operation name.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void InputCell_SetRfFreqTimer(InputCellId cellId, double frequency, TimeCounter timeCounters);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void InputCell_SetRFFrequency(InputCellId cellId, double RFFrequency);

        /// <summary>
        /// Switching takes one cell per call; there is no batch form on the input side.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void InputCell_SwitchOn(InputCellId cellId);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void InputCell_SwitchOff(InputCellId cellId);

        /// <summary>
        /// Returns a Range, while GetInputFrequencyRange for the same cell id returns a
        /// FrequencyRange. They are separate operations with separate result types.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        Range Input_GetFrequencyRange(InputCellId cellId);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        FrequencyRange GetInputFrequencyRange(InputCellId cellId);

        /// <summary>
        /// AoA state is a bool per cell with its own getter, InputCell_GetAoAState.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void InputCell_SetAoAState(InputCellId cellId, bool state);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        bool InputCell_GetAoAState(InputCellId cellId);

        /// <summary>
        /// Refers to an InputAoAObjectId that InputCell_DefineAoA also takes; the contract does not
        /// order the two calls.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void InputCell_LinkAoA(InputCellId cellId, InputAoAObjectId objAoAId);

        /// <summary>
        /// Keyed by the AoA object id rather than a cell id. It takes a connector array and a
        /// single frequency.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void InputCell_DefineAoA(InputAoAObjectId objAoAId, ConnectorId[] connectors, double freq);

        /// <summary>
        /// Returns the whole InputAoAObject for the id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        InputAoAObject InputCell_GetDefineAoA(InputAoAObjectId objAoAId);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void InputCell_DeleteAoA(InputAoAObjectId objAoAId);

        /// <summary>
        /// Takes one AoA object id and returns a sequence of ids of the same type, sent as an
        /// array.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        IEnumerable<InputAoAObjectId> InputCell_GetVirtualsAoA(InputAoAObjectId objAoAId);

        /// <summary>
        /// Output cells have no Connect operation here; OutputCell_Mapping is the call that takes
        /// their connector array.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void OutputCell_Disconnect(OutputCellId cellId);

        /// <summary>
        /// Takes two ints, m and n, with no range fixed by the contract.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void OutputCell_SetCellOrder(OutputCellId cellId, int m, int n);

        /// <summary>
        /// Same shape as InputCell_Define but with OutputStreamId streams.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void OutputCell_Define(OutputCellId cellId, OutputStreamId[] streamsId, double bandwidth);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void OutputCell_Delete(OutputCellId cellId);

        /// <summary>
        /// Available cells and available streams are both returned as ids only, with no cell
        /// argument for the stream list.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        IEnumerable<OutputCellId> OutputCell_GetAvailableCells();

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        IEnumerable<OutputStreamId> OutputCell_GetAvailableStreams();

        /// <summary>
        /// A bare double with no unit attached; OutputCell_SetBackoff is the write side.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        double OutputCell_GetBackoff(OutputCellId cellId);

        /// <summary>
        /// Declared as IEnumerable but sent as an array, like InputCell_GetConnectors.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        IEnumerable<ConnectorId> OutputCell_GetConnectors(OutputCellId cellId);

        /// <summary>
        /// Correlation is a bool per cell; OutputCell_SetCorrelation is the write side.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        bool OutputCell_GetCorrelation(OutputCellId cellId);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        OutputCell OutputCell_GetDefinedCell(OutputCellId cellId);

        /// <summary>
        /// Returns whole OutputCell objects, while OutputCell_GetAvailableCells returns ids only.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        IEnumerable<OutputCell> OutputCell_GetDefinedCells();

        /// <summary>
        /// Returns stream ids only, not stream objects as on the input side.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        IEnumerable<OutputStreamId> OutputCell_GetDefinedStreams(OutputCellId cellId);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        double OutputCell_GetFrequencyOffset(OutputCellId cellId);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        double OutputCell_GetRFFrequency(OutputCellId cellId);

        /// <summary>
        /// One bool per cell, one round trip each.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        bool OutputCell_GetState(OutputCellId cellId);

        /// <summary>
        /// Returns OutputStream items, the same type OutputCell_SetStreamsPower and
        /// OutputCell_SetPowerTimer accept.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        IEnumerable<OutputStream> OutputCell_GetStreamsPower(OutputCellId cellId);

        /// <summary>
        /// Sends the whole connector array for the cell in one call.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void OutputCell_Mapping(OutputCellId cellId, ConnectorId[] connectorsId);

        /// <summary>
        /// Same shape as OutputCell_Define, with the stream array named TsStreams. Parameter names
        /// become element names in the message, so renaming one changes the wire contract.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void OutputCell_Reconfigure(OutputCellId cellId, OutputStreamId[] TsStreams, double bandwidth);

        /// <summary>
        /// Backoff is a bare double; the contract sets no range.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void OutputCell_SetBackoff(OutputCellId cellId, double backoff);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void OutputCell_SetCorrelation(OutputCellId cellId, bool correlation);

        /// <summary>
        /// Offset and RF frequency each have an immediate setter here and a timed one further down.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void OutputCell_SetFrequencyOffset(OutputCellId cellId, double frequencyOffset);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void OutputCell_SetRFFrequency(OutputCellId cellId, double RFFrequency);

        /// <summary>
        /// Takes an array of OutputStream, while OutputCell_GetSourcePower returns a List of the
        /// same type.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void OutputCell_SetStreamsPower(OutputCellId cellId, OutputStream[] streams);

        /// <summary>
        /// Returns a List rather than an IEnumerable. This matters only to clients sharing this
        /// interface, since both travel as arrays.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        List<OutputStream> OutputCell_GetSourcePower(OutputCellId cellId);

        /// <summary>
        /// A single double for the cell, separate from OutputCell_GetRFFrequency.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        double OutputCell_GetSourceFrequency(OutputCellId cellId);

        /// <summary>
        /// Switching takes one cell per call, as on the input side.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void OutputCell_SwitchOn(OutputCellId cellId);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void OutputCell_SwitchOff(OutputCellId cellId);

        /// <summary>
        /// Returns a Range, while GetOutputFrequencyRange returns a FrequencyRange for the same
        /// cell id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        Range Output_GetFrequencyRange(OutputCellId cellId);

        /// <summary>
        /// Returns StreamPower items, a different type from the OutputStream used by the power
        /// setters.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        IEnumerable<StreamPower> Output_GetStreamPowerRange(OutputCellId cellId);

        /// <summary>
        /// Each timed setter takes a TimeCounter beside the value. Output cells have timed
        /// frequency offset, power and RF frequency setters, while input cells have only a timed RF
        /// frequency.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void OutputCell_SetFrequencyOffsetTimer(OutputCellId cellId, double frequency, TimeCounter counters);

        /// <summary>
        /// Takes the same OutputStream array as OutputCell_SetStreamsPower, plus the TimeCounter.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void OutputCell_SetPowerTimer(OutputCellId cellId, OutputStream[] streams, TimeCounter counters);

        /// <summary>
        /// Same name as the input-side InputCell_SetRfFreqTimer, distinct from
        /// OutputCell_SetRFFrequency only by capitalisation and the extra TimeCounter.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void OutputCell_SetRfFreqTimer(OutputCellId cellId, double frequency, TimeCounter counters);

        /// <summary>
        /// AoA state is a bool per output cell; OutputCell_GetAoAState reads it.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void OutputCell_SetAoAState(OutputCellId cellId, bool state);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        bool OutputCell_GetAoAState(OutputCellId cellId);

        /// <summary>
        /// Named LinkAoAId where the input side uses InputCell_LinkAoA, and callers must use each
        /// exact name.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void OutputCell_LinkAoAId(OutputCellId cellId, OutputAoAObjectId objAoAId);

        /// <summary>
        /// Keyed by the AoA object id, with a connector array and one frequency, mirroring
        /// InputCell_DefineAoA.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void OutputCell_DefineAoA(OutputAoAObjectId objAoAId, ConnectorId[] connectors, double freq);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        OutputAoAObject OutputCell_GetDefineAoA(OutputAoAObjectId objAoAId);

        /// <summary>
        /// Takes only the AoA object id; links from cells are not named in the call.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void OutputCell_DeleteAoA(OutputAoAObjectId objAoAId);

        /// <summary>
        /// Returns a FrequencyRange for the cell, beside the Range returned by
        /// Output_GetFrequencyRange.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        FrequencyRange GetOutputFrequencyRange(OutputCellId cellId);
    }
}
