// Replaces the RF-manager abstraction of the instrument-services common library
// (Keysight.InstrumentServices.Abstractions: IRfManager and the component types reached through it),
// written from the callers in src/ (Control, RF, Propsim, InternalAlignments, ComponentsInformation,
// the signal pools and TS models).
using System;
using System.Collections.Generic;
using System.Linq;
using Keysight.InstrumentServices.Common.Domain;

namespace Keysight.InstrumentServices.Abstractions
{
    /// <summary>
    /// The RF hardware between the boards and the external connectors (heads, CIU, propsim).
    /// Connector arguments typed <see cref="Enum"/> take either the domain ConnectorId or the
    /// service one; they are matched by member name, else by number.
    /// </summary>
    public interface IRfManager
    {
        IEnumerable<IInstrumentComponent> Components { get; }

        void PowerOn();

        void PowerOff();

        /// <summary>Sets the RF path of a connector for the signals and fills their source frequency and power.</summary>
        void SetConfiguration(ConnectorId connector, double centralFrequency, IEnumerable<Signal> signals);

        double GetSourceFrequency(Enum connector, double targetFrequency, Direction direction);

        Dictionary<int, double> GetSpectralFlatness(ConnectorId connector, double centralFrequency, double bandwidth, double frequencyStep, Direction direction);

        bool GetSpectralFlatnessState(ConnectorId connector);

        void SetSpectralFlatnessState(ConnectorId connector, bool state);

        bool IsSpectrumInverter(ConnectorId connector, double frequency, Direction direction);

        double GetPathGain(ConnectorId connector, Direction direction);

        double GetHeadBandwidth(ConnectorId connector, double centralFrequency);

        double GetDetectorTargetLevel(ConnectorId connector, double frequency, Direction direction);

        double GetDownlinkTargetInputPowerDetectorCal(ConnectorId connector, double frequency, double papr, Direction direction);

        double MeasureDetectorLevel(ConnectorId connector, double frequency, Direction direction);

        void SetLoopbackInternalPath(ConnectorId connector, bool state);

        double GetInternalLoopbackPathGain(ConnectorId connector, double frequency);
    }

    public class InstrumentStateChangedEventArgs : EventArgs
    {
        public InstrumentStateChangedEventArgs(string state, string message)
        {
            State = state;
            Message = message;
        }

        public string State { get; }

        public string Message { get; }
    }

    /// <summary>A piece of RF hardware serving some connectors.</summary>
    public interface IInstrumentComponent
    {
        string Name { get; }

        IEnumerable<Connector> Connectors { get; }

        event EventHandler<InstrumentStateChangedEventArgs> StateChanged;
    }

    /// <summary>Remote radio head(s).</summary>
    public interface IHeadComponent : IInstrumentComponent
    {
        bool PowerState(Connector connector);

        /// <summary>Mode of the head; the value is the service's RadioHeadMode.</summary>
        void SetMode(Connector connector, Enum mode);

        /// <summary>The mode last set (the service's RadioHeadMode); throws when none was set.</summary>
        dynamic GetMode(Connector connector);

        void SetTriggerThreshold(Connector connector, uint value);

        /// <summary>Stores the threshold in the head so that it survives a power cycle.</summary>
        void UpdateTriggerThreshold(Connector connector, uint value);

        void SetModemTestMode(Connector connector, Enum testMode);

        IEnumerable<sbyte> GetModemRssi(Connector connector);

        sbyte GetInstantModemCiuRssi(Connector connector);

        void SetTemperatureCompensationState(Connector connector, bool state);

        bool GetTemperatureCompensationState(Connector connector);

        void UpdateFirmware(IEnumerable<Connector> connectors, string filePath);

        string GetFirmwareVersion(Connector connector);

        void MeasureTriggerDacNoise(Connector connector, out uint min, out uint max);

        /// <summary>LO power, downlink reading first, uplink second.</summary>
        IEnumerable<double> MeasureLo(Connector connector);
    }

    public interface ICiuComponent : IInstrumentComponent
    {
        void SetManualCalibrationUsage(Connector connector, bool state);

        bool GetManualCalibrationUsage(Connector connector);
    }

    public interface IPropsimComponent : IInstrumentComponent
    {
        double GetGains(Enum connector);

        void SetInputPower(Enum connector, double power);

        void SetMaximumOutputPower(Enum connector, double power, int papr);

        double GetOutputPower(Enum connector);

        void SetRemoteRadioHeadInputPower(Enum connector, double power, int papr);
    }

    /// <summary>A component made of several components of one kind.</summary>
    public abstract class InstrumentContainer<T> : IInstrumentComponent where T : IInstrumentComponent
    {
        protected InstrumentContainer(string name, IEnumerable<T> components)
        {
            Name = name;
            Components = components.ToList();
            foreach (var component in Components)
            {
                component.StateChanged += (s, e) => StateChanged?.Invoke(s, e);
            }
        }

        public string Name { get; }

        public IReadOnlyList<T> Components { get; }

        public IEnumerable<Connector> Connectors => Components.SelectMany(c => c.Connectors);

        public event EventHandler<InstrumentStateChangedEventArgs> StateChanged;

        /// <summary>The component serving the connector; throws when none does.</summary>
        public T FindComponent(Connector connector)
        {
            var found = Components.FirstOrDefault(c => c.Connectors.Any(x => x.Id == connector.Id));
            if (found == null)
            {
                throw new ArgumentException($"No component of {Name} serves connector {connector}.");
            }

            return found;
        }

        public override string ToString() => Name;
    }

    /// <summary>All the radio heads of the unit, each call going to the head of the connector.</summary>
    public abstract class HeadContainerBase : InstrumentContainer<IHeadComponent>, IHeadComponent
    {
        protected HeadContainerBase(string name, IEnumerable<IHeadComponent> heads) : base(name, heads)
        {
        }

        public bool PowerState(Connector connector) => FindComponent(connector).PowerState(connector);

        public void SetMode(Connector connector, Enum mode) => FindComponent(connector).SetMode(connector, mode);

        public dynamic GetMode(Connector connector) => FindComponent(connector).GetMode(connector);

        public void SetTriggerThreshold(Connector connector, uint value) => FindComponent(connector).SetTriggerThreshold(connector, value);

        public void UpdateTriggerThreshold(Connector connector, uint value) => FindComponent(connector).UpdateTriggerThreshold(connector, value);

        public void SetModemTestMode(Connector connector, Enum testMode) => FindComponent(connector).SetModemTestMode(connector, testMode);

        public IEnumerable<sbyte> GetModemRssi(Connector connector) => FindComponent(connector).GetModemRssi(connector);

        public sbyte GetInstantModemCiuRssi(Connector connector) => FindComponent(connector).GetInstantModemCiuRssi(connector);

        public void SetTemperatureCompensationState(Connector connector, bool state) => FindComponent(connector).SetTemperatureCompensationState(connector, state);

        public bool GetTemperatureCompensationState(Connector connector) => FindComponent(connector).GetTemperatureCompensationState(connector);

        public void UpdateFirmware(IEnumerable<Connector> connectors, string filePath)
        {
            foreach (var group in connectors.GroupBy(FindComponent))
            {
                group.Key.UpdateFirmware(group, filePath);
            }
        }

        public string GetFirmwareVersion(Connector connector) => FindComponent(connector).GetFirmwareVersion(connector);

        public void MeasureTriggerDacNoise(Connector connector, out uint min, out uint max) => FindComponent(connector).MeasureTriggerDacNoise(connector, out min, out max);

        public IEnumerable<double> MeasureLo(Connector connector) => FindComponent(connector).MeasureLo(connector);
    }
}
