/*
 * Builds the SCPI command tree for the TS subsystem by hanging INPut, OUTPut, SOURce, INSTrument
 * and SYSTem:TS nodes off the root and binding each command or query path to a method on the
 * injected subsystem handler. AddCommands runs top to bottom: it first creates parameter
 * descriptors that several commands reuse, then builds each subsystem in turn. Under each UL or DL
 * node, a numeric suffix element is passed into every child, so the handler receives the UL or DL
 * index as its first int argument. Where a command has only a query or only a set form, null fills
 * the other handler slot. Reset and every registered delegate forward to the same handler
 * instance.
 */
using System;
using Keysight.InstrumentServices.Common.ScpiService;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI;
using nSubsystem = Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI.ITSSubsystem;
using Keysight.Ccl.Api.UI;

namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    /// <summary>
    /// Add all commands to a device specific command tree
    /// </summary>
    /// <remarks>
    /// All command definitions are in AddCommands
    /// </remarks>
    public class TSTreeBuilder : IScpiTreeBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TSTreeBuilder"/> class.
        /// </summary>
        public TSTreeBuilder(nSubsystem h)
        {
            // A null handler is rejected here, so every later handler.X method group taken in
            // AddCommands refers to a live object.
            handler = h ?? throw new ArgumentNullException($"{this} ctor arguments error");
        }

        /// <summary>
        /// Add all commands to a device specific command tree
        /// </summary>
        public void AddCommands(ScpiTree commands)
        {
            //---- global ancillary data element/parameters
            var xxParam = new ExpressionParameter(new StringDataElement("()"));    // list of parameters, e.g. (@1:2)
            // Each list parameter is its own ExpressionParameter instance over a string element,
            // although they are built the same way, so the commands below can tell the arguments
            // apart by position.
            var NameParam = new ExpressionParameter(new StringDataElement("()"));  // list of parameters, e.g. ('Connector_2')
            var GainParam = new ExpressionParameter(new StringDataElement("()"));  // list of parameters, e.g. ('Gain_1')
            // This frequency element is built with 0 and relative accuracy 10. It backs
            // FqRangeParam, which many INPut, SOURce and AOA commands share, so any change here
            // affects all of them.
            var FqDE = new FrequencyDataElement(0, AccuracyFactory.Relative(10));
            var FqP = new QuantityParameter(FqDE);
            // Pairs the element with its quantity parameter into the single descriptor that
            // ScpiBuilder.AddChild takes as a frequency argument.
            var FqRangeParam = new ScpiBuilder.Parameter(FqDE, FqP);                     // used for SYST:FREQuency
            var StrParam = new ExpressionParameter(new StringDataElement("()"));           // String list parameter.

            //---- INPut subsystem:
            //---- INPut subsystem:
            ScpiNode inp = commands.AddNodeToRoot("INPut");
            // Each subsystem section writes a debug line through the static TS trace source before
            // it adds its nodes.
            Logger.Debug("TSTreeBuilder::AddCommands() Adding INPut node");

            // INPut:CDELay sits directly under INPut without a UL suffix, so its handlers get only
            // the int value.
            ScpiBuilder.AddChild<int>(inp, "CDELay",
                handler.CDELayCmd,
                handler.CDELayQuery);                                                    //    :CDELay

            // UL is the parent of every per-input command below. Its suffix lets a single node
            // definition serve all input indices.
            ScpiNode _Input = inp.AddChild("UL");                                        //    :UL(116-1)
            // The suffix element is created with 116, which matches the UL(116-1) range in the
            // trailing comment.
            _Input.NumericSuffix = new NumericSuffixDataElement(116);    // _Input max suffix is 116
            //---- NumericSuffixDataElement object associated with "_Input.NumericSuffix", but allow access to with
            //---- alias. 
            var InputDE = _Input.NumericSuffix;

            // Here InputDE is passed as the first parameter. It pairs with the leading int type
            // argument, so INPut:UL<n>:CDELay gives the handler n plus the delay value.
            ScpiBuilder.AddChild<int, int>(_Input, "CDELay",
                handler.InputCDELayCmd,
                handler.InputCDELayQuery,
                //---- add the alias "InputDE" 
                InputDE);    //     :CDELay


            // CONNect takes the UL index, a channel list such as (@1:2) and a name list such as
            // ('Connector_2'), in the same order as the type arguments <int, string, string>.
            ScpiBuilder.AddChild<int, string, string>(_Input, "CONNect",

                handler.InputConnectCmd,
                handler.InputConnectQuery,                                              //    :CONNect
                InputDE,
                xxParam,
                NameParam);


            // DISConnect is set-only. The query slot is null and the only argument is the UL
            // index.
            ScpiBuilder.AddChild<int>(_Input, "DISConnect",
                handler.InputDisconnectCmd,
                null,
                InputDE);

            // The inner AddChild returns the EIP node, and the outer call adds CONNector beneath
            // it. This gives both INPut:UL<n>:EIP and INPut:UL<n>:EIP:CONNector, each with its own
            // handlers.
            ScpiBuilder.AddChild<int, string, string>(ScpiBuilder.AddChild<int, double>(_Input, "EIP",                     //    :EIP
                handler.InputEipCmd,
                handler.InputEipQuery,
                InputDE),
                "CONNector",                                                            //    :CONNector
                handler.InputEipByConnectorCmd,
                handler.InputEipByConnectorQuery,
                InputDE,
                xxParam,
                NameParam);

            // Per-input frequency uses the shared FqRangeParam after the UL index.
            ScpiBuilder.AddChild<int, double>(_Input, "FREQuency",                                    //    :FREQuency
                handler.InputFREQuencyCmd,
                handler.InputFREQuencyQuery,
                InputDE,
                FqRangeParam);

            // PHASe takes the same argument shape as CONNect: UL index, channel list and name
            // list.
            ScpiBuilder.AddChild<int, string, string>(_Input, "PHASe",                                        //    :PHASe
                handler.InputPhaseCmd,
                handler.InputPhaseQuery,
                InputDE,
                xxParam,
                NameParam);

            // This uses the same nesting pattern as EIP. The RFFRequency node returned by the
            // inner call becomes the parent of its set-only SYSTem child.
            ScpiBuilder.AddChild<int, double, ulong>(
                ScpiBuilder.AddChild<int, double>(_Input, "RFFRequency",                              //    :RFFRequency
                handler.InputRFFRequencyCmd,
                handler.InputRFFRequencyQuery,
                InputDE,
                FqRangeParam),
                "SYSTem",                                                               //    :SYSTem
                handler.InputRFFRreqSystemCmd,
                null,
                InputDE,
                FqRangeParam);

            // Per-input on/off state, passed to the handler as a bool along with the UL index.
            ScpiBuilder.AddChild<int, bool>(_Input, "STATe",                                        //    :STATe
                handler.InputStateCmd,
                handler.InputStateQuery,
                InputDE);

            // GAIN is query-only and returns a string for the given UL index.
            ScpiBuilder.AddChild<int, string>(_Input, "GAIN",                                //    :GAIN
                null,
                handler.InputGainsQuery,
                InputDE);

            // FILTer is added under UL but gets no InputDE. Its type arguments start with
            // InstrumentCellId rather than the int suffix.
            ScpiBuilder.AddChild<InstrumentCellId, Keysight.InstrumentServices.Common.ScpiService.Group.Filter>(_Input, "FILTer",                     //    :FILTer
                handler.InputFILTerCmd,
                handler.InputFILTerQuery);

            //--- AoA subsystem:
            var aoa = _Input.AddChild("AOA");                                       //    :AOA

            // Under INPut:UL<n>:AOA, ENABle sends its set form to InputAoAStateCmd and its query
            // form to InputAoAEnableQuery.
            ScpiBuilder.AddChild<int, bool>(aoa, "ENABle",                                    //         :ENABle
                handler.InputAoAStateCmd,
                handler.InputAoAEnableQuery,
                InputDE);

            // LINK is set-only and binds the UL index to an AoA object id.
            ScpiBuilder.AddChild<int, InstrumentAoAObjectId>(aoa, "LINK",                                    //         :LINK
                handler.InputLinkAoAObjectCmd,
                null,
                InputDE);

            //---- OUTPut subsystem:
            ScpiNode dl = commands.AddNodeToRoot("OUTPut");
            // The OUTPut suffix descriptor is declared here and assigned once the DL node exists.
            ScpiBuilder.Parameter OutputDE;
            Logger.Debug("TSTreeBuilder::AddCommands() Adding OUTPut node");

            // OUTPut has its own DL node with a separate suffix element, so output indices are
            // parsed apart from UL indices.
            var _Output = dl.AddChild("DL");                                             //    :DL(116-1)
            _Output.NumericSuffix = new NumericSuffixDataElement(116);    // _Output max suffix is 116
            OutputDE = _Output.NumericSuffix;


            // MAPping takes the DL index and a channel list.
            ScpiBuilder.AddChild<int, string>(_Output, "MAPping",                                   //    :MAPping
                handler.OutputMappingCmd,
                handler.OutputMappingQuery,
                OutputDE,
                xxParam);

            // Set-only disconnect for the indexed output.
            ScpiBuilder.AddChild<int>(_Output, "DISConnect",                                //    :DISConnect
                handler.OutputDisconnectCmd,
                null,
                OutputDE);

            // Per-output on/off state, mirroring INPut:UL<n>:STATe.
            ScpiBuilder.AddChild<int, bool>(_Output, "STATe",                                     //    :STATe
                handler.OutputStateCmd,
                handler.OutputStateQuery,
                OutputDE);

            //--- AoA subsystem:
            aoa = _Output.AddChild("AOA");                                         //    :AOA

            // The aoa variable now refers to the AOA node under OUTPut:DL, so these handlers are
            // the Output versions, not the Input ones.
            ScpiBuilder.AddChild<int, bool>(aoa, "ENABle",                                    //         :ENABle
                handler.OutputAoAStateCmd,
                handler.OutputAoAEnableQuery,
                OutputDE);

            // Set-only link of an output DL index to an AoA object id.
            ScpiBuilder.AddChild<int, InstrumentAoAObjectId>(aoa, "LINK",                                    //         :LINK
                handler.OutputLinkAoAObjectCmd,
                null,
                OutputDE);

            //---- SOURce subsystem:
            ScpiNode sl = commands.AddNodeToRoot("SOURce");
            Logger.Debug("TSTreeBuilder::AddCommands() Adding SOURce node");

            // SOURce:DL is a node separate from OUTPut:DL and has its own suffix element, even
            // though the same name and range are used.
            var _Source = sl.AddChild("DL");                                        //    :DL(116-1)
            _Source.NumericSuffix = new NumericSuffixDataElement(116);    // _Source max suffix is 116
            var SourceDE = _Source.NumericSuffix;

            // The FREQuency node is kept in _Freq so SYSTem and TECHnology can be added beneath
            // it.
            var _Freq = ScpiBuilder.AddChild<int, double>(_Source, "FREQuency",                      // :FREQuency
                handler.SourceFREQuencyCmd,
                handler.SourceFREQuencyQuery,
                SourceDE,
                FqRangeParam);

            // SOURce:DL<n>:FREQuency:SYSTem is set-only and reuses FqRangeParam after the DL
            // index.
            ScpiBuilder.AddChild<int, double, double>(_Freq, "SYSTem",                                        // :FREQuency:SYSTem
                handler.SourceFREQuencySystemCmd,
                null,
                SourceDE,
                FqRangeParam);

            // TECHnology is also set-only under FREQuency and passes the same two descriptors as
            // SYSTem.
            ScpiBuilder.AddChild<int, double, double, double>(_Freq, "TECHnology",                                    // :FREQuency:TECHnology
                handler.SourceFREQuencyTechCmd,
                null,
                SourceDE,
                FqRangeParam);

            // POWer takes the DL index, a channel list, a name list and a gain list such as
            // ('Gain_1'). The returned node is kept in _Power for the sub-commands below.
            var _Power = ScpiBuilder.AddChild<int, string, string, string>(_Source, "POWer",                                        // :POWer
                handler.SourcePowerCmd,
                handler.SourcePowerQuery,
                SourceDE,
                xxParam,
                NameParam,
                GainParam);

            // ACTual is query-only and reads the power for the given DL index.
            ScpiBuilder.AddChild<int, string>(_Power, "ACTual",                                // :POWer:ACTual?
                null,
                handler.SourcePowerActualQuery,
                SourceDE);

            // BACKoff has both a set and a query form, taking a double after the DL index.
            ScpiBuilder.AddChild<int, double>(_Power, "BACKoff",                                // :POWer:BACKoff
                handler.SourcePowerBackoffCmd,
                handler.SourcePowerBackoffQuery,
                SourceDE);

            // CORRelation is a per-DL bool switch with a query form.
            ScpiBuilder.AddChild<int, bool>(_Power, "CORRelation",                                // :POWer:CORRelation
                handler.SourcePowerCorrelationCmd,
                handler.SourcePowerCorrelationQuery,
                SourceDE);

            // MAX and MIN are query-only siblings under POWer.
            ScpiBuilder.AddChild<int, string>(_Power, "MAX",                               // :POWer:MAX?
                null,
                handler.SourcePowerMaxQuery,
                SourceDE);

            ScpiBuilder.AddChild<int, string>(_Power, "MIN",                               // :POWer:MIN?
                null,
                handler.SourcePowerMinQuery,
                SourceDE);

            // SYSTem under POWer takes a string list first, then the same channel, name and gain
            // lists that POWer itself takes.
            ScpiBuilder.AddChild<int, string, string, string, string>(_Power, "SYSTem",                                // :POWer:SYSTem
                handler.SourcePowerSystemCounterCmd,
                null,
                SourceDE,
                StrParam,
                xxParam,
                NameParam,
                GainParam);

            // TECHnology under POWer has the same argument order as POWer:SYSTem but calls a
            // separate handler.
            ScpiBuilder.AddChild<int, string, string, string, string>(_Power, "TECHnology",                                 // :POWer:TECHnoloy
                handler.SourcePowerTechnologyCounterCmd,
                null,
                SourceDE,
                StrParam,
                xxParam,
                NameParam,
                GainParam);

            // SOURce:DL<n>:RFFRequency and its SYSTem child follow the INPut pattern, with one
            // nested AddChild call.
            ScpiBuilder.AddChild<int, double, ulong>(
                ScpiBuilder.AddChild<int, double>(_Source, "RFFRequency",                             // :RFFRequency
                handler.SourceRFFRequencyCmd,
                handler.SourceRFFRequencyQuery,
                SourceDE,
                FqRangeParam),
                "SYSTem",                                                               // :SYSTem
                handler.SourceRFFRequencySystemCmd,
                null,
                SourceDE,
                FqRangeParam);

            //----------------------------------------------------------------------
            // INSTrument - top level, outside SOURce and OUTPut subsystems
            //----------------------------------------------------------------------
            ScpiNode inst = commands.AddNodeToRoot("INSTrument");
            // INSTrument commands work on cell or AoA object ids rather than DL or UL suffixes.
            Logger.Debug("TSTreeBuilder::AddCommands() Adding INSTrument node");
            // optional frequency parameter
            var InstDE = new FrequencyDataElement(20000000, AccuracyFactory.Relative(10));
            // This frequency element, built with 20000000, is separate from FqDE. Marking it
            // optional leaves the frequency argument required in every command that uses
            // FqRangeParam.
            var InstP = new QuantityParameter(InstDE) { IsOptional = true };
            // Only INSTrument:DEFine below uses this optional descriptor.
            var OptionalFqRangeParam = new ScpiBuilder.Parameter(InstDE, InstP);

            // ORDer passes only handlers. The cell id and the two ints are left to the builder's
            // handling of the type arguments.
            ScpiBuilder.AddChild<InstrumentCellId, int, int>(inst, "ORDer",                                             // :ORDer(@xx)
                handler.InstrumentOrderCmd,
                handler.InstrumentOrderQuery);

            // DEFine passes null where a suffix would go, then a group list and the optional
            // frequency, for example DEFine(@cell_ID,'Group',Freq).
            ScpiBuilder.AddChild<InstrumentCellId, string, double>(inst, "DEFine",                                            // :DEFine(@cell_ID,'Group',Freq)
                handler.InstrumentDefineCellCmd,
                handler.InstrumentDefineCellQuery,
                null,
                xxParam,
                OptionalFqRangeParam);

            // DELete is set-only and removes a cell by id.
            ScpiBuilder.AddChild<InstrumentCellId>(inst, "DELete",                                            // :DELete(@cell_ID)
                handler.InstrumentDeleteCell,
                null);

            // CATalog is a query with no arguments that returns a string.
            ScpiBuilder.AddChild<string>(inst, "CATalog",                                           // :CATalog
                null,
                handler.InstrumentCatalogQuery);

            //--- AoA subsystem:
            aoa = inst.AddChild("AOA");                                             // :AOA

            // AoA DEFine has the same shape as cell DEFine but uses the required FqRangeParam, so
            // a frequency must be given.
            ScpiBuilder.AddChild<InstrumentAoAObjectId, string, double>(aoa, "DEFine",                                             // :DEFine(@aoa_ID,'Antenna_SA',Freq)
                handler.InstrumentDefineAoAObjectCmd,
                handler.InstrumentDefineAoAObjectQuery,
                null,
                xxParam,
                FqRangeParam);

            // Set-only removal of an AoA object by id.
            ScpiBuilder.AddChild<InstrumentAoAObjectId>(aoa, "DELete",                                             // :DELete(@aoa_ID)
                handler.InstrumentDeleteAoAObjectCmd,
                null);

            // VIRTual is query-only and returns a string for an AoA object id.
            ScpiBuilder.AddChild<InstrumentAoAObjectId, string>(aoa, "VIRTual",
                null,
                handler.InstrumentVirtualAoAQuery);

            //----------------------------------------------------------------------
            // SYSTem - top level, outside SOURce, INPut, and OUTPut subsystems
            //----------------------------------------------------------------------
            var sys = commands.FindNode("SYSTem");
            // SYSTem may already exist in the tree, so it is looked up first. This avoids adding a
            // second SYSTem root node.
            if (sys == null)
            {
                // SYSTem is created only when the lookup above found nothing.
                sys = commands.AddNodeToRoot("SYSTem");
            }
            Logger.Debug("TSTreeBuilder::AddCommands() Adding SYSTem node");
            // TS is added as a child of the shared SYSTem node, so its commands sit at SYSTem:TS.
            var ts = sys.AddChild("TS");

            // optional version parameter
            var VersionDE = new IntDataElement(Int32.MinValue);
            // The version element is built with Int32.MinValue and its parameter is optional, so
            // SYSTem:TS:RESet may be sent with or without a version.
            var VersionP = new ScpiNumericParameter<int>(VersionDE) { IsOptional = true };
            var OptionalVersionParam = new ScpiBuilder.Parameter(VersionDE, VersionP);
            // RESet is set-only, and the handler's Reset method group is bound as the command
            // callback.
            ScpiBuilder.AddChild<int>(ts, "RESet",
                handler.Reset,
                null,
                OptionalVersionParam);

        }

        /// <summary>
        /// Calls the handler's parameterless Reset directly, without going through the SCPI tree.
        /// </summary>
        public void Reset()
        {
            handler.Reset();
        }

        /// <summary>
        /// The trace source is static and named "TS", so every TSTreeBuilder instance writes to the
        /// same logger.
        /// </summary>
        protected static System.Diagnostics.TraceSource Logger = Keysight.Uxm.Platform.Logging.TraceManager.Create( "TS");

        /// <summary>
        /// TS subsystem that handles the commands
        /// </summary>
        public readonly nSubsystem handler;
    }
}
