namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    using System;
    using System.Diagnostics;
    using Ccl.Api.UI;
    using Ccl.Api.UI.Scpi;
    using InstrumentServices.Common.ScpiService;
    using Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI;
    using Keysight.Uxm.Platform.Logging;

    using static InstrumentServices.Common.ScpiService.ScpiBuilder;

    /// <summary>
    /// This class defines the methods to add the corresponding scpi tree commands
    /// and provides the method to add all the the commands of the tree.
    /// </summary>
    public class TTGTreeBuilder : IScpiTreeBuilder
    {
        /// <summary>
        /// handler interface of the scpi commands
        /// </summary>
        private readonly ITTGSubsystem handler;

        /// <summary>
        /// Initializes a new instance of the <see cref="TTGTreeBuilder" /> class.
        /// </summary>
        /// <param name="h">TTG handler for scpi commands which implements ITTGSubsystem</param>
        public TTGTreeBuilder(ITTGSubsystem h)
        {
            this.handler = h ?? throw new ArgumentNullException($"{this} ctor arguments error");
        }

        /// <summary>
        /// the logger
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("TTG");

        #region IScpiTreeBuilder Members
        /// <summary>
        /// Add the available scpi commands to the scpi tree
        /// </summary>
        /// <param name="commands">all Tree commands </param>
        public void AddCommands(ScpiTree commands)
        {
            var txChIndex = new ExpressionParameter(new StringDataElement("()"));

            // Parent top branch
            var cwTrig = commands.FindNode("TTG");
            if (cwTrig == null)
            {
                cwTrig = commands.AddNodeToRoot("TTG");
            }

            Logger.Debug($"TTGTreeBuilder::AddCommands() Adding TTG node");

            ScpiNode cwTtg;
            var mapout = cwTrig.AddChild("MTOut");
            CreateTTGMtoDelayQuery(mapout, "DELay", handler.MeasOutDelayQuery);

            // Top Branch ---TTG:TRG1
            var cwTtgTrg = cwTrig.AddChild("TRG");
            cwTtgTrg.NumericSuffix = new NumericSuffixDataElement(6);

            var trgIndex = cwTtgTrg.NumericSuffix;

            // TTG:TRG1:STATe 1,0
            CreateTTGGenericCommand<int>(cwTtgTrg, "STATe", handler.StateCmd, handler.StateQuery, trgIndex);

            // TTG:TRG1:TYPe
            CreateTTGGenericCommand<TrigType>(cwTtgTrg, "TYPe", handler.TypeCmd, handler.TypeQuery, trgIndex);

            // TTG:TRG1:TPERiod
            CreateTTGGenericCommand<int, int>(cwTtgTrg, "TPERiod", handler.TPeriodCmd, handler.TPeriodQuery, trgIndex);

            // TTG:TRG1:TIMed
            cwTtg = cwTtgTrg.AddChild("TIMed");

            // TTG:TRG1:TIMed:ODELay
            CreateTTGGenericCommand<int>(cwTtg, "ODELay", handler.TimedDelayCmd, handler.TimedDelayQuery, trgIndex);

            // TTG:TRG1:TIMed:WIDTh
            CreateTTGGenericCommand<int>(cwTtg, "WIDTh", handler.TimedWidthCmd, handler.TimedWidthQuery, trgIndex);

            // TTG:TRG1:TIMed:PERiod
            CreateTTGGenericCommand<int>(cwTtg, "PERiod", handler.TimedPeriodCmd, handler.TimedPeriodQuery, trgIndex);

            // TTG:TRG1:TIMed:TIMe
            CreateTTGGenericCommand<TrigTimerCounterType, long>(cwTtg, "TIMe", handler.TimedTimeCmd, handler.TimedTimeQuery, trgIndex);

            // TTG:TRG1:PTOut
            cwTtg = cwTtgTrg.AddChild("PTOut");

            // TTG:TRG1:PTOut:DELay
            CreateTTGGenericCommand<int>(cwTtg, "DELay", handler.ProtocolDelayCmd, handler.ProtocolDelayQuery, trgIndex);

            // TTG:TRG1:PTOut:WIDTh
            CreateTTGGenericCommand<int>(cwTtg, "WIDTh", handler.ProtocolWidthCmd, handler.ProtocolWidthQuery, trgIndex);

            // TTG:TRG1:MTOut
            cwTtg = cwTtgTrg.AddChild("MTOut");

            // TTG:TRG1:MTOut:CMODe
            CreateTTGGenericCommand<int>(cwTtg, "CMODe", handler.MeasOutCModeCmd, handler.MeasOutCModeQuery, trgIndex);

            // TTG:TRG1:MTOut:WIDTh
            CreateTTGGenericCommand<int>(cwTtg, "WIDTh", handler.MeasOutWidthCmd, handler.MeasOutWidthQuery, trgIndex);

            // TTG:TRG1:GSIGnal
            cwTtg = cwTtgTrg.AddChild("GSIGnal");

            // TTG:TRG1:GSIGnal:ODELay
            CreateTTGGenericCommand<int>(cwTtg, "ODELay", handler.GSignalODelayCmd, handler.GSignalODelayQuery, trgIndex);

            // TTG:TRG1:GSIGnal:PATTern
            CreateTTGGenericCommand<string>(cwTtg, "PATTern", handler.GSignalPatternCmd, handler.GSignalPatternQuery, trgIndex);

            // TTG:TRG1:GSIGnal:TIMe
            CreateTTGGenericCommand<TrigTimerCounterType, long>(cwTtg, "TIMe", handler.GSignalTimeCmd, handler.GSignalTimeQuery, trgIndex);

            // SYSTem:TTG
            var cwSyst = commands.FindNode("SYSTem");
            if (cwSyst == null)
            {
                cwSyst = commands.AddNodeToRoot("SYSTem");
            }

            Logger.Debug($"TTGTreeBuilder::AddCommands() Adding SYSTem node");

            // SYST:TTG
            cwTtg = cwSyst.AddChild("TTG");

            // SYST:TTG:RES
            CreateSCPIResetCommand(cwTtg, handler.Reset);
        }

        /// <summary>
        /// Resets the TTG subsystem.
        /// </summary>
        public void Reset()
        {
            this.handler.Reset(0, 0);
        }
        #endregion

        #region private area
        /// <summary>
        /// Create a SCPI Reset command.
        /// </summary>
        /// <param name="cwSyst">The SCPI node to add the reset command to.</param>
        /// <param name="cmdFn">The COMMAND delegate to execute.</param>
        private void CreateSCPIResetCommand(ScpiNode cwSyst, Action<int, int> cmdFn)
        {
            Parameter[] ioParams = new[]
            {
                new Parameter(typeof(int))
                {
                    CmdParam =
                    {
                        IsOptional = true
                    }
                },
                new Parameter(typeof(int))
                {
                    CmdParam =
                    {
                        IsOptional = true
                    }
                },
            };

            cwSyst.AddChild(
                "RESet",
                CreateCommand((cmdFn), ioParams),
                null);
        }

        /// <summary>
        /// Create a TTG Command
        /// </summary>
        /// <typeparam name="T1">The type of the second parameter for the command delegate recieves</typeparam>
        /// <param name="trigger">The SCPI node to add the TTG command to.</param>
        /// <param name="mnemonic">The mnemonic for the command</param>
        /// <param name="cmdFn">The COMMAND delegate to execute.</param>
        /// <param name="queryFn">The QUERY delegate to execute.</param>
        /// <param name="trgIndex">The index of the TTG</param>
        private void CreateTTGGenericCommand<T1>(
            ScpiNode trigger,
            string mnemonic,
            Action<int, T1, int, int> cmdFn,
            Func<int, int, int, T1> queryFn,
            NumericSuffixDataElement trgIndex)
        {
            var paramTypes = new[]
            {
                typeof(int),
                typeof(T1),
                typeof(int),
                typeof(int),
            };

            var ioCmdParams = new Parameter[paramTypes.Length];
            ioCmdParams[0] = trgIndex;
            ioCmdParams[1] = new Parameter(typeof(T1));
            ioCmdParams[2] = new Parameter(typeof(int))
                {
                    CmdParam =
                    {
                        IsOptional = true
                    }
                };
            ioCmdParams[3] = new Parameter(typeof(int), 1)
                {
                    CmdParam =
                    {
                        IsOptional = true
                    }
                };

            var ioQueryParams = new Parameter[paramTypes.Length];
            ioQueryParams[0] = trgIndex;
            ioQueryParams[1] = new Parameter(typeof(int))
                {
                    CmdParam =
                    {
                        IsOptional = true
                    }
                };
            ioQueryParams[2] = new Parameter(typeof(int), 1)
                {
                    CmdParam =
                    {
                        IsOptional = true
                    }
                };
            ioQueryParams[3] = new Parameter(typeof(T1));

            trigger.AddChild(
                mnemonic,
                CreateCommand(cmdFn, ioCmdParams),
                CreateParamQuery(queryFn, ioQueryParams));
        }

        /// <summary>
        /// Create a query command for TTG
        /// </summary>
        /// <param name="trigger">The SCPI node to add the TTG query command to.</param>
        /// <param name="mnemonic">The mnemonic for the command</param>
        /// <param name="queryFn">The QUERY delegate to execute.</param>
        private void CreateTTGMtoDelayQuery(ScpiNode trigger, string mnemonic, Func<int, int, int> queryFn)
        {
            var paramTypes = new[]
            {
                typeof(int),
                typeof(int),
                typeof(int),
            };

            var ioQueryParams = new Parameter[paramTypes.Length];
            ioQueryParams[0] = new Parameter(typeof(int))
                {
                    CmdParam =
                    {
                        IsOptional = true
                    }
                };
            ioQueryParams[1] = new Parameter(typeof(int), 1)
                {
                    CmdParam =
                    {
                        IsOptional = true
                    }
                };
            ioQueryParams[2] = new Parameter(typeof(int));

            trigger.AddChild(
                mnemonic,
                command: null,
                query: CreateParamQuery(queryFn, ioQueryParams));
        }

        /// <summary>
        /// Create a generic TTG Command
        /// </summary>
        /// <typeparam name="T1">The type of the second parameter for the command delegate recieves</typeparam>
        /// <typeparam name="T2">The type of the third parameter for the command delegate recieves</typeparam>
        /// <param name="trigger">The SCPI node to add the TTG command to.</param>
        /// <param name="mnemonic">The mnemonic for the command</param>
        /// <param name="cmdFn">The COMMAND delegate to execute.</param>
        /// <param name="queryFn">The QUERY delegate to execute.</param>
        /// <param name="trgIndex">The index of the TTG</param>
        private void CreateTTGGenericCommand<T1, T2>(
            ScpiNode trigger,
            string mnemonic,
            Action<int, T1, T2, int, int> cmdFn,
            Func<int, int, int, string> queryFn,
            NumericSuffixDataElement trgIndex)
        {
            var paramTypes = new[]
            {
                typeof(int),
                typeof(T1),
                typeof(T2),
                typeof(int),
                typeof(int),
            };

            var ioCmdParams = new Parameter[paramTypes.Length];
            ioCmdParams[0] = trgIndex;
            ioCmdParams[1] = new Parameter(typeof(T1));
            ioCmdParams[2] = new Parameter(typeof(T2));
            ioCmdParams[3] = new Parameter(typeof(int))
                {
                    CmdParam =
                    {
                        IsOptional = true
                    }
                };
            ioCmdParams[4] = new Parameter(typeof(int), 1)
                {
                    CmdParam =
                    {
                        IsOptional = true
                    }
                };

            var ioQueryParams = new Parameter[4];
            ioQueryParams[0] = trgIndex;
            ioQueryParams[1] = new Parameter(typeof(int))
                {
                    CmdParam =
                    {
                        IsOptional = true
                    }
                };
            ioQueryParams[2] = new Parameter(typeof(int), 1)
                {
                    CmdParam =
                    {
                        IsOptional = true
                    }
                };
            ioQueryParams[3] = new Parameter(typeof(string));

            trigger.AddChild(
                mnemonic,
                CreateCommand(cmdFn, ioCmdParams),
                CreateParamQuery(queryFn, ioQueryParams));
        }
        #endregion
    }
}
