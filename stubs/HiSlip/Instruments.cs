// Replaces the HiSLIP client library's synchronous instruments (Keysight.HiSlip.Client.Instruments):
// a session to one device of a board, on which SCPI commands and queries run one at a time, and
// InstrumentBase, the base of the board classes. The session talks to the board stand-in
// (BoardStandIn) in process: nothing is dialled.
using System;
using System.Globalization;
using Keysight.HiSlip.Client.Exceptions;
using Keysight.HiSlip.Client.Scpi;

namespace Keysight.HiSlip.Client.Instruments
{
    /// <summary>A session to one board device; messages run one at a time.</summary>
    public interface ISynchronizedInstrument : IDisposable
    {
        /// <summary>The host of the board.</summary>
        string Address { get; }
        bool Connected { get; }
        void Connect();
        void Disconnect();
        void Command(string command);
        void Command(string command, int timeout);
        string Query(string query);
        string Query(string query, int timeout);
        /// <summary>The reply converted to T (invariant culture).</summary>
        T Query<T>(string query);
    }

    /// <summary>
    /// HiSLIP session to a board stand-in. A message on a session not yet connected connects it
    /// first. After each message the board's error queue is read: a queued error throws
    /// SCPIException (InstrumentError, its number as ErrorCode). The reply of the in-process board
    /// is immediate, so a timeout never runs out.
    /// </summary>
    public class SynchronizedInstrument : ISynchronizedInstrument, ICloneable
    {
        private object session = new object();
        private readonly InstrumentRegisterModel model;
        private readonly BoardStandIn board;

        public SynchronizedInstrument(string host, int port, string device, InstrumentRegisterModel model = null)
        {
            if (string.IsNullOrWhiteSpace(host) || string.IsNullOrWhiteSpace(device) || port <= 0)
            {
                throw new ArgumentException($"Invalid HiSLIP address {host}:{port}/{device}");
            }
            board = BoardStandIn.Get(host, port, device);
            this.model = model;
        }

        public string Address => board.Host;
        public int Port => board.Port;
        public string Device => board.Device;
        public bool Connected { get; private set; }

        /// <summary>Opens the session; with a register model, its enable masks are written to the board.</summary>
        public void Connect()
        {
            lock (session)
            {
                Connected = true;
                foreach (var register in model?.Registers ?? new InstrumentRegister[0])
                {
                    if (register.EnableCommand != null)
                    {
                        Command($"{register.EnableCommand} {register.Mask}");
                    }
                }
            }
        }

        public void Disconnect()
        {
            Connected = false;
        }

        public void Command(string command) => Send(command);

        public void Command(string command, int timeout) => Send(command);

        public string Query(string query) => Send(query) ?? "";

        public string Query(string query, int timeout) => Query(query);

        public T Query<T>(string query)
        {
            var reply = Query(query).Trim();
            return typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), reply, true)
                : (T)Convert.ChangeType(reply, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>A new session to the same board, connected when this one is.</summary>
        public object Clone()
        {
            var clone = (SynchronizedInstrument)MemberwiseClone();
            clone.session = new object();
            return clone;
        }

        public void Dispose() => Disconnect();

        private string Send(string message)
        {
            lock (session)
            {
                if (!Connected)
                {
                    Connect();
                }
                var reply = board.Execute(message);
                var error = board.Execute("SYST:ERR?");
                var code = int.Parse(error.Substring(0, error.IndexOf(',')), CultureInfo.InvariantCulture);
                if (code != 0)
                {
                    throw new SCPIException(SCPIDriverError.InstrumentError, code, $"{message}: {error}");
                }
                return reply;
            }
        }
    }

    /// <summary>A legacy (CCL) session to a board device on the default HiSLIP port.</summary>
    public class CclSyncInstrument : SynchronizedInstrument
    {
        public CclSyncInstrument(string address, string device) : base(address, 4880, device)
        {
        }
    }

    /// <summary>
    /// Base of the board classes: holds the session and gives the members every board shares,
    /// each one a SCPI message sent through the session.
    /// </summary>
    public abstract class InstrumentBase : IDisposable
    {
        protected InstrumentBase(ISynchronizedInstrument instrument)
        {
            Instrument = instrument ?? throw new ArgumentNullException(nameof(instrument));
        }

        protected ISynchronizedInstrument Instrument { get; }

        public string Address => Instrument.Address;

        public bool Connected => Instrument.Connected;

        public void Connect() => Instrument.Connect();

        public void Disconnect() => Instrument.Disconnect();

        public string GetIDN() => Instrument.Query("*IDN?");

        /// <summary>Resets the board and clears its error queue.</summary>
        public virtual void Reset() => Instrument.Command("*RST;*CLS");

        public void Dispose() => Instrument.Dispose();

        /// <summary>Event register of the adjusted-power questionable status (bit n: channel n+1).</summary>
        public int GetAdjustPowerQuestRegEvent() => QueryInt("STAT:QUES:APOW:EVEN?");

        public int GetAdjustPowerQuestRegCond() => QueryInt("STAT:QUES:APOW:COND?");

        public int GetAdjustPowerQuestRegEnable() => QueryInt("STAT:QUES:APOW:ENAB?");

        public void SetAdjustPowerQuestRegEnable(int mask) => Instrument.Command($"STAT:QUES:APOW:ENAB {mask}");

        private int QueryInt(string query) => int.Parse(Instrument.Query(query), CultureInfo.InvariantCulture);
    }

    /// <summary>Reads a board's reply as a number (invariant culture, SCPI forms such as +1.5E+01).</summary>
    public static class ScpiReplyExtensions
    {
        public static double StringToDouble(this string reply) => double.Parse(reply.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);

        public static int StringToInt(this string reply) => int.Parse(reply.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
    }
}
