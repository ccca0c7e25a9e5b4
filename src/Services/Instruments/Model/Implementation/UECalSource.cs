using Keysight.Ccl.Api.UI.Scpi;
using Keysight.InstrumentServices.Abstractions;
using Keysight.Uxm.Platform.Services.Instruments.Interfaces.UECalSequenceFileModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.ServiceModel;
using Keysight.InstrumentServices.Common;
using Unity;
using SequenceStatus = Keysight.InstrumentServices.Common.Domain.SequenceStatus;
using SourceType = Keysight.Uxm.Platform.Boards.Interfaces.SourceType;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Implementation
{
    /// <summary>
    /// implementation of a UE Cal source
    /// defines attributes of the class wcf services
    /// Concurrency mode: single-threaded
    /// Instance context mode PerSession
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession,
        IncludeExceptionDetailInFaults = true,
        ConcurrencyMode = ConcurrencyMode.Reentrant,
        IgnoreExtensionDataObject = true)]
    public class UECalSource : IUECalSource
    {
        /// <summary>
        /// Trace source for this service, created once per type and shared by every session.
        /// </summary>
        protected static TraceSource Logger = Keysight.Uxm.Platform.Logging.TraceManager.Create("UECal_SOURCE");

        /// <summary>
        /// This is the same named generator as in the analyzer, so settings are kept apart only by
        /// direction.
        /// </summary>
        private readonly IUECalGenerator Generator;
        private readonly ISystemConfiguration Connectors;
        /// <summary>
        /// Read once per type; sequence file names are resolved against this folder.
        /// </summary>
        private static readonly string persistentDataFolder = AppSettings.GetString("UE_CAL_Repo");

        /// <summary>
        /// Every per-direction generator call in this class passes Transmit, which keeps this
        /// service from changing the receive side.
        /// </summary>
        private static readonly Keysight.InstrumentServices.Common.Domain.Direction direction = (Keysight.InstrumentServices.Common.Domain.Direction)Direction.Transmit;

        /// <summary>
        /// The Dependency name must match the generator registration in the Unity container.
        /// </summary>
        public UECalSource([Dependency("Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.UECalGenerator_0")]
        IUECalGenerator sourceGenerator, ISystemConfiguration connectors)
        {
            Generator = sourceGenerator ?? throw new ArgumentNullException(nameof(sourceGenerator));
            Connectors = connectors ?? throw new ArgumentNullException(nameof(connectors));
        }

        /// <summary>
	    /// Configure sequence
	    /// </summary>
        /// <param name="sequence"> Sequence</param>
        public void ConfigureSequence(SequenceData sequence)
        {
            // set the sequence configuration
            Generator.SetSequenceConfiguration(direction, sequence);
        }

        /// <summary>
        /// Read sequence config file and send configurations
        /// </summary>
        /// <param name="fileName"> </param>
        public void ReadSequenceFile(string fileName)
        {
            // The file is read and its connector checked before anything reaches the generator, so
            // a failure leaves the mapping and sequence unchanged.
            var fileModel = ReadFile(fileName);
            var connector = fileModel.ConnectorId;
            CheckConnectorAvailable(connector);
            // The mapping is applied before the sequence. A parse error in the next step therefore
            // leaves the new mapping in place without a new sequence.
            Generator.SetSequenceMapping(direction, (Keysight.InstrumentServices.Common.Domain.ConnectorId)connector);
            SequenceData sequence = Convert(fileModel);
            Generator.SetSequenceConfiguration(direction, sequence);

        }

       /// <summary>
	   /// Configure sequence's trigger
	   /// </summary>
        /// <param name="trigger"> Sequence</param>
        public void ConfigureTriggerSequence(ServiceTrigger trigger)
        {
            // set the generator sequence trigger
            Generator.SetTriggerConfiguration(direction,trigger);
        }

        public void ConfigureARBSignal(SourceSequenceSignal signal)
        {
            // Takes no direction, so this signal setting is shared with the receive side.
            Generator.SetAwgSignalConfiguration(signal);
        }

        /// <summary>
        /// Get sequence execution Status
        /// </summary>
        /// <param name="lastStep">Returns last step of sequence execution</param>
        /// <returns> Sequence execution status</returns>
        public SequenceStatus GetExecutionStatus(out uint lastStep)
        {
            // get the generator sequence execution status
            return Generator.GetStatus(direction, out lastStep);
        }

          /// <summary>
        /// Get source state
        /// </summary>
        /// <returns> bool state</returns>
        public bool GetServiceState()
        {
            return Generator.GetState(direction);
        }

           /// <summary>
        /// Set IQ source state on or off
        /// </summary>
        /// <param name="state">Service state</param>
        public void SetServiceState(bool state)
        {
            // set the generator source state
            Generator.SetState(state, direction);
        }

        /// <summary>
        /// Start sequence execution until stopped
        /// </summary>
        public void StartSequence()
        {
            // start generator sequence execution in specified source
            Generator.StartSequence(direction);
        }

        /// <summary>
        /// Stop sequence execution while it's running
        /// </summary>
        public void StopSequence()
        {
            // stop the generator IQ sequence execution
            Generator.StopSequence(direction);
        }

        public void SetMapping(ConnectorId connector)
        {
            // The connector is checked first, so a rejected connector leaves the current mapping
            // untouched.
            CheckConnectorAvailable(connector);
            // set the generator source mapping
            Generator.SetSequenceMapping(direction, (Keysight.InstrumentServices.Common.Domain.ConnectorId)connector);
        }

        public ConnectorId GetMapping()
        {

            // get the generator source mapping
            return (ConnectorId)Generator.GetSequenceMapping(direction);
        }

        /// <summary>
        /// Set source type i.e. to indicate UE or EV2X
        /// </summary>
        /// <param name="type">Source type eg UE, EV2X</param>
        public void SetSourceType(SourceType type)
        {
            // Takes no direction; the source type is a generator-wide setting.
            Generator.SetSourceType(type);
        }
        /// <summary>
        /// Get source type
        /// </summary>
        /// <returns>Source type UE, EV2X</returns>
        public SourceType GetSourceType()
        {
            return Generator.GetSourceType();

        }

        /// <summary>
        /// Reset
        /// </summary>
        public void Reset()
        {
            // Only the transmit direction is reset; the receive side keeps its settings.
            Generator.Reset(direction);
        }

        /// <summary>
        /// Method to read a file and store the sequence from this file.
        /// </summary>
        /// <param name="file"></param>
        private SequenceFileModel ReadFile(string file)
        {
            var myModel = new SequenceFileModel();
            // Creates the repository on first use.
            if (!Directory.Exists(persistentDataFolder))
            {
                Directory.CreateDirectory(persistentDataFolder);
            }
            // A rooted file name replaces the folder in Path.Combine; the check below catches that
            // case.
            var filePath = Path.Combine(persistentDataFolder, file);
            // Rejects names that resolve outside the repository, such as those using ".." or an
            // absolute path.
            if (!IsInsideRepository(filePath))
            {
                throw new ArgumentException($"File {file} is not located in the sequence repository", nameof(file));
            }

            if (!System.IO.File.Exists(filePath))
            {
                throw new ArgumentNullException("File ".Insert(5, filePath).Insert(filePath.Length + 5, " does not exist"));
            }
            return myModel.Read(filePath);
        }

        private static bool IsInsideRepository(string filePath)
        {
            // An empty setting falls back to the working directory. A single trailing separator is
            // enforced, so "C:\Repo2" does not match a repository at "C:\Repo".
            var baseFolder = Path.GetFullPath(string.IsNullOrEmpty(persistentDataFolder) ? "." : persistentDataFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(filePath);
            return fullPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Semicolon-separated values are flattened across all list entries, and blank pieces are
        /// dropped. For example, {"10;20;"} gives 10 and 20.
        /// </summary>
        private static SequenceData Convert(SequenceFileModel myModel)
        {
            var myPower = new System.Collections.Generic.List<string>();
            var myFrequency = new System.Collections.Generic.List<string>();
            foreach (string str in myModel.Configuration.PowerList)
            {
                myPower.AddRange(str.Split(';').ToList());
            }
            foreach (string str in myModel.Configuration.FrequencyList)
            {
                myFrequency.AddRange(str.Split(';').ToList());
            }

            myPower.RemoveAll(x => string.IsNullOrWhiteSpace(x));
            myFrequency.RemoveAll(x => string.IsNullOrWhiteSpace(x));

            return new SequenceData
            {
                Duration = myModel.Configuration.Duration,
                Size = (uint)myModel.Configuration.Size,
                Type = myModel.Configuration.SeqType,
                StepTransition = myModel.Configuration.Offset,
                Powers = myPower.ConvertAll(x => double.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray(),
                RFFrequencies = myFrequency.ConvertAll(x => double.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray()
            };
        }

        private void CheckConnectorAvailable(ConnectorId connector)
        {
            // The connector must be one that Utils.IsAndromedaConnector accepts.
            if (!Utils.IsAndromedaConnector((Keysight.InstrumentServices.Common.Domain.ConnectorId)connector))            
            {
                throw new ArgumentOutOfRangeException(
                    $"UE CAL service is not supported in this connector {connector}");

            }
            // It must also be listed as external; an id with no match fails because Any is false
            // on an empty result.
            if (!Connectors.FindConnectors(x => (Int32)x.Id == (Int32)connector).Any(y => y.External))
            {
                throw new ArgumentOutOfRangeException(
                    $"Connector {connector} in not an external connector");
            }
        }
    }
}
