/*
 * Declares the TS handlers. Most cell-scoped members take a plain int cell id. The filter members
 * and the INSTrument cell members take InstrumentCellId instead, and the AoA definition and link
 * members take InstrumentAoAObjectId. Lists of streams, connectors, phases, EIPs and powers cross
 * this interface as strings, not as typed collections, and several queries answer the same way.
 */
using Keysight.InstrumentServices.Common.ScpiService.Group;

namespace Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI
{
    /// <summary>
    /// Handlers of the TS (INPut:UL, OUTPut:DL, SOURce:DL, INSTrument, SYSTem:TS) SCPI commands, one method per command or query.
    /// </summary>
    public interface ITSSubsystem
    {
        /// <summary>
        /// Unlike InputCDELayCmd, this delay takes no cell id.
        /// </summary>
        void CDELayCmd(int newDelay);
        int CDELayQuery();
        void InputCDELayCmd(int cellId, int cDelay);
        int InputCDELayQuery(int cellId);
        Filter InputFILTerQuery(InstrumentCellId cellId);
        void InputFILTerCmd(InstrumentCellId cellId, Filter filt);
        void InputPhaseCmd(int cellId, string streams, string phases);
        string InputPhaseQuery(int cellId);
        void InputFREQuencyCmd(int cellId, double freq);
        double InputFREQuencyQuery(int cellId);
        void InputConnectCmd(int cellId, string stStreams, string stConnectors);
        string InputConnectQuery(int cellId);
        void InputDisconnectCmd(int cellId);
        void InputEipCmd(int cellId, double eip);
        double InputEipQuery(int cellId);
        void InputEipByConnectorCmd(int cellId, string connectors, string eips);
        string InputEipByConnectorQuery(int cellId);
        void InputStateCmd(int cellId, bool state);
        bool InputStateQuery(int cellId);
        void InputRFFRequencyCmd(int cellId, double freq);
        double InputRFFRequencyQuery(int cellId);
        /// <summary>
        /// The system counter is a ulong here and in SourceRFFRequencySystemCmd, but a double in
        /// SourceFREQuencySystemCmd and a string in SourcePowerSystemCounterCmd, so callers must
        /// convert it differently for each member.
        /// </summary>
        void InputRFFRreqSystemCmd(int cellId, double rfFreq, ulong systemCounter);
        string InputGainsQuery(int cellId);
        void InputAoAStateCmd(int cellId, bool state);
        bool InputAoAEnableQuery(int cellId);
        void InputLinkAoAObjectCmd(int cellId, InstrumentAoAObjectId objectAoAId);
        void OutputDisconnectCmd(int cellId);
        void OutputMappingCmd(int cellId, string connectors);
        string OutputMappingQuery(int cellId);
        void OutputStateCmd(int cellId, bool state);
        bool OutputStateQuery(int cellId);
        void OutputAoAStateCmd(int cellId, bool state);
        bool OutputAoAEnableQuery(int cellId);
        void OutputLinkAoAObjectCmd(int cellId, InstrumentAoAObjectId objectAoAId);
        /// <summary>
        /// Streams, digital power and RF power come as three strings; the two counter variants
        /// below take the same three strings after their counter string.
        /// </summary>
        void SourcePowerCmd(int cellId, string stStreams, string stDigitalPower, string stRfPower);
        void SourcePowerSystemCounterCmd(int cellId, string systemCounterStr, string stStreams, string stDigitalPower, string stRfPower);
        void SourcePowerTechnologyCounterCmd(int cellId, string technologyCounter, string stStreams, string stDigitalPower, string stRfPower);
        string SourcePowerQuery(int cellId);
        void SourceRFFRequencyCmd(int cellId, double freq);
        double SourceRFFRequencyQuery(int cellId);
        void SourceFREQuencyCmd(int cellId, double freq);
        double SourceFREQuencyQuery(int cellId);
        void SourceFREQuencySystemCmd(int cellId, double frequency, double systemCounter);
        /// <summary>
        /// The sample and packet counters both arrive as doubles, sample first.
        /// </summary>
        void SourceFREQuencyTechCmd(int cellId, double frequency, double sampleCounter, double packetCounter);
        void SourcePowerBackoffCmd(int cellId, double backoff);
        double SourcePowerBackoffQuery(int cellId);
        void SourcePowerCorrelationCmd(int cellId, bool correlation);
        bool SourcePowerCorrelationQuery(int cellId);
        string SourcePowerActualQuery(int cellId);
        string SourcePowerMaxQuery(int cellId);
        string SourcePowerMinQuery(int cellId);
        void SourceRFFRequencySystemCmd(int cellId, double freq, ulong systemCounter);
        /// <summary>
        /// Takes the cell as InstrumentCellId, so an uplink cell is passed as its input number plus
        /// 1000; for example, Cell3 is 1003.
        /// </summary>
        void InstrumentDefineCellCmd(InstrumentCellId cellId, string stStreams, double bw);
        string InstrumentDefineCellQuery(InstrumentCellId cellId);
        void InstrumentDeleteCell(InstrumentCellId cellId);
        /// <summary>
        /// m and n are passed as given; InstrumentOrderQuery answers for the same cell with a
        /// single string.
        /// </summary>
        void InstrumentOrderCmd(InstrumentCellId cellId, int m, int n);
        string InstrumentCatalogQuery();
        void InstrumentDefineAoAObjectCmd(InstrumentAoAObjectId objectAoAId, string connectors, double freq);
        void InstrumentDeleteAoAObjectCmd(InstrumentAoAObjectId objectAoAId);
        string InstrumentVirtualAoAQuery(InstrumentAoAObjectId objectAoAId);
        /// <summary>
        /// The parameterless Reset sits beside a per-unit Reset, so an implementation must provide
        /// both.
        /// </summary>
        void Reset();
        void Reset(int unitId);
        string InstrumentOrderQuery(InstrumentCellId cellId);
        string InstrumentDefineAoAObjectQuery(InstrumentAoAObjectId objectAoAId);
    }
}
