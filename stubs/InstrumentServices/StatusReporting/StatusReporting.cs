// Replaces the status reporting of the instrument-services common library
// (Keysight.InstrumentServices.Common.StatusReporting), written from StatusReporterManager,
// StatusEventPublisher and the start in src/.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Keysight.InstrumentServices.Common.StatusReporting
{
    /// <summary>State of a component, from the least to the most severe.</summary>
    [DataContract]
    public enum ComponentState
    {
        [EnumMember] Unknown = 0,
        [EnumMember] Ok,
        [EnumMember] Warning,
        [EnumMember] Error,
    }

    public delegate void StatusChangedEventHandler(IStatusReporter sender, ComponentState state);

    public interface IStatusReporter
    {
        string StatusReporterName { get; }

        ComponentState CurrentState { get; set; }

        /// <summary>Errors reported since the start, oldest first.</summary>
        List<string> Errors { get; }

        event StatusChangedEventHandler StatusChanged;
    }

    public interface IStatusReporterManager
    {
        void AddReporter(IStatusReporter reporter);

        void RemoveReporter(IStatusReporter reporter);

        StatusReporterProxy GetReporterProxy(string name);

        StatusReporterProxy TryGetReporterProxy(string name);
    }

    /// <summary>A reporter that sums up the reporters it observes.</summary>
    public interface IStatusObserver
    {
        List<string> GetReporters();

        void Observe(IStatusReporter reporter);

        void Forget(IStatusReporter reporter);
    }

    /// <summary>Callback of a client subscribed to status changes.</summary>
    [ServiceContract]
    public interface IStatusEvents
    {
        [OperationContract(IsOneWay = true)]
        void OnStatusChanged(string componentName, ComponentState state);
    }

    /// <summary>Status of the unit's components, served over WCF.</summary>
    [ServiceContract(CallbackContract = typeof(IStatusEvents), SessionMode = SessionMode.Allowed)]
    public interface IExtInstrumentStatus
    {
        /// <summary>Names of the reporters an observer sums up (null when the name is not an observer).</summary>
        [OperationContract]
        string[] GetReporters(string componentName);

        [OperationContract]
        ComponentState GetStatus(string componentName);

        [OperationContract]
        void SubscribeToStatusChanges(string componentName);

        [OperationContract]
        void UnsubscribeFromStatusChanges(string componentName);

        [OperationContract]
        string[] GetErrorQueue(string componentName);
    }

    /// <summary>A named component state; setting a new state raises StatusChanged.</summary>
    public class StatusReporter : IStatusReporter
    {
        private ComponentState state;

        public StatusReporter(string name, IStatusReporterManager manager)
        {
            StatusReporterName = name ?? throw new ArgumentNullException(nameof(name));
            Manager = manager;
        }

        public string StatusReporterName { get; }

        protected IStatusReporterManager Manager { get; }

        public virtual ComponentState CurrentState
        {
            get => state;
            set
            {
                if (state != value)
                {
                    state = value;
                    StatusChanged?.Invoke(this, value);
                }
            }
        }

        /// <summary>No component of this program reports an error, so the queue stays empty.</summary>
        public List<string> Errors => new List<string>();

        public event StatusChangedEventHandler StatusChanged;

        /// <summary>Registers this reporter with its manager.</summary>
        public void Register() => Manager?.AddReporter(this);

        protected void Raise(ComponentState value) => StatusChanged?.Invoke(this, value);
    }

    /// <summary>
    /// Observer of a group of components (CIU, RRH): registers itself with the manager on
    /// creation; its state is the most severe state of the reporters it observes.
    /// </summary>
    public class StatusObserver : StatusReporter, IStatusObserver
    {
        private readonly List<IStatusReporter> reporters = new List<IStatusReporter>();

        public StatusObserver(string name, IStatusReporterManager manager) : base(name, manager)
        {
            manager?.AddReporter(this);
        }

        public override ComponentState CurrentState
        {
            get
            {
                lock (reporters)
                {
                    return reporters.Count == 0 ? base.CurrentState : reporters.Max(r => r.CurrentState);
                }
            }
            set => base.CurrentState = value;
        }

        public List<string> GetReporters()
        {
            lock (reporters) { return reporters.Select(r => r.StatusReporterName).ToList(); }
        }

        public void Observe(IStatusReporter reporter)
        {
            lock (reporters)
            {
                if (reporters.Contains(reporter))
                {
                    return;
                }

                reporters.Add(reporter);
            }

            reporter.StatusChanged += OnReporterChanged;
            Manager?.AddReporter(reporter);
            Raise(CurrentState);
        }

        public void Forget(IStatusReporter reporter)
        {
            lock (reporters)
            {
                if (!reporters.Remove(reporter))
                {
                    return;
                }
            }

            reporter.StatusChanged -= OnReporterChanged;
            Raise(CurrentState);
        }

        private void OnReporterChanged(IStatusReporter sender, ComponentState state) => Raise(CurrentState);
    }

    /// <summary>
    /// Stable handle on the reporter registered under a name: the reporter behind it may be
    /// replaced, and StatusChanged handlers follow the current one.
    /// </summary>
    public class StatusReporterProxy : IStatusReporter
    {
        private IStatusReporter reporter;

        public IStatusReporter Reporter
        {
            get => reporter;
            set
            {
                if (reporter != null)
                {
                    reporter.StatusChanged -= Forward;
                }

                reporter = value ?? throw new ArgumentNullException(nameof(value));
                reporter.StatusChanged += Forward;
            }
        }

        public string StatusReporterName => reporter.StatusReporterName;

        public ComponentState CurrentState
        {
            get => reporter.CurrentState;
            set => reporter.CurrentState = value;
        }

        public List<string> Errors => reporter.Errors;

        public event StatusChangedEventHandler StatusChanged;

        private void Forward(IStatusReporter sender, ComponentState state) => StatusChanged?.Invoke(this, state);
    }

    /// <summary>Sends a component's state changes to the subscribed clients' callbacks.</summary>
    public class StatusEventDispatcher : WcfEventDispatcher<IStatusEvents>
    {
        public void Dispatch(string componentName, ComponentState state)
        {
            privateDispatch(client => client.OnStatusChanged(componentName, state));
        }
    }
}

namespace Keysight.InstrumentServices.Common.StatusReporting.Messages
{
    /// <summary>
    /// One entry of a reporter's error queue. No reporter here reports one; the start's using
    /// line names this namespace.
    /// </summary>
    public class StatusMessage
    {
        public StatusMessage(string component, ComponentState state, string text)
        {
            Component = component;
            State = state;
            Text = text;
            Time = DateTime.Now;
        }

        public string Component { get; }

        public ComponentState State { get; }

        public string Text { get; }

        public DateTime Time { get; }

        public override string ToString() => $"{Time:yyyy-MM-dd HH:mm:ss} {Component} {State}: {Text}";
    }
}
