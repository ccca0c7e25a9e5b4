// Replaces the system configuration of the instrument-services common library
// (Keysight.InstrumentServices.Common.SystemConfiguration): reads the unit's connectors and
// components from Data/SystemConfiguration.xml beside the program and watches that file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Keysight.InstrumentServices.Abstractions;
using Keysight.InstrumentServices.Common.Domain;

namespace Keysight.InstrumentServices.Common
{
    public class SystemConfiguration : ISystemConfiguration, IDisposable
    {
        public static readonly string DefaultFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "SystemConfiguration.xml");

        private readonly string file;
        private readonly FileSystemWatcher watcher;
        private volatile Snapshot current;

        public SystemConfiguration() : this(DefaultFile)
        {
        }

        public SystemConfiguration(string file)
        {
            this.file = Path.GetFullPath(file);
            current = Load(this.file);
            watcher = new FileSystemWatcher(Path.GetDirectoryName(this.file), Path.GetFileName(this.file))
            {
                NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.Size | NotifyFilters.FileName,
            };
            watcher.Changed += (s, e) => Reload();
            watcher.Created += (s, e) => Reload();
            watcher.Renamed += (s, e) => Reload();
            watcher.EnableRaisingEvents = true;
        }

        public event EventHandler<bool> ConfigurationChanged;

        /// <summary>
        /// Reads the file again: raises ConfigurationChanged(true) when its content differs from
        /// the one in use (and takes it), (false) when it is the same. A file that can't be read
        /// keeps the configuration in use.
        /// </summary>
        public void Reload()
        {
            Snapshot next;
            try
            {
                next = Load(file);
            }
            catch (Exception ex) when (ex is IOException || ex is System.Xml.XmlException || ex is FormatException || ex is ArgumentException)
            {
                return;
            }

            bool changed;
            lock (watcher)
            {
                changed = next.Text != current.Text;
                if (changed)
                {
                    current = next;
                }
            }

            ConfigurationChanged?.Invoke(this, changed);
        }

        public IEnumerable<Connector> GetConnectors() => current.Connectors;

        public Connector FindConnector(Func<Connector, bool> predicate) => current.Connectors.FirstOrDefault(predicate);

        public IEnumerable<Connector> FindConnectors(Func<Connector, bool> predicate) => current.Connectors.Where(predicate).ToList();

        public IEnumerable<T> FindAll<T>() where T : SystemComponent => current.Components.OfType<T>().ToList();

        public bool Has<T>() where T : SystemComponent => current.Components.OfType<T>().Any();

        public IEnumerable<Connector> GetSourceConnectors(ConnectorId id, Direction direction)
        {
            var snapshot = current;
            var connector = snapshot.Connectors.FirstOrDefault(c => c.Id == id);
            if (connector == null || !connector.Supports(direction))
            {
                return Enumerable.Empty<Connector>();
            }

            return Sources(snapshot, connector, direction).Distinct().OrderBy(c => c.Id).ToList();
        }

        public ConnectorPath GetPath(ConnectorId id, Direction direction)
        {
            var snapshot = current;
            var path = new List<Connector>();
            var connector = snapshot.Connectors.FirstOrDefault(c => c.Id == id && c.Supports(direction));
            while (connector != null)
            {
                path.Insert(0, connector);
                connector = snapshot.Feeds(connector).FirstOrDefault(c => c.Supports(direction));
            }

            if (path.Count == 0)
            {
                throw new ArgumentException($"Connector {id} has no {direction} path in the system configuration.");
            }

            return new ConnectorPath(path);
        }

        public IEnumerator<Connector> GetEnumerator() => current.Connectors.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose() => watcher.Dispose();

        private static IEnumerable<Connector> Sources(Snapshot snapshot, Connector connector, Direction direction)
        {
            var feeds = snapshot.Feeds(connector).Where(c => c.Supports(direction)).ToList();
            return feeds.Count == 0 ? new[] { connector } : feeds.SelectMany(f => Sources(snapshot, f, direction));
        }

