/*
 * Batches signal reconfiguration. Transaction holds priority-ordered callbacks that run when it is
 * disposed; if any of them throws, the error callbacks run and an AggregateException is thrown.
 * SignalTransaction registers a reconfigure callback at construction and collects signals while
 * open. At disposal it hands the pool one target connector per connector id. A semaphore starting
 * at zero is released on Dispose, so callers waiting on WaitHandle block until the transaction
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals.Interfaces;

namespace Keysight.Uxm.Platform.Services.Instruments.Model
{
    public class SignalTransaction : Transaction
    {
        private List<Signal> signals;
        private ISignalPool signalPool;

        public SignalTransaction(ISignalPool pool)
        {
            this.signalPool = pool;
            this.signals = new List<Signal>();
            this.Register(ReconfigureSignals);
        }

        public void RegisterSignal(Signal signal)
        {
            // A signal already in the list, by Signal's equality, is not added twice.
            if (!this.signals.Contains(signal))
            {
                this.signals.Add(signal);
            }
        }

        public void RemoveSignal(Signal signal)
        {
            this.signals.Remove(signal);
        }

        private void ReconfigureSignals()
        {
            // The pool is not called if no signal was registered. If all registered signals are
            // filtered out, it is still called, with an empty list.
            if (this.signals.Any())
            {
                this.signalPool.ReconfigureSignals(ConnectorsToConfigure());
            }
        }

        private IEnumerable<Connector> ConnectorsToConfigure()
        {
            // Skips signals with no connector or with a NaN frequency or power. Grouping by
            // connector id keeps the first connector object per id, so two signals on one
            // connector reconfigure it once.
            return this.signals.Where(s => s.TargetConnector != null && !double.IsNaN(s.TargetFrequency) && !double.IsNaN(s.TargetPower)).GroupBy(s => s.TargetConnector.Id, s => s.TargetConnector).Select(g => g.First()).ToList();
        }
    }

    public enum Priority
    {
        VeryLow,
        Low,
        Normal,
        High,
        VeryHigh
    }

    public class Transaction : IDisposable
    {
        private bool disposed = false;

        private List<TransactionRegistation> callbacks;
        private List<TransactionRegistation> errorCallback;

        public Transaction()
        {
            this.callbacks = new List<TransactionRegistation>();
            this.errorCallback = new List<TransactionRegistation>();
            // Initial count 0, maximum 1, so waiters block until Dispose releases it.
            this.semaphore = new Semaphore(0, 1);
        }

        private class TransactionRegistation : IComparable<TransactionRegistation>
        {
            public TransactionRegistation(Priority priority, Action callback)
            {
                Priority = priority;
                Callback = callback;
            }

            public Priority Priority { get; }
            public Action Callback { get; }

            public int CompareTo(TransactionRegistation other)
            {
                // Difference of the enum values; for example, High (3) - Low (1) = 2, so higher
                // priority compares greater.
                return this.Priority - other.Priority;
            }

            public override string ToString()
            {
                return Priority.ToString();
            }
        }

        private Semaphore semaphore;

        public WaitHandle WaitHandle => semaphore;

        public void Register(Action callback)
        {
            Register(callback, Priority.Normal);
        }
        public void Register(Action callback, Priority priority)
        {
            RegisterInternal(this.callbacks, callback, priority);
        }
        public void Register(Action<object> callback, object state)
        {
            this.Register(() => callback(state), Priority.Normal);
        }
        public void Register(Action<object> callback, object state, Priority priority)
        {
            this.Register(() => callback(state), priority);
        }

        public void OnError(Action callback)
        {
            OnError(callback, Priority.Normal);
        }
        public void OnError(Action callback, Priority priority)
        {
            RegisterInternal(this.errorCallback, callback, priority);
        }
        public void OnError(Action<object> callback, object state)
        {
            this.OnError(() => callback(state), Priority.Normal);
        }
        public void OnError(Action<object> callback, object state, Priority priority)
        {
            this.OnError(() => callback(state), priority);
        }

        void PerformCallback(IEnumerable<TransactionRegistation> callbacks, ICollection<Exception> exceptions)
        {
            // Every callback runs even when an earlier one throws; each exception is collected
            // instead of stopping the loop.
            foreach (var cb in callbacks)
            {
                try
                {
                    cb.Callback();
                }
                catch (Exception e)
                {
                    exceptions.Add(e);
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                List<Exception> exceptions = new List<Exception>();

                // Normal callbacks run before the semaphore is released, so waiters resume only
                // after reconfiguration has been attempted.
                PerformCallback(this.callbacks, exceptions);

                if (disposing)
                {
                    // The release happens before any AggregateException is thrown, so waiters are
                    // freed even when a callback failed.
                    this.semaphore.Release();
                }

                if (exceptions.Any())
                {
                    // Error callbacks run only after a normal callback failed. Their own
                    // exceptions join the same list that is thrown.
                    PerformCallback(errorCallback, exceptions);

                    throw new AggregateException(exceptions);
                }

                this.disposed = true;
            }
        }

        private void RegisterInternal(List<TransactionRegistation> callbacks, Action callback, Priority priority)
        {
            // Inserts after the last entry of equal or higher priority, keeping the list in
            // descending priority and in registration order within a priority. For [High, Normal,
            // Normal, Low], adding Normal finds index 2 and inserts at 3, before Low; on an empty
            // list, -1 + 1 gives 0.
            callbacks.Insert(callbacks.FindLastIndex(r => r.Priority >= priority) + 1, new TransactionRegistation(priority, callback));
        }
    }
}
