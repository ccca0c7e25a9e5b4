// Replaces the platform's instrument library (Keysight.Uxm.Platform.Instruments.HiSlipInstrument):
// the factory that opens HiSLIP sessions and register monitors to board devices (each one talks
// to the board stand-in of the HiSLIP client replacement, nothing is dialled), and InstrumentLogger,
// a session that traces every message of another one.
using System;
using System.Diagnostics;
using Keysight.HiSlip.Client.Instruments;

namespace Keysight.Uxm.Platform.Instruments.HiSlipInstrument
{
    public abstract class HiSlipInstrumentFactory
    {
        protected HiSlipInstrumentFactory()
        {
        }

        /// <summary>A session to a device of the board at host:port; with a model, its registers are enabled on connect.</summary>
        public static ISynchronizedInstrument CreateSyncInstrument(string host, int port, string device, InstrumentRegisterModel model = null)
        {
            return new SynchronizedInstrument(host, port, device, model);
        }

        /// <summary>A monitor of the model's registers on a device of the board at host:port.</summary>
        public static IInstrumentMonitor CreateInstrumentMonitor(string host, int port, string device, InstrumentRegisterModel model)
        {
            return new InstrumentMonitor(host, port, device, model);
        }
    }

    /// <summary>Runs every message on the given session and traces it, with its reply or failure, under the name.</summary>
    public class InstrumentLogger : ISynchronizedInstrument
    {
        private readonly ISynchronizedInstrument instrument;
        private readonly TraceSource trace;

        public InstrumentLogger(ISynchronizedInstrument instrument, string name)
        {
            this.instrument = instrument ?? throw new ArgumentNullException(nameof(instrument));
            trace = new TraceSource(name, SourceLevels.All);
        }

        public string Address => instrument.Address;
        public bool Connected => instrument.Connected;

        public void Connect() => Logged("Connect", () => { instrument.Connect(); return (object)null; });
        public void Disconnect() => Logged("Disconnect", () => { instrument.Disconnect(); return (object)null; });
        public void Command(string command) => Logged(command, () => { instrument.Command(command); return (object)null; });
        public void Command(string command, int timeout) => Logged(command, () => { instrument.Command(command, timeout); return (object)null; });
        public string Query(string query) => Logged(query, () => instrument.Query(query));
        public string Query(string query, int timeout) => Logged(query, () => instrument.Query(query, timeout));
        public T Query<T>(string query) => Logged(query, () => instrument.Query<T>(query));
        public void Dispose() => instrument.Dispose();

        private T Logged<T>(string message, Func<T> run)
        {
            try
            {
                var result = run();
                trace.TraceEvent(TraceEventType.Verbose, 0, result == null ? $"{Address}: {message}" : $"{Address}: {message} -> {result}");
                return result;
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"{Address}: {message} failed: {e.Message}");
                throw;
            }
        }
    }
}

namespace Keysight.Uxm.Platform.Instruments.Bootstrap
{
    /// <summary>The start names the factory HiSlipInstrument.HiSlipInstrumentFactory; this is that same factory.</summary>
    public static class HiSlipInstrument
    {
        public sealed class HiSlipInstrumentFactory : global::Keysight.Uxm.Platform.Instruments.HiSlipInstrument.HiSlipInstrumentFactory
        {
            private HiSlipInstrumentFactory()
            {
            }
        }
    }
}
