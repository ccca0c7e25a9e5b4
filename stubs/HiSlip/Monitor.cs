// Replaces the HiSLIP client library's status monitoring (Keysight.HiSlip.Client.Instruments):
// the register model a board class declares and the monitor that watches those registers on the
// board (the board stand-in, through its own session) and raises their changes and disconnects.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Keysight.HiSlip.Client.Instruments
{
    /// <summary>One status register of a board: its name, the bits watched (Mask) and its last value.</summary>
    public class InstrumentRegister
    {
        private InstrumentRegister(string name, uint mask)
        {
            Name = name;
            Mask = mask;
        }

        public string Name { get; }
        public uint Mask { get; }
        public uint Value { get; set; }

        /// <summary>
        /// The SCPI query that reads the register: STB and ESR are the common *STB? and *ESR?;
        /// "X_COND" is the condition register STAT:X:COND?, any other name the event register STAT:X?.
        /// </summary>
        public string Query => Name == "STB" || Name == "ESR" ? $"*{Name}?"
            : Name.EndsWith("_COND") ? $"STAT:{Name.Substring(0, Name.Length - 5)}:COND?" : $"STAT:{Name}?";

        /// <summary>The command that enables the watched bits; none for a condition register.</summary>
        public string EnableCommand => Name == "STB" ? "*SRE" : Name == "ESR" ? "*ESE"
            : Name.EndsWith("_COND") ? null : $"STAT:{Name}:ENAB";

        public static InstrumentRegister CreateRegister(string name, uint mask)
        {
            return new InstrumentRegister(name.ToUpperInvariant(), mask);
        }

        internal InstrumentRegister Copy() => new InstrumentRegister(Name, Mask) { Value = Value };
    }

    /// <summary>A summary bit: Bit of the Parent register sums up the Child register.</summary>
    public class InstrumentRegisterRelation
    {
        public InstrumentRegisterRelation(string parent, string child, uint bit)
        {
            Parent = parent;
            Child = child;
            Bit = bit;
        }

        public string Parent { get; }
        public string Child { get; }
        public uint Bit { get; }
    }

    /// <summary>The registers of a board; a monitor hands it (with the values read) to OnRegisterChange.</summary>
    public class InstrumentRegisterModel : EventArgs
    {
        public InstrumentRegisterModel(IEnumerable<InstrumentRegister> registers, IEnumerable<InstrumentRegisterRelation> relations)
        {
            Registers = (registers ?? new InstrumentRegister[0]).ToArray();
            Relations = (relations ?? new InstrumentRegisterRelation[0]).ToArray();
        }

        public IReadOnlyList<InstrumentRegister> Registers { get; }
        public IReadOnlyList<InstrumentRegisterRelation> Relations { get; }

        /// <summary>The register of that name, or null.</summary>
        public InstrumentRegister FindRegister(string name)
        {
            return Registers.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        internal InstrumentRegisterModel Copy() => new InstrumentRegisterModel(Registers.Select(r => r.Copy()).ToArray(), Relations.ToArray());
    }

    public interface IInstrumentMonitor
    {
        event EventHandler<InstrumentRegisterModel> OnRegisterChange;
        event EventHandler Disconnected;
        bool IsMonitoring { get; }
        void StartMonitoring();
        void StopMonitoring();
    }

    /// <summary>
    /// Watches the registers of a model on one board device: while monitoring it reads every
    /// register each PollInterval through its own session and, when a watched bit (Mask) of any
    /// of them changed, raises OnRegisterChange with its own copy of the model holding the values
    /// read. When the board cannot be reached it raises Disconnected and stops.
    /// </summary>
    public class InstrumentMonitor : IInstrumentMonitor, IDisposable
    {
        private readonly SynchronizedInstrument session;
        private readonly InstrumentRegisterModel model;
        private readonly object gate = new object();
        private Timer timer;

        public InstrumentMonitor(string host, int port, string device, InstrumentRegisterModel model)
        {
            session = new SynchronizedInstrument(host, port, device);
            this.model = (model ?? new InstrumentRegisterModel(null, null)).Copy();
        }

        public event EventHandler<InstrumentRegisterModel> OnRegisterChange;
        public event EventHandler Disconnected;

        public TimeSpan PollInterval { get; } = TimeSpan.FromMilliseconds(100);

        public bool IsMonitoring => timer != null;

        public void StartMonitoring()
        {
            lock (gate)
            {
                if (timer != null)
                {
                    return;
                }
                try
                {
                    Read();
                }
                catch (Exceptions.HiSlipException)
                {
                    // A board that fails the read is reported by the first poll.
                }
                timer = new Timer(_ => Poll(), null, PollInterval, PollInterval);
            }
        }

        public void StopMonitoring()
        {
            lock (gate)
            {
                timer?.Dispose();
                timer = null;
            }
        }

        public void Dispose()
        {
            StopMonitoring();
            session.Dispose();
        }

        private void Poll()
        {
            bool changed = false, lost = false;
            lock (gate)
            {
                if (timer == null)
                {
                    return;
                }
                try
                {
                    changed = Read();
                }
                catch (Exceptions.HiSlipException)
                {
                    timer.Dispose();
                    timer = null;
                    lost = true;
                }
            }
            try
            {
                if (lost)
                {
                    Disconnected?.Invoke(this, EventArgs.Empty);
                }
                else if (changed)
                {
                    OnRegisterChange?.Invoke(this, model);
                }
            }
            catch (Exception e)
            {
                // A failing handler is reported here; monitoring goes on.
                Trace.TraceError($"Register monitor of {session.Device} on {session.Address}: {e}");
            }
        }

        /// <summary>Reads every register; true when a watched bit changed.</summary>
        private bool Read()
        {
            bool changed = false;
            foreach (var register in model.Registers)
            {
                uint.TryParse(session.Query(register.Query).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value);
                changed |= ((register.Value ^ value) & register.Mask) != 0;
                register.Value = value;
            }
            return changed;
        }
    }
}