        private static Snapshot Load(string file)
        {
            var text = File.ReadAllText(file);
            var root = XDocument.Parse(text).Root;
            var snapshot = new Snapshot { Text = text };
            foreach (var element in root.Descendants("Connector"))
            {
                snapshot.Connectors.Add(ReadConnector(element, snapshot.SourceIds));
            }

            // Incompatible="Id Id ..." names connectors that can't carry a signal at the same time as this one.
            foreach (var pair in root.Descendants("Connector").Zip(snapshot.Connectors, (e, c) => new { e, c }))
            {
                pair.c.Incompatible.AddRange(Ids((string)pair.e.Attribute("Incompatible")).Select(id => snapshot.Connectors.First(c => c.Id == id)));
            }

            foreach (var element in root.Elements())
            {
                switch (element.Name.LocalName)
                {
                    case "Ciu":
                        var ciu = Describe(new Ciu(), element);
                        ciu.ChannelCards.AddRange(element.Elements("ChannelCard").Select(ReadCard));
                        ciu.LoCards.AddRange(element.Elements("LoCard").Select(ReadCard));
                        ciu.Connectors.AddRange(ConnectorsOf(snapshot, element));
                        snapshot.Components.Add(ciu);
                        break;
                    case "Head":
                        var head = Describe(new Head(), element);
                        head.Connectors.AddRange(ConnectorsOf(snapshot, element));
                        snapshot.Components.Add(head);
                        break;
                    case "Propsim":
                        var propsim = Describe(new Propsim(), element);
                        propsim.Connectors.AddRange(ConnectorsOf(snapshot, element));
                        snapshot.Components.Add(propsim);
                        break;
                }
            }

            return snapshot;
        }

        private static IEnumerable<Connector> ConnectorsOf(Snapshot snapshot, XElement element)
        {
            var ids = element.Elements("Connector").Select(e => Id((string)e.Attribute("Id")))
                .Concat(Ids((string)element.Attribute("Connectors")));
            return ids.Select(id => snapshot.Connectors.First(c => c.Id == id)).ToList();
        }

        private static Connector ReadConnector(XElement e, Dictionary<ConnectorId, ConnectorId[]> sources)
        {
            var connector = new Connector
            {
                Id = Id((string)e.Attribute("Id")),
                Direction = (Direction)Enum.Parse(typeof(Direction), (string)e.Attribute("Direction") ?? "Both", true),
                External = (bool?)e.Attribute("External") ?? false,
                FrequencyRange = new Range<double>(Number(e, "MinFrequency"), Number(e, "MaxFrequency")),
                TxPowerRange = new Range<double>(Number(e, "MinTxPower"), Number(e, "MaxTxPower")),
                RxPowerRange = new Range<double>(Number(e, "MinRxPower"), Number(e, "MaxRxPower")),
                Bandwidth = Number(e, "Bandwidth"),
                Gain = Number(e, "Gain"),
                LoFrequency = Number(e, "LoFrequency"),
            };
            var trigger = e.Element("Trigger");
            if (trigger != null)
            {
                connector.TriggerInfo = new Trigger
                {
                    Connector = (TriggerConnector)Enum.Parse(typeof(TriggerConnector), (string)trigger.Attribute("Connector")),
                    TicksDelay = (int)Number(trigger, "TicksDelay"),
                    TicksSwitchTime = (int)Number(trigger, "TicksSwitchTime"),
                    Polarity = (bool?)trigger.Attribute("Polarity") ?? true,
                    DCBId = (int)Number(trigger, "DCBId"),
                    UnitId = (int)Number(trigger, "UnitId"),
                };
            }

            sources[connector.Id] = Ids((string)e.Attribute("Source")).ToArray();
            return connector;
        }

        private static T Describe<T>(T component, XElement e) where T : SystemComponent
        {
            component.Name = (string)e.Attribute("Name");
            component.Model = (string)e.Attribute("Model");
            component.SerialNumber = (string)e.Attribute("SerialNumber");
            component.Version = (string)e.Attribute("Version");
            return component;
        }

        private static Card ReadCard(XElement e) => Describe(new Card { HWVersion = (string)e.Attribute("HWVersion"), FWVersion = (string)e.Attribute("FWVersion") }, e);

        private static ConnectorId Id(string text) => (ConnectorId)Enum.Parse(typeof(ConnectorId), text.Trim());

        private static IEnumerable<ConnectorId> Ids(string text) =>
            (text ?? string.Empty).Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(Id);

        private static double Number(XElement e, string name)
        {
            var text = (string)e.Attribute(name);
            return text == null ? 0 : double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private sealed class Snapshot
        {
            public string Text;
            public readonly List<Connector> Connectors = new List<Connector>();
            public readonly List<SystemComponent> Components = new List<SystemComponent>();
            public readonly Dictionary<ConnectorId, ConnectorId[]> SourceIds = new Dictionary<ConnectorId, ConnectorId[]>();

            public IEnumerable<Connector> Feeds(Connector connector) =>
                SourceIds.TryGetValue(connector.Id, out var ids) ? ids.Select(id => Connectors.First(c => c.Id == id)) : Enumerable.Empty<Connector>();
        }
    }
}
