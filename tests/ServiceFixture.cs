using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Instruments.Tests
{
    /// <summary>
    /// Starts the program as its Main does (mono Instruments.exe [--debug]) in a copy of the test
    /// output folder, on free loopback ports, and gives WCF clients and a SCPI line client to it.
    /// </summary>
    public abstract class ServiceFixture : IDisposable
    {
        // The start opens one WCF host per contract, in this order, each on the next port.
        public static readonly string[] HostOrder =
        {
            "IControl", "IConfiguration", "IAwg", "IRF", "IAGC", "ICw", "IPM", "ITs", "ISync", "IDaq", "ITtg",
            "IPropsim", "IExternalCompensation", "IInternalAlignments", "IInternalCompensation", "IGng",
            "IUECalSource", "IUECalAnalyzer", "IFading", "IPlatformServicesNotifications", "ISystemControl",
            "IComponentsInformation", "IExtInstrumentStatus",
        };

        // The started programs, for the check after each test.
        private static readonly List<ServiceFixture> Started = new List<ServiceFixture>();
        private readonly bool debugMode;
        private Process process;
        private readonly StringBuilder output = new StringBuilder();
        public readonly string Folder;
        public int WcfPort { get; private set; }
        public int SocketPort { get; private set; }

        protected ServiceFixture(bool debugMode)
        {
            this.debugMode = debugMode;
            Folder = Path.Combine(Path.GetTempPath(), "instruments-" + Guid.NewGuid().ToString("N"));
            CopyFolder(AppDomain.CurrentDomain.BaseDirectory, Folder);
            Start();
            lock (Started) Started.Add(this);
        }

        /// <summary>Stops the program and starts it again in its folder, on new ports.</summary>
        public void Restart()
        {
            process.Kill();
            process.WaitForExit();
            Start();
        }

        private void Start()
        {
            WcfPort = FreePortRange(HostOrder.Length);
            SocketPort = FreePortRange(2);
            var config = XDocument.Load(Path.Combine(Folder, "Instruments.exe.config"));
            foreach (var add in config.Descendants("add"))
            {
                var key = (string)add.Attribute("key");
                if (key == "WCF_Port") add.SetAttributeValue("value", WcfPort);
                if (key == "SocketPort") add.SetAttributeValue("value", SocketPort);
                if (key == "TelnetPort") add.SetAttributeValue("value", SocketPort + 1);
            }
            config.Save(Path.Combine(Folder, "Instruments.exe.config"));

            var start = new ProcessStartInfo("mono", "Instruments.exe" + (debugMode ? " --debug" : ""))
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            process = Process.Start(start);
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            // Started when the SCPI socket answers, the last thing the start opens.
            var deadline = DateTime.UtcNow.AddSeconds(180);
            while (true)
            {
                if (process.HasExited) throw new InvalidOperationException("The program stopped:\n" + Output);
                if (DateTime.UtcNow > deadline) throw new TimeoutException("The program did not start in 180 s:\n" + Output);
                try
                {
                    using (var client = new TcpClient()) { client.Connect(IPAddress.Loopback, SocketPort); }
                    break;
                }
                catch (SocketException) { Thread.Sleep(200); }
            }
        }

        /// <summary>Throws with its output when the started program of this fixture type has stopped.</summary>
        public static void ThrowIfStopped(Type fixture)
        {
            ServiceFixture stopped;
            lock (Started) stopped = Started.FirstOrDefault(f => f.GetType() == fixture && f.process.HasExited);
            if (stopped == null) return;
            stopped.process.WaitForExit(); // the output read to its end
            throw new InvalidOperationException($"The program stopped (exit code {stopped.process.ExitCode}):\n" + stopped.Output);
        }

        public string Output { get { lock (output) return output.ToString(); } }

        public Uri Address(string contract) => new Uri($"net.tcp://127.0.0.1:{WcfPort + Array.IndexOf(HostOrder, contract)}/{contract}");

        public static NetTcpBinding Binding() => new NetTcpBinding(SecurityMode.None) { SendTimeout = TimeSpan.FromSeconds(30), ReceiveTimeout = TimeSpan.FromMinutes(5) };

        /// <summary>A client of a WCF contract of the running program.</summary>
        public T Wcf<T>() => Keep(new ChannelFactory<T>(Binding(), new EndpointAddress(Address(typeof(T).Name))).CreateChannel());

        /// <summary>A duplex client whose callbacks go to the given object.</summary>
        public T Wcf<T>(object callback) => Keep(new DuplexChannelFactory<T>(new InstanceContext(callback), Binding(), new EndpointAddress(Address(typeof(T).Name))).CreateChannel());

        // Mono's host drops a new client whose address and port are those of a session it never
        // closed (as after a fault), so no client is closed while the program runs: its port stays
        // taken and is not given to a later client.
        private readonly List<object> clients = new List<object>();
        public T Keep<T>(T client) { lock (clients) clients.Add(client); return client; }

        /// <summary>Sends SCPI lines over the socket port; gives the reply line of each query.</summary>
        public List<string> Scpi(params string[] lines)
        {
            var replies = new List<string>();
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, SocketPort);
                client.ReceiveTimeout = 30000;
                var stream = client.GetStream();
                var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                var reader = new StreamReader(stream, Encoding.UTF8);
                foreach (var line in lines)
                {
                    writer.WriteLine(line);
                    // Each query of the line gives one reply line.
                    int queries = line.Split(';').Count(c => c.Split(' ')[0].Trim().EndsWith("?"));
                    for (int i = 0; i < queries; i++) replies.Add(reader.ReadLine());
                }
                // Waits until the program has run every line, so the next connection sees their effect.
                writer.WriteLine("*OPC?");
                reader.ReadLine();
            }
            return replies;
        }

        public string Query(string line) => Scpi(line).Single();

        public void Dispose()
        {
            lock (Started) Started.Remove(this);
            try { if (!process.HasExited) process.Kill(); process.WaitForExit(5000); } catch (InvalidOperationException) { }
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }

        private static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (var dir in Directory.GetDirectories(from)) CopyFolder(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        // A run of free consecutive loopback ports.
        private static int FreePortRange(int count)
        {
            var random = new Random();
            for (int attempt = 0; attempt < 100; attempt++)
            {
                int first = random.Next(20000, 60000 - count);
                var listeners = new List<TcpListener>();
                try
                {
                    for (int p = first; p < first + count; p++)
                    {
                        var l = new TcpListener(IPAddress.Loopback, p);
                        l.Start();
                        listeners.Add(l);
                    }
                    return first;
                }
                catch (SocketException) { }
                finally { listeners.ForEach(l => l.Stop()); }
            }
            throw new InvalidOperationException("No free port range.");
        }
    }

    public sealed class DebugService : ServiceFixture { public DebugService() : base(true) { } }

    public sealed class BoardService : ServiceFixture { public BoardService() : base(false) { } }

    /// <summary>After each test of a collection: a test that ran while its program stopped fails with the program's output.</summary>
    public sealed class ProgramRunsAttribute : Xunit.Sdk.BeforeAfterTestAttribute
    {
        private readonly Type fixture;
        public ProgramRunsAttribute(Type fixture) { this.fixture = fixture; }
        public override void After(MethodInfo test) => ServiceFixture.ThrowIfStopped(fixture);
    }

    [Xunit.CollectionDefinition("debug"), ProgramRuns(typeof(DebugService))]
    public sealed class DebugCollection : Xunit.ICollectionFixture<DebugService> { }

    [Xunit.CollectionDefinition("board"), ProgramRuns(typeof(BoardService))]
    public sealed class BoardCollection : Xunit.ICollectionFixture<BoardService> { }
}
