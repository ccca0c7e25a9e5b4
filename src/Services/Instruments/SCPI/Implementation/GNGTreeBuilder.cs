/*
 * Registers the GNG commands in a shared SCPI tree under the OUTPut, SOURce and SYSTem roots,
 * looking each root up first so branches added by other builders are kept. Each leaf binds a
 * command delegate, a query delegate or both on the injected subsystem; a null command makes a
 * leaf query-only and a null query makes it set-only. Channel leaves take their node's numeric
 * suffix as the first parameter, so the suffix in the header reaches the handler as the first int
 * argument. Reset forwards to the handler, and the same handler method is bound to
 * SYSTem:GNG:RESet.
 */
using System;
using System.Diagnostics;
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.Ccl.Api.UI.UIAdapters;
using Keysight.InstrumentServices.Common.ScpiService;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI;
using NoiseType = Keysight.Uxm.Platform.Boards.Interfaces.GngType;

namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    /// <summary>
    /// Build other supporting commands that are GNG specific
    /// </summary>
    /// <seealso cref="Keysight.InstrumentServices.Common.ScpiService.IScpiTreeBuilder" />
    public class GNGTreeBuilder : IScpiTreeBuilder
    {
        /// <summary>
        /// Every leaf in the tree calls into this object, so it must stay usable for as long as the
        /// tree is.
        /// </summary>
        private readonly IGNGSubsystem handler;

        /// <summary>
        /// One static trace source, tagged "GNG", is shared by all instances.
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("GNG");

        /// <summary>
        /// Initializes a new instance of the <see cref="GNGTreeBuilder" /> class.
        /// </summary>
        /// <param name="h">The subsystem.</param>
        /// <exception cref="System.ArgumentNullException">ctor arguments error</exception>
        public GNGTreeBuilder(IGNGSubsystem h)
        {
            // A missing subsystem fails here, at construction, rather than later when a bound
            // command is dispatched.
            this.handler = h ?? throw new ArgumentNullException($"{this} ctor arguments error");
        }

        /// <summary>
        /// Adds the commands.
        /// </summary>
        /// <param name="commands">The commands.</param>
        public void AddCommands(ScpiTree commands)
        {
            // Reusing an existing OUTPut node lets builders run in any order without adding a
            // second root of the same name.
            var outPutNode = commands.FindNode("OUTPut") ?? commands.AddNodeToRoot("OUTPut");
            Logger.Debug("GNGTreeBuilder::AddCommands() Adding OUTPut node");

            // Both OUTPut:GNG leaves take the suffix element as their channel parameter, and each
            // carries an int value.
            var gngNodeOutput = outPutNode.AddChild("GNG");
            gngNodeOutput.NumericSuffix = new NumericSuffixDataElement(108);
            var gngChannelParameter = gngNodeOutput.NumericSuffix;
            gngNodeOutput.AddChild<int, int>("MAPping", handler.MappingCmd, handler.MappingQuery, gngChannelParameter);
            gngNodeOutput.AddChild<int, int>("STATe", handler.GngStateCmd, handler.GngStateQuery, gngChannelParameter);

            // 2. Source Subsystem Commands
            var sourceNode = commands.FindNode("SOURce") ?? commands.AddNodeToRoot("SOURce");
            Logger.Debug("GNGTreeBuilder::AddCommands() Adding SOURce node");

            // These two expression parameters describe the two string arguments of COVMatrix,
            // which sits directly under SOURce with no channel suffix.
            var varance = new ExpressionParameter(new StringDataElement("(<varnce>)"));
            var covariance = new ExpressionParameter(new StringDataElement("(<covariance>)"));
            sourceNode.AddChildString<string, string>("COVMatrix", handler.CovarianceCmd, handler.CovarianceQuery, varance,
                covariance);
            // This GNG node under SOURce gets its own suffix element, separate from the one under
            // OUTPut, so its leaves use the second variable.
            var gngNode = sourceNode.AddChild("GNG");
            gngNode.NumericSuffix = new NumericSuffixDataElement(108);
            var gngChannelParameter2 = gngNode.NumericSuffix;

            // The frequency parameter is built once and shared as the value parameter of FREQuency
            // and RFFRequency.
            var switchFrequencyParam = new FrequencyDataElement(1, AccuracyFactory.Relative(10));
            var switchFrequencyParamExpression = new QuantityParameter(switchFrequencyParam);
            var switchFrequencyParameter = new ScpiBuilder.Parameter(switchFrequencyParam,
                switchFrequencyParamExpression);

            // GNG Offset Tone Bandwidth
            var bandwidthNode = gngNode.AddChild<int, double>("BWIDth", handler.BandwidthCmd, handler.BandwidthQuery,
                gngChannelParameter2);
            // MAX and MIN have no command delegate, so they only answer queries, but they still
            // take the channel.
            bandwidthNode.AddChild<int, double>("MAX", null, handler.BandwidthMaxQuery, gngChannelParameter2);
            bandwidthNode.AddChild<int, double>("MIN", null, handler.BandwidthhMinQuery, gngChannelParameter2);

            // GNG offset tone source should be tuned to
            var freqNode = gngNode.AddChild<int, double>("FREQuency", handler.FreqOffsetCmd, handler.FreqOffsetQuery,
                gngChannelParameter2, switchFrequencyParameter);
            freqNode.AddChild<int, double>("MAX", null, handler.FreqOffsetMaxQuery, gngChannelParameter2);
            freqNode.AddChild<int, double>("MIN", null, handler.FreqOffsetMinQuery, gngChannelParameter2);

            // GNG Phase Noise Specifications
            var noiseNode = gngNode.AddChild("PNOise");
            noiseNode.AddChild<int, int>("CDELay", handler.NoiseCDelay, handler.NoiseCDelayQuery, gngChannelParameter2);
            // LOAD has no query delegate, so it can only be set, with a string value.
            noiseNode.AddChild<int, string>("LOAD", handler.NoiseLoad, null, gngChannelParameter2);
            noiseNode.AddChild<int, int>("SPERiod", handler.NoiseSPeriod, handler.NoiseSPeriodQuery, gngChannelParameter2);
            // TIME has no handler of its own; it only groups the SYSTem and TECHnology leaves.
            var noisePeriodNode = noiseNode.AddChild("TIME");
            noisePeriodNode.AddChild<int, int>("SYSTem", handler.NoiseSystemTime, handler.NoiseSystemTimeQuery,
                gngChannelParameter2);
            // Three type arguments: the channel plus two int values for this leaf.
            noisePeriodNode.AddChild<int, int, int>("TECHnology", handler.NoiseTechSamplePacket, handler.NoiseTechSamplePacketQuery,
                gngChannelParameter2);

            // GNG AWGN Power Spectral Density
            var psdNode = gngNode.AddChild<int, double>("PSD", handler.PsdCmd, handler.PsdQuery, gngChannelParameter2);
            psdNode.AddChild<int, double>("ACTual", null, handler.PsdActualQuery, gngChannelParameter2);
            psdNode.AddChild<int, double>("MAX", null, handler.PsdMaxQuery, gngChannelParameter2);
            psdNode.AddChild<int, double>("MIN", null, handler.PsdMinQuery, gngChannelParameter2);

            // GNG RF Frequency
            gngNode.AddChild<int, double>("RFFRequency", handler.RFFRequencyCmd, handler.RFFRequencyQuery, gngChannelParameter2,
                switchFrequencyParameter);

            // GNG Noise Type
            gngNode.AddChild<int, NoiseType>("TYPE", handler.TypeCmd, handler.TypeQuery, gngChannelParameter2);

            // GNG Modulation Period in Time
            gngNode.AddChild<int, int, int>("TPERiod", handler.TPeriodCmd, handler.TPeriodQuery, gngChannelParameter2);

            // 5. System Subsystem Commands
            var systemNode = commands.FindNode("SYSTem") ?? commands.AddNodeToRoot("SYSTem");
            Logger.Debug("GNGTreeBuilder::AddCommands() Adding SYSTem node");

            // SYSTem:GNG has no numeric suffix, so its reset acts on the whole subsystem rather
            // than on one channel.
            var GNGBlockNode = systemNode.AddChild("GNG");
            // Reset is wrapped as a UI action and registered as a command with no query.
            var resetcommand = new CommandUIAction(new Action(handler.Reset));
            GNGBlockNode.AddChild("RESet", new ScpiCommand(null, resetcommand), null);
        }

        /// <summary>
        /// This is the same handler method that SYSTem:GNG:RESet invokes.
        /// </summary>
        public void Reset()
        {
            handler.Reset();
        }
    }
}
