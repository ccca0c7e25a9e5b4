namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Generators
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Keysight.HiSlip.Client.Exceptions;
    using Keysight.InstrumentServices.Common.Domain;
    using Keysight.Uxm.Platform.Boards.Interfaces;
    using Keysight.Uxm.Platform.Logging;
    using Keysight.Uxm.Platform.Services.Instruments.Dispatcher;
    using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
    using Keysight.Uxm.Platform.Services.Instruments.SCPI.Common;
    using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
    using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals;
    using Direction = Keysight.InstrumentServices.Common.Domain.Direction;

    /// <summary>
    /// Manages Keysight Transmitter/Receiver (TS) modules
    /// </summary>
    internal class TsGenerator : ITsGen
    {
        /// <summary>
        /// The TS generator
        /// </summary>
        internal IInstrumentTs2 Instrument;

        /// <summary>
        /// The log/trace utility
        /// </summary>
        protected static System.Diagnostics.TraceSource Logger = TraceManager.Create("TS");

        /// <summary>
        /// The Ts dispatcher event
        /// </summary>
        private readonly TsEventDispatcher tsEventDispatcher;

        /// <summary>
        /// According to Andornia the max output power received from the instrument
        /// </summary>
        private const double ANDR_MAX_POWER = -10;

        /// <summary>
        /// Initializes a new instance of the <see cref="TsGenerator" /> class.
        /// </summary>
        /// <param name="instrument">The instrument.</param>
        /// <param name="rol">The roles.</param>
        public TsGenerator(IInstrumentTs2 instrument, int rol)
        {
            this.UnitId = rol;
            this.Instrument = instrument ?? throw new ArgumentNullException(nameof(instrument));
            this.tsEventDispatcher = new TsEventDispatcher();
        }

        /// <summary>
        /// Gets the unique identifier.
        /// </summary>
        public int UnitId { get; }

        /// <summary>
        /// Occurs when board disconnected.
        /// </summary>
        public event EventHandler BoardDisconnected;

        /// <summary>
        /// Sets the configuration.
        /// </summary>
        /// <param name="signal">The TS signal.</param>
        public void SetConfiguration(Signal signal)
        {
            // The 'as' cast yields null when the signal is not a TsSignal; the null entry is later
            // dropped by OfType, so nothing is sent in that case.
            this.SetConfiguration(new List<TsSignal> { signal as TsSignal });
        }

        /// <summary>
        /// Sets the configuration.
        /// </summary>
        /// <param name="signals">The list of TS signals.</param>
        public void SetConfiguration(IEnumerable<TsSignal> signals)
        {
            // TX settings are always applied before RX settings. Each overload returns without
            // touching the instrument when its filtered list is empty.
            this.SetConfiguration(signals.OfType<TsTxSignal>().ToList());
            this.SetConfiguration(signals.OfType<TsRxSignal>().ToList());
        }

        /// <summary>
        /// Sets the TX configuration.
        /// </summary>
        /// <param name="txSignals">The TX signals.</param>
        public void SetConfiguration(IList<TsTxSignal> txSignals)
        {
            if (txSignals.Any())
            {
                // Only signals with a source connector contribute. This filter must stay the same
                // as the stream selection below, so that power, powercali and uxmStreams remain
                // parallel arrays of equal length and order.
                var power = txSignals.Where(s => s.SourceConnector != null).Select(s => s.DigitalPower).ToArray();
                var powercali = txSignals.Where(s => s.SourceConnector != null).Select(s => s.SourcePower).ToArray();

                // Per-cell settings (frequency, offset, state and the change flags) are read from
                // the first signal only. The AoA gain list is read from the last one.
                var firstSignal = txSignals.First();
                var lastSignal = txSignals.Last();

                Logger.Debug($"Setting configuration for {firstSignal.Cell} with rFFreq: {firstSignal.SourceFrequency} Hz, rFPower: {powercali.ListToString()}, Freq Offset: {firstSignal.FrequencyOffset}");

                // The cell id is converted to the instrument's own cell index, bounded by
                // MAX_CELL. Every instrument call in this class uses such a compensated index,
                // never the raw id.
                var uxmIndex = Utils.GetUXMCompensatedIndex(firstSignal.Cell, UxMValues.MAX_CELL);

                //Set source frequency
                if (firstSignal.FrequencyChanged && !double.IsNaN(firstSignal.SourceFrequency) && !firstSignal.IsAoaEnable)
                {
                    this.Instrument.SetOutputRfFrequency(uxmIndex, firstSignal.SourceFrequency);
                }

                //Set source frequencyOffset
                if (firstSignal.FrequencyOffsetChanged && !double.IsNaN(firstSignal.FrequencyOffset))
                {
                    this.Instrument.SetOutputFrequency(uxmIndex, firstSignal.FrequencyOffset);
                }

                // AoA gains are sent only when a power change is flagged and AoA is on for the
                // cell.
                if (firstSignal.PowerChanged && firstSignal.IsAoaEnable)
                {
                    // AoA entries whose relative gains are all zero are skipped. A null AoA list
                    // results in no gain calls.
                    var aoaList = lastSignal.AoA?.Where(s => s.RelativeGains.Any(g => !MathUtils.Equals(g, 0d))).ToList();

                    foreach (var aoa in aoaList ?? new List<AoaData>())
                    {
                        Logger.Debug($"Setting DL AoA#{aoa.Id} relative gains {string.Join(", ", aoa.RelativeGains)}");
                        this.Instrument.SetOutputAoARelGains(aoa.Id, aoa.RelativeGains.ToArray());
                    }
                }
                //Set dbPower or dbCalibPower, channel and stream count
                if (firstSignal.PowerChanged || firstSignal.DigitalPowerChanged || firstSignal.TimerCounterChanged)
                {
                    // A single NaN in either the digital or the RF power array skips the whole
                    // power update for every stream. No partial update is made.
                    if (!power.Any(x => double.IsNaN(x)) && !powercali.Any(y => double.IsNaN(y)))
                    {
                        // RF powers above ANDR_MAX_POWER are clamped and infinities pass through
                        // unchanged. For example, [-5, -20, -inf] becomes [-10, -20, -inf].
                        var maxAllowedPower = this.CheckMaximunPower(powercali);

                        // Convert streams to UXM index wise ones based
                        var uxmStreams = txSignals.Where(x => x.SourceConnector != null).Select(c => c.Stream).ToArray().GetUXMCompensatedIndex(UxMValues.MAX_CONTROLLER_STREAM_SOURCE).ToArray();

                        // When a timer counter is present, the power change is scheduled through
                        // SetPowerTimer. Otherwise it is applied immediately.
                        if (firstSignal.TimerCounter != null)
                        {
                            // SetPowerTimer compensates its cellId argument itself, so the raw
                            // cell id is passed.
                            this.SetPowerTimer(firstSignal.Cell, uxmStreams, power, maxAllowedPower, firstSignal.TimerCounter);
                        }
                        else
                        {
                            this.Instrument.SetPower(uxmIndex, uxmStreams, power, maxAllowedPower);
                        }
                    }
                }

                //Set state
                if (firstSignal.StateChanged)
                {
                    // The instrument expects the state as 1 (on) or 0 (off).
                    var state = firstSignal.State ? 1 : 0;
                    this.Instrument.SetOutputState(uxmIndex, state);
                }
            }
        }

        /// <summary>
        /// Sets the RX configuration.
        /// </summary>
        /// <param name="rxSignals">The RX signals.</param>
        public void SetConfiguration(IList<TsRxSignal> rxSignals)
        {
            if (rxSignals.Any())
            {
                // As on the TX side, per-cell values come from the first RX signal and AoA gains
                // come from the last one.
                var rxSignal = rxSignals.First();
                var lastRxSignal = rxSignals.Last();

                Logger.Debug($"Setting configuration for {rxSignal.Cell} with rFFreq: {rxSignal.SourceFrequency}Hz, EIP: {rxSignal.SourcePower}, Freq Offset: {rxSignal.FrequencyOffset}");

                var uxmIndex = Utils.GetUXMCompensatedIndex(rxSignal.Cell, UxMValues.MAX_CELL);

                if (rxSignal.PowerChanged && rxSignal.IsAoaEnable)
                {
                    var aoaList = lastRxSignal.AoA?.Where(s => s.RelativeGains.Any(g => !MathUtils.Equals(g, 0d))).ToList();

                    foreach (var aoa in aoaList ?? new List<AoaData>())
                    {
                        // Virtual AoA entries are never sent to the instrument.
                        if (!aoa.IsVirtual)
                        {
                            Logger.Debug($"Setting UL AoA#{aoa.Id} relative gains {string.Join(", ", aoa.RelativeGains)}");
                            this.Instrument.SetInputAoARelGains(aoa.Id, aoa.RelativeGains.ToArray());
                        }
                    }
                }

                // The update runs if any signal has a power change. It is skipped only when every
                // power is NaN, or every power is negative infinity. A mix of NaN and finite
                // values is still sent.
                if (rxSignals.Any(x => x.PowerChanged))
                {
                    if (!rxSignals.All(s => double.IsNaN(s.SourcePower)) &&
                        !rxSignals.All(s => s.SourcePower == double.NegativeInfinity))
                    {
                        // Every RX signal must have a SourceConnector here. Connector ids are
                        // deduplicated before compensation, so several signals on one connector
                        // count as one.
                        var uxmConnectors = rxSignals.Select(c => c.SourceConnector.Id).Distinct().ToArray().GetUXMCompensatedConnectors().ToArray();

                        // Each connector takes the power of its first signal, and later powers on
                        // the same connector are dropped. For example, connectors [1, 1, 2] give
                        // two connectors, with the first and third powers.
                        var eips = rxSignals.GroupBy(x => x.SourceConnector.Id).Select(g => g.First().SourcePower).Take(uxmConnectors.Length).ToArray();

                        this.Instrument.SetInputEip(uxmIndex, uxmConnectors, eips);
                    }
                }

                //Set rFFreq
                if (rxSignal.FrequencyChanged && !double.IsNaN(rxSignal.SourceFrequency) && !rxSignal.IsAoaEnable)
                {
                    this.Instrument.SetInputRfFrequency(uxmIndex, rxSignal.SourceFrequency);
                }

                //Set source frequencyOffset
                if (rxSignal.FrequencyOffsetChanged && !double.IsNaN(rxSignal.FrequencyOffset))
                {
                    this.Instrument.SetInputOffsetFrequency(uxmIndex, rxSignal.FrequencyOffset);
                }

                //Set state
                if (rxSignal.StateChanged)
                {
                    var state = rxSignal.State ? 1 : 0;
                    this.Instrument.SetInputState(uxmIndex, state);
                }
            }
        }

        /// <summary>
        /// Subscribes to power change event.
        /// </summary>
        /// <param name="client">The client.</param>
        public void SubscribesToPowerAdjustedChange(IPlatformServiceEvents client)
        {
            this.Instrument.PowerAdjusted -= this.OnPowerAdjusted;
            this.Instrument.PowerAdjusted += this.OnPowerAdjusted;

            // The dispatcher forwards each PowerAdjusted notification, cast to OutputCellId, to
            // every subscribed client.
            this.tsEventDispatcher.SubscribeClient(client);
        }

        /// <summary>
        /// Unsubscribes to power change event.
        /// </summary>
        /// <param name="client">The client.</param>
        public void UnsubscribesToPowerAdjustedChange(IPlatformServiceEvents client)
        {
            this.tsEventDispatcher.UnsubscribeClient(client);
            if (this.tsEventDispatcher.ClientCount == 0)
            {
                this.Instrument.PowerAdjusted -= this.OnPowerAdjusted;
            }
        }

        private void OnPowerAdjusted(object sender, int cell)
        {
            this.tsEventDispatcher.DispatchOnTsPowerChange((OutputCellId)cell);
        }

        /// <summary>
        /// resets TS card
        /// </summary>
        public void Reset()
        {
            Logger.Debug($"Reset {this.Instrument.Address} instrument...");
            this.Instrument.Reset();
        }

        /// <summary>
        /// Define signal cel to the output of the Tx board
        /// </summary>
        /// <param name="cellId">DUT identifier</param>
        /// <param name="streamId">signal identifier</param>
        /// <param name="bw">The bandwidth.</param>
        public void Define(int cellId, int[] streamId, double bw, Direction direction)
        {
            var index = Utils.GetUXMCompensatedIndex(cellId, UxMValues.MAX_CELL);
            // Directions other than Downlink and Uplink are ignored without an error. Reconfigure
            // throws for them instead.
            switch (direction)
            {
                case Direction.Downlink:
                    // Downlink streams are bounded by the source stream limit. Uplink streams
                    // below use the sink limit.
                    var uxmSource = Utils.GetUXMCompensatedIndex(streamId, UxMValues.MAX_CONTROLLER_STREAM_SOURCE).ToArray();
                    this.Instrument.DefineOutputCell(index, uxmSource, bw);

                    // A newly defined downlink cell starts with every stream at negative infinity,
                    // for both digital and RF power. It stays silent until power is configured.
                    var inactiveValues = new double[streamId.Length];
                    for (int i = 0; i < streamId.Length; i++)
                    {
                        inactiveValues[i] = double.NegativeInfinity;
                    }

                    // The same array is passed as both digital power and RF power.
                    this.Instrument.SetPower(index, uxmSource, inactiveValues, inactiveValues);
                    break;

                case Direction.Uplink:
                    var uxmSink = Utils.GetUXMCompensatedIndex(streamId, UxMValues.MAX_CONTROLLER_STREAM_SINK).ToArray();
                    this.Instrument.DefineInputCell(index, uxmSink, bw);
                    break;
            }
        }

        /// <summary>
        /// Modifies signal cell attributes.
        /// </summary>
        /// <param name="cellId">The cell identifier.</param>
        /// <param name="streamId">The streamer identifier.</param>
        /// <param name="bw">The band frequencty.</param>
        public void Reconfigure(int cellId, int[] streamId, double bw, Direction direction)
        {
            var uxmIndex = Utils.GetUXMCompensatedIndex(cellId, UxMValues.MAX_CELL);

            switch (direction)
            {
                case Direction.Downlink:
                    var uxmSource = Utils.GetUXMCompensatedIndex(streamId, UxMValues.MAX_CONTROLLER_STREAM_SOURCE).ToArray();
                    this.Instrument.ReconfigureOutputCell(uxmIndex, uxmSource, bw);
                    break;
                case Direction.Uplink:
                    var uxmSink = Utils.GetUXMCompensatedIndex(streamId, UxMValues.MAX_CONTROLLER_STREAM_SINK).ToArray();
                    this.Instrument.ReconfigureInputCell(uxmIndex, uxmSink, bw);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, $"{direction} is not a valid direction.");
            }
        }

        /// <summary>
        /// Deletes a cell configuration
        /// </summary>
        /// <param name="cellId">DUT identifier</param>
        public void Delete(int cellId, Direction direction)
        {
            var index = Utils.GetUXMCompensatedIndex(cellId, UxMValues.MAX_CELL);

            // Any other direction is ignored without an error.
            switch (direction)
            {
                case Direction.Downlink:
                    this.Instrument.DeleteOutputCell(index);
                    break;
                case Direction.Uplink:
                    this.Instrument.DeleteInputCell(index);
                    break;
            }
        }

        /// <summary>
        /// Disconnects a cell output from board
        /// </summary>
        /// <param name="cellId">DUT identifier</param>
        public void Disconnect(int cellId, Direction direction)
        {
            var index = Utils.GetUXMCompensatedIndex(cellId, UxMValues.MAX_CELL);

            // Any other direction is ignored without an error.
            switch (direction)
            {
                case Direction.Downlink:
                    this.Instrument.DisconnectOutputCell(index);
                    break;
                case Direction.Uplink:
                    this.Instrument.DisconnectInputCell(index);
                    break;
            }
        }

        /// <summary>
        /// Get bandwith value of the connection  
        /// </summary>
        /// <param name="cellId">DUT identifier</param>
        /// <param name="direction"></param>
        /// <returns>100 MHz | 200 MHz | 400 MHz</returns>
        public double GetBandwidth(int cellId, Direction direction)
        {
            var index = Utils.GetUXMCompensatedIndex(cellId, UxMValues.MAX_CELL);
            double bw;
            switch (direction)
            {
                case Direction.Downlink:
                    bw = this.Instrument.GetOutputCellBandwidth(index);
                    break;
                case Direction.Uplink:
                    bw = this.Instrument.GetInputCellBandwidth(index);
                    break;
                // Internal is listed explicitly only to make it throw like any unknown direction.
                case Direction.Internal:
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, $"{direction} is not a valid direction.");
            }
            return bw;
        }

        /// <summary>
        /// Sets the timer for RfFrequency.
        /// </summary>
        /// <param name="cellId">DUT identifier</param>
        /// <param name="frequency">new rf frequency</param>
        /// <param name="timeCounters">time structure</param>
        /// <param name="direction">TX/RX</param>
        public void SetRfFreqTimer(int cellId, double frequency, TimeCounter timeCounters, Direction direction)
        {
            // Only the system counter is supported for a timed frequency change. A TimeCounter
            // without it is rejected before the instrument is touched.
            if (timeCounters.SystemCounter.HasValue)
            {
                var index = Utils.GetUXMCompensatedIndex(cellId, UxMValues.MAX_CELL);
                switch (direction)
                {
                    case Direction.Downlink:
                        this.Instrument.SetOutputRfFrequencySystemCounter(index, frequency, timeCounters.SystemCounter.Value);
                        break;
                    case Direction.Uplink:
                        this.Instrument.SetInputRfFrequencySystemCounter(index, frequency, timeCounters.SystemCounter.Value);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(direction), direction, $"{direction} is not a valid direction.");
                }
            }
            else
            {
                throw new ArgumentException("No valid value is specified in RfFreqTime structure");
            }
        }

        /// <summary>
        /// Gets global Compensate Delay.
        /// </summary>
        /// <returns>global CDelay</returns>
        public int GetCompensationDelay()
        {
            return this.Instrument.GetCompensationDelay();
        }

        /// <summary>
        /// Gets the compensation delay for a cell.
        /// </summary>
        /// <param name="cellId"></param>
        /// <returns>CDelay for a cell</returns>
        public int GetCompensationDelay(int cellId)
        {
            var uxmIndex = Utils.GetUXMCompensatedIndex(cellId, UxMValues.MAX_CELL);
            return this.Instrument.GetCompensationDelay(uxmIndex);
        }

        /// <summary>
        /// Sets global Compensate Delay.
        /// </summary>
        public void SetCompensationDelay(int CDelay)
        {
            this.Instrument.SetCompensationDelay(CDelay);
        }

        /// <summary>
        /// Sets the compensation delay for a cell.
        /// </summary>
        /// <param name="cellId"></param>
        /// <param name="CDelay"></param>
        public void SetCompensationDelay(int cellId, int CDelay)
        {
            var uxmIndex = Utils.GetUXMCompensatedIndex(cellId, UxMValues.MAX_CELL);
            this.Instrument.SetCompensationDelay(uxmIndex, CDelay);
        }

        /// <summary>
        /// Gets defined cells.
        /// </summary>
        /// <returns>cell ids</returns>
        public string[] GetDefinedCells()
        {
            return this.Instrument.GetDefinedCells();
        }

        /// <summary>
        /// Gets the frequency range.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns>The Range</returns>
        public Range<double> GetFrequencyRange(int channel)
        {
            // The same range, 300 MHz to 6 GHz, is returned for every channel.
            return new Range<double>(300.0 * 1000 * 1000, 6.0 * 1000 * 1000 * 1000);
        }

        /// <summary>
        /// Files the Output Stream mapping to External Cell Connectors
        /// </summary>
        /// <param name="cellId">The cell identifier.</param>
        /// <param name="connectors">The connectors list.</param>
        public void Mapping(int cellId, int[] connectors)
        {
            var uxmIndex = Utils.GetUXMCompensatedIndex(cellId, UxMValues.MAX_CELL);
            // Connector ids are bounded by the controller connector limit, not by the stream
            // limits.
            var uxmConnectors = Utils.GetUXMCompensatedIndex(connectors, UxMValues.MAX_CONTROLLER_CONNECTOR).ToArray();
            this.Instrument.MappingOutputCell(uxmIndex, uxmConnectors);
        }

        /// <summary>
        /// Sets the antenna of arrivals (AoA) state.
        /// </summary>
        /// <param name="cellId">The cell id.</param>
        /// <param name="state">if set to <c>true</c> [state].</param>
        /// <param name="direction">The direction.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">direction - null</exception>
        public void SetAoAState(int cellId, bool state, Direction direction)
        {
            var uxmIndex = Utils.GetUXMCompensatedIndex(cellId, UxMValues.MAX_CELL);
            switch (direction)
            {
                case Direction.Downlink:
                    this.Instrument.SetOutputAoAState(uxmIndex, state);
                    break;
                case Direction.Uplink:
                    this.Instrument.SetInputAoAState(uxmIndex, state);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, $"{direction} is not a valid direction.");
            }
        }

        /// <summary>
        /// Gets the antenna of arrivals (AoA) state.
        /// </summary>
        /// <param name="cellId">The cell id.</param>
        /// <param name="direction">The direction.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentOutOfRangeException">direction - null</exception>
        public bool GetAoAState(int cellId, Direction direction)
        {
            var uxmIndex = Utils.GetUXMCompensatedIndex(cellId, UxMValues.MAX_CELL);
            switch (direction)
            {
                case Direction.Downlink:
                    return this.Instrument.GetOutputAoAState(uxmIndex);
                case Direction.Uplink:
                    return this.Instrument.GetInputAoAState(uxmIndex);
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, $"{direction} is not a valid direction.");
            }
        }

        /// <summary>
        /// links an AoA to a given cell.
        /// </summary>
        /// <param name="cellId">The cell id.</param>
        /// <param name="objAoAId">The object AoA id.</param>
        /// <param name="direction">The direction.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">direction - null</exception>
        public void LinkAoA(int cellId, int objAoAId, Direction direction)
        {
            var uxmIndex = Utils.GetUXMCompensatedIndex(cellId, UxMValues.MAX_CELL);
            switch (direction)
            {
                case Direction.Downlink:
                    this.Instrument.SetOutputLinkAoA(uxmIndex, objAoAId);
                    break;
                case Direction.Uplink:
                    this.Instrument.SetInputLinkAoA(uxmIndex, objAoAId);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, $"{direction} is not a valid direction.");
            }
        }

        /// <summary>
        /// Defines the antenna array of arrivals (AoA)
        /// </summary>
        /// <param name="objAoAId">The object AoA id.</param>
        /// <param name="connectors">The connectors.</param>
        /// <param name="freq">The frequency.</param>
        /// <param name="direction">The direction.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">direction - null</exception>
        public void DefineAoA(int objAoAId, int[] connectors, double freq, Direction direction)
        {
            var uxmConnectors = Utils.GetUXMCompensatedIndex(connectors, UxMValues.MAX_CONTROLLER_CONNECTOR).ToArray();
            switch (direction)
            {
                case Direction.Downlink:
                    this.Instrument.DefineOutputAoA(objAoAId, uxmConnectors, freq);
                    break;
                case Direction.Uplink:
                    this.Instrument.DefineInputAoA(objAoAId, uxmConnectors, freq);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, $"{direction} is not a valid direction.");
            }
        }

        /// <summary>
        /// Gets Frequency for the specified AoA.
        /// </summary>
        /// <param name="objAoAId">The object AoA id.</param>
        /// <param name="direction">The direction.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentOutOfRangeException">direction - null</exception>
        public double GetAoAFrequency(int objAoAId, Direction direction)
        {
            double freq;
            switch (direction)
            {
                case Direction.Downlink:
                    this.Instrument.GetOutputAoADefinition(objAoAId, out freq);
                    break;
                case Direction.Uplink:
                    this.Instrument.GetInputAoADefinition(objAoAId, out freq);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, $"{direction} is not a valid direction.");
            }
            return freq;
        }

        /// <summary>
        /// Deletes the antenna array of arrivals (AoA)
        /// </summary>
        /// <param name="objAoAId">The object AoA id.</param>
        /// <param name="direction">The direction.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">direction - null</exception>
        public void DeleteAoA(int objAoAId, Direction direction)
        {
            switch (direction)
            {
                case Direction.Downlink:
                    this.Instrument.DeleteOutputAoA(objAoAId);
                    break;
                case Direction.Uplink:
                    this.Instrument.DeleteInputAoA(objAoAId);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, $"{direction} is not a valid direction.");
            }
        }

        /// <summary>
        /// Gets the power range.
        /// </summary>
        /// <param name="cellId">The cell identifier.</param>
        /// <returns>The Range</returns>
        public Range<double> GetPowerRange(int cellId)
        {
            // The upper bound is the same cap that CheckMaximunPower applies, so the reported
            // range matches what SetConfiguration will actually send.
            return new Range<double>(-110, ANDR_MAX_POWER);
        }

        /// <summary>
        /// Get the back off value from the module at a given UXM cell.
        /// </summary>
        /// <param name="cellId">The cell identifier.</param>
        /// <returns></returns>
        public double GetBackoff(int cellId)
        {
            var uxmIndex = Utils.GetUXMCompensatedIndex(cellId, UxMValues.MAX_CELL);

            return this.Instrument.GetBackoff(uxmIndex);
        }

        /// <summary>
        /// Set the back off value for the module at a given UXM cell.
        /// </summary>
        /// <param name="cellId">The cell identifier.</param>
        /// <param name="backoff">The backoff value.</param>
        public void SetBackoff(int cellId, double backoff)
        {
            var uxmIndex = Utils.GetUXMCompensatedIndex(cellId, UxMValues.MAX_CELL);

            this.Instrument.SetBackoff(uxmIndex, backoff);
        }

        /// <summary>
        /// Gets the state correlation for the received frames from the bypassed filters, RX1 or RX2.
        /// </summary>
        /// <param name="cellId">The cell identifier.</param>
        /// <returns></returns>
        public bool GetCorrelation(int cellId)
        {
            var uxmIndex = Utils.GetUXMCompensatedIndex(cellId, UxMValues.MAX_CELL);

            return this.Instrument.GetCorrelation(uxmIndex);
        }

        /// <summary>
        /// Sets the state (activate/deactivate) correlation for the received frames from the bypassed filters, RX1 or RX2.
        /// </summary>
        /// <param name="cellId">The cell identifier.</param>
        /// <param name="correlation">if set to <c>true</c> [correlation] will enable.</param>
        public void SetCorrelation(int cellId, bool correlation)
        {
            var uxmIndex = Utils.GetUXMCompensatedIndex(cellId, UxMValues.MAX_CELL);
            this.Instrument.SetCorrelation(uxmIndex, correlation);
        }

        public void SetFrequencyOffsetTimer(int cellId, double frequency, TimeBasedCounter timeCounters)
        {
            // The TS board has no timed frequency offset command.
            throw new NotSupportedException("The TS board has no timed frequency offset.");
        }

        /// <summary>
        /// Sets the power timers
        /// </summary>
        /// <param name="cellId">The cell ID</param>
        /// <param name="streams">The enumerable of streams</param>
        /// <param name="digitalPower">The enumerable of digital power for each streams</param>
        /// <param name="rfPower">The enumerable of RF power for each streams</param>
        /// <param name="timeCounters">The timers correspond to steam power</param>
        public void SetPowerTimer(int cellId, IEnumerable<int> streams, double[] digitalPower, double[] rfPower, TimeBasedCounter timeCounters)
        {
            var uxmIndex = Utils.GetUXMCompensatedIndex(cellId, UxMValues.MAX_CELL);

            // The system counter takes precedence. Packet and sample counters are used only when
            // both are set. If only one of them is set, the call throws.
            if (timeCounters.SystemCounter.HasValue)
            {
                this.Instrument.SetOutputPowerSystemCounter(uxmIndex, streams.EnumToIntArr(), digitalPower, rfPower, timeCounters.SystemCounter.Value);
            }
            else if (timeCounters.Packet.HasValue && timeCounters.Sample.HasValue)
            {
                this.Instrument.SetOutputPowerPacketSampleCounter(uxmIndex, streams.EnumToIntArr(), digitalPower, rfPower, timeCounters.Packet.Value, timeCounters.Sample.Value);
            }
            else
            {
                throw new ArgumentException("No valid value is specified in TimeCounter structure");
            }
        }

        /// <summary>
        /// Gets the stream power.
        /// </summary>
        /// <param name="cellId">The cell identifier.</param>
        /// <returns></returns>
        public IEnumerable<StreamPower> GetStreamPower(int cellId)
        {
            var uxmIndex = Utils.GetUXMCompensatedIndex(cellId, UxMValues.MAX_CELL);
            // The stream list is taken from the instrument, so the result covers only the streams
            // defined for the cell.
            var streams = this.Instrument.GetOutputStreamsDefined(uxmIndex);

            return this.GetStreamPower(cellId, streams);
        }

        /// <summary>
        /// Gets the stream power.
        /// </summary>
        /// <param name="cellId">The cell identifier.</param>
        /// <param name="streams">The streams.</param>
        /// <returns></returns>
        public IEnumerable<StreamPower> GetStreamPower(int cellId, int[] streams)
        {
            var uxmIndex = Utils.GetUXMCompensatedIndex(cellId, UxMValues.MAX_CELL);

            var streamPowerList = new StreamPower[streams.Length];

            for (int i = 0; i < streams.Length; i++)
            {
                // Stream ids are passed to the instrument as given, without index compensation.
                // Each stream needs three instrument queries.
                var maxPower = this.Instrument.GetMaxPower(uxmIndex, streams[i]);
                var minPower = this.Instrument.GetMinPower(uxmIndex, streams[i]);

                streamPowerList[i] = new StreamPower
                {
                    Id = (OutputStreamId)streams[i],
                    ActualPower = this.Instrument.GetActualPower(uxmIndex, streams[i]),
                    MaxPower = maxPower,
                    MinPower = minPower,
                    Range = new Range()
                    {
                        To = maxPower,
                        From = minPower,
                    },
                };
            }

            return streamPowerList;
        }

        /// <summary>
        /// Connects the streams to external connectors
        /// </summary>
        /// <param name="cellId">The cell Id</param>
        /// <param name="streamsId">The list of stream id</param>
        /// <param name="connectors">The list of connectors (RF1, RF2, RF3 or RF4)</param>
        public void Connect(int cellId, int[] streamsId, int[] connectors)
        {
            var uxmIndex = Utils.GetUXMCompensatedIndex(cellId, UxMValues.MAX_CELL);
            // Input streams are bounded by the sink stream limit.
            var uxmStreams = Utils.GetUXMCompensatedIndex(streamsId, UxMValues.MAX_CONTROLLER_STREAM_SINK).ToArray();
            var uxmConnectors = Utils.GetUXMCompensatedIndex(connectors, UxMValues.MAX_CONTROLLER_CONNECTOR).ToArray();
            this.Instrument.ConnectInputStreams(uxmIndex, uxmStreams, uxmConnectors);
        }

        /// <summary>
        /// Gets the stream phase.
        /// </summary>
        /// <param name="cellId"></param>
        /// <param name="streamsId"></param>
        /// <returns></returns>
        public double[] GetPhase(int cellId, int[] streamsId)
        {
            var uxmIndex = Utils.GetUXMCompensatedIndex(cellId, UxMValues.MAX_CELL);
            return this.Instrument.GetInputStreamPhase(uxmIndex);
        }

        /// <summary>
        /// Sets the stream phase.
        /// </summary>
        /// <param name="cellId">The cell identifier.</param>
        /// <param name="streamsId">The streams identifier.</param>
        /// <param name="phase">The phase.</param>
        public void SetPhase(int cellId, int[] streamsId, double[] phase)
        {
            var uxmStreams = Utils.GetUXMCompensatedIndex(streamsId, UxMValues.MAX_CONTROLLER_STREAM_SINK).ToArray();
            // Duplicate stream ids are rejected after compensation and before any instrument call.
            // Two ids that map to the same index therefore also count as duplicates.
            if ((uxmStreams.Length - uxmStreams.Distinct().Count()) > 0)
            {
                throw new ArgumentException("Some defined streams Ids are equals.");
            }

            var uxmIndex = Utils.GetUXMCompensatedIndex(cellId, UxMValues.MAX_CELL);
            this.Instrument.SetInputStreamPhase(uxmIndex, uxmStreams, phase);
        }

        /// <summary>
        /// Gets the stream phase.
        /// </summary>
        /// <param name="cellId">The cell identifier.</param>
        /// <param name="streamId">The streams identifier.</param>
        /// <returns></returns>
        public double GetStreamPhase(int cellId, int streamId)
        {
            var uxmIndex = Utils.GetUXMCompensatedIndex(cellId, UxMValues.MAX_CELL);
            return this.Instrument.GetInputStreamPhase(uxmIndex, streamId);
        }

        /// <summary>
        /// Gets the TS filter (RX1 or RX2) value.
        /// </summary>
        /// <param name="cellId">The cell identifier.</param>
        /// <returns></returns>
        public InputFilter GetFilter(int cellId)
        {
            var uxmIndex = Utils.GetUXMCompensatedIndex(cellId, UxMValues.MAX_CELL);

            InputFilter filter;
            // If the instrument's reply does not parse as an InputFilter, the default enum value
            // is returned and no error is raised.
            Enum.TryParse(this.Instrument.GetFilter(uxmIndex), out filter);

            return filter;
        }

        /// <summary>
        /// Sets the TS filter (RX1 or RX2) value.
        /// </summary>
        /// <param name="cellId">The cell identifier.</param>
        /// <param name="filter">if set to <c>true</c> [filter].</param>
        public void SetFilter(int cellId, InputFilter filter)
        {
            var uxmIndex = Utils.GetUXMCompensatedIndex(cellId, UxMValues.MAX_CELL);
            // The enum name is sent as the filter value, so the enum member names must match what
            // the instrument accepts.
            this.Instrument.SetFilter(uxmIndex, filter.ToString());
        }

        /// <summary>
        /// Gets the gain in dB.
        /// </summary>
        /// <param name="cellId">The cell identifier.</param>
        /// <returns></returns>
        public double[] GetGain(int cellId)
        {
            var uxmIndex = Utils.GetUXMCompensatedIndex(cellId, UxMValues.MAX_CELL);
            return this.Instrument.GetGains(uxmIndex);
        }

        /// <summary>
        /// Gets the gain in linear scale.
        /// </summary>
        /// <param name="cellId">The cell identifier.</param>
        /// <returns></returns>
        public double GetGain(int cellId, int streamId)
        {
            var uxmIndex = Utils.GetUXMCompensatedIndex(cellId, UxMValues.MAX_CELL);
            return this.Instrument.GetGains(uxmIndex, streamId);
        }

        /// <summary>
        /// Tries to the connect to HiSlip server.
        /// </summary>
        private void TryConnect()
        {
            // The connection attempt runs in the background and the caller does not wait for it.
            // Only HiSlipException is caught and logged; any other exception stays in the
            // unobserved task.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    this.Instrument.Connect();
                    Logger.Debug($"TS Generator UnitId:{this.UnitId} connected successfully.");
                }
                catch (HiSlipException ex)
                {
                    Logger.Warning($"TS Generator UnitId:{this.UnitId} cannot be connected to board. {ex}");
                }
            });
        }

        /// <summary>
        /// Checks the Maximun instantaneous output Power according to documentation Andornia features
        /// </summary>
        /// <param name="power"> The original power</param>
        /// <returns>The corrected power</returns>
        private double[] CheckMaximunPower(double[] power)
        {
            // The output keeps the input's length and order, so it remains parallel to the stream
            // and digital power arrays.
            List<double> maxAllowedPower = new List<double>();

            foreach (var p in power)
            {
                // Infinite values, such as negative infinity for an inactive stream, are kept as
                // they are and never clamped.
                if (!double.IsInfinity(p))
                {
                    // Values equal to the cap are accepted as they are. Only values strictly
                    // greater than the cap are clamped, with a warning for each.
                    if (p > ANDR_MAX_POWER)
                    {
                        Logger.Warning(string.Format("Max power reached. Power limited to the maximum ({0})", ANDR_MAX_POWER));

                        maxAllowedPower.Add(ANDR_MAX_POWER);
                    }
                    else
                    {
                        maxAllowedPower.Add(p);
                    }
                }
                else
                {
                    maxAllowedPower.Add(p);
                }
            }

            return maxAllowedPower.ToArray();
        }
    }
}
