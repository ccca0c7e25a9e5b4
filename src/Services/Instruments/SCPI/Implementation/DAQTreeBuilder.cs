/*
 * Builds the DAQ branch of the SCPI command tree. It adds nodes under CONFigure:CHANnel,
 * CONFigure:CHANnel:LINK, TRIGger:DAQ, CAPTure and SYSTem:DAQ, and each node's command and query
 * actions are delegates to methods of the IDAQSubsystem handler. Each root node is looked up first
 * and created only if absent, so these roots can be shared with other builders. The handler is the
 * only state, and Reset simply forwards to it.
 */
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.Ccl.Api.UI.UIAdapters;
using Keysight.InstrumentServices.Common.ScpiService;
using Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using System;
using System.Diagnostics;

namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    using InstrumentServices.Common.ScpiService;
    using Logging;

    public class DAQTreeBuilder : IScpiTreeBuilder
    {
        /// <summary>
        /// One static logger, created under the name "DAQ", serves every instance.
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("DAQ");
        public readonly IDAQSubsystem handler;

        public DAQTreeBuilder(IDAQSubsystem h)
        {
            // A null handler is rejected here, so the delegates below are always bound to a real
            // object.
            this.handler = h ?? throw new ArgumentNullException($@"{this} ctor arguments error");
        }

        public void AddCommands(Keysight.Ccl.Api.UI.Scpi.ScpiTree commands)
        {
            // This one parameter description is passed to both RFFRequency and FREQuency, so the
            // two parse their value the same way.
            FrequencyDataElement FreqDataElement = new FrequencyDataElement(1d, AccuracyFactory.Relative(10));
            QuantityParameter FreqQuantityParameter = new QuantityParameter(FreqDataElement);
            ScpiBuilder.Parameter FreqParam = new ScpiBuilder.Parameter(FreqDataElement, FreqQuantityParameter);

            var configureNode = commands.FindNode("CONFigure") ?? commands.AddNodeToRoot("CONFigure");
            TraceExtensions.Debug(DAQTreeBuilder.Logger, "DAQTreeBuilder::AddCommands() Adding CONFigure node");
            var sub1 = configureNode.AddChild("CHANnel");

            // The generic arguments follow the handler signatures: the channel number first, then
            // the value that is set and returned.
            ScpiBuilder.AddChild<int, double>(sub1, "EIP", handler.ConfigureEIPCmd, handler.ConfigureEIPQuery);

            ScpiBuilder.AddChild<int, double>(sub1, "RFFRequency", handler.ConfigureRFFrequencyCmd, handler.ConfigureRFFrequencyQuery, null, FreqParam);

            ScpiBuilder.AddChild<int, double>(sub1, "FREQuency", handler.ConfigureFreqOffsetCmd, handler.ConfigureFreqOffsetQuery, null, FreqParam);

            ScpiBuilder.AddChild<int, int>(sub1, "MAPping", handler.ConfigureMappingCmd, handler.ConfigureMappingQuery);

            // The handler queries for TPERiod and ENABle return the comma-joined strings built in
            // the subsystem, not typed values.
            ScpiBuilder.AddChild_ParamQuery<int, int, int>(sub1, "TPERiod", handler.PacketSamplePeriodCmd, handler.PacketSamplePeriodQuery);

            ScpiBuilder.AddChild_ParamQuery<int, int, SamplingRate>(sub1, "ENABle", handler.EnableCaptureCmd, handler.EnableCaptureQuery);

            ScpiBuilder.AddChild_DifQuery<int>(sub1, "DISable", handler.DisableCaptureCmd, handler.DisableCaptureQuery);

            var sub2 = sub1.AddChild("LINK");
            // ENAB has only a query, and DL and UL under it reuse that same EnableLinkQuery, so
            // all three answer with the same link description.
            var sub3 = ScpiBuilder.AddChild_DifQuery<int>(sub2, "ENAB", null, handler.EnableLinkQuery);
            ScpiBuilder.AddChild_ParamQuery<int, OutputCellId, int>(sub3, "DL", handler.EnableDlLinkCmd, handler.EnableLinkQuery);
            ScpiBuilder.AddChild_ParamQuery<int, InputCellId, int>(sub3, "UL", handler.EnableUlLinkCmd, handler.EnableLinkQuery);
            ScpiBuilder.AddChild_DifQuery<int>(sub2, "DISable", handler.DisableLinkCmd, handler.DisableLinkQuery);

            TraceExtensions.Debug(DAQTreeBuilder.Logger, "DAQTreeBuilder::AddCommands() Adding TRIGger node");
            var triggerNode = commands.FindNode("TRIGger") ?? commands.AddNodeToRoot("TRIGger");
            ScpiNode sub12 = triggerNode.AddChild("DAQ");
            // The single suffix element set on the DAQ node is then passed to every trigger child,
            // TIMer's children included.
            sub12.NumericSuffix = new NumericSuffixDataElement(104);
            var numericSuffix = sub12.NumericSuffix;
            ScpiBuilder.AddChild<int, int>(sub12, "ARMDelay", handler.ArmDelayCmd, handler.ArmDelayQuery, numericSuffix);
            ScpiBuilder.AddChild<int, int>(sub12, "DELay", handler.DelayCmd, handler.DelayQuery, numericSuffix);
            ScpiBuilder.AddChild<int, int>(sub12, "PRETrigger", handler.PretriggerCmd, handler.PretriggerQuery, numericSuffix);
            ScpiBuilder.AddChild<int, DAQTriggerSource>(sub12, "SOURce", handler.SourceCmd, handler.SourceQuery, numericSuffix);
            ScpiNode sub13 = sub12.AddChild("TIMer");
            ScpiBuilder.AddChild<int, int, int, int>(sub13, "PERiod", handler.TimerPeriodCmd, handler.TimerPeriodQuery, numericSuffix);
            ScpiBuilder.AddChild<int, double>(sub13, "EVENt", handler.TimerEventCmd, handler.TimerEventQuery, numericSuffix);

            var captureNode = commands.FindNode("CAPTure") ?? commands.AddNodeToRoot("CAPTure");

            // INIT and ABORt are command-only because their query slot is null, while FETCh below
            // is query-only.
            ScpiBuilder.AddChild<int, int>(captureNode, "INIT", handler.InitCmd, null);

            ScpiBuilder.AddChild<int>(captureNode, "ABORt", handler.AbortCmd, null);

            ScpiBuilder.AddChild<int, string>(captureNode, "FETCh", null, handler.FetchData);

            var systemNode = commands.FindNode("SYSTem") ?? commands.AddNodeToRoot("SYSTem");

            TraceExtensions.Debug(DAQTreeBuilder.Logger, "DAQTreeBuilder::AddCommands() Adding SYSTem node");
            ScpiNode sub = systemNode.AddChild("DAQ");

            // RESet is command-only and runs handler.Reset through a CommandUIAction.
            sub.AddChild("RESet",
                new ScpiCommand(null,
                    new CommandUIAction(new Action(this.handler.Reset), null, null)), null);
        }

        /// <summary>
        /// Forwards to the handler, which resets the shared model.
        /// </summary>
        public void Reset()
        {
            this.handler.Reset();
        }
    }
}
