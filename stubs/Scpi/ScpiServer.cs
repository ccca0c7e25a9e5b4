// Replaces the instrument-services SCPI server (Keysight.InstrumentServices.Common.ScpiService.ScpiServer):
// it builds one command tree from the handlers and serves it over TCP on this machine's loopback
// address, on the socket port and on the telnet port (same line protocol). The HiSLIP port
// (serverPort) is a device protocol and is not served by this replacement.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Keysight.Ccl.Api;
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.Ccl.Api.UI.UIAdapters;

namespace Keysight.InstrumentServices.Common.ScpiService
{
    /// <summary>
    /// A SCPI server: lines of ';'-separated commands in, one line per query reply out. Headers
    /// match in long or short form, any case, with numeric suffixes and optional nodes; errors go
    /// to a queue read by SYSTem:ERRor[:NEXT]? (0,"No error" when empty).
    /// </summary>
    public class ScpiServer : IDisposable
    {
        /// <summary>Entries kept in the error queue; beyond, the last becomes -350 "Queue overflow".</summary>
        public const int ErrorQueueSize = 30;

        private static readonly TraceSource Logger = new TraceSource("ScpiServer", SourceLevels.Warning);
        private static readonly Regex Suffixed = new Regex(@"^(.*?[^0-9])([0-9]+)$");

        private readonly object sync = new object();
        private readonly List<string> errors = new List<string>();
        private readonly IScpiTreeBuilder[] handlers;
        private readonly CommunicationCodeGenerator codes = new CommunicationCodeGenerator();
        private readonly List<TcpListener> listeners = new List<TcpListener>();
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private readonly ScpiTree tree = new ScpiTree();
        private volatile bool disposed;

