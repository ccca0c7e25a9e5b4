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

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Implementation
{
    /// <summary>
    /// implementation of a UE Cal analyzer
    /// defines attributes of the class wcf services
    /// Concurrency mode: single-threaded
    /// Instance context mode PerSession
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession,
        IncludeExceptionDetailInFaults = true,
        ConcurrencyMode = ConcurrencyMode.Reentrant,
        IgnoreExtensionDataObject = true)]
    public class UECalAnalyzer : IUECalAnalyzer
    {
        /// <summary>
        /// Trace source for this service, created once per type and shared by every session.
        /// </summary>
        protected static TraceSource Logger = Keysight.Uxm.Platform.Logging.TraceManager.Create("UE_CAL_SOURCE");

        /// <summary>
        /// Both services resolve the same named generator registration, so receive and transmit
        /// settings reach one generator and are told apart by direction.
        /// </summary>
        private readonly IUECalGenerator Generator;
        private readonly ISystemConfiguration Connectors;
        /// <summary>
        /// Read once per type from the app settings; every sequence file name is resolved against
        /// this folder.
        /// </summary>
        private static readonly string persistentDataFolder = AppSettings.GetString("UE_CAL_Repo");

        /// <summary>
        /// Every per-direction generator call in this class passes Receive, which keeps this
        /// service from changing the transmit side.
        /// </summary>
        private static readonly Keysight.InstrumentServices.Common.Domain.Direction direction = (Keysight.InstrumentServices.Common.Domain.Direction)Direction.Receive;

        /// <summary>
        /// The Dependency name must match the generator registration in the Unity container, or
        /// resolution fails when a session is created.
        /// </summary>
        public UECalAnalyzer([Dependency("Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.UECalGenerator_0")]
        IUECalGenerator AnalyzerGenerator, ISystemConfiguration connectors)
        {
            // Fails at construction rather than on the first call that uses the generator.
            Generator = AnalyzerGenerator ?? throw new ArgumentNullException(nameof(AnalyzerGenerator));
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
            // Order matters: the file is read and its connector checked before anything reaches
            // the generator, so a bad file or connector leaves the mapping and sequence unchanged.
            var fileModel = ReadFile(fileName);
            var connector = fileModel.ConnectorId;
            CheckConnectorAvailable(connector);
            // The mapping is set before the sequence configuration, and only after the connector
            // check has passed.
            Generator.SetSequenceMapping(direction, (Keysight.InstrumentServices.Common.Domain.ConnectorId)connector);
            // A parse failure in the power or frequency lists throws here, after the mapping has
            // already been applied.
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
        /// Fetch all IQ data captured by UE CAL
        /// </summary>
        /// <returns> IQ power in dBm numbers from UE CAL</returns>
        public IqCaptureData FetchIqData(uint timeout)
        {
            var data = new IqCaptureData();
            // Passing 0 for both the first and last step asks the generator for the whole capture
            // rather than a slice.
            data = Generator.Fetch(timeout, 0, 0);

            return data;
        }

        /// <summary>
        /// Fetch all IQ data captured by UE CAL
        /// </summary>
        /// <param name="initStep">Number of samples to be skipped in beginning of the Data.</param>
        /// <param name="lastStep">Last step to be fetched from UECal.</param>
        /// <param name="timeout">IQ Capture timeout</param>
        /// <returns> IQ power in dBm numbers from UE CAL</returns>
        public IqCaptureData FetchPartialIqData(uint initStep, uint lastStep, uint timeout)
        {
            // Equal steps are allowed and ask for a single step; only a reversed range is rejected
            // before the generator is called.
            if (initStep > lastStep)
            {
                throw new ArgumentException("last step cannot be lower than first step");
            }

            var data = Generator.Fetch(timeout, initStep, lastStep);

            return data;
        }

                /// <summary>
        /// Set ARB sampling frequency
        /// </summary>
        /// <param name="fs">ARB sampling frequency defined in service side</param>
        public void SetAcqSampleFrequency(ServiceSamplingFrequency fs)
        {
            Generator.SetAcqSampleFrequency(fs);
        }

        /// <summary>
        /// Fetch all Power Measurement data captured by UE CAL
        /// </summary>
        /// <param name="timeout">Spectrum Analysis timeout</param>
        /// <returns> Power Measurement numbers from UE CAL</returns>
        public System.Collections.Generic.IEnumerable<double> FetchPmData(uint timeout)
        {
            // As with the IQ fetch, 0 and 0 ask for every power reading.
            var data = Generator.FetchPower(timeout,0, 0);

            return data;
        }

        /// <summary>
        /// Fetch all Power Measurement data captured by UE CAL
        /// </summary>
        /// <param name="initStep">Number of samples to be skipped in beginning of the Data.</param>
        /// <param name="lastStep">Last step to be fetched from UECal.</param>
        /// <param name="timeout">Spectrum Analysis timeout</param>
        /// <returns> Power Measurement numbers from UE CAL</returns>
        public  System.Collections.Generic.IEnumerable<double> FetchPmPartialData(uint initStep, uint lastStep, uint timeout)
        {
            var data = Generator.FetchPower(timeout, initStep, lastStep);

            return data;
        }
                /// <summary>
        /// Abort - changes state to state idle whatever its state is.
        /// </summary>
        public void Abort()
        {
            // Takes no direction, so it acts on the generator as a whole rather than only on the
            // receive side.
            Generator.Abort();
        }

        /// <summary>
        /// Reset
        /// </summary>
        public void Reset()
        {
            // Only the receive direction is reset; the transmit side keeps its settings.
            Generator.Reset(direction);
        }

        public void ConfigurePmParameters(uint offset, uint integrationTime)
        {
            Generator.SetPmParameters(offset, integrationTime);
        }
        /// <summary>
        /// Method to read a file and store the sequence from this file.
        /// </summary>
        /// <param name="file"></param>
        private SequenceFileModel ReadFile(string file)
        {
            var myModel = new SequenceFileModel();
            // Creates the repository on first use, so a missing folder ends in a "does not exist"
            // error rather than a directory error.
            if (!Directory.Exists(persistentDataFolder))
            {
                Directory.CreateDirectory(persistentDataFolder);
            }
            // An absolute or rooted file name replaces the folder in Path.Combine, which is why
            // the next check is required.
            var filePath = Path.Combine(persistentDataFolder, file);
            // Rejects names such as "..\x.xml" or "C:\x.xml" that resolve outside the repository.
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

        /// <summary>
        /// Normalises both paths before comparing. With the repository at "C:\Repo",
        /// "C:\Repo\a.xml" passes, while "C:\Repo2\a.xml" fails because of the trailing separator
        /// that is appended.
        /// </summary>
        private static bool IsInsideRepository(string filePath)
        {
            // An empty setting falls back to the working directory. The trailing separator is
            // removed and then added again, so both "C:\Repo" and "C:\Repo\" give "C:\Repo\".
            var baseFolder = Path.GetFullPath(string.IsNullOrEmpty(persistentDataFolder) ? "." : persistentDataFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(filePath);
            // The comparison ignores case, in line with Windows path lookup.
            return fullPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Each list entry may hold several values separated by semicolons. For example, {"1;2;",
        /// "3"} gives 1, 2, 3, because empty and blank pieces are dropped.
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

            // Blank pieces come from leading, trailing or doubled semicolons and would make
            // double.Parse throw.
            myPower.RemoveAll(x => string.IsNullOrWhiteSpace(x));
            myFrequency.RemoveAll(x => string.IsNullOrWhiteSpace(x));

            // double.Parse uses the invariant culture, so the file's decimal separator is a point.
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
            // First check: the connector must be one that Utils.IsAndromedaConnector accepts.
            if (!Utils.IsAndromedaConnector((Keysight.InstrumentServices.Common.Domain.ConnectorId)connector))
            {
                throw new ArgumentOutOfRangeException(
                    $"UE CAL service is not supported in this connector {connector}");

            }
            // Second check: the system configuration must list at least one external connector
            // with this id. An unknown id fails this check, because Any is false on an empty
            // result.
            if (!Connectors.FindConnectors(x => (Int32)x.Id == (Int32)connector).Any(y => y.External))
            {
                throw new ArgumentOutOfRangeException(
                    $"Connector {connector} in not an external connector");
            }
        }

    }
}
