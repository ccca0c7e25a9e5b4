/*
 * Models one instrument channel and mirrors its settings onto a Signal, pushing each change to the
 * signal pool. A setter ignores unchanged values, and the numeric setters also ignore NaN.
 * Otherwise it raises PropertyChanging, writes the Signal, then reconfigures the signal at once
 * or, while a transaction is open, registers it so the pool reconfigures once when that
 * transaction is disposed. The cached field and PropertyChanged are updated only after these steps
 * return without throwing. Reset clears the signal and reloads the cached fields from it without
 * raising events.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals.Interfaces;

namespace Keysight.Uxm.Platform.Services.Instruments.Model
{
    public class InstrumentChannel : INotifyPropertyChanged, INotifyPropertyChanging
    {
        protected readonly ISignalPool gl;
        private readonly Signal signal;
        /// <summary>
        /// Channel limit passed through to the pool's connector mapping.
        /// </summary>
        protected readonly int MaxChannels;

        protected double frequency;
        protected ConnectorId connector;

        private bool enabled;
        private double frequencyOffset;
        private double power;

        public InstrumentChannel(Signal signal, ISignalPool pool, int maxChannels)
        {
            // Pool and signal are both required. Channel is copied once from the signal and never
            // changes.
            this.gl = pool ?? throw new ArgumentNullException("pool");
            this.signal = signal ?? throw new ArgumentNullException("signal");
            this.Channel = signal.Channel;
            this.MaxChannels = maxChannels;
        }

        public int Channel { get; }

        public virtual ConnectorId Connector
        {
            get => connector;
            set
            {
                // Assigning the current connector again raises no events and makes no pool calls.
                if (connector != value)
                {
                    OnPropertyChanging(nameof(Connector));
                    // The mapping call runs even for Unknown, but reconfiguration is skipped for
                    // Unknown.
                    gl.SetUpMappingConnectors(signal, value, MaxChannels);


                    if (value != ConnectorId.Unknown)
                    {
                        TransactionHandling();
                    }

                    // The field is written after the pool calls, so if they throw, the old
                    // connector stays even though PropertyChanging was already raised.
                    connector = value;
                    OnPropertyChanged(nameof(Connector));

                }
            }
        }

        public virtual bool Enabled
        {
            get => enabled;
            set
            {
                if (enabled != value)
                {
                    // Only enabling is validated, so an out-of-range channel can still be turned
                    // off.
                    if (value)
                    {
                        ValidateFrequencyRange(Frequency, FrequencyOffset, this.signal.Bandwidth, nameof(Enabled));
                    }
                    OnPropertyChanging(nameof(Enabled));

                    // The signal state is written before TransactionHandling so the pool sees the
                    // new state.
                    signal.State = value;

                    TransactionHandling();

                    enabled = value;
                    OnPropertyChanged(nameof(Enabled));
                }
            }
        }

        public virtual double FrequencyOffset
        {
            get => frequencyOffset;
            set
            {
                if (!MathUtils.Equals(value, frequencyOffset) && !double.IsNaN(value))
                {
                    // The offset is range-checked only while enabled. A disabled channel accepts
                    // any offset and is checked when it is next enabled.
                    if (Enabled)
                    {
                        ValidateFrequencyRange(Frequency, value, this.signal.Bandwidth, nameof(FrequencyOffset));
                    }
                    OnPropertyChanging(nameof(FrequencyOffset));
                    this.signal.FrequencyOffset = value;

                    TransactionHandling();

                    frequencyOffset = value;
                    OnPropertyChanged(nameof(FrequencyOffset));
                }
            }
        }

        public virtual double Frequency
        {
            get => frequency;
            set
            {
                if (!MathUtils.Equals(value, frequency) && !double.IsNaN(value))
                {
                    // Validation uses the new frequency with the current offset and the signal's
                    // bandwidth.
                    if (Enabled)
                    {
                        ValidateFrequencyRange(value, FrequencyOffset, this.signal.Bandwidth, nameof(Frequency));
                    }
                    OnPropertyChanging(nameof(Frequency));
                    this.signal.TargetFrequency = value;

                    TransactionHandling();

                    frequency = value;
                    OnPropertyChanged(nameof(Frequency));
                }
            }
        }

        public double SourceFrequency => this.signal.SourceFrequency;

        public virtual double Power
        {
            get => power;
            set
            {
                // Power has no range check here; only NaN and unchanged values are ignored.
                if (!MathUtils.Equals(value, power) && !double.IsNaN(value))
                {
                    OnPropertyChanging(nameof(Power));

                    this.signal.TargetPower = value;

                    TransactionHandling();

                    power = value;
                    OnPropertyChanged(nameof(Power));
                }
            }
        }

        protected SignalTransaction CurrentTransaction { get; private set; }


        public event PropertyChangingEventHandler PropertyChanging;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Blocks until a transaction still open on this channel is disposed, because its semaphore
        /// is released only by Dispose. This way one channel never has two open transactions
        /// created here.
        /// </summary>
        public Transaction BeginTransaction()
        {
            CurrentTransaction?.WaitHandle.WaitOne();
            return BeginTransaction(new SignalTransaction(this.gl));
        }

        public Transaction BeginTransaction(Transaction transaction)
        {
            // The argument must be a SignalTransaction; any other Transaction is turned into null
            // by the "as" cast.
            this.CurrentTransaction = transaction as SignalTransaction;
            // VeryLow places this callback after all higher-priority ones, so the
            // SignalTransaction's Normal-priority reconfigure runs before CurrentTransaction is
            // cleared.
            CurrentTransaction.Register(() =>
            {
                this.CurrentTransaction = null;
            }, Priority.VeryLow);
            return this.CurrentTransaction;
        }

        public virtual void Reset()
        {
            // Fields are written directly, bypassing the setters, so no validation, events,
            // mapping or reconfiguration happen.
            this.signal.ClearSignal();
            connector = ConnectorId.Unknown;
            enabled = signal.State;
            frequencyOffset = signal.FrequencyOffset;
            frequency = signal.TargetFrequency;
            power = signal.TargetPower;
        }

        protected void TransactionHandling()
        {
            // With no open transaction, each property change reconfigures the signal immediately.
            if (this.CurrentTransaction == null)
            {
                this.gl.ReconfigureSignal(this.signal);
            }
            else
            {
                this.CurrentTransaction.RegisterSignal(this.signal);
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        protected void OnPropertyChanging([CallerMemberName] string propertyName = null)
        {
            this.OnPropertyChanging(new PropertyChangingEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanging(PropertyChangingEventArgs e)
        {
            PropertyChanging?.Invoke(this, e);
        }

        protected virtual void ValidateFrequencyRange(double frequency, double frequencyOffset, double bandwidth, [CallerMemberName] string propertyName = null)
        {
            if (!double.IsNaN(frequency) && !double.IsNegativeInfinity(frequency))
            {

                // Computes the upper edge of the occupied band: centre + offset + bandwidth/2. For
                // example, 3.5e9 + 1e6 + 20e6/2 = 3.511e9 Hz. Only this edge is checked against
                // the connector range.
                double value = MathUtils.Add(frequency, frequencyOffset + bandwidth / 2);

                // Comparing with false means a null TargetConnector skips the range check instead
                // of throwing.
                if (signal.TargetConnector?.FrequencyRange.IsIn(value) == false)
                {
                    throw new ArgumentOutOfRangeException(propertyName,
                        $"Final Frequency (Central Freq {frequency} + Dig Offset {frequencyOffset} + BW/2 {bandwidth/2}) = {value} Hz " +
                        $"is out of valid range of the mapped connector {signal.TargetConnector} {signal.TargetConnector.FrequencyRange} Hz.");
                }

            }
            else {
                // A NaN or negative-infinity centre frequency counts as undefined. This exception
                // always names "Frequency", whatever property triggered the check.
                throw new ArgumentOutOfRangeException("Frequency", "No Central Frequency was defined");
            }
            
        }
    }
}
