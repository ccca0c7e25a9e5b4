using Keysight.HiSlip.Client;
using Keysight.HiSlip.Client.Instruments;
using Keysight.Uxm.Platform.Boards.Interfaces;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Logging.Trace;
using Keysight.Uxm.Platform.Services.Instruments;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace Keysight.Uxm.Platform.Boards
{
    /// <summary>
    /// Test System Instrument Class.
    /// </summary>
    public class InstrumentTs : InstrumentBase, IInstrumentTs2
    {
        /// <summary>
        /// Test System tracing source.
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("TS");
        private readonly IInstrumentMonitor EventSource;
        /// <summary>
        /// UXM instrument register model.
        /// </summary>
        public static readonly InstrumentRegisterModel UxmRegisterModel = new InstrumentRegisterModel(new[] 
        {
            InstrumentRegister.CreateRegister("STB", 168),
            InstrumentRegister.CreateRegister("ESR", 40),
            InstrumentRegister.CreateRegister("QUES", 256),
            InstrumentRegister.CreateRegister("QUES_COND", 256)
        }, new[] 
        {
            new InstrumentRegisterRelation("STB", "ESR", 32),
            new InstrumentRegisterRelation("STB", "QUES_COND", 8),
            new InstrumentRegisterRelation("STB", "QUES", 8)
        });

        /// <summary>
        /// Andromeda instrument register model.
        /// </summary>
        public static readonly InstrumentRegisterModel AndromedaRegisterModel = new InstrumentRegisterModel(new [] 
        {
            InstrumentRegister.CreateRegister("STB", 168),
            InstrumentRegister.CreateRegister("ESR", 40),
            InstrumentRegister.CreateRegister("QUES", 256),
            InstrumentRegister.CreateRegister("QUES_COND", 256)
        }, new [] 
        {
            new InstrumentRegisterRelation("STB", "ESR", 32),
            new InstrumentRegisterRelation("STB", "QUES_COND", 8),
            new InstrumentRegisterRelation("STB", "QUES", 8)
        });

        private event EventHandler<int> privatePowerAdjusted;

        /// <summary>
        /// Occurres when power has adjusted.
        /// </summary>
        public event EventHandler<int> PowerAdjusted
        {
            // Monitoring is started on every subscribe, even when a handler is already attached,
            // so the monitor is running whenever at least one PowerAdjusted or BoardDisconnected
            // handler exists.
            add
            {
                if(!EventSource.IsMonitoring)
                    EventSource.StartMonitoring();

                // The register handler is hooked only for the first subscriber, so the monitor
                // calls onTsRegisterChange once per change no matter how many handlers are
                // attached.
                if(privatePowerAdjusted == null)
                   EventSource.OnRegisterChange += onTsRegisterChange;
                privatePowerAdjusted += value;
            }
            // The register handler is unhooked once the last handler is gone. Monitoring is shared
            // with BoardDisconnected, so it is stopped only when no disconnect handlers remain.
            remove
            {
                privatePowerAdjusted -= value;
                if(privatePowerAdjusted == null)
                {
                    EventSource.OnRegisterChange -= onTsRegisterChange;

                    if(EventSource.IsMonitoring && privateOnDisconnected == null)
                        EventSource.StopMonitoring();
                }
            }
        }

        /// <summary>
        /// Listens for board disconnect events.
        /// </summary>
        private event EventHandler privateOnDisconnected;

        /// <summary>
        /// Setups the board disconnect event.
        /// </summary>
        public event EventHandler BoardDisconnected
        {
            // Same pattern as PowerAdjusted: monitoring starts on any subscribe and the monitor's
            // Disconnected event is hooked only for the first handler.
            add
            {
                if(!EventSource.IsMonitoring)
                    EventSource.StartMonitoring();

                if (privateOnDisconnected == null)
                    EventSource.Disconnected += onBoardDisconnected;
                privateOnDisconnected += value;
            }

            // Removing the last disconnect handler stops the shared monitor only when no
            // PowerAdjusted handlers remain.
            remove
            {
                privateOnDisconnected -= value;
                if (privateOnDisconnected == null)
                {
                    EventSource.Disconnected -= onBoardDisconnected;


                    if(EventSource.IsMonitoring && privatePowerAdjusted == null)
                        EventSource.StopMonitoring();
                }
            }
        }

        /// <summary>
        /// Logs the occurrence of a board disconnect.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onBoardDisconnected(object sender, EventArgs e)
        {
            // Handlers are invoked first and then every subscription is removed, so a disconnect
            // is reported only once and callers must subscribe again after reconnecting.
            Logger.Warning("Board Disconnected.");
            privateOnDisconnected?.Invoke(this, EventArgs.Empty);
            if (privateOnDisconnected == null)
                return;
            // The invocation list is a snapshot, so removing delegates inside the loop does not
            // disturb the iteration. The private field is changed directly, which leaves the
            // monitor hooks and monitoring state as they were.
            foreach(EventHandler ev in privateOnDisconnected.GetInvocationList())
            { 
                privateOnDisconnected -= ev;
            }
        }

        /// <summary>
        /// Call back function which checks the Register change event. Test System does not monitor power adjusted events through SRQ, therefore
        /// we monitor via instrument registers and do controlled error query looking only for specifc power adjusted event.
        /// </summary>
        /// <param name="sender">Command interface calling event.</param>
        /// <param name="model">Instrument register model being checked.</param>
        void onTsRegisterChange(object sender, InstrumentRegisterModel model)
        {
            // The three register lookups are used only for the log line below; the range that
            // decides which events fire comes from a fresh instrument query.
            InstrumentRegister esr = model.FindRegister("ESR");
            InstrumentRegister quesCond = model.FindRegister("QUES_COND");
            InstrumentRegister ques = model.FindRegister("QUES");
            Logger.Info($"onTsRegisterChange()quesEv {ques.Value} quesCond {quesCond.Value} ESR {esr.Value}");

            // Each set bit of the operating-range mask raises a separate event with a 1-based
            // index. For example a mask of 0x5 raises PowerAdjusted with 1 and then with 3.
            int range = GetOpRange();
            if ((range & 0x1) > 0) privatePowerAdjusted?.Invoke(this, 1);
            if ((range & 0x2) > 0) privatePowerAdjusted?.Invoke(this, 2);
            if ((range & 0x4) > 0) privatePowerAdjusted?.Invoke(this, 3);
            if ((range & 0x8) > 0) privatePowerAdjusted?.Invoke(this, 4);
        }

        /// <summary>
        /// Number of decimal places used when formatting power, bandwidth and EIP values in
        /// commands.
        /// </summary>
        private const int Decimals = 3;

        /// <summary>
        /// Responses such as "(1,2),(-10.5,-20.0)" are split on commas and both parentheses, so
        /// each number becomes its own token.
        /// </summary>
        readonly char[] Separators = { ',', '(', ')' };

        /// <summary>
        /// The monitor supplies both register-change and disconnect notifications. Monitoring is
        /// not started here; it starts when the first event handler is attached.
        /// </summary>
        public InstrumentTs(ISynchronizedInstrument instrument, IInstrumentMonitor monitor) : base(instrument)
        {
            this.EventSource = monitor;
        }

        /// <summary>
        /// Define the cell, which is defining the grouping of streams to be used within the test scenario.
        /// You can configure up to four cells, UL1-4 for TsInputCell.UL1-UL4 and four cells, DL1-4 for
        /// TsOutputCell.DL1-DL4.  ScoreBoard-BaseBand groups can be vector grouped together to form a cell.
        /// </summary>
        /// <param name="cellId">1..UL4/DL4.</param>
        /// <param name="streams">boards.ts.InstrStream[0..n-1] formatted values.</param>
        public void DefineInputCell(int cellId, int[] streams)
        {
            Instrument.Command($"INST:DEF UL{cellId},({Keysight.Uxm.Platform.Services.Instruments.Utils.ArrayToString(streams)})");
        }

        /// <summary>
        /// Define the cell, which is defining the grouping of streams to be used within the test scenario.
        /// You can configure up to four cells, UL1-4 for TsInputCell.UL1-UL4 and four cells, DL1-4 for
        /// TsOutputCell.DL1-DL4.  ScoreBoard-BaseBand groups can be vector grouped together to form a cell.
        /// </summary>
        /// <param name="cellId">1..DL4.</param>
        /// <param name="streams">boards.ts.InstrStream[0..n-1] formatted values.</param>
        public void DefineOutputCell(int cellId, int[] streams)
        {
            Instrument.Command($"INST:DEF DL{cellId},({Keysight.Uxm.Platform.Services.Instruments.Utils.ArrayToString(streams)})");
        }

        /// <summary>
        /// Define the cell, which is defining the grouping of streams to be used within the test scenario, with its bandwidth.
        /// You can configure up to four cells, UL1-4 for TsInputCell.UL1-UL4 and four cells, DL1-4 for
        /// TsOutputCell.DL1-DL4.  ScoreBoard-BaseBand groups can be vector grouped together to form a cell.
        /// </summary>
        /// <param name="cellId">1..UL4.</param>
        /// <param name="streams">boards.ts.InstrStream[0..n-1] formatted values.</param>
        /// <param name="bandwidth">bandwidth.</param>
        public void DefineInputCell(int cellId, int[] streams, double bandwidth)
        {
            // NaN stands for "no bandwidth given" and falls back to 20 MHz. The value is sent in
            // MHz, so 20e6 becomes "20.000MHZ" at three decimals.
            if (double.IsNaN(bandwidth))
            {
                bandwidth = 20e6;
            }
            Instrument.Command($"INST:DEF UL{cellId},({Keysight.Uxm.Platform.Services.Instruments.Utils.ArrayToString(streams)}),{Keysight.Uxm.Platform.Services.Instruments.Utils.DoubleToString((bandwidth) / 1e6, Decimals)}MHZ");
        }

        /// <summary>
        /// Define the cell, which is defining the grouping of streams to be used within the test scenario, with its bandwidth.
        /// You can configure up to four cells, UL1-4 for TsInputCell.UL1-UL4 and four cells, DL1-4 for
        /// TsOutputCell.DL1-DL4.  ScoreBoard-BaseBand groups can be vector grouped together to form a cell.
        /// </summary>
        /// <param name="cellId">1..DL4.</param>
        /// <param name="streams">boards.ts.InstrStream[0..n-1] formatted values.</param>
        /// <param name="bandwidth">bandwidth.</param>
        public void DefineOutputCell(int cellId, int[] streams, double bandwidth)
        {
            // NaN falls back to 20 MHz, the same as DefineInputCell; Hz is converted to MHz for
            // the command.
            if (double.IsNaN(bandwidth))
            {
                bandwidth = 20e6;
            }
            Instrument.Command($"INST:DEF DL{cellId},({Keysight.Uxm.Platform.Services.Instruments.Utils.ArrayToString(streams)}),{Keysight.Uxm.Platform.Services.Instruments.Utils.DoubleToString((bandwidth) / 1e6, Decimals)}MHZ");
        }

        /// <summary>
        /// Deletes the uplink cell
        /// </summary>
        /// <param name="cellId">UL1..4</param>
        public void DeleteInputCell(int cellId)
        {
            Instrument.Command($"INST:DEL UL{cellId}");
        }

        /// <summary>
        /// Deletes the downlink cell
        /// </summary>
        /// <param name="cellId">DL1..4</param>
        public void DeleteOutputCell(int cellId)
        {
            Instrument.Command($"INST:DEL DL{cellId}");
        }

        /// <summary>
        /// Do not use. Will be deprecated.
        /// </summary>
        /// <param name="cellId"></param>
        /// <param name="streams"></param>
        public void ReconfigureInputCell(int cellId, int[] streams)
        {
            Instrument.Command($"INST:REC UL{cellId},({Keysight.Uxm.Platform.Services.Instruments.Utils.ArrayToString(streams)})");
        }

        /// <summary>
        /// Do not use. Will be deprecated.
        /// </summary>
        /// <param name="cellId"></param>
        /// <param name="streams"></param>
        public void ReconfigureOutputCell(int cellId, int[] streams)
        {
            Instrument.Command($"INST:REC DL{cellId},({Keysight.Uxm.Platform.Services.Instruments.Utils.ArrayToString(streams)})");
        }

        /// <summary>
        /// Do not use. Will be deprecated.
        /// </summary>
        /// <param name="cellId"></param>
        /// <param name="streams"></param>
        /// <param name="bandwidth"></param>
        public void ReconfigureInputCell(int cellId, int[] streams, double bandwidth)
        {
            // Unlike the Define overloads, NaN bandwidth is not replaced here and is passed
            // straight to the formatter.
            Instrument.Command($"INST:REC UL{cellId},({Keysight.Uxm.Platform.Services.Instruments.Utils.ArrayToString(streams)}),{Keysight.Uxm.Platform.Services.Instruments.Utils.DoubleToString((bandwidth) / 1e6, Decimals)}MHZ");
        }

        /// <summary>
        /// Do not use. Will be deprecated.
        /// </summary>
        /// <param name="cellId"></param>
        /// <param name="streams"></param>
        /// <param name="bandwidth"></param>
        public void ReconfigureOutputCell(int cellId, int[] streams, double bandwidth)
        {
            Instrument.Command($"INST:REC DL{cellId},({Keysight.Uxm.Platform.Services.Instruments.Utils.ArrayToString(streams)}),{Keysight.Uxm.Platform.Services.Instruments.Utils.DoubleToString((bandwidth) / 1e6, Decimals)}MHZ");
        }

        /// <summary>
        /// This command is used to Switch ON, Off the selected Output cell.
        /// </summary>
        /// <param name="cell"> value from DLx</param>
        /// <param name="state">0=OFF, 1=ON</param>
        public void SetOutputState(int cell, int state)
        {
            Instrument.Command($"OUTP:DL{cell}:STAT {state}");
        }

        /// <summary>
        /// Set the state of the specified input cell.
        /// </summary>
        /// <param name="cell"> value from ULx</param>
        /// <param name="state">the state, 0 or 1</param>
        public void SetInputState(int cell, int state)
        {
            // Enabling sends ON, then OFF, then ON again, so the input is always toggled through
            // OFF even when it is already on. Disabling sends only a single OFF.
            if(state == 1)
            {
                Instrument.Command($"INP:UL{cell}:STAT 1");
                Instrument.Command($"INP:UL{cell}:STAT 0");
            }
            Instrument.Command($"INP:UL{cell}:STAT {state}");
        }

        /// <summary>
        /// Return state of TS output cell.
        /// </summary>
        /// <param name="cell"> value from DLx</param>
        /// <returns>0=OFF, 1=ON</returns>
        public CellState GetOutputState(int cell)
        {
            // Only the exact responses "1", "0" and "Error" are recognised; anything else,
            // including whitespace-padded text, throws.
            string response = Instrument.Query($"OUTP:DL{cell}:STAT?");
            if (response == "1") return CellState.ON;
            if (response == "0") return CellState.OFF;
            // An error state is logged and returned rather than thrown, so callers must check for
            // CellState.ERROR.
            if (response == "Error")
            {
                CLogger.WriteLog(ELogLevel.Error, $"Cell {cell} is in ERROR state");
                return CellState.ERROR;
            }
            throw new ArgumentException("Unknown TS output cell State " + response);
        }

        /// <summary>
        /// Return state of TS input cell.
        /// </summary>
        /// <param name="cell"> value from ULx</param>
        /// <returns>0=OFF, 1=ON</returns>
        public CellState GetInputState(int cell)
        {
            string response = Instrument.Query($"INP:UL{cell}:STAT?");
            if (response == "1") return CellState.ON;
            if (response == "0") return CellState.OFF;
            if (response == "Error")
            {
                CLogger.WriteLog(ELogLevel.Error, $"Cell {cell} is in ERROR state");
                return CellState.ERROR;
            }
            throw new ArgumentException("Unknown TS input cell State " + response);
        }

        /// <summary>
        /// Gets the Digital power for a specific stream in a cell.
        /// </summary>
        /// <param name="cell">The Test System cell.</param>
        /// <param name="streamId">The stream id.</param>
        /// <returns>Digital power.</returns>
        public double GetDigitalPower(int cell, int streamId)
        {
            // The response is expected to have the form "(streams),(digital),(rf)". Cutting before
            // the last '(' drops the RF group, so the power read below is the digital group.
            var response = Instrument.Query(string.Format("SOUR:DL{0}:POW?", cell));
            // The -1 also removes the comma that comes before the RF group.
            response = response.Substring(0, response.LastIndexOf('(') - 1);
            var power = Array.ConvertAll(response.Substring(response.LastIndexOf('(')).Split(Separators, StringSplitOptions.RemoveEmptyEntries), Utils.StringToDouble);
            // Substring's second argument is a length, not an end index. It works here because the
            // string starts with '(' at index 0, so the length equals the end index.
            var streams = Array.ConvertAll(response.Substring(response.IndexOf('('), response.LastIndexOf('(')).Split(Separators, StringSplitOptions.RemoveEmptyEntries), Utils.StringToInt);
            // Stream ids and powers are paired by position, so a count mismatch means the response
            // cannot be mapped.
            if (streams.Length != power.Length) throw new ArgumentException("Bad formatted response");
            for (var index = 0; index < streams.Length; index++)
            {
                if (streamId == streams[index]) return power[index];
            }
            // A stream that is not in the cell returns 0, which looks the same as a real 0 dB
            // reading.
            return 0;
        }

        /// <summary>
        /// Used to set the power at which the downlink cells are to be tested.This command is only used to preset the power and does not result in any DUT measurement.
        /// </summary>
        /// <param name="cell">The DL cell (1 - 4).</param>
        /// <param name="streams">The Stream Numbers of the TSInstrStream (1 - 6).</param>
        /// <param name="digital">Array of the digital power values that come in once stream per DL cell.</param>
        /// <param name="rfPower">Array of the Power adjust values Desired RF power.</param>
        /// <exception cref="System.ArgumentException">Arrays are different sizes.</exception>
        public void SetPower(int cell, int[] streams, double[] digital, double[] rfPower)
        {
            var size = streams.Length;
            // The check throws only when both arrays differ in length from streams; if just one of
            // them differs, the command is still sent.
            if (digital.Length != size && rfPower.Length != size) throw new ArgumentException("Lists not same length");
            Instrument.Command(string.Format("SOUR:DL{0}:POW ({1}),({2}),({3})",
                        cell,
                        Utils.ArrayToString(streams),
                        Utils.DoubleToString(digital, Decimals),
                        Utils.DoubleToString(rfPower, Decimals)));
        }

        /// <summary>
        /// Set transmitted power using system counter.
        /// </summary>
        /// <param name="cell">The DL cell (1 - 4).</param>
        /// <param name="streams">The Stream Numbers of the TSInstrStream (1 - 6).</param>
        /// <param name="digital">Desired digital power values.</param>
        /// <param name="rfPower">Desired RF power values.</param>
        /// <param name="systemCounter">System counter at which this value should sent.</param>
        public void SetOutputPowerSystemCounter(int cell, int[] streams, double[] digital, double[] rfPower, ulong systemCounter)
        {
            var size = streams.Length;
            if (digital.Length != size && rfPower.Length != size) throw new ArgumentException("Lists not same length");
            // Any RF power below -140 is sent as negative infinity. This changes the caller's
            // array in place.
            for (int i = 0; i < rfPower.Length; i++)
            {
                if (rfPower[i] < -140)
                {
                    rfPower[i] = double.NegativeInfinity;
                }
            }
            Instrument.Command(string.Format("SOUR:DL{0}:POW:SYSTEM {1},({2}),({3}),({4})",
                        cell,
                        systemCounter,
                        Utils.ArrayToString(streams),
                        Utils.DoubleToString(digital, Decimals),
                        Utils.DoubleToString(rfPower, Decimals)));
        }

        /// <summary>
        /// Set transmitted power using system counter.
        /// </summary>
        /// <param name="cell">The DL cell (1 - 4).</param>
        /// <param name="streams">The Stream Numbers of the TSInstrStream (1 - 6).</param>
        /// <param name="digital">Desired digital power values.</param>
        /// <param name="rfPower">Desired RF power values.</param>
        /// <param name="packet">FPGA packet counter at which this value should sent.</param>
        /// <param name="sample">FPGA sample counter at which this value should sent.</param>
        public void SetOutputPowerPacketSampleCounter(int cell, int[] streams, double[] digital, double[] rfPower, uint packet, uint sample)
        {
            var size = streams.Length;
            if (digital.Length != size && rfPower.Length != size) throw new ArgumentException("Lists not same length");
            // Any RF power below -140 becomes negative infinity, and the caller's array is changed
            // in place.
            for(int i =0;  i < rfPower.Length; i++)
            {
                if (rfPower[i] < -140)
                {
                    rfPower[i] = double.NegativeInfinity;
                }
            }
            // The packet counter comes before the sample counter in the argument order.
            Instrument.Command(string.Format("SOUR:DL{0}:POW:TECH {1},{2},({3}),({4}),({5})",
                        cell,
                        packet,
                        sample,
                        Utils.ArrayToString(streams),
                        Utils.DoubleToString(digital, Decimals),
                        Utils.DoubleToString(rfPower, Decimals)));
        }

        /// <summary>
        /// Gets the Requested recovery power for a stream in a cell.
        /// </summary>
        /// <param name="cell">The Test System cell.</param>
        /// <param name="streamId">The stream id.</param>
        /// <returns>Requested power.</returns>
        public double GetPower(int cell, int streamId)
        {
            var response = Instrument.Query(string.Format("SOUR:DL{0}:POW?", cell));
            // The last parenthesised group, the RF powers, is taken as the power values.
            var power = Array.ConvertAll(response.Substring(response.LastIndexOf('(')).Split(Separators, StringSplitOptions.RemoveEmptyEntries), Utils.StringToDouble);
            // Substring with a length of IndexOf(')') keeps only the first group, assuming the
            // response starts with '('; that group holds the stream ids.
            var streams = Array.ConvertAll(response.Substring(response.IndexOf('('), response.IndexOf(')')).Split(Separators, StringSplitOptions.RemoveEmptyEntries), Utils.StringToInt);
            for (var index = 0; index < streams.Length; index++)
            {
                if (streamId == streams[index]) return power[index];
            }
            return 0;
        }

        /// <summary>
        /// Gets the actual power for a stream in a cell.
        /// </summary>
        /// <param name="cell">The Test System cell.</param>
        /// <param name="streamId">The stream id.</param>
        /// <returns>Actual power.</returns>
        public double GetActualPower(int cell, int streamId)
        {
            var response = Instrument.Query(string.Format("SOUR:DL{0}:POW:ACT?", cell));
            var power = Array.ConvertAll(response.Substring(response.LastIndexOf('(')).Split(Separators, StringSplitOptions.RemoveEmptyEntries), Utils.StringToDouble);
            var streams = Array.ConvertAll(response.Substring(response.IndexOf('('), response.IndexOf(')')).Split(Separators, StringSplitOptions.RemoveEmptyEntries), Utils.StringToInt);
            for (var index = 0; index < streams.Length; index++)
            {
                if (streamId == streams[index]) return power[index];
            }
            return 0;
        }

        /// <summary>
        /// Gets the minimum power for a stream in a cell.
        /// </summary>
        /// <param name="cell">The Test System cell.</param>
        /// <param name="streamId">The stream id.</param>
        /// <returns>Min power.</returns>
        public double GetMinPower(int cell, int streamId)
        {
            var response = Instrument.Query(string.Format("SOUR:DL{0}:POW:MIN?", cell));
            var power = Array.ConvertAll(response.Substring(response.LastIndexOf('(')).Split(Separators, StringSplitOptions.RemoveEmptyEntries), Utils.StringToDouble);
            var streams = Array.ConvertAll(response.Substring(response.IndexOf('('), response.IndexOf(')')).Split(Separators, StringSplitOptions.RemoveEmptyEntries), Utils.StringToInt);
            for (var index = 0; index < streams.Length; index++)
            {
                if (streamId == streams[index]) return power[index];
            }
            return 0;
        }

        /// <summary>
        /// Gets the maximum power for a stream in a cell.
        /// </summary>
        /// <param name="cell">The Test System cell.</param>
        /// <param name="streamId">The stream id.</param>
        /// <returns>Max power.</returns>
        public double GetMaxPower(int cell, int streamId)
        {
            var response = Instrument.Query(string.Format("SOUR:DL{0}:POW:MAX?", cell));
            var power = Array.ConvertAll(response.Substring(response.LastIndexOf('(')).Split(Separators, StringSplitOptions.RemoveEmptyEntries), Utils.StringToDouble);
            var streams = Array.ConvertAll(response.Substring(response.IndexOf('('), response.IndexOf(')')).Split(Separators, StringSplitOptions.RemoveEmptyEntries), Utils.StringToInt);
            for (var index = 0; index < streams.Length; index++)
            {
                if (streamId == streams[index]) return power[index];
            }
            return 0;
        }

        /// <summary>
        /// Sets the Test System input EIP.
        /// </summary>
        /// <param name="cell">Test Systme input cell.</param>
        /// <param name="eipValue">The eip value.</param>
        /// <remarks> This is applied to all connectors within the input cell.</remarks>
        public void SetInputEip(int cell, double eipValue)
        {
            Instrument.Command(string.Format("INP:UL{0}:EIP {1}", cell, Keysight.Uxm.Platform.Services.Instruments.Utils.DoubleToString(eipValue, Decimals)));
        }

        /// <summary>
        /// Sets the Test System input EIP.
        /// </summary>
        /// <param name="cell">Test Systme input cell.</param>
        /// <param name="connectors">vector of connectors.</param>
        /// <param name="eipValues">The vector eip values matching connectors.</param>
        public void SetInputEip(int cell, int[] connectors, double[] eipValues)
        {
            // EIP values go through the plain array formatter, not the three-decimal double
            // formatter used for the single-value overload.
            Instrument.Command(string.Format("INP:UL{0}:EIP:CONN ({1}), ({2})", cell, Utils.ArrayToString(connectors), Utils.ArrayToString(eipValues)));
        }

        /// <summary>
        /// Gets the input cell EIP.
        /// </summary>
        /// <param name="cell">Test System input cell.</param>
        /// <returns></returns>
        public double GetInputEip(int cell)
        {
            return Utils.StringToDouble(Instrument.Query(string.Format("INP:UL{0}:EIP?", cell)));
        }

        /// <summary>
        /// Sets the test system DL Cell Technology packet and sample period.
        /// </summary>
        /// <param name="cell">Test System DL cell</param>
        /// <param name="technologyPacketPeriod">Packet count</param>
        /// <param name="technologySamplePeriod">Sample Count</param>
        public void SetOutputTechnologyPeriod(int cell, uint technologyPacketPeriod, uint technologySamplePeriod)
        {
            Instrument.Command($"SOUR:DL{cell}:TPER {technologyPacketPeriod}, {technologySamplePeriod}");
        }

        /// <summary>
        /// Gets the Test System DL Technology Packet & Sample Period
        /// </summary>
        /// <param name="cell">Test System DL cell</param>
        /// <returns>Technology_Packet_Period and Technology_Sample_Period</returns>
        public int[] GetOutputTechnologyPeriod(int cell)
        {
            return Array.ConvertAll(Instrument.Query($"SOUR:DL{cell}:TPER?").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), Utils.StringToInt);
        }

        /// <summary>
        /// Sets the Test System input cell RF Frequency.
        /// </summary>
        /// <param name="cell">Test Systme input cell.</param>
        /// <param name="frequency">Frequency</param>
        public void SetInputRfFrequency(int cell, double frequency)
        {
            if (!double.IsNaN(frequency))
            {
                // NaN means "leave unchanged", so no command is sent. The frequency is formatted
                // with the invariant culture, not Decimals.
                Instrument.Command(string.Format(CultureInfo.InvariantCulture, "INP:UL{0}:RFFR {1}", cell, frequency));
            }
        }

        /// <summary>
        /// Gets Test System input cell RF Frequency.
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        public double GetInputRfFrequency(int cell)
        {
            // double.Parse with the invariant culture, not Utils.StringToDouble used elsewhere.
            return double.Parse(Instrument.Query(string.Format("INP:UL{0}:RFFR?", cell)), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sets the Test System Output cell RF Frequency.
        /// </summary>
        /// <param name="cell">Test System output cell.</param>
        /// <param name="frequency">Frequency</param>
        public void SetOutputRfFrequency(int cell, double frequency)
        {
            if (!double.IsNaN(frequency))
            {
                Instrument.Command(FormattableString.Invariant($"SOUR:DL{cell}:RFFR {frequency}"));
            }
        }

        /// <summary>
        /// Gets Test System Output cell RF Frequency.
        /// </summary>
        /// <param name="cell">Test System output cell.</param>
        /// <returns>RfFrequency</returns>
        public double GetOutputRfFrequency(int cell)
        {
            return double.Parse(Instrument.Query(string.Format("SOUR:DL{0}:RFFR?", cell)), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sets theTest System input cell RF Frequency using System counter.
        /// </summary>
        /// <remarks>If frequency is NaN command is not sent.</remarks>
        /// <param name="cell">Test System input cell.</param>
        /// <param name="freq">Frequency</param>
        /// <param name="systemCounter">System Counter</param>
        public void SetInputRfFrequencySystemCounter(int cell, double freq, ulong systemCounter)
        {
            if (!double.IsNaN(freq))
            {
                Instrument.Command(FormattableString.Invariant($"INP:UL{cell}:RFFR:SYST {freq}, {systemCounter}"));
            }
        }

        /// <summary>
        /// Sets the Test System output cell RF Frequency using System counter.
        /// </summary>
        /// <remarks>If frequency is NaN command is not sent.</remarks>
        /// <param name="cell">Test System output cell.</param>
        /// <param name="freq">Frequency</param>
        /// <param name="systemCounter">System Counter</param>
        public void SetOutputRfFrequencySystemCounter(int cell, double freq, ulong systemCounter)
        {
            if (!double.IsNaN(freq))
            {
                Instrument.Command(FormattableString.Invariant($"SOUR:DL{cell}:RFFR:SYST {freq}, {systemCounter}"));
            }
        }

        /// <summary>
        /// Gets the Test System input cell offset frequency.
        /// </summary>
        /// <param name="cell"></param>
        /// <returns>offset frequency</returns>
        public double GetInputFrequency(int cell)
        {
            return double.Parse(Instrument.Query(string.Format("INPut:UL{0}:FREQ?", cell)), CultureInfo.InvariantCulture);
        }


        /// <summary>
        /// Gets the Test System Output cell offset frequency.
        /// </summary>
        /// <param name="cell">Test System output cell.</param>
        /// <returns>offset frequency</returns>
        public double GetOutputFrequency(int cell)
        {
            return double.Parse(Instrument.Query($"SOUR:DL{cell}:FREQ?"), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sets the Test System input cell offset frequency.
        /// </summary>
        /// <param name="cell">Test System input cell.</param>
        /// <param name="freq">Offset Frequency.</param>
        public void SetInputOffsetFrequency(int cell, double freq)
        {
            if (!double.IsNaN(freq))
            {
                Instrument.Command(FormattableString.Invariant($"INPut:UL{cell}:FREQ {freq}"));
            }
        }

        /// <summary>
        /// Sets the Test System output cell offset frequency.
        /// </summary>
        /// <param name="cell">Test System output cell.</param>
        /// <param name="freq">Offset Frequency.</param>
        public void SetOutputFrequency(int cell, double freq)
        {
            if (!double.IsNaN(freq))
            {
                Instrument.Command(FormattableString.Invariant($"SOUR:DL{cell}:FREQ {freq}"));
            }
        }

        /// <summary>
        /// Set Test System output cell frequency with system counter.
        /// </summary>
        /// <param name="cell">Test System Output cell.</param>
        /// <param name="freq">frequency.</param>
        /// <param name="systemCounter">FPGA system counter.</param>
        public void SetOutputFrequencySystemCounter(int cell, double freq, ulong systemCounter)
        {
            Instrument.Command(FormattableString.Invariant($"SOUR:DL{cell}:FREQ:SYST {freq}, {systemCounter}"));
        }

        /// <summary>
        /// Set Test System output cell frequency with packet and sample counter.
        /// </summary>
        /// <param name="cell">Test System Output cell.</param>
        /// <param name="freq">Frequency.</param>
        /// <param name="packetCounter">FPGA packet counter.</param>
        /// <param name="sampleCounter">FPGA sample counter.</param>
        public void SetOutputFrequencyPacketSampleCounter(int cell, double freq, uint packetCounter, uint sampleCounter)
        {
            // The sample counter is sent before the packet counter, which is the reverse of the
            // parameter order and of SetOutputPowerPacketSampleCounter.
            Instrument.Command(FormattableString.Invariant($"SOUR:DL{cell}:FREQ:TECH {freq}, {sampleCounter}, {packetCounter}"));
        }

        /// <summary>
        /// Set Test System output cell frequency with sample counter.
        /// </summary>
        /// <param name="cell">Test System Output cell.</param>
        /// <param name="freq">Frequency.</param>
        /// <param name="sampleCounter">FPGA sample counter.</param>
        public void SetOutputFrequencySampleCounter(int cell, double freq, uint sampleCounter)
        {
            Instrument.Command(FormattableString.Invariant($"SOUR:DL{cell}:FREQ:TECH {freq}, {sampleCounter}"));
        }

        /// <summary>
        /// This command sets the phase argument value for the individual streams of the TS IP input side.
        /// If any IP phase argument is NaN then command is not sent.
        /// </summary>
        /// <param name="cell">The cell assigned to the phases arguments.</param>
        /// <param name="streams">Bbstream is assigned to the individual cell.</param>
        /// <param name="phases">Individual phase argument values for each streams</param>
        public void SetInputStreamPhase(int cell, int[] streams, double[] phases)
        {
            // If any phase is NaN, nothing is sent and none of the phases are applied.
            if (!phases.Any(x => double.IsNaN(x)))
            {
                Instrument.Command(string.Format("INPut:UL{0}:PHAS ({1}),({2})",
                               cell,
                               Utils.ArrayToString(streams),
                               string.Join(",", phases.Select(v => v.ToString(CultureInfo.InvariantCulture)))));
            }
        }

        /// <summary>
        /// This query requests the returns the currently used the Phase argument of a given stream in a cell.
        /// </summary>
        /// <param name="cell">The cell assigned to the phases arguments.</param>
        /// <param name="stream">BbStream assigned to a given cell.</param>
        /// <returns>The currently used the phase argument or zero, if the stream assigned.</returns>
        public double GetInputStreamPhase(int cell, int stream)
        {
            var response = Instrument.Query(string.Format("INPut:UL{0}:PHAS?", cell));
            // The last group holds the phases and the group before it holds the stream ids, paired
            // by position.
            var phases = Array.ConvertAll(response.Substring(response.LastIndexOf('(')).Split(Separators, StringSplitOptions.RemoveEmptyEntries), s => double.Parse(s, CultureInfo.InvariantCulture));
            var streams = Array.ConvertAll(response.Substring(response.IndexOf('('), response.LastIndexOf('(')).Split(Separators, StringSplitOptions.RemoveEmptyEntries), Utils.StringToInt);
            for (var index = 0; index < streams.Length; index++)
            {
                if (stream == streams[index]) return phases[index];
            }
            return 0;
        }

        /// <summary>
        /// This query requests the returns the currently used the Phase argument of all connectors in a cell.
        /// </summary>
        /// <param name="cell">The cell assigned to the phases arguments.</param>
        /// <returns>The currently used the phase argument or zero, if the stream assigned.</returns>
        public double[] GetInputStreamPhase(int cell)
        {
            var response = Instrument.Query(string.Format("INPut:UL{0}:PHAS?", cell));
            var phases = Array.ConvertAll(response.Substring(response.LastIndexOf('(')).Split(Separators, StringSplitOptions.RemoveEmptyEntries), s => double.Parse(s, CultureInfo.InvariantCulture));

            return phases;
        }

        /// <summary>
        /// Gets the current back off value on the test system output.
        /// </summary>
        /// <param name="cell">The cell assigned to the nominal power value.</param>
        /// <returns>current backoff used.</returns>
        public double GetBackoff(int cell)
        {
            return double.Parse(Instrument.Query(string.Format("SOUR:DL{0}:POW:BACK?", cell)), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sets the back off value on the test system output. This is applied to the current DL cell setting.
        /// </summary>
        /// <param name="cell">The cell assigned to the nominal power value.</param>
        /// <param name="backoff">The nominal power value.db of backoff.</param>
        public void SetBackoff(int cell, double backoff)
        {
            Instrument.Command(string.Format(CultureInfo.InvariantCulture, "SOUR:DL{0}:POW:BACK {1}", cell, backoff));
        }

        /// <summary>
        /// Gets Correlation state.
        /// </summary>
        /// <param name="cell">Test System output cell.</param>
        /// <returns>Whether or not correlation is enabled.</returns>
        public bool GetCorrelation(int cell)
        {
            int result;
            if (int.TryParse(Instrument.Query(string.Format("SOUR:DL{0}:POW:CORR?", cell)), out result))
            {
                return result == 1;
            }
            throw new ApplicationException("Error while getting TS instrument correlation");
        }

        /// <summary>
        /// Sets Correlation state.
        /// </summary>
        /// <param name="cell">Test System output cell.</param>
        /// <param name="correlation">If correlation is enabled.</param>
        public void SetCorrelation(int cell, bool correlation)
        {
            var state = correlation ? "1" : "0";
            Instrument.Command(string.Format("SOUR:DL{0}:POW:CORR {1}", cell, state));
        }

        /// <summary>
        /// Checks if the input cell is defined.
        /// </summary>
        /// <param name="cell">Test system input cell.</param>
        /// <returns>True if defined.</returns>
        public bool IsInputCellDefined(int cell)
        {
            foreach (var definedCell in GetDefinedCells())
            {
                UplinkCell cellEnum;
                // Cell names such as "UL1" are parsed as UplinkCell ignoring case, and the enum's
                // integer value is compared with cell.
                if (Enum.TryParse(definedCell, true, out cellEnum) && cell == (int)cellEnum)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if the output cell is defined
        /// </summary>
        /// <param name="cell">Test system output cell.</param>
        /// <returns>True if defined.</returns>
        public bool IsOutputCellDefined(int cell)
        {
            foreach (var definedCell in GetDefinedCells())
            {
                DownlinkCell cellEnum;
                if (Enum.TryParse(definedCell, true, out cellEnum) && cell == (int)cellEnum)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the defined cell names in the test system.
        /// </summary>
        /// <returns>The cell names.</returns>
        /// <example>Could return a string like "UL1, UL2, DL1, DL2, DL3, DL4".</example>
        public string[] GetDefinedCells()
        {
            string response = Instrument.Query("INST:CAT?");
            // A response of "" or a bare pair of quotes means no cells are defined.
            if (string.IsNullOrEmpty(response.Replace("\"", string.Empty)))
            {
                return new string[0];
            }
            // Quotes are removed and ',', '(' and ')' are separators, so names may keep surrounding
            // spaces, which the enum parse in the IsDefined checks tolerates.
            return response.Replace("\"", string.Empty).Split(Separators, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Gets the list of defined streams being used on an output cell.
        /// </summary>
        /// <param name="cell">Test system output cell.</param>
        /// <returns>The list of streams numeric id.</returns>
        public int[] GetOutputStreamsDefined(int cell)
        {
            string response = Instrument.Query(string.Format("INST:DEF? DL{0}", cell));
            // An empty or quotes-only response means the cell is not defined, and an empty array
            // is returned.
            if (string.IsNullOrEmpty(response.Replace("\"", string.Empty)))
            {
                return new int[0];
            }
            // if cell is UL and has default bandwidth, it's string is formatted differently ex. "UL1,TsInputStream.TS_In_1,TsInputStream.TS_In_3" no closure parenthesis
            if (response.Last() == ')')
            {
                try
                {
                    return Array.ConvertAll(response.Split(Separators, StringSplitOptions.RemoveEmptyEntries), Utils.StringToInt);
                }
                catch (Exception e)
                {
                    throw new FormatException(response + " is not in correct Format", e);
                }
            }
            else
            {
                var definition = response.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
                // The last token is the bandwidth and is dropped before the ids are parsed.
                definition = definition.Reverse().Skip(1).Reverse().ToArray();
                try
                {
                    return Array.ConvertAll(definition, Utils.StringToInt);
                }
                catch (Exception e)
                {
                    // The message contains the array's type name, not its contents.
                    throw new FormatException(definition + " is not in correct Format", e);
                }

            }
            
        }

        /// <summary>
        /// Gets the Test System input cell bandwidth.
        /// </summary>
        /// <param name="cell"> Input cell value</param>
        /// <returns>The cell bandwidth</returns>
        public double GetInputCellBandwidth(int cell)
        {
            double value = 0.0;
            string response = Instrument.Query($"INST:DEF? UL{cell}");
            if (string.IsNullOrEmpty(response.Replace("\"", string.Empty)))
            {
                throw new FormatException($"INST:DEF? UL{cell} response is not in the correct format. Response: {response}");
            }
            // if cell is UL and has default bandwidth, it's string is formatted differently ex. "UL1,TsInputStream.TS_In_1,TsInputStream.TS_In_3" no closure parenthesis
            if(response.Last() == ')')
            {
                value = 20e6;
            }
            else
            {
                // The trailing token is in MHz; for example "10" is returned as 10e6.
                value = Utils.StringToDouble(response.Split(Separators, StringSplitOptions.RemoveEmptyEntries).Last()) * 1e6;
            }
            return value;
        }

        /// <summary>
        /// Gets the Test System output cell bandwidth.
        /// </summary>
        /// <param name="cell"> Input cell value</param>
        /// <returns>The cell bandwidth</returns>
        public double GetOutputCellBandwidth(int cell)
        {
            double value = 0.0;
            string response = Instrument.Query($"INST:DEF? DL{cell}");
            if (string.IsNullOrEmpty(response.Replace("\"", string.Empty)))
            {
                // The message names UL even though DL was queried.
                throw new FormatException($"INST:DEF? UL{cell} response is not in the correct format. Response: {response}");
            }
            // if cell is UL and has default bandwidth, it's string is formatted differently ex. "UL1,TsInputStream.TS_In_1,TsInputStream.TS_In_3" no closure parenthesis
            if (response.Last() == ')')
            {
                value = 20e6;
            }
            else
            {
                value = Utils.StringToDouble(response.Split(Separators, StringSplitOptions.RemoveEmptyEntries).Last()) * 1e6;
            }
            return value;
        }

        /// <summary>
        /// Gets the list of defined streams being used on an input cell.
        /// </summary>
        /// <param name="cell">Test system input cell.</param>
        /// <returns>The list of streams numeric id.</returns>
        public int[] GetInputStreamsDefined(int cell)
        {
            string response = Instrument.Query(string.Format("INST:DEF? UL{0}", cell));
            if (string.IsNullOrEmpty(response.Replace("\"", string.Empty)))
            {
                return new int[0];
            }
            if (response.Last() == ')')
            {
                try
                {
                    return Array.ConvertAll(response.Split(Separators, StringSplitOptions.RemoveEmptyEntries), Utils.StringToInt);
                }
                catch (Exception e)
                {
                    throw new FormatException(response + " is not in correct Format", e);
                }
            }
            else
            {
                var definition = response.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
                definition = definition.Reverse().Skip(1).Reverse().ToArray();
                try
                {
                    return Array.ConvertAll(definition, Utils.StringToInt);
                }
                catch (Exception e)
                {
                    throw new FormatException(definition + " is not in correct Format", e);
                }

            }
        }

        /// <summary>
        /// Connect Input cell
        /// </summary>
        /// <param name="cell">Test system input cell.</param>
        /// <param name="streams">The stream numeric id.</param>
        /// <param name="connector">The boards.ts.TsInputConnector formatted list.</param>
        public void ConnectInputStreams(int cell, int[] streams, int[] connector)
        {
            Instrument.Command(string.Format("INP:UL{0}:CONN ({1}),({2})",
                                cell,
                                Utils.ArrayToString(streams),
                                Utils.ArrayToString(connector)));
        }

        /// <summary>
        /// Gets connected streams to the indicated cell.
        /// </summary>
        /// <param name="cell">Test system input cell.</param>
        /// <returns>List of connected streams.</returns>
        public int[] GetConnectedInputStreams(int cell)
        {
            var response = Instrument.Query(string.Format("INP:UL{0}:CONN?", cell));
            try
            {
                return Array.ConvertAll(response.Substring(response.LastIndexOf('(')).Split(Separators, StringSplitOptions.RemoveEmptyEntries), Utils.StringToInt);
            }
            catch (Exception e)
            {
                throw new FormatException(response + " is not in correct Format", e);
            }
        }

        /// <summary>
        /// Disconnects indicated cell.
        /// </summary>
        /// <param name="cell">Test system input cell.</param>
        public void DisconnectInputCell(int cell)
        {
            Instrument.Command(string.Format("INP:UL{0}:DISC", cell));
        }

        /// <summary>
        /// Connect an output cell to a channel.
        /// </summary>
        /// <param name="cell">Test system output cell.</param>
        /// <param name="channelName">The HiSlip channel name.</param>
        public void ConnectOutputCell(int cell, string channelName)
        {
            Instrument.Command(string.Format("OUTP:DL{0}:CONN \"{1}\"", cell, channelName));
        }

        /// <summary>
        /// Disconnects the output cell.
        /// </summary>
        /// <param name="cell">Test system output cell.</param>
        public void DisconnectOutputCell(int cell)
        {
            Instrument.Command(string.Format("OUTP:DL{0}:DISC", cell));
        }

        /// <summary>
        /// Assigns one or more test system connectors to a subset of ATS streams.
        /// </summary>
        /// <param name="cellId">Test system cell Id.</param>
        /// <param name="connectors">List of boards.ts.TsOutputConnector values.</param>
        /// <remarks>Order of the list should match the streams defined in the cell.</remarks>
        public void MappingOutputCell(int cellId, int[] connectors)
        {
            string command = string.Format("OUTP:DL{0}:MAPping ({1})", cellId, Utils.ArrayToString(connectors));
            Instrument.Command(command);
        }

        /// <summary>
        /// Gets the Power for each stream defined in the DL cell.
        /// </summary>
        /// <param name="cell">Test System output cell.</param>
        /// <returns>Array of Power values'.</returns>
        public double[] GetPower(int cell)
        {
            var response = Instrument.Query(string.Format("SOUR:DL{0}:POW?", cell));
            try
            {
                return Array.ConvertAll(response.Substring(response.LastIndexOf('(')).Split(Separators, StringSplitOptions.RemoveEmptyEntries), Utils.StringToDouble);
            }
            catch (Exception e)
            {
                throw new FormatException(response + " is not in correct Format", e);
            }
        }

        /// <summary>
        /// Gets the ActualPower for each stream defined in the DL cell.
        /// </summary>
        /// <param name="cell">Test System output cell.</param>
        /// <returns>Array of Actual Power values'.</returns>
        public double[] GetActualPower(int cell)
        {
            var response = Instrument.Query(string.Format("SOUR:DL{0}:POW:ACT?", cell));
            try
            {
                return Array.ConvertAll(response.Substring(response.LastIndexOf('(')).Split(Separators, StringSplitOptions.RemoveEmptyEntries), Utils.StringToDouble);
            }
            catch (Exception e)
            {
                throw new FormatException(response + " is not in correct Format", e);
            }
        }

        /// <summary>
        /// Gets the Minimum power.
        /// </summary>
        /// <param name="cell">Test System output cell.</param>
        /// <returns>Minimum Power value.</returns>
        public double GetMinPower(int cell)
        {
            var response = Instrument.Query(string.Format("SOUR:DL{0}:POW:MIN?", cell));
            // Only the first value of the last group is returned, i.e. the first stream's power.
            return double.Parse(response.Substring(response.LastIndexOf('(')).Split(Separators, StringSplitOptions.RemoveEmptyEntries)[0], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the Maximum power.
        /// </summary>
        /// <param name="cell">Test System output cell.</param>
        /// <returns>Maximum Power value.</returns>
        public double GetMaxPower(int cell)
        {
            var response = Instrument.Query(string.Format("SOUR:DL{0}:POW:MAX?", cell));
            return double.Parse(response.Substring(response.LastIndexOf('(')).Split(Separators, StringSplitOptions.RemoveEmptyEntries)[0], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the compensation delay.
        /// </summary>
        /// <returns>Value of compensation delay.</returns>
        public int GetCompensationDelay()
        {
            return Keysight.Uxm.Platform.Services.Instruments.Utils.StringToInt(Instrument.Query("INPut:CDEL?"));
        }

        /// <summary>
        /// Sets the compensation delay.
        /// </summary>
        /// <param name="delay">Delay time in microseconds.</param>
        public void SetCompensationDelay(int delay)
        {
            Instrument.Command(string.Format("INPut:CDEL {0}", delay));
        }

        /// <summary>
        /// Sets the filter used.
        /// </summary>
        /// <param name="cell">Test System input cell.</param>
        /// <param name="filter">Filter used</param>
        public void SetFilter(int cell, string filter)
        {
            Instrument.Command(string.Format("INPut:UL{0}:FILTER \"{1}\"", cell, filter));
        }

        /// <summary>
        /// Retrieves the filter which is used.
        /// </summary>
        /// <param name="cell">Test System input cell.</param>
        /// <returns>Filter</returns>
        public string GetFilter(int cell)
        {
            return Instrument.Query(string.Format("INPut:UL{0}:FILTER?", cell));
        }

        /// <summary>
        /// Returns the input range.
        /// </summary>
        /// <returns>Register bit mask value.</returns>
        /// <remarks>
        /// This query returns the operating range for the instrument. 
        /// The result is returned as a bit field and is multiplexed to 
        /// the QUEStionable register. 
        /// Use this query to find out whether a specific input power cell 
        /// range is causing the input power level to be out of range.
        /// </remarks>
        public int GetOpRange()
        {
            return Keysight.Uxm.Platform.Services.Instruments.Utils.StringToInt(Instrument.Query("INSTrument:ORANge?"));
        }

        #region AoA

        public void DefineInputAoA(int aoaUl, int[] connectors, double freq)
        {
            // The frequency uses invariant culture formatting, not Decimals.
            Instrument.Command(string.Format(CultureInfo.InvariantCulture, "INST:AOA:DEF ULAOA{0},({1}),{2}", aoaUl, Utils.ArrayToString(connectors), freq));
        }

        public void DefineOutputAoA(int aoaDl, int[] connectors, double freq)
        {
            Instrument.Command(string.Format(CultureInfo.InvariantCulture, "INST:AOA:DEF DLAOA{0},({1}),{2}", aoaDl, Utils.ArrayToString(connectors), freq));
        }

        public void DeleteInputAoA(int aoaUl)
        {
            Instrument.Command(string.Format("INST:AOA:DEL ULAOA{0}", aoaUl));
        }

        public void DeleteOutputAoA(int aoaDl)
        {
            Instrument.Command(string.Format("INST:AOA:DEL DLAOA{0}", aoaDl));
        }

        public void SetInputAoAState(int cell, bool state)
        {
            var estate = state ? "1" : "0";
            Instrument.Command(string.Format("INPut:UL{0}:AOA:ENABle {1}", cell, estate));
        }

        public void SetInputLinkAoA(int cell, int aoaUl)
        {
            Instrument.Command(string.Format("INP:UL{0}:AOA:LINK ULAOA{1}", cell, aoaUl));
        }

        public void SetInputAoARelGains(int aoaUl, double[] relativeGains)
        {
            int decPlaces = 3;
            Instrument.Command(string.Format("INST:AOA:GAINS ULAOA{0},({1})", aoaUl, Utils.DoubleToString(relativeGains, decPlaces)));
        }

        public void SetOutputAoAState(int cell, bool state)
        {
            var estate = state ? "1" : "0";
            Instrument.Command(string.Format("OUTPut:DL{0}:AOA:ENABle {1}", cell, estate));
        }

        public void SetOutputLinkAoA(int cell, int aoaDl)
        {
            Instrument.Command(string.Format("OUTP:DL{0}:AOA:LINK DLAOA{1}", cell, aoaDl));
        }

        public void SetOutputAoARelGains(int aoaDl, double[] relativeGains)
        {
            int decPlaces = 3;
            Instrument.Command(string.Format("INST:AOA:GAINS DLAOA{0},({1})", aoaDl, Utils.DoubleToString(relativeGains, decPlaces)));
        }

        public bool GetInputAoAState(int cell)
        {
            int result;
            // This queries the SOUR: branch even though the enable command uses INPut:.
            if (int.TryParse(Instrument.Query(string.Format("SOUR:UL{0}:AOA:ENABle?", cell)), out result))
            {
                return result == 1;
            }
            throw new ApplicationException(string.Format("Error while getting TS instrument UL{0} AoA mode state", cell));

        }

        public int[] GetInputLinkAoA(int cell)
        {
            var response = Instrument.Query(string.Format("INP:UL{0}:AOA:LINK?", cell));
            var separator = new[] { ',', '(', ')' };
            try
            {
                // Only the last parenthesised group is parsed into link ids.
                return Array.ConvertAll(response.Substring(response.LastIndexOf('(')).Split(separator, StringSplitOptions.RemoveEmptyEntries), Utils.StringToInt);
            }
            catch (Exception e)
            {
                throw new FormatException(response + " is not in correct Format", e);
            }
        }

        public bool GetOutputAoAState(int cell)
        {
            int result;
            if (int.TryParse(Instrument.Query(string.Format("SOUR:DL{0}:AOA:ENABle?", cell)), out result))
            {
                return result == 1;
            }
            throw new ApplicationException(string.Format("Error while getting TS instrument DL{0} AoA mode state", cell));
        }

        public int[] GetOutputLinkAoA(int cell)
        {
            var response = Instrument.Query(string.Format("OUTP:DL{0}:AOA:LINK?", cell));
            var separator = new[] { ',', '(', ')' };
            try
            {
                return Array.ConvertAll(response.Substring(response.LastIndexOf('(')).Split(separator, StringSplitOptions.RemoveEmptyEntries), Utils.StringToInt);
            }
            catch (Exception e)
            {
                throw new FormatException(response + " is not in correct Format", e);
            }
        }

        public int[] GetInputAoADefinition(int aoaUl, out double freq)
        {
            return GetAoADefinition(string.Format("INST:AOA:DEF? ULAOA{0}", aoaUl), out freq);
        }

        public int[] GetOutputAoADefinition(int aoaDl, out double freq)
        {
            return GetAoADefinition(string.Format("INST:AOA:DEF? DLAOA{0}", aoaDl), out freq);
        }

        public double[] GetInputAoARelGains(int aoaUl)
        {
            var response = Instrument.Query(string.Format("INST:AOA:GAINS? ULAOA{0}", aoaUl));
            return Array.ConvertAll(response.Substring(response.LastIndexOf('(')).Split(new[] { ',', '(', ')' }, StringSplitOptions.RemoveEmptyEntries), Utils.StringToDouble);
        }

        public double[] GetOutputAoARelGains(int aoaDl)
        {
            var response = Instrument.Query(string.Format("INST:AOA:GAINS? DLAOA{0}", aoaDl));
            return Array.ConvertAll(response.Substring(response.LastIndexOf('(')).Split(new[] { ',', '(', ')' }, StringSplitOptions.RemoveEmptyEntries), Utils.StringToDouble);
        }

        /// <summary>
        /// Reads back what DefineInputAoA and DefineOutputAoA send: "(connectors),frequency".
        /// </summary>
        private int[] GetAoADefinition(string query, out double freq)
        {
            var response = Instrument.Query(query);
            try
            {
                freq = Utils.StringToDouble(response.Substring(response.LastIndexOf(')') + 1).Trim(',', ' '));
                return Array.ConvertAll(response.Substring(response.IndexOf('('), response.LastIndexOf(')') - response.IndexOf('(')).Split(new[] { ',', '(', ')' }, StringSplitOptions.RemoveEmptyEntries), Utils.StringToInt);
            }
            catch (Exception e)
            {
                throw new FormatException(response + " is not in correct Format", e);
            }
        }

        #endregion

        /// <summary>
        /// Gets the Est Path Gain for a stream in a cell.
        /// </summary>
        /// <param name="cell">The Test System cell.</param>
        /// <param name="streamId">The stream id.</param>
        /// <returns>Gain.</returns>
        public double GetGains(int cell, int streamId)
        {
            var response = Instrument.Query(string.Format("INPut:UL{0}:GAIN?", cell));
            var separator = new[] { ',', '(', ')' };
            var power = Array.ConvertAll(response.Substring(response.LastIndexOf('(')).Split(separator, StringSplitOptions.RemoveEmptyEntries), Utils.StringToDouble);
            // Stream ids come from the first group and gains from the last, paired by position.
            var streams = Array.ConvertAll(response.Substring(response.IndexOf('('), response.LastIndexOf('(')).Split(separator, StringSplitOptions.RemoveEmptyEntries), Utils.StringToInt);
            for (var index = 0; index < streams.Length; index++)
            {
                if (streamId == streams[index]) return power[index];
            }
            // An unknown stream returns 0, which looks the same as a real gain of 0.
            return 0;
        }

        public void SetCompensationDelay(int cellId, int delay)
        {
            Instrument.Command(string.Format("INPut:UL{0}:CDEL {1}", cellId, delay));
        }

        public int GetCompensationDelay(int cellId)
        {
            return Utils.StringToInt(Instrument.Query(string.Format("INPut:UL{0}:CDEL?", cellId)));
        }

        public double[] GetGains(int cell)
        {
            var response = Instrument.Query(string.Format("INPut:UL{0}:GAIN?", cell));
            var separator = new[] { ',', '(', ')' };
            return Array.ConvertAll(response.Substring(response.LastIndexOf('(')).Split(separator, StringSplitOptions.RemoveEmptyEntries), Utils.StringToDouble);
        }

        #region Cleaning
        /// <summary>
        /// Releases the instrument resources
        /// </summary>
        protected void Dispose()
        {
            // Monitoring is stopped unconditionally, whatever handlers are still attached, before
            // the base releases the instrument.
            EventSource.StopMonitoring();
            base.Dispose();
        }
        #endregion
    }
}
