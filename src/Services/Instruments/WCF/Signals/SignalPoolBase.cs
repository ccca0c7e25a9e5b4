namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Signals
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Logging;
    using Model.Interface;
    using Model.RF;
    using Keysight.InstrumentServices.Abstractions;
    using Keysight.InstrumentServices.Common.Domain;
    using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
    using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals.Interfaces;
    using Keysight.Uxm.Platform.Logging;
    using Connector = Keysight.InstrumentServices.Common.Domain.Connector;
    using ConnectorId = Keysight.InstrumentServices.Common.Domain.ConnectorId;
    using Direction = Keysight.InstrumentServices.Common.Domain.Direction;

    /// <summary>
    /// This abstract class is used to perform common operations on generic signal lists.
    /// </summary>
    public abstract class SignalPoolBase : ISignalPool
    {
        private const double FrequencyStepMhz = 10000000; // 10 MHz
        private const double MimimumPower = -150;

        protected static TraceSource Logger = TraceManager.Create("SignalPool");

        private readonly Dictionary<ConnectorId, double> centralFreqPool;
        private readonly Dictionary<ConnectorId, bool> connectorState;
        private readonly List<Signal> pool;
        private readonly Dictionary<Signal, IGenerator> generators;
        private readonly Dictionary<int, Tuple<uint, bool>> unitPllState;
        private readonly ISystemConfiguration configuration;
        private readonly RFModel RFModel;
        private readonly IExternalCompensation externalCompensation;
        private static readonly Range<double> uxmRxPowerRange = new Range<double>(-110, +34);

        /// <summary>
        /// Initializes a new instance of the <see cref="SignalPoolBase"/> class.
        /// </summary>
        /// <param name="configuration">The system configuration.</param>
        /// <param name="rfModel">The RF model.</param>
        /// <param name="rfManager">The RF manager.</param>
        /// <param name="externalCompensation">The external compensation module.</param>
        public SignalPoolBase(ISystemConfiguration configuration, RFModel rfModel, IRfManager rfManager, IExternalCompensation externalCompensation)
        {
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this.RFModel = rfModel ?? throw new ArgumentNullException(nameof(rfModel));
            this.RfManager = rfManager ?? throw new ArgumentNullException(nameof(rfManager));
            this.externalCompensation = externalCompensation ?? throw new ArgumentNullException(nameof(externalCompensation));

            this.pool = new List<Signal>();
            this.generators = new Dictionary<Signal, IGenerator>();
            this.centralFreqPool = new Dictionary<ConnectorId, double>();
            this.connectorState = new Dictionary<ConnectorId, bool>();
            this.unitPllState = new Dictionary<int, Tuple<uint, bool>>();

            foreach (var id in Enum.GetValues(typeof(ConnectorId)).Cast<ConnectorId>().Distinct())
            {
                this.centralFreqPool.Add((ConnectorId)id, double.NaN);
                this.connectorState.Add((ConnectorId)id, false);
            }
        }

        /// <summary>
        /// Occurs when [connection state changed].
        /// </summary>
        public event ConnectorStateEventHandler ConnectorStateChanged;

        public IRfManager RfManager { get; }

        /// <summary>
        /// This method adds the signal and its generator to the pool.
        /// </summary>
        /// <param name="signal">The signal that is to be added to the pool.</param>
        /// <param name="generator">The generator that is to be added mapped.</param>
        public void Add(Signal signal, IGenerator generator)
        {
            this.pool.Add(signal);
            this.generators.Add(signal, generator);
        }

        /// <summary>
        /// This method removes the signal and its generator from the pool.
        /// </summary>
        /// <param name="signal">The signal that is to be removed from the pool.</param>
        public void Remove(Signal signal)
        {
            this.pool.Remove(signal);
            this.generators.Remove(signal);
        }

        /// <summary>
        /// This method fetches all the signals in the pool.
        /// </summary>
        /// <returns>A list of signals present in the pool.</returns>
        public IEnumerable<Signal> GetAll()
        {
            return this.pool.ToList();
        }

        /// <summary>
        /// This method finds a particular signal in the pool that matches with the predicate function supplied.
        /// </summary>
        /// <param name="predicate">The function that is used search for the signal in the pool.</param>
        /// <returns>A certain signal that matches the predicate function.</returns>
        public Signal Find(Func<Signal, bool> predicate)
        {
            return this.pool.FirstOrDefault(predicate);
        }

        /// <summary>
        /// This method finds a particular signal in the pool that matches with the predicate function supplied.
        /// </summary>
        /// <param name="predicate">The function that is used search for the signal in the pool.</param>
        /// <returns>A certain signal that matches the predicate function.</returns>
        public IEnumerable<Signal> FindAll(Func<Signal, bool> predicate)
        {
            return this.pool.Where(predicate).ToList();

        }

        /// <summary>
        /// This method finds a particular signal of a particular type in the pool that matches with the predicate function supplied.
        /// </summary>
        /// <param name="predicate">The function that is used search for the signal in the pool.</param>
        /// <typeparam name="TInput">The generic type from which the signals are obtained from the pool.</typeparam>
        /// <returns>A Certain signal that matches the predicate function.</returns>
        public TInput Find<TInput>(Func<TInput, bool> predicate) where TInput : Signal
        {
            return this.pool.OfType<TInput>().FirstOrDefault(predicate);
        }

        /// <summary>
        /// This method finds  all the signal of a particular type in the pool that matches with the predicate function supplied.
        /// </summary>
        /// <typeparam name="TInput">The predicate function that is used to search for the signal in the pool.</typeparam>
        /// <returns>A list of signals in the pool that matched the type specified in the argument.</returns>
        public IEnumerable<TInput> FindAll<TInput>() where TInput : Signal
        {
            return this.pool.OfType<TInput>().ToList();
        }

        /// <summary>
        /// This method finds a particular signal of a particular type in the pool that matches with the predicate function supplied.
        /// </summary>
        /// <typeparam name="TInput">The generic type from which the signals are obtained from the pool.</typeparam>
        /// <param name="predicate">The function that is used search for the signal in the pool.</param>
        /// <returns>A certain signal that matches the predicate function.</returns>
        public IEnumerable<TInput> FindAll<TInput>(Func<TInput, bool> predicate) where TInput : Signal
        {

            return this.pool.OfType<TInput>().Where(predicate).ToList();

        }

        public void ClearSignals<TInput>() where TInput : Signal
        {
            foreach (var signal in this.pool.OfType<TInput>())
            {
                signal.ClearSignal();
            }
        }

        public void ClearSignals<TInput>(Func<TInput, bool> predicate) where TInput : Signal
        {
            foreach (var signal in this.pool.OfType<TInput>().Where(predicate))
            {
                signal.ClearSignal();
            }
        }

        /// <summary>
        /// This method reconfigures all the signals in the pool.
        /// </summary>
        /// <param name="connectors">List of connectors to configure.</param>
        /// <exception cref="ArgumentOutOfRangeException">When a signal target power or frequency cannot be achieved.</exception>
        public void ReconfigureSignals(IEnumerable<Connector> connectors)
        {
            Dictionary<Connector, bool> instruments = new Dictionary<Connector, bool>();

            // Each connector is configured in full, including its PLL update, before the
            // generators are configured below. The generators then see the source values that the
            // RF path settles.
            foreach (Connector connector in connectors.Where(x => x != null))
            {
                instruments.Add(connector, ConfigureConnector(connector));
                UpdateGeneratorsPllsState(connector);
            }

            // Configure all the signals that need to be configured after
            // instruments configurations.
            List<Signal> signalsNeedToConfigure = 
                FindAll(s => s.ConfigurationNeeded && connectors.Contains(s.TargetConnector)).ToList();

            if (signalsNeedToConfigure.Any())
            {
                ConfigureSignals(signalsNeedToConfigure, connectors);
            }

            // Throws only after all connectors and generators have been configured, so the
            // hardware keeps the adjusted powers even when the call reports failure.
            if (instruments.Any(c => !c.Value))
            {
                // Connectors that did not reach the target power on the first configuration step.
                var affectedConnectors = (from c in instruments where !c.Value select c.Key);

                // All signals on those connector that could not be configured due
                // to power or frequency limits.
                var signals = FindAll(s => affectedConnectors.Contains(s.TargetConnector)).ToList();

                throw new ArgumentOutOfRangeException(
                    "Power",
                    "Target power could not be achieved on connectors " + string.Join(", ", affectedConnectors) + ". Configured powers: (" + string.Join(", ", signals.Select(s => s.TargetPower)) + ")dBm");
            }
        }

        /// <summary>
        /// This method performs the mapping between tx and the connectors
        /// </summary>
        /// <param name="signal">The signal on which the mapping has to be performed.</param>
        /// <param name="connector">The connector to which the tx has to be mapped.</param>
        /// <param name="maxChannels">The maximum no: of channels that the system supports.</param>
        public virtual void SetUpMappingConnectors(Signal signal, ConnectorId connector, int maxChannels)
        {
            // Picks the lowest source connector id the channel may use. Channels are split into
            // blocks of maxChannels + 1, and each block moves the start by 8. For example, with
            // maxChannels 7, channel 9 gives (9 / 8) * 8 + 1 = 9, using integer division.
            int connectorIndex = ((signal.Channel / (maxChannels + 1)) * 8) + 1;
            if (connector != ConnectorId.None)
            {
                var connectors = this.configuration.GetSourceConnectors(connector, signal.Direction);

                // Source connector not found, connector not available in the system.
                if (!connectors.Any())
                {
                    throw new ArgumentException($"Connector ({connector}) not available in the system.");
                }

                // Only external connectors can be the target. If none matches, the target
                // connector is whatever FindConnector returns for no match.
                signal.TargetConnector = this.configuration.FindConnector(c => c.External && c.Id == connector);

                Connector sourceConnector;
                try
                {
                    // Takes the first source connector whose id is at least the computed index.
                    // First throws InvalidOperationException when there is none, and that is
                    // rewrapped as an ArgumentException.
                    sourceConnector = connectors.First(c => (int)c.Id >= connectorIndex);
                    signal.SourceConnector = sourceConnector;
                }
                catch (InvalidOperationException ex)
                {
                    throw new ArgumentException($"Channel {signal.Channel} cannot be mapped to connector {connector}.", ex);
                }
            }
            else
            {
                signal.TargetConnector = null;
                signal.SourceConnector = null;
            }
        }

        /// <summary>
        /// This method is invoked when the connection state is changed during the configuration.
        /// </summary>
        protected virtual void OnConnectionStateChanged(ConnectorStateEventArgs e)
        {
            this.ConnectorStateChanged?.Invoke(this, e);
        }

        /// <summary>
        /// It does the RF configuration for the specified connector.
        /// </summary>
        /// <param name="connector">In what connector we want to do the configuration.</param>
        /// <param name="centralFrequency">The expected central frequency.</param>
        /// <param name="signals">Which signals will be used for the configuration.</param>
        /// <returns>That case if the configuration reached the final power.</returns>
        protected virtual bool EnsureRfConfiguration(Connector connector, double centralFrequency, IEnumerable<Signal> signals)
        {
            // Throws before any hardware change when a target frequency falls outside the
            // connector bandwidth around the central frequency.
            ValidateConnectorBandwidth(connector, centralFrequency, signals);

            // Check if all Types of signals have been configured to a previous process. True means it has been configured already.
            Dictionary<Type, bool> configurationStatus = signals.Select(x => x.GetType()).Distinct().ToDictionary(t => t, t => false);

            var result = true;

            // How far each signal's achieved power lay outside its range on the previous pass.
            var previousMiss = new Dictionary<Signal, double>();

            // Locks on the connector object, so configurations of the same connector from
            // different threads are serialised. That includes associated connectors configured
            // from ConfigureRf.
            lock (connector)
            {
                // Runs until every signal type reaches its power range. Each pass moves a type's
                // target power by 0.5 dB and sets the configuration again, as long as that brings
                // the achieved power closer to the range.
                while (!configurationStatus.Values.All(v => v))
                {
                    // On these connectors there is no RF manager call. Source values are copied
                    // from the targets, so the average equals the final power and the loop
                    // normally ends after one pass if that power is in range.
                    if (connector.IsAndromeda())
                    {
                        // For Andromeda we do not care about the achieved power or frequency so we can directly
                        // take the target values as the source values for all the signals
                        foreach (var signal in signals)
                        {
                            signal.SourceFrequency = signal.TargetFrequency;
                            signal.SourcePower = signal.FinalPower;
                        }
                    }
                    else
                    {
                        // Setting up the RF configuration according to the current configuration status
                        this.RfManager.SetConfiguration(connector.Id, centralFrequency, signals);
                    }

                    foreach (var group in signals.GroupBy(s => s.GetType()))
                    {
                        // Checking if for each type of signal, the average power has been achieved
                        double achievedPower = group.Select(s => s.SourcePower).PowerAverage();

                        foreach (var signal in group)
                        {
                            Range<double> powerRange = this.GetPowerRange(signal);
                            double miss = Math.Max(powerRange.From - achievedPower, achievedPower - powerRange.To);
                            bool closer = !previousMiss.TryGetValue(signal, out var lastMiss) || miss < lastMiss;
                            previousMiss[signal] = miss;
                            // Every signal in the group is tested against the same group average.
                            // Each signal uses its own range, so a type can be marked done even
                            // when another signal of that type is still stepping.
                            if (powerRange.IsIn(achievedPower))
                            {
                                configurationStatus[signal.GetType()] = true;
                            }
                            else if (!closer)
                            {
                                // The last step did not bring the achieved power closer, so the
                                // hardware cannot reach the range: stepping stops for this type and
                                // the result is false.
                                configurationStatus[signal.GetType()] = true;
                                result = false;
                                Logger.Warning($"Power {achievedPower:F4} dbm could not be brought into range at {connector} for {signal.GetType().Name}");
                            }
                            else if (achievedPower > powerRange.To)
                            {
                                // The achieved power is above the range, so the target drops by
                                // 0.5 dB and the next pass retries. For example, an achieved 35
                                // dBm against an upper limit of 34 dBm leads to a target 0.5 dB
                                // lower. The result becomes false, so the caller treats this
                                // connector as not having reached its target power.
                                signal.TargetPower -= 0.5;
                                result = false;
                                Logger.Warning($"Power {achievedPower:F4} dbm could not be achieved at {connector} for {signal.GetType().Name}, trying with {achievedPower - 0.5:F4}");
                            }
                            else if (achievedPower < powerRange.From)
                            {
                                // The achieved power is below the range, so the target rises by
                                // 0.5 dB. The result is false as well, and ReconfigureSignals then
                                // throws for this connector after the pass.
                                signal.TargetPower += 0.5;
                                result = false;
                                Logger.Warning($"Power {achievedPower:F4} dbm could not be achieved at {connector} for {signal.GetType().Name}, trying with {achievedPower + 0.5:F4}");
                            }
                        }
                    }
                }

                // Set the spectral flatness table on the RF Model
                foreach (Connector c in this.configuration.GetSourceConnectors(connector.Id, signals.First().Direction))
                {
                    this.ApplySpectralFlatness(
                        c, 
                        connector, 
                        signals.First().SourceFrequency, 
                        centralFrequency, 
                        signals.First().Direction);
                }

                // Stored after flatness is applied. ApplySpectralFlatness compares against the
                // previously stored central frequency, so this assignment must come after it, or
                // the flatness table would never be recomputed.
                this.centralFreqPool[connector.Id] = centralFrequency;

                // Only runs after the loop, so AoA data gets the final source powers and not the
                // intermediate retry values.
                this.UpdateAoASourcePower(connector.Id, signals);
            }

            return result;
        }

        /// <summary>
        /// Set the spectrum inversion for the signal
        /// </summary>
        /// <param name="signal">The signal to configure.</param>
        /// <param name="centralFrequency">The central frequency when configuring the RF.</param>
        protected virtual void ConfigureSpectrumInversion(Signal signal, double centralFrequency)
        {
            /* Spectrum Inversion does not apply for Andromeda */
            if (!signal.TargetConnector.IsAndromeda())
            {
                bool isSpectrumInverted = this.UpdateSpectrumInversion(signal, centralFrequency);
                signal.TargetConnector.SpectrumInversion = isSpectrumInverted;

                if (signal is TsSignal tsSignal)
                {
                    // Each associated connector gets inversion from its first source connector to
                    // the last connector on its path, evaluated at the signal's target frequency
                    // and not at the central frequency.
                    foreach (ConnectorId id in tsSignal.AssociatedConnectors)
                    {
                        Connector targetConnector = this.configuration.GetPath(id, tsSignal.Direction).Connectors.Last();
                        ConnectorId sourceId = this.configuration.GetSourceConnectors(id, tsSignal.Direction).First().Id;
                        targetConnector.SpectrumInversion = this.UpdateSpectrumInversion(sourceId, id, signal.Direction, signal.TargetFrequency);
                    }
                }
            }
        }

        /// <summary>
        /// It returns the list of signals in the pool associated with the specified active generator unit.
        /// </summary>
        /// <param name="genUintId">The generator unit identifier.</param>
        /// <returns>A list of signals.</returns>
        protected IEnumerable<Signal> GetSignalsPerGenerator(int genUintId)
        {
            return (from g in this.generators
                    where g.Value.UnitId == genUintId
                    select g.Key);
        }

        /// <summary>
        /// Get the central frequency for the connector.
        /// </summary>
        /// <param name="connector">The connector Identifier.</param>
        /// <param name="signals">The signals for the action.</param>
        /// <returns>The central frequency to configure.</returns>
        /// <remarks>
        /// This is the frequency of the first TS signal, the common target frequency or the previously configured one.
        /// The central frequency will not change from one call to another if all the
        /// signals have the same frequency.
        /// </remarks>
        protected double GetCentralFreq(ConnectorId connector, IList<Signal> signals)
        {
            // Throws on an empty list. Callers pass only lists holding at least one signal.
            double targetFreq = signals.First().TargetFrequency;

            double centralFreq = double.NaN;
            // A TS signal fixes the central frequency. Otherwise a common target frequency is
            // used. Otherwise the last stored central frequency is used, so mixed-frequency
            // signals do not move the centre between calls. If nothing is stored, which shows as
            // NaN, the first signal's frequency is used.
            if (signals.OfType<TsSignal>().Any())
            {
                centralFreq = signals.OfType<TsSignal>().First().TargetFrequency;
            }
            else if (signals.All(s => s.TargetFrequency == targetFreq))
            {
                centralFreq = targetFreq;
            }
            else if (!this.centralFreqPool.TryGetValue(connector, out centralFreq) || double.IsNaN(centralFreq))
            {
                centralFreq = targetFreq;
            }

            return centralFreq;
        }

        /// <summary>
        /// Get the generator of the specified signal.
        /// </summary>
        /// <param name="signal">The Signal to query the information.</param>
        /// <returns>The generator that generates the specified signal.</returns>
        protected IGenerator GetGenerator(Signal signal)
        {
            return this.generators[signal];
        }

        /// <summary>
        /// Get the power range for an specified signal, according with the available power that this signal can handle.
        /// </summary>
        /// <param name="signal">The signal to query the information.</param>
        /// <returns>The range of power.</returns>
        protected Range<double> GetPowerRange(Signal signal)
        {
            IGenerator generator = this.GetGenerator(signal);

            // Uplink signals always use the fixed receive range of -110 to +34 dBm, whatever the
            // generator is.
            if (signal.Direction == Direction.Uplink)
            {
                return uxmRxPowerRange;
            }

            if (generator is ITxGenerator tx)
            {
                // Check if generator implements IGngGen
                var powerRange = tx is IGngGen ? ((IGngGen)tx).GetPowerRange(signal.Channel, signal.Bandwidth) : tx.GetPowerRange(signal.Channel);
                return powerRange;
            }

            if (generator is ITsGen ts)
            {
                return ts.GetPowerRange(((TsSignal)signal).Cell);
            }

            // Generator kinds other than transmit or TS have no known power range.
            throw new NotImplementedException($"Unable to get the range of {signal}");
        }

        private void CheckConnectorState(Signal signal)
        {
            // Toggles the stored state. The else branch is reached exactly when the first test is
            // false, so each call flips the state and raises the event.
            if (!this.connectorState[signal.TargetConnector.Id])
            {
                this.connectorState[signal.TargetConnector.Id] = true;
                this.OnConnectionStateChanged(new ConnectorStateEventArgs(signal.TargetConnector.Id, signal.Direction));
            }
            else if (this.connectorState[signal.TargetConnector.Id])
            {
                this.connectorState[signal.TargetConnector.Id] = false;
                this.OnConnectionStateChanged(new ConnectorStateEventArgs(signal.TargetConnector.Id, signal.Direction));
            }
        }

        private IEnumerable<Signal> GetConnectedSignals(Connector connector)
        {
            return this.FindAll(signal =>
                signal.State
                && signal.TargetConnector?.Id == connector.Id
                && !double.IsNaN(signal.TargetFrequency)
                && !double.IsNaN(signal.FinalPower));
        }

        /// <summary>
        /// Configures the signals on their generators.
        /// </summary>
        /// <param name="signals">Signals to configure.</param>
        private void ConfigureSignals(IEnumerable<Signal> signals, IEnumerable<Connector> connectors)
        {
            // Cw Signals

            var cwSignals = signals.Where(s => !(s is TsSignal));

            foreach (var signal in cwSignals)
            {
                var generator = this.GetGenerator(signal);
                lock (generator)
                {
                    generator.SetConfiguration(signal);
                    signal.ClearIndicators();
                }
            }

            // Ts Signals grouped by Cells.

            var tsSignals = signals.OfType<TsSignal>();

            foreach (var cell in tsSignals.GroupBy(s => s.Cell))
            {
                var generator = this.GetGenerator(cell.First()) as ITsGen;
                lock (generator)
                {
                    generator.SetConfiguration(cell);
                    foreach (var signal in cell)
                    {
                        signal.ClearIndicators();
                    }
                }
            }
        }

        /// <summary>
        /// Performs the RF configuration for the full connector.
        /// </summary>
        /// <param name="connector">In which connector we are going to do the configuration.</param>
        /// <returns>That case if the configuration is OK.</returns>
        private bool ConfigureConnector(Connector connector)
        {
            if (connector == null)
            {
                throw new ArgumentNullException(nameof(connector), "Target connector for the signal cannot be null.");
            }

            List<Signal> signalsPerConnector = this.GetConnectedSignals(connector).ToList();
            // Signals with infinite power, or power below -150 dBm, are treated as off. They get a
            // source frequency, are set to negative infinity dBm, and are dropped from the RF
            // configuration. ToList takes a copy, so removing from the list inside the loop is
            // allowed.
            foreach (Signal signal in signalsPerConnector.Where(s =>
                                            double.IsInfinity(s.TargetPower) || s.TargetPower < MimimumPower).ToList())
            {
                if (connector.IsAndromeda())
                {
                    signal.SourceFrequency = signal.TargetFrequency;
                }
                else
                {
                    signal.SourceFrequency = this.RfManager.GetSourceFrequency(
                        connector.Id,
                        this.GetCentralFreq(connector.Id, signalsPerConnector),
                        signal.Direction);
                }

                signal.SourcePower = double.NegativeInfinity;
                signalsPerConnector.Remove(signal);
            }

            var result = true;

            // Check which signals need to be configured, based on frequency and amplitude settings.
            if (signalsPerConnector.Any(s => s.ConfigurationNeeded))
            {
                // Uses only the first signal's connector and direction. The event is raised on
                // every call, and the stored state flips each time.
                this.CheckConnectorState(signalsPerConnector.First());
                this.CompatibilityValidate(connector);

                var centralFreq = this.GetCentralFreq(connector.Id, signalsPerConnector);
                result = this.ConfigureRf(connector, centralFreq, signalsPerConnector);
            }
            else if (!signalsPerConnector.Any())
            {
                this.centralFreqPool[connector.Id] = double.NaN;

                foreach (ConnectorId associatedConnector in this.FindAll<TsSignal>(s => s.TargetConnector?.Id == connector.Id)
                    .SelectMany(x => x.AoA)
                    .SelectMany(x => x.Connectors))
                {
                    this.centralFreqPool[associatedConnector] = double.NaN;
                }
            }

            /***
             * Check again all the signals on that connector.
             * This will reduce connector location operations.
             * **/
            foreach (Signal signal in signalsPerConnector)
            {
                IGenerator generator = this.GetGenerator(signal);
                /***
                 * During children executions we need to know which UXM PLLs are ON. This code adds the
                 * unit and its initial state to the list of known units so we can query the state during
                 * children tasks.
                 * **/
                if (!this.unitPllState.ContainsKey(generator.UnitId))
                {
                    this.RFModel.FromConnectorId(signal.SourceConnector.Id).InstrumentRf.GetPllsPowerState(out uint maxFreq, out bool state);
                    this.unitPllState.Add(generator.UnitId, new Tuple<uint, bool>(maxFreq, state));
                    Logger.Debug($"UnitId:{generator.UnitId} PLL power on state is {state} (Max. frequency is {maxFreq} Hz)");
                }
            }

            return result;
        }

        /// <summary>
        /// Performs the RF configuration for the full connector.
        /// </summary>
        /// <param name="connector">In which connector we are going to do the configuration.</param>
        /// <param name="centralFreq">The connector central frequency.</param>
        /// <param name="signals">The signals that are going to be configured.</param>
        /// <returns>That case if the configuration is OK.</returns>
        private bool ConfigureRf(Connector connector, double centralFreq, IEnumerable<Signal> signals)
        {
            var result = true;

            // Configure associated connectors before main connector for AoA or DL MIMO in diversity
            IEnumerable<ConnectorId> associatedConnectors = signals.OfType<TsSignal>().FirstOrDefault(s => s.AssociatedConnectors.Any())?.AssociatedConnectors;

            if (associatedConnectors != null)
            {
                // Associated connectors are configured before the main connector. Each pass
                // replaces the "Default" compensation with that connector's external gain before
                // its own configuration.
                foreach (var associated in associatedConnectors)
                {
                    Logger.Debug($"SetRfConfiguration[{connector.Id}] to AssociatedConnector: {associated}");
                    foreach (var signal in signals)
                    {
                        signal.AddCompensation(
                            "Default",
                            this.GetCompensationGain(signal, associated));
                    }

                    result &= this.EnsureRfConfiguration(
                        this.configuration.FindConnector(c => c.Id == associated),
                        centralFreq,
                        signals.ToArray());
                }
            }

            // The "Default" compensation is set back to the main target connector's gain, because
            // the loop above left it at the last associated connector's value.
            foreach (var signal in signals)
            {
                signal.AddCompensation(
                    "Default",
                    this.GetCompensationGain(signal, signal.TargetConnector.Id));
            }

            result &= this.EnsureRfConfiguration(
                connector,
                centralFreq,
                signals.ToArray());

            // Spectrum inversion and AoA gains are set only after the main RF configuration,
            // because they use the source connectors and source powers it settles.
            foreach (var signal in signals.Where(s => !double.IsNaN(s.TargetFrequency)))
            {
                this.ConfigureSpectrumInversion(signal, centralFreq);

                if (signal is TsSignal tsSignal && tsSignal.IsAoaEnable && tsSignal.AssociatedConnectors.Any())
                {
                    this.ConfigureAoAGains(this.FindAll<TsSignal>(s => s.IsAoaEnable), tsSignal);
                }
            }

            return result;
        }

        private void CompatibilityValidate(Connector connector)
        {
            // Validate signals against associated connectors
            var signalList = from c in connector.Incompatible
                             from signal in this.pool
                             select new { c, signal };

            var incompatible = signalList.Where(a => a.signal.State && a.signal.TargetConnector?.Id == a.c.Id).Select(a => a.c);

            if (incompatible.Any())
            {
                throw new NotSupportedException(
                    $"The connector {connector.Id} is incompatible with the {incompatible.First().Id}. Signals cannot be on both connectors at the same time.");
            }
        }

        private double GetCompensationGain(Signal signal, ConnectorId connector)
        {
            var gain = 0.0;
            // The gain stays 0 dB when compensation is off, the port has no active sets, or the
            // profile lookup throws an argument error. Those errors are logged, not rethrown.
            if (this.externalCompensation.GetSystemState())
            {
                // The connector enum value is used directly as the compensation port number.
                var port = (uint)connector;
                if (this.externalCompensation.PortActiveCSetsGet(port).Count() != 0)
                {
                    try
                    {
                        gain = this.externalCompensation.GetProfileData(port, Translate(signal.Direction)).PathCorrectionData
                            .InterpolateGain(signal.TargetFrequency, false);
                        Logger.Debug($"{connector} external compensation for {signal.Direction}: {gain} dB");
                    }
                    catch (ArgumentOutOfRangeException ex)
                    {
                        Logger.Warning(ex.Message);
                    } 
                    catch (ArgumentException e)
                    {
                        Logger.Warning("Error getting profile data " + e.Message + ". Gain will be set to 0.0");
                    }
                } else
                {
                    Logger.Debug($"There is no compensation sets activated for the connector {connector}");
                }
            }

            return gain;
        }

        protected virtual void ConfigureAoAGains(IEnumerable<TsSignal> signals, TsSignal signal)
        {
            // The first AoA entry is skipped; it is used as the reference in the downlink signals
            // as AoA[0]. Virtual entries keep their previous gains.
            foreach (var ulAoa in signal.AoA.Skip(1))
            {
                if (ulAoa.IsVirtual)
                    continue;
                ulAoa.RelativeGains.Clear();
                for (int u = 0; u < ulAoa.Connectors.Count(); u++)
                {
                    bool found = false;
                    var ulConnector = ulAoa.Connectors[u];
                    var ulPower = ulAoa.GetSourcePower(ulConnector);
                    Logger.Debug($"UL AoA#{ulAoa.Id} source power for {signal} in {ulConnector} is {ulPower} dBm.");
                    foreach (var dlSignal in signals)
                    {
                        var dlAoa = dlSignal.AoA[0];
                        for (int d = 0; d < dlAoa.Connectors.Count(); d++)
                        {
                            var dlConnector = dlAoa.Connectors[d];
                            var dlPower = dlAoa.GetSourcePower(dlConnector);
                            // A gain pairs a UL connector with the DL connector at the same index
                            // in the first DL signal whose power there is not negative infinity.
                            // For example, UL -20 dBm against DL -30 dBm gives a gain of 10 dB.
                            // When no pair exists, the gain is 0, so RelativeGains always has one
                            // entry per connector.
                            if (!MathUtils.Equals(dlPower, double.NegativeInfinity) && u == d)
                            {
                                Logger.Debug($"{signal.Direction} AoA#{dlAoa.Id} source power for {dlSignal} in {dlConnector} is {dlPower} dBm.");
                                ulAoa.RelativeGains.Add(ulPower - dlPower);
                                found = true;
                                break;
                            }
                        }
                        if (found)
                            break;
                    }
                    if (!found)
                        ulAoa.RelativeGains.Add(0);
                }
                Logger.Debug($"{signal.Direction} AoA#{ulAoa.Id} relative gains ({string.Join(", ", ulAoa.RelativeGains)})");
            }
        }

        private bool UpdateSpectrumInversion(Signal signal, double centralFrequency)
        {
            return UpdateSpectrumInversion(signal.SourceConnector.Id, signal.TargetConnector.Id, signal.Direction, centralFrequency);
        }

        private bool UpdateSpectrumInversion(ConnectorId source, ConnectorId target, Direction direction, double frequency)
        {
            // When the signal goes straight from source to target, inversion is cleared on the
            // source unit and reported as off.
            if (target == source)
            {
                // does not apply
                this.RFModel.FromConnectorId(source, direction).SetSpectrumInversion(source, false);
                return false;
            }

            bool isSpectrumInverted = this.RfManager.IsSpectrumInverter(target, frequency, direction);
            this.RFModel.FromConnectorId(source, direction).SetSpectrumInversion(source, isSpectrumInverted);
            return isSpectrumInverted;
        }

        /// <summary>
        /// Translates the signal direction into the port direction used by the external compensation.
        /// </summary>
        /// <param name="direction">The signal direction.</param>
        /// <returns>The port direction.</returns>
        private static PortDirection Translate(Direction direction)
        {
            switch (direction)
            {
                case Direction.Downlink:
                    return PortDirection.Downlink;
                case Direction.Uplink:
                    return PortDirection.Uplink;
                case Direction.Both:
                    return PortDirection.Both;
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction));
            }
        }

        private void ApplySpectralFlatness(Connector sourceConnector, Connector targetConnector, double sourceFrequency, double centralFrequency, Direction direction)
        {
            if (!targetConnector.IsAndromeda())
            {
                RFUnit rfSource = this.RFModel.FromConnectorId(sourceConnector.Id, direction);
                // The flatness table is recomputed only when the central frequency differs from
                // the stored one. NaN never compares equal, so a reset connector always
                // recomputes. Empty responses leave the current table as it is.
                if (this.centralFreqPool[targetConnector.Id] != centralFrequency)
                {
                    var responses = this.RfManager.GetSpectralFlatness(
                            targetConnector.Id,
                            centralFrequency,
                            targetConnector.Bandwidth,
                            FrequencyStepMhz,
                            direction);

                    if (responses.Keys.Count > 0)
                    {
                        if (this.RfManager.GetSpectralFlatnessState(targetConnector.Id))
                        {
                            Logger.Debug($"Setting {targetConnector} {direction} spectral flatness for central frequency {sourceFrequency} Hz");
                            rfSource.FlatnessCompensationFrequency = sourceFrequency;
                            rfSource.SetFlatnessCompensationResponses(
                                sourceConnector.Id,
                                direction,
                                sourceFrequency,
                                responses);                            
                        }
                        else
                        {
                            rfSource.DeleteFlatnessCompensationTables();
                            rfSource.SetFlatnessCompensationState(false);
                        }
                    }
                }
            }
        }

        private void ValidateConnectorBandwidth(Connector connector, double centralFrequency, IEnumerable<Signal> signals)
        {
            if (connector.IsAndromeda())
            {
                return;
            }

            // Head connectors take their bandwidth from the RF manager for this central frequency
            // before the range check.
            if (connector.IsHead())
            {
                connector.Bandwidth = this.RfManager.GetHeadBandwidth(connector.Id, centralFrequency);
            }

            // The allowed window is centred on the central frequency. For example, a 3.5 GHz
            // centre with 100 MHz bandwidth allows 3.45 to 3.55 GHz.
            var from = centralFrequency - (connector.Bandwidth / 2);
            var to = centralFrequency + (connector.Bandwidth / 2);

            var outOfBandwidthSignals = signals.Where(x => !Range<double>.IsIn(x.TargetFrequency, from, to));
            Logger.Debug($"Connector {connector} with central frequency {centralFrequency} has a bandwidth {connector.Bandwidth}.");
            if (outOfBandwidthSignals.Any())
            {
                throw new ArgumentOutOfRangeException(outOfBandwidthSignals.First().TargetFrequency.ToString(), $"{outOfBandwidthSignals.First()} is out of the configured frequency in {connector.Id} = {centralFrequency} => BW range: [{from}, {to}].");
            }
        }

        /// <summary>
        /// When the source power is updated, the relative AoA antenna gain should also be updated
        /// </summary>
        /// <param name="connector">The connector on which the source power has been updated.</param>
        /// <param name="signals">The signals to take into account for the update of AoA.</param>
        private void UpdateAoASourcePower(ConnectorId connector, IEnumerable<Signal> signals)
        {
            foreach (Signal signal in signals)
            {
                if (signal is TsSignal)
                {
                    // Updates every AoA entry of a TS signal that includes this connector with the
                    // signal's final source power. ConfigureAoAGains later reads these powers.
                    foreach (AoaData ulAoa in (signal as TsSignal).AoA.FindAll(s => s.Connectors.Contains(connector)))
                    {
                        ulAoa.UpdateSourcePower(connector, signal.SourcePower);
                        Logger.Debug($"Source power updated to {signal.SourcePower} dBm for AoA#{ulAoa.Id} in {signal.ToString()} for {connector}.");
                    }
                }
            }
        }

        /// <summary>
        /// After configure the instruments, we will know what are the "PLL power on state";
        /// We need to use an internal field to keep track on them.
        /// </summary>
        private void UpdateGeneratorsPllsState(Connector connector)
        {
            List<int> keys = this.unitPllState.Keys.ToList();
            for (int i = 0; i < keys.Count(); i++)
            {
                int unit = keys[i];
                // A unit's PLLs must be on when any active signal on it has a source frequency
                // above that unit's cached maximum frequency. Only units already cached by
                // ConfigureConnector are checked.
                var newState = this.GetSignalsPerGenerator(unit)
                        .ToList()
                        .Where(x => x.State)
                        .ToList()
                        .Any(s => s.SourceFrequency > this.unitPllState[unit].Item1);

                var unitConnector = this.GetSignalsPerGenerator(unit).FirstOrDefault(s => s.SourceConnector != null)?.SourceConnector;

                if (this.unitPllState[unit].Item2 != newState && unitConnector != null)
                {
                    // The PLL state is written to the instrument of a source connector used by
                    // this unit. The cache is then updated so the same change is not sent again.
                    this.RFModel.FromConnectorId(unitConnector.Id).InstrumentRf.SetPllsPowerState(newState);
                    this.unitPllState[unit] = new Tuple<uint, bool>(this.unitPllState[unit].Item1, newState);
                    Logger.Debug($"UnitId:{unit} PLL power on state changed to {newState}");
                }
            }
        }
    }
}
