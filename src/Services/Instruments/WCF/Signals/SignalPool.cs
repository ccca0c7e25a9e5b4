/*
 * Puts a transmit pool and a receive pool behind one ISignalPool and keeps the list of generators.
 * On construction it forwards the connector-state events of both child pools as its own and fills
 * the pools with one signal for each channel of each generator. Add, Remove and
 * SetUpMappingConnectors go to the pool that matches the signal's Direction, while reconfiguration
 * and clearing go to both pools. Lookups search transmit first and then receive, so a single Find
 * prefers a transmit match.
 */
namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Signals
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Keysight.InstrumentServices.Abstractions;
    using Keysight.Uxm.Platform.Logging;
    using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
    using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals.Interfaces;

    using KeysightInstadriverDomain = Keysight.InstrumentServices.Common.Domain;

    public class SignalPool : ISignalPoolContainer, ISignalPool
    {
        #region Private

        private readonly ISystemConfiguration configuration;
        private readonly List<IGenerator> generators;
        /// <summary>
        /// Holds exactly the two entries set in the constructor, Tx and Rx; the indexer reads from
        /// here, so any other Direction throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<KeysightInstadriverDomain.Direction, ISignalPool> pools;

        protected static System.Diagnostics.TraceSource Logger = TraceManager.Create("SignalPool");

        #endregion


        #region Constuctors

        public SignalPool(ISystemConfiguration configuration, IGenerator[] generators, SignalPoolTx tx,
            SignalPoolRx rx)
        {
            // A null configuration is reported before anything else; after that a null generator
            // array makes ToList throw ArgumentNullException, before tx and rx are checked.
            this.configuration = configuration ?? throw new ArgumentNullException("configuration");
            this.generators = generators.ToList();
            if (tx == null)
            {
                throw new ArgumentNullException($"{nameof(tx)}");
            }
            if (rx == null)
            {
                throw new ArgumentNullException($"{nameof(rx)}");
            }
            this.pools = new Dictionary<KeysightInstadriverDomain.Direction, ISignalPool>
            {
                {KeysightInstadriverDomain.Direction.Tx, tx},
                {KeysightInstadriverDomain.Direction.Rx, rx}
            };

            foreach (ISignalPool pool in this.pools.Values)
            {
                // The handlers are attached before InitSignals, so any event a child pool raises
                // while signals are added is already forwarded; the sender becomes this pool.
                pool.ConnectorStateChanged += (sender, e) => { this.OnConntectionStateChanged(e); };
            }
            // Must run after the pools map is built, because it adds signals through the indexer.
            this.InitSignals();
        }

        #endregion

        #region

        public event ConnectorStateEventHandler ConnectorStateChanged;

        #endregion

        #region

        public ISignalPool this[KeysightInstadriverDomain.Direction key] => this.pools[key];

        public T FindGenerator<T>() where T : IGenerator
        {
            // Returns the first generator of type T in constructor order, or the default of T when
            // none matches.
            return this.generators.OfType<T>().FirstOrDefault();
        }

        public T FindGenerator<T>(Func<T, bool> predicate) where T : IGenerator
        {
            return this.generators.OfType<T>().Where(predicate).FirstOrDefault();
        }

        public IEnumerable<T> FindGenerators<T>() where T : IGenerator
        {
            return this.generators.OfType<T>();
        }

        public IEnumerable<T> FindGenerators<T>(Func<T, bool> predicate) where T : IGenerator
        {
            return this.generators.OfType<T>().Where(predicate);
        }

        public void Add(KeysightInstadriverDomain.Signal signal, IGenerator generator)
        {
            // The signal's Direction picks the child pool; a direction that has no pool throws
            // from the indexer.
            this[signal.Direction].Add(signal, generator);
        }

        public void Remove(KeysightInstadriverDomain.Signal signal)
        {
            this[signal.Direction].Remove(signal);
        }

        public void ReconfigureSignals(IEnumerable<KeysightInstadriverDomain.Connector> connectors)
        {
            foreach (ISignalPool pool in this.pools.Values)
            {
                // Both pools get the same connector list, so the transmit and receive signals on a
                // connector are handled in one call.
                pool.ReconfigureSignals(connectors);
            }
        }

        public void ClearSignals<T>() where T : KeysightInstadriverDomain.Signal
        {
            this[KeysightInstadriverDomain.Direction.Tx].ClearSignals<T>();
            this[KeysightInstadriverDomain.Direction.Rx].ClearSignals<T>();
        }

        public void ClearSignals<T>(Func<T, bool> predicate) where T : KeysightInstadriverDomain.Signal
        {
            this[KeysightInstadriverDomain.Direction.Tx].ClearSignals(predicate);
            this[KeysightInstadriverDomain.Direction.Rx].ClearSignals(predicate);
        }

        #endregion

        #region Find Singal

        public IEnumerable<KeysightInstadriverDomain.Signal> GetAll()
        {
            return this[KeysightInstadriverDomain.Direction.Tx].GetAll()
                .Concat(this[KeysightInstadriverDomain.Direction.Rx].GetAll());
        }

        public KeysightInstadriverDomain.Signal Find(Func<KeysightInstadriverDomain.Signal, bool> predicate)
        {
            // The receive pool is searched only when transmit finds nothing, so when both have a
            // match the transmit signal wins.
            return this[KeysightInstadriverDomain.Direction.Tx].Find(predicate) ??
                   this[KeysightInstadriverDomain.Direction.Rx].Find(predicate);
        }

        public IEnumerable<KeysightInstadriverDomain.Signal> FindAll(
            Func<KeysightInstadriverDomain.Signal, bool> predicate)
        {
            // Every transmit match comes before any receive match in the result.
            return this[KeysightInstadriverDomain.Direction.Tx].FindAll(predicate)
                .Concat(this[KeysightInstadriverDomain.Direction.Rx].FindAll(predicate));
        }

        public T Find<T>(Func<T, bool> predicate) where T : KeysightInstadriverDomain.Signal
        {
            T found = this[KeysightInstadriverDomain.Direction.Tx].Find(predicate);
            found = found ?? this[KeysightInstadriverDomain.Direction.Rx].Find(predicate);
            return found;
        }

        public IEnumerable<T> FindAll<T>() where T : KeysightInstadriverDomain.Signal
        {
            return this[KeysightInstadriverDomain.Direction.Tx].FindAll<T>()
                .Concat(this[KeysightInstadriverDomain.Direction.Rx].FindAll<T>());
        }

        public IEnumerable<T> FindAll<T>(Func<T, bool> predicate) where T : KeysightInstadriverDomain.Signal
        {
            return this[KeysightInstadriverDomain.Direction.Tx].FindAll(predicate)
                .Concat(this[KeysightInstadriverDomain.Direction.Rx].FindAll(predicate));
        }

        #endregion

        public void SetUpMappingConnectors(
            KeysightInstadriverDomain.Signal signal,
            KeysightInstadriverDomain.ConnectorId connector,
            int maxChannels)
        {
            this[signal.Direction].SetUpMappingConnectors(signal, connector, maxChannels);
        }

        #region Protected

        protected virtual void OnConntectionStateChanged(ConnectorStateEventArgs e)
        {
            // Raised with this pool as the sender, and skipped when nothing is subscribed.
            this.ConnectorStateChanged?.Invoke(this, e);
        }

        #endregion

        #region Modules Initialization

        /// <summary>
        /// Creates the fixed set of signals each generator offers, numbered from 1 by unit: with 8
        /// per unit, unit 0 gets channels 1 to 8 and unit 2 gets 17 to 24. Because of the else-if
        /// chain, a generator that implements several of these interfaces gets only the signals of
        /// the first match, and one that implements none gets no signals.
        /// </summary>
        private void InitSignals()
        {
            foreach (var generator in this.generators)
            {
                if (generator is IAwgGen)
                {
                    for (int i = 0; i < 8; i++)
                    {
                        // Example: UnitId 1 and i 0 give 1 + 0 + 8 = 9.
                        var channelNumber = 1 + i + generator.UnitId * 8;
                        this[KeysightInstadriverDomain.Direction.Tx].Add(new AwgTxSignal(channelNumber), generator);
                    }
                }
                else if (generator is ICwGen)
                {
                    for (int i = 0; i < 8; i++)
                    {
                        var channelNumber = 1 + i + generator.UnitId * 8;
                        this[KeysightInstadriverDomain.Direction.Tx].Add(new CwTxSignal(channelNumber), generator);
                    }
                }
                else if (generator is IGngGen)
                {
                    for (int i = 0; i < 8; i++)
                    {
                        var channelNumber = 1 + i + generator.UnitId * 8;
                        this[KeysightInstadriverDomain.Direction.Tx].Add(new GngTxSignal(channelNumber), generator);
                    }
                }
                else if (generator is IDaqGenerator)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        var channelNumber = 1 + i + generator.UnitId * 4;
                        this[KeysightInstadriverDomain.Direction.Rx].Add(new DaqRxSignal(channelNumber), generator);
                    }
                }
                else if (generator is IPMGen)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        var channelNumber = 1 + i + generator.UnitId * 4;
                        this[KeysightInstadriverDomain.Direction.Rx].Add(new PMRxSignal(channelNumber), generator);
                    }
                }
                else if (generator is ITsGen)
                {
                    // Tx Stream signals
                    for (int i = 0; i < 32; i++)
                    {
                        // A TS unit fills both directions with different counts: unit 1 gets
                        // transmit streams 33 to 64 and receive streams 17 to 32.
                        var channelNumber = 1 + i + generator.UnitId * 32;
                        this[KeysightInstadriverDomain.Direction.Tx].Add(new TsTxSignal(channelNumber), generator);
                    }

                    // Rx Stream signals
                    for (int i = 0; i < 16; i++)
                    {
                        var channelNumber = 1 + i + generator.UnitId * 16;
                        this[KeysightInstadriverDomain.Direction.Rx].Add(new TsRxSignal(channelNumber), generator);
                    }
                }
            }
        }

        #endregion
    }
}
