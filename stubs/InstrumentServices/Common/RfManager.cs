// STAND-IN for the RF hardware behind IRfManager (the remote radio heads, the CIU and the propsim),
// a device this build can't have. It keeps the states it is given and answers from them and from
// the system configuration (gains, LOs, bandwidths of Data/SystemConfiguration.xml); it measures
// nothing. Its components report their status (a head is Ok while powered). Written from the callers in src/.
using System;
using System.Collections.Generic;
using System.Linq;
using Keysight.InstrumentServices.Abstractions;
using Keysight.InstrumentServices.Common.Domain;

namespace Keysight.InstrumentServices.Common
{
    public class RfManager : IRfManager
    {
        private readonly ISystemConfiguration configuration;
        private readonly List<IInstrumentComponent> components = new List<IInstrumentComponent>();
        private readonly Dictionary<ConnectorId, bool> flatness = new Dictionary<ConnectorId, bool>();
        private readonly Dictionary<ConnectorId, bool> loopback = new Dictionary<ConnectorId, bool>();
        private readonly Dictionary<ConnectorId, double> configuredPower = new Dictionary<ConnectorId, double>();

        public RfManager() : this(new SystemConfiguration())
        {
        }

        public RfManager(ISystemConfiguration configuration)
        {
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            var heads = configuration.FindAll<Head>().Select(h => (IHeadComponent)new RadioHead(h.Name, h.Connectors, h.Version)).ToList();
            if (heads.Any())
            {
                components.Add(new RadioHeads(heads));
            }

            foreach (var ciu in configuration.FindAll<Ciu>())
            {
                components.Add(new CiuStandIn(ciu.Name, ciu.Connectors));
            }

            foreach (var propsim in configuration.FindAll<Propsim>())
            {
                components.Add(new PropsimStandIn(propsim.Name, propsim.Connectors));
            }
        }

        public IEnumerable<IInstrumentComponent> Components => components;

        public bool Powered { get; private set; }

        public void PowerOn() => SetPower(true);

        public void PowerOff() => SetPower(false);

        public void SetConfiguration(ConnectorId connector, double centralFrequency, IEnumerable<Signal> signals)
        {
            foreach (var signal in signals)
            {
                var gain = GetPathGain(connector, signal.Direction);
                signal.SourceFrequency = GetSourceFrequency(connector, signal.TargetFrequency, signal.Direction);
                // Tx: the target connector gets source + gain; Rx: the board receives target + gain.
                signal.SourcePower = signal.Direction == Direction.Rx ? signal.FinalPower + gain : signal.FinalPower - gain;
            }

            lock (configuredPower)
            {
                configuredPower[connector] = signals.Select(s => s.FinalPower).PowerAverage();
            }
        }

        public double GetSourceFrequency(Enum connector, double targetFrequency, Direction direction)
        {
            var path = configuration.GetPath(ToDomain(connector), direction).Connectors;
            var lo = path.Select(c => c.LoFrequency).FirstOrDefault(f => f > 0);
            return lo > 0 ? Math.Abs(targetFrequency - lo) : targetFrequency;
        }

        public Dictionary<int, double> GetSpectralFlatness(ConnectorId connector, double centralFrequency, double bandwidth, double frequencyStep, Direction direction)
        {
            // The stand-in heads are flat: a 0 dB response at every step (MHz) across the bandwidth.
            var result = new Dictionary<int, double>();
            var half = (int)(bandwidth / 2e6);
            var step = Math.Max(1, (int)frequencyStep);
            for (var offset = -half; offset <= half; offset += step)
            {
                result[offset] = 0.0;
            }

            return result;
        }

        public bool GetSpectralFlatnessState(ConnectorId connector)
        {
            lock (flatness)
            {
                return flatness.TryGetValue(connector, out var state) && state;
            }
        }

        public void SetSpectralFlatnessState(ConnectorId connector, bool state)
        {
            Known(connector);
            lock (flatness)
            {
                flatness[connector] = state;
            }
        }

        /// <summary>A high-side LO (above the RF frequency) inverts the spectrum.</summary>
        public bool IsSpectrumInverter(ConnectorId connector, double frequency, Direction direction) =>
            configuration.GetPath(connector, direction).Connectors.Any(c => c.LoFrequency > frequency);

        /// <summary>Sum of the stage gains from the board connector to this one.</summary>
        public double GetPathGain(ConnectorId connector, Direction direction) =>
            configuration.GetPath(connector, direction).Connectors.Skip(1).Sum(c => c.Gain);

