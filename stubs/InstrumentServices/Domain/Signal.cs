// Replaces the signal base of the instrument-services common library
// (Keysight.InstrumentServices.Common.Domain.Signal), written from the signals in src/WCF/Signals,
// the signal pools, generators and model channels that use it.
using System.Collections.Generic;
using System.Linq;

namespace Keysight.InstrumentServices.Common.Domain
{
    /// <summary>
    /// One generator channel's signal: what the user asked for (Target*), what the RF path
    /// settles at the generator (Source*), and change indicators the generators consume.
    /// </summary>
    public abstract class Signal
    {
        private readonly Dictionary<string, double> compensations = new Dictionary<string, double>();
        private bool state;
        private double targetFrequency, targetPower, sourceFrequency, sourcePower, frequencyOffset;
        private Connector targetConnector;

        protected Signal(int channel, Direction direction)
        {
            Channel = channel;
            Direction = direction;
            ClearSignal();
        }

        public int Channel { get; }

        public Direction Direction { get; }

        public bool ConfigurationNeeded { get; set; }

        public bool StateChanged { get; protected set; }

        public bool PowerChanged { get; protected set; }

        public bool FrequencyChanged { get; protected set; }

        public bool FrequencyOffsetChanged { get; protected set; }

        public bool State
        {
            get => state;
            set { if (state != value) { state = value; StateChanged = true; ConfigurationNeeded = true; } }
        }

        /// <summary>The external connector the user mapped the signal to (null when unmapped).</summary>
        public Connector TargetConnector
        {
            get => targetConnector;
            set { if (targetConnector != value) { targetConnector = value; ConfigurationNeeded = true; } }
        }

        /// <summary>The board connector that feeds the target connector.</summary>
        public Connector SourceConnector { get; set; }

        public double TargetFrequency
        {
            get => targetFrequency;
            set { if (!MathUtils.Equals(targetFrequency, value)) { targetFrequency = value; ConfigurationNeeded = true; } }
        }

        public double TargetPower
        {
            get => targetPower;
            set { if (!MathUtils.Equals(targetPower, value)) { targetPower = value; ConfigurationNeeded = true; } }
        }

        /// <summary>Frequency the generator has to use, set by the RF path configuration.</summary>
        public double SourceFrequency
        {
            get => sourceFrequency;
            set { if (!MathUtils.Equals(sourceFrequency, value)) { sourceFrequency = value; FrequencyChanged = true; } }
        }

        /// <summary>Power the generator has to use, set by the RF path configuration.</summary>
        public double SourcePower
        {
            get => sourcePower;
            set { if (!MathUtils.Equals(sourcePower, value)) { sourcePower = value; PowerChanged = true; } }
        }

        public double FrequencyOffset
        {
            get => frequencyOffset;
            set { if (!MathUtils.Equals(frequencyOffset, value)) { frequencyOffset = value; FrequencyOffsetChanged = true; ConfigurationNeeded = true; } }
        }

        public double Bandwidth { get; set; }

        /// <summary>Gain of the internal path from target to source connector (receive side).</summary>
        public double PathGain { get; set; }

        /// <summary>Sum of the named compensations (dB).</summary>
        public double TotalCompensation => compensations.Values.Sum();

        /// <summary>
        /// Power at the generator that gives the target power at the connector once the
        /// compensations (gains of the external path) are taken into account.
        /// </summary>
        public double FinalPower => Direction == Direction.Tx ? TargetPower - TotalCompensation : TargetPower + TotalCompensation;

        /// <summary>Sets (or replaces) a named compensation gain in dB.</summary>
        public void AddCompensation(string name, double gain)
        {
            if (!compensations.TryGetValue(name, out var old) || !MathUtils.Equals(old, gain))
            {
                compensations[name] = gain;
                ConfigurationNeeded = true;
            }
        }

        /// <summary>The named compensation gain in dB, 0 when it is not set.</summary>
        public double GetCompensation(string name) => compensations.TryGetValue(name, out var gain) ? gain : 0;

        /// <summary>Clears the change indicators once a generator has applied them.</summary>
        public virtual void ClearIndicators()
        {
            StateChanged = PowerChanged = FrequencyChanged = FrequencyOffsetChanged = false;
        }

        /// <summary>Raises every change indicator so that a generator applies the whole signal.</summary>
        public virtual void SetIndicators()
        {
            StateChanged = PowerChanged = FrequencyChanged = FrequencyOffsetChanged = true;
        }

        /// <summary>Back to the unconfigured signal: off, unmapped, no frequency or power.</summary>
        public virtual void ClearSignal()
        {
            state = false;
            targetConnector = null;
            SourceConnector = null;
            targetFrequency = targetPower = sourceFrequency = sourcePower = double.NaN;
            frequencyOffset = 0;
            Bandwidth = 0;
            PathGain = 0;
            compensations.Clear();
            SetIndicators();
            ConfigurationNeeded = true;
        }

        /// <summary>Copies the user settings of this signal onto another one.</summary>
        public virtual void Apply(Signal signal)
        {
            signal.TargetConnector = TargetConnector;
            signal.SourceConnector = SourceConnector;
            signal.TargetFrequency = TargetFrequency;
            signal.TargetPower = TargetPower;
            signal.FrequencyOffset = FrequencyOffset;
            signal.Bandwidth = Bandwidth;
            signal.State = State;
        }

        public override string ToString() => $"{GetType().Name}({Channel})";
    }
}
