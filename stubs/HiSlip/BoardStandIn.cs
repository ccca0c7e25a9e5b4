// Stands in for the boards (a device we can't have) behind the HiSLIP client replacement: an
// in-process device, one per host, port and device name, that keeps what each SCPI command sets
// and answers a query with what was set. It opens no socket; no address is ever dialled.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Keysight.HiSlip.Client
{
    /// <summary>
    /// The board stand-in. Rules:
    /// - A message holds units split by ';' (outside quotes); a unit after the first is relative
    ///   to the path of the one before it unless it starts with ':' or '*' (SCPI path rule).
    /// - A header is normalised: upper case, leading ':' and trailing '?' dropped, and every
    ///   mnemonic in SCPI short form (its first 4 letters, 3 when the 4th is a vowel, numeric
    ///   suffix kept), so "SOURce:FREQuency 5" then "SOUR:FREQ?" answers "5".
    /// - A command stores its parameters (trimmed, ON/OFF kept as 1/0) under its header; when
    ///   they are a list "key,rest" the rest is also stored under "header key", so that a query
    ///   with that key as its argument ("header? key") answers the rest.
    /// - A query answers what was set; a header never set answers "0". A query with an argument
    ///   answers only what was set for that key ("0" when none was).
    /// - What the board does beside keeping a setting is in two tables, read from the board
    ///   classes' parsers: Also (a command that sets a header its query reads) and Resets (the
    ///   board's reset reply to a query of what no command has set, or of fields no command sets).
    ///   A measurement query answers from what was set or its reset value: nothing is measured.
    /// - *OPC? answers 1, *IDN? names this stand-in, SYST:ERR? answers the oldest queued error or
    ///   0,"No error". *RST forgets every setting, *CLS empties the error queue. A unit without a
    ///   header queues -100,"Command error".
    /// </summary>
    public sealed class BoardStandIn
    {
        private static readonly Dictionary<string, BoardStandIn> Devices = new Dictionary<string, BoardStandIn>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> settings = new Dictionary<string, string>();
        private readonly Queue<string> errors = new Queue<string>();

        // A per-channel timer trigger of the DAQ board also sets the timer that its query reads
        // (the query names no channel).
        private static readonly (Regex Command, string Sets)[] Also =
        {
            (new Regex(@"^TRIG:TIM:(PER|EVEN):CHAN [^,]*,(.*)$"), "TRIG:TIM:$1 $2"),
        };

        // The board's reply to a query of what no command has set ("0" when none is listed). A
        // setting with fewer fields than that reply is completed by the reply's later fields.
        private static readonly (Regex Query, Func<BoardStandIn, Match, string> Reply)[] Resets =
        {
            // PLLs off; the frequency above which they must be on is a board constant that no
            // command sets: 0 Hz, as the simulated RF board of debug mode gives.
            (new Regex(@"^RAD:STAT:PLLS$"), (board, m) => "0,0"),
            // A TTG trigger time never set: system counter 0.
            (new Regex(@"^TTG:TRG\d+:(TIM|GSIG):TIME$"), (board, m) => "SYST,0"),
            // A format board's external trigger never configured: cell mask 0, trigger mask 0.
            (new Regex(@"^EXT:TRIG\d+:CONF$"), (board, m) => "0,0"),
            // The uplink gain of each stream of the cell, which the board computes: 0 dB.
            (new Regex(@"^INP:UL(\d+):GAIN$"), (board, m) => board.PerStream("INST:DEF UL" + m.Groups[1].Value, "0")),
        };

        private BoardStandIn(string host, int port, string device)
        {
            Host = host;
            Port = port;
            Device = device;
        }

        public string Host { get; }
        public int Port { get; }
        public string Device { get; }

        /// <summary>Every session and monitor to the same host, port and device shares one stand-in.</summary>
        public static BoardStandIn Get(string host, int port, string device)
        {
            lock (Devices)
            {
                var key = $"{host}:{port}/{device}";
                if (!Devices.TryGetValue(key, out var board))
                {
                    Devices[key] = board = new BoardStandIn(host, port, device);
                }
                return board;
            }
        }

        /// <summary>Runs one message; returns the replies of its queries joined by ';', or null when it held none.</summary>
        public string Execute(string message)
        {
            var replies = new List<string>();
            lock (settings)
            {
                var path = "";
                foreach (var unit in Split(message ?? "", ';').Select(u => u.Trim()).Where(u => u.Length > 0))
                {
                    var space = unit.IndexOfAny(new[] { ' ', '\t' });
                    var header = space < 0 ? unit : unit.Substring(0, space);
                    var parameters = space < 0 ? "" : unit.Substring(space + 1).Trim();
                    var query = header.EndsWith("?");
                    header = header.TrimEnd('?');
                    if (!header.StartsWith("*"))
                    {
                        header = header.StartsWith(":") ? header.Substring(1) : path + header;
                        path = header.Contains(":") ? header.Substring(0, header.LastIndexOf(':') + 1) : "";
                    }
                    header = Normalise(header);
                    if (header.Length == 0 || header == "*")
                    {
                        errors.Enqueue("-100,\"Command error\"");
                    }
                    else if (query)
                    {
                        replies.Add(Answer(header, parameters));
                    }
                    else
                    {
                        Set(header, parameters);
                    }
                }
            }
            return replies.Count == 0 ? null : string.Join(";", replies);
        }

        private string Answer(string header, string parameters)
        {
            switch (header)
            {
                case "*OPC": return "1";
                case "*IDN": return $"HiSLIP board stand-in,{Device},{Host}:{Port},0";
                case "SYST:ERR": return errors.Count > 0 ? errors.Dequeue() : "0,\"No error\"";
            }
            var rule = Resets.FirstOrDefault(r => r.Query.IsMatch(header));
            var reset = rule.Reply == null ? "0" : rule.Reply(this, rule.Query.Match(header));
            var key = parameters.Length == 0 ? header : header + " " + Split(parameters, ',')[0].Trim();
            if (!settings.TryGetValue(key, out var value))
            {
                return reset;
            }
            var fields = Split(value, ',');
            return string.Join(",", fields.Concat(Split(reset, ',').Skip(fields.Count)));
        }

        private void Set(string header, string parameters)
        {
            switch (header)
            {
                case "*RST": settings.Clear(); return;
                case "*CLS": errors.Clear(); return;
            }
            var values = Split(parameters, ',').Select(p => p.Trim()).Select(p =>
                p.Equals("ON", StringComparison.OrdinalIgnoreCase) ? "1" : p.Equals("OFF", StringComparison.OrdinalIgnoreCase) ? "0" : p).ToList();
            settings[header] = string.Join(",", values);
            if (values.Count > 1)
            {
                settings[header + " " + values[0]] = string.Join(",", values.Skip(1));
            }
            foreach (var rule in Also.Where(r => r.Command.IsMatch(header + " " + settings[header])))
            {
                var unit = rule.Command.Replace(header + " " + settings[header], rule.Sets);
                Set(unit.Substring(0, unit.IndexOf(' ')), unit.Substring(unit.IndexOf(' ') + 1));
            }
        }

        /// <summary>"(streams),(value,…)": the streams of a cell's definition, each with the value.</summary>
        private string PerStream(string definition, string value)
        {
            settings.TryGetValue(definition, out var cell);
            var streams = Regex.Match(cell ?? "", @"\(([^)]*)\)").Groups[1].Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return $"({string.Join(",", streams)}),({string.Join(",", streams.Select(s => value))})";
        }

        private static string Normalise(string header)
        {
            return string.Join(":", header.ToUpperInvariant().Split(':').Select(m =>
            {
                var match = Regex.Match(m, @"^([^0-9]*)([0-9]*)$");
                var name = match.Success ? match.Groups[1].Value : m;
                if (name.Length > 4 && !name.StartsWith("*"))
                {
                    name = name.Substring(0, "AEIOU".IndexOf(name[3]) >= 0 ? 3 : 4);
                }
                return name + (match.Success ? match.Groups[2].Value : "");
            }));
        }

        /// <summary>Splits at the separator where it is outside double quotes and parentheses.</summary>
        private static List<string> Split(string text, char separator)
        {
            var parts = new List<string>();
            var part = new StringBuilder();
            bool quoted = false;
            int depth = 0;
            foreach (var c in text)
            {
                if (c == '"') quoted = !quoted;
                else if (!quoted && c == '(') depth++;
                else if (!quoted && c == ')') depth--;
                if (c == separator && !quoted && depth <= 0)
                {
                    parts.Add(part.ToString());
                    part.Clear();
                }
                else
                {
                    part.Append(c);
                }
            }
            parts.Add(part.ToString());
            return parts;
        }
    }
}