        public double GetHeadBandwidth(ConnectorId connector, double centralFrequency) => Known(connector).Bandwidth;

        public double GetDetectorTargetLevel(ConnectorId connector, double frequency, Direction direction) =>
            Known(connector).TxPowerRange.To;

        public double GetDownlinkTargetInputPowerDetectorCal(ConnectorId connector, double frequency, double papr, Direction direction) =>
            GetDetectorTargetLevel(connector, frequency, direction) + papr - GetPathGain(connector, direction);

        /// <summary>The level last configured on the connector (no signal configured: its lowest Tx power).</summary>
        public double MeasureDetectorLevel(ConnectorId connector, double frequency, Direction direction)
        {
            lock (configuredPower)
            {
                return configuredPower.TryGetValue(connector, out var power) ? power : Known(connector).TxPowerRange.From;
            }
        }

        public void SetLoopbackInternalPath(ConnectorId connector, bool state)
        {
            Known(connector);
            lock (loopback)
            {
                loopback[connector] = state;
            }
        }

        public double GetInternalLoopbackPathGain(ConnectorId connector, double frequency)
        {
            lock (loopback)
            {
                if (!loopback.TryGetValue(connector, out var on) || !on)
                {
                    throw new InvalidOperationException($"The internal loopback path of {connector} is not enabled.");
                }
            }

            return GetPathGain(connector, Direction.Tx) + GetPathGain(connector, Direction.Rx);
        }

        /// <summary>A service or domain connector id, matched by member name, else by number.</summary>
        public static ConnectorId ToDomain(Enum connector)
        {
            if (connector is ConnectorId id)
            {
                return id;
            }

            return Enum.TryParse(connector.ToString(), out ConnectorId byName) ? byName : (ConnectorId)Convert.ToInt32(connector);
        }

        private Connector Known(ConnectorId id) =>
            configuration.FindConnector(c => c.Id == id) ?? throw new ArgumentException($"Connector {id} is not in the system configuration.");

        private void SetPower(bool on)
        {
            Powered = on;
            foreach (var head in components.OfType<RadioHeads>().SelectMany(h => h.Components).OfType<RadioHead>())
            {
                head.SetPower(on);
            }
        }

        /// <summary>Base of the stand-in components: name, connectors, state event; each reports its status under its name.</summary>
        private abstract class Component : StatusReporting.StatusReporter, IInstrumentComponent
        {
            protected Component(string name, IEnumerable<Connector> connectors) : base(name, null)
            {
                Name = name;
                Connectors = connectors.ToList();
            }

            public string Name { get; }

            public IEnumerable<Connector> Connectors { get; }

            public event EventHandler<InstrumentStateChangedEventArgs> StateChanged;

            protected void Raise(string state, string message) => StateChanged?.Invoke(this, new InstrumentStateChangedEventArgs(state, message));

            protected Connector Own(Connector connector) =>
                Connectors.FirstOrDefault(c => c.Id == connector?.Id) ?? throw new ArgumentException($"{Name} does not serve connector {connector}.");

            public override string ToString() => Name;
        }

        private sealed class RadioHeads : HeadContainerBase
        {
            public RadioHeads(IEnumerable<IHeadComponent> heads) : base("RRH", heads)
            {
            }
        }

        private sealed class RadioHead : Component, IHeadComponent
        {
            private readonly Dictionary<ConnectorId, object> modes = new Dictionary<ConnectorId, object>();
            private readonly Dictionary<ConnectorId, object> testModes = new Dictionary<ConnectorId, object>();
            private readonly Dictionary<ConnectorId, uint> thresholds = new Dictionary<ConnectorId, uint>();
            private readonly Dictionary<ConnectorId, uint> storedThresholds = new Dictionary<ConnectorId, uint>();
            private readonly Dictionary<ConnectorId, bool> temperatureCompensation = new Dictionary<ConnectorId, bool>();
            private bool powered;
            private string firmware;

            public RadioHead(string name, IEnumerable<Connector> connectors, string firmware) : base(name, connectors)
            {
                this.firmware = firmware;
            }

            public void SetPower(bool on)
            {
                if (powered != on)
                {
                    powered = on;
                    // A powered head reports Ok; an unpowered one has no status to report.
                    CurrentState = on ? StatusReporting.ComponentState.Ok : StatusReporting.ComponentState.Unknown;
                    Raise(on ? "On" : "Off", $"{Name} powered {(on ? "on" : "off")}");
                }
            }

            public bool PowerState(Connector connector) => Own(connector) != null && powered;