        public ScpiServer(string deviceName, IScpiTreeBuilder[] handlers, int serverPort, int socketPort, int telnetPort)
        {
            DeviceName = deviceName;
            this.handlers = handlers ?? new IScpiTreeBuilder[0];
            AddCommonCommands();
            foreach (var handler in this.handlers)
            {
                handler.AddCommands(tree);
            }

            if (serverPort > 0)
            {
                Logger.TraceInformation($"{deviceName}: HiSLIP port {serverPort} is not served (socket and telnet ports only)");
            }

            try
            {
                SocketEndPoint = Listen(socketPort, false);
                TelnetEndPoint = Listen(telnetPort, true);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public string DeviceName { get; }

        /// <summary>Where the socket port listens (null when not opened).</summary>
        public IPEndPoint SocketEndPoint { get; }

        /// <summary>Where the telnet port listens (null when not opened).</summary>
        public IPEndPoint TelnetEndPoint { get; }

        public void Dispose()
        {
            disposed = true;
            lock (listeners)
            {
                listeners.ForEach(l => l.Stop());
                clients.ForEach(c => c.Close());
                clients.Clear();
            }
        }

        private void AddCommonCommands()
        {
            tree.AddNodeToRoot("*RST").Command = new ScpiCommand(action: new CommandUIAction(new Action(ResetHandlers)));
            tree.AddNodeToRoot("*CLS").Command = new ScpiCommand(action: new CommandUIAction(new Action(errors.Clear)));
            tree.AddNodeToRoot("*OPC").Query = new ScpiQuery(action: new CommandUIAction(new Func<int>(() => 1)));
            var error = tree.AddNodeToRoot("SYSTem").AddChild("ERRor");
            error.AddChild("NEXT", null, new ScpiQuery(action: new CommandUIAction(new Func<string>(NextError)))).IsOptional = true;
        }

        private void ResetHandlers()
        {
            Exception first = null;
            foreach (var handler in handlers)
            {
                try
                {
                    handler.Reset();
                }
                catch (Exception e)
                {
                    first = first ?? e;
                }
            }

            if (first != null)
            {
                throw first;
            }
        }

        private string NextError()
        {
            if (errors.Count == 0)
            {
                return codes.FormatError(0, "No error");
            }

            var next = errors[0];
            errors.RemoveAt(0);
            return next;
        }

        private void AddError(InstrumentException error)
        {
            Logger.TraceEvent(TraceEventType.Warning, error.Number, error.Message);
            if (errors.Count >= ErrorQueueSize)
            {
                errors[ErrorQueueSize - 1] = codes.FormatError((int)ScpiStatusNumber.QueueOverflow, InstrumentException.Describe(ScpiStatusNumber.QueueOverflow));
                return;
            }

            errors.Add(codes.FormatError(error.Number, error.Message));
        }

        private class Session
        {
            /// <summary>The header path of the last command, for the following relative ones.</summary>
            public string[] Prefix = new string[0];
        }

        private IList<string> Execute(Session session, string message)
        {
            var replies = new List<string>();
            lock (sync)
            {
                foreach (var command in Split(message, ';').Select(c => c.Trim()).Where(c => c.Length > 0))
                {
                    try
                    {
                        var reply = ExecuteCommand(session, command, out var isQuery);
                        if (isQuery)
                        {
                            replies.Add(reply);
                        }
                    }
                    catch (Exception e)
                    {
                        var error = codes.ToInstrumentException(e);
                        AddError(error);
                        if (error.Number <= -100 && error.Number > -200)
                        {
                            // A command error: the rest of the message is not run.
                            break;
                        }
                    }
                }
            }

            return replies;
        }

        private string ExecuteCommand(Session session, string command, out bool isQuery)
        {
            var space = command.IndexOfAny(new[] { ' ', '\t' });
            var header = space < 0 ? command : command.Substring(0, space);
            var text = space < 0 ? "" : command.Substring(space + 1).Trim();
            isQuery = header.EndsWith("?");
            header = isQuery ? header.Substring(0, header.Length - 1) : header;
            var absolute = header.StartsWith(":") || header.StartsWith("*");
            var tokens = header.TrimStart(':').Split(':');
            if (tokens.Any(t => t.Length == 0 || t.Any(c => !(char.IsLetterOrDigit(c) || c == '*' || c == '_'))))
            {
                throw new InstrumentException(ScpiStatusNumber.SyntaxError, command);
            }

            var values = new Dictionary<DataElement, object>();
            var error = ScpiStatusNumber.UndefinedHeader;
            ScpiNode node = null;
            if (!absolute && session.Prefix.Length > 0)
            {
                var relative = session.Prefix.Concat(tokens).ToArray();
                node = Match(tree.Root, relative, 0, isQuery, values, ref error);
                tokens = node != null ? relative : tokens;
            }

            node = node ?? Match(tree.Root, tokens, 0, isQuery, values, ref error);
            if (node == null)
            {
                throw new InstrumentException(error, header + (isQuery ? "?" : ""));
            }

            session.Prefix = tokens.Take(tokens.Length - 1).ToArray();
            var handler = isQuery ? (ScpiCommand)node.Query : node.Command;
            var arguments = text.Length == 0 ? new List<string>() : Split(text, ',').Select(a => a.Trim()).ToList();
            if (arguments.Count > handler.Parameters.Count)
            {
                throw new InstrumentException(ScpiStatusNumber.ParameterNotAllowed, arguments[handler.Parameters.Count]);
            }

            for (var i = 0; i < handler.Parameters.Count; i++)
            {
                var parameter = handler.Parameters[i];
                if (i < arguments.Count && arguments[i].Length > 0)
                {
                    values[parameter.Element] = parameter.Parse(arguments[i]);
                }
                else if (!parameter.IsOptional)
                {
                    throw new InstrumentException(ScpiStatusNumber.MissingParameter, $"{node.Path} parameter {i + 1}");
                }
            }

            var result = handler.Action?.Execute(values);
            return isQuery ? ScpiValues.Format(result) : null;
        }

        /// <summary>Finds the node the header tokens name from <paramref name="i"/> on, recording suffixes; null if none.</summary>
        private static ScpiNode Match(ScpiNode node, string[] tokens, int i, bool isQuery, Dictionary<DataElement, object> values, ref ScpiStatusNumber error)
        {
            if (i == tokens.Length)
            {
                if ((isQuery ? (object)node.Query : node.Command) != null)
                {
                    return node;
                }
            }

            foreach (var child in node.Children)
            {
                if (i < tokens.Length && TryMatch(child, tokens[i], out var suffix, ref error))
                {
                    if (suffix.HasValue)
                    {
                        values[child.NumericSuffix] = suffix.Value;
                    }

                    var found = Match(child, tokens, i + 1, isQuery, values, ref error);
                    if (found != null)
                    {
                        return found;
                    }

                    if (suffix.HasValue)
                    {
                        values.Remove(child.NumericSuffix);
                    }
                }

                if (child.IsOptional)
                {
                    var found = Match(child, tokens, i, isQuery, values, ref error);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        private static bool TryMatch(ScpiNode node, string token, out int? suffix, ref ScpiStatusNumber error)
        {
            suffix = null;
            if (node.Matches(token))
            {
                return true;
            }

            var match = Suffixed.Match(token);
            if (node.NumericSuffix == null || !match.Success || !node.Matches(match.Groups[1].Value))
            {
                return false;
            }

            if (!int.TryParse(match.Groups[2].Value, out var value) || value < node.NumericSuffix.Minimum || value > node.NumericSuffix.Maximum)
            {
                error = ScpiStatusNumber.HeaderSuffixOutOfRange;
                return false;
            }

            suffix = value;
            return true;
        }

        /// <summary>Splits at <paramref name="separator"/> outside quotes and parentheses.</summary>
        private static List<string> Split(string text, char separator)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            var depth = 0;
            char quote = '\0';
            foreach (var c in text)
            {
                if (quote != '\0')
                {
                    quote = c == quote ? '\0' : quote;
                }
                else if (c == '"' || c == '\'')
                {
                    quote = c;
                }
                else if (c == '(')
                {
                    depth++;
                }
                else if (c == ')')
                {
                    depth = Math.Max(0, depth - 1);
                }
                else if (c == separator && depth == 0)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                    continue;
                }

                current.Append(c);
            }

            parts.Add(current.ToString());
            return parts;
        }

        private IPEndPoint Listen(int port, bool telnet)
        {
            if (port <= 0)
            {
                return null;
            }

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            lock (listeners)
            {
                listeners.Add(listener);
            }

            new Thread(() => Accept(listener, telnet)) { IsBackground = true, Name = $"SCPI {(telnet ? "telnet" : "socket")} {port}" }.Start();
            return (IPEndPoint)listener.LocalEndpoint;
        }

        private void Accept(TcpListener listener, bool telnet)
        {
            while (!disposed)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    if (disposed)
                    {
                        return;
                    }

                    Logger.TraceEvent(TraceEventType.Warning, 0, e.Message);
                    continue;
                }

                lock (listeners)
                {
                    clients.Add(client);
                }

                new Thread(() => Serve(client, telnet)) { IsBackground = true, Name = "SCPI client" }.Start();
            }
        }

        /// <summary>Reads lines (telnet: without its IAC negotiation bytes) and writes the replies.</summary>
        private void Serve(TcpClient client, bool telnet)
        {
            var session = new Session();
            var line = new List<byte>();
            var buffer = new byte[4096];
            var state = 0;
            var newLine = Encoding.ASCII.GetBytes(telnet ? "\r\n" : "\n");
            try
            {
                using (client)
                {
                    var stream = client.GetStream();
                    int count;
                    while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        for (var i = 0; i < count; i++)
                        {
                            var b = buffer[i];
                            if (telnet && (state != 0 || b == 0xFF))
                            {
                                // Telnet IAC sequences: IAC cmd, IAC WILL/WONT/DO/DONT opt, IAC SB ... IAC SE.
                                state = state == 0 ? 1
                                    : state == 1 ? (b >= 0xFB && b <= 0xFE ? 2 : b == 0xFA ? 3 : 0)
                                    : state == 2 ? 0
                                    : state == 3 ? (b == 0xFF ? 4 : 3)
                                    : (b == 0xF0 ? 0 : 3);
                                continue;
                            }

                            if (b == '\n')
                            {
                                var replies = Execute(session, Encoding.UTF8.GetString(line.ToArray()));
                                line.Clear();
                                foreach (var reply in replies)
                                {
                                    var bytes = Encoding.UTF8.GetBytes(reply);
                                    stream.Write(bytes, 0, bytes.Length);
                                    stream.Write(newLine, 0, newLine.Length);
                                }
                            }
                            else if (b != '\r' && b != 0)
                            {
                                line.Add(b);
                            }
                        }
                    }
                }
            }
            catch (Exception e) when (e is System.IO.IOException || e is SocketException || e is ObjectDisposedException)
            {
                Logger.TraceEvent(TraceEventType.Information, 0, "SCPI client closed: " + e.Message);
            }
            finally
            {
                lock (listeners)
                {
                    clients.Remove(client);
                }
            }
        }
    }
}