            public void SetMode(Connector connector, Enum mode) => modes[Own(connector).Id] = mode;

            public dynamic GetMode(Connector connector) =>
                modes.TryGetValue(Own(connector).Id, out var mode) ? mode : throw new InvalidOperationException($"No mode has been set on {connector}.");

            public void SetTriggerThreshold(Connector connector, uint value) => thresholds[Own(connector).Id] = value;

            public void UpdateTriggerThreshold(Connector connector, uint value) => storedThresholds[Own(connector).Id] = value;

            public void SetModemTestMode(Connector connector, Enum testMode) => testModes[Own(connector).Id] = testMode;

            /// <summary>No modem link in the stand-in: the lowest RSSI reading.</summary>
            public IEnumerable<sbyte> GetModemRssi(Connector connector) => new[] { GetInstantModemCiuRssi(connector) };

            public sbyte GetInstantModemCiuRssi(Connector connector) => Own(connector) != null && powered ? (sbyte)-60 : sbyte.MinValue;

            public void SetTemperatureCompensationState(Connector connector, bool state) => temperatureCompensation[Own(connector).Id] = state;

            public bool GetTemperatureCompensationState(Connector connector) =>
                temperatureCompensation.TryGetValue(Own(connector).Id, out var state) && state;

            public void UpdateFirmware(IEnumerable<Connector> connectors, string filePath)
            {
                foreach (var connector in connectors)
                {
                    Own(connector);
                }

                if (!System.IO.File.Exists(filePath))
                {
                    throw new System.IO.FileNotFoundException("Firmware file not found.", filePath);
                }

                firmware = System.IO.Path.GetFileNameWithoutExtension(filePath);
                Raise("Updated", $"{Name} firmware {firmware}");
            }

            public string GetFirmwareVersion(Connector connector) => Own(connector) != null ? firmware : null;

            /// <summary>Trigger line noise band around the threshold in use (no hardware to measure).</summary>
            public void MeasureTriggerDacNoise(Connector connector, out uint min, out uint max)
            {
                thresholds.TryGetValue(Own(connector).Id, out var threshold);
                min = threshold;
                max = threshold;
            }

            public IEnumerable<double> MeasureLo(Connector connector)
            {
                var lo = Own(connector).LoFrequency;
                return powered && lo > 0 ? new[] { 0.0, 0.0 } : new[] { double.NegativeInfinity, double.NegativeInfinity };
            }
        }

        private sealed class CiuStandIn : Component, ICiuComponent
        {
            private readonly Dictionary<ConnectorId, bool> manual = new Dictionary<ConnectorId, bool>();

            public CiuStandIn(string name, IEnumerable<Connector> connectors) : base(name, connectors)
            {
            }

            public void SetManualCalibrationUsage(Connector connector, bool state) => manual[Own(connector).Id] = state;

            public bool GetManualCalibrationUsage(Connector connector) => manual.TryGetValue(Own(connector).Id, out var state) && state;
        }

        private sealed class PropsimStandIn : Component, IPropsimComponent
        {
            private readonly Dictionary<ConnectorId, double> input = new Dictionary<ConnectorId, double>();
            private readonly Dictionary<ConnectorId, double> maxOutput = new Dictionary<ConnectorId, double>();

            public PropsimStandIn(string name, IEnumerable<Connector> connectors) : base(name, connectors)
            {
            }

            private Connector Port(Enum connector)
            {
                var id = ToDomain(connector);
                return Connectors.FirstOrDefault(c => c.Id == id) ?? throw new ArgumentException($"{Name} does not serve connector {connector}.");
            }

            /// <summary>Gain of the emulated channel: the room between the input and the allowed output.</summary>
            public double GetGains(Enum connector)
            {
                var port = Port(connector);
                return maxOutput.TryGetValue(port.Id, out var max) && input.TryGetValue(port.Id, out var inp) ? max - inp : port.Gain;
            }

            public void SetInputPower(Enum connector, double power) => input[Port(connector).Id] = power;

            public void SetMaximumOutputPower(Enum connector, double power, int papr) => maxOutput[Port(connector).Id] = power + papr;

            public double GetOutputPower(Enum connector)
            {
                var port = Port(connector);
                var power = (input.TryGetValue(port.Id, out var inp) ? inp : double.NegativeInfinity) + port.Gain;
                return maxOutput.TryGetValue(port.Id, out var max) ? Math.Min(power, max) : power;
            }

            public void SetRemoteRadioHeadInputPower(Enum connector, double power, int papr) => input[Port(connector).Id] = power + papr;
        }
    }
}
