/*
 * Builds the Unity container for the instrument service and starts serving. StartService registers
 * per-board HiSLIP instruments (or stubs in debug mode) and their generators, then the signal
 * models, the SCPI subsystems and tree builders, and the intercepted service implementations. It
 * then opens one WCF host per service contract on the configured address and port, hooks status
 * observers to the RF components, and starts the SCPI server when a port is configured. Instrument
 * keys of the form "<address>_<device>" link the instrument registrations to the generator
 * registrations and to ResolveInstrument. The call order matters because some registration steps
 * resolve objects from the container immediately.
 */
using AutoMapper;
using Keysight.HiSlip.Client;
using Keysight.HiSlip.Client.Instruments;
using Keysight.InstrumentServices.Abstractions;
using Keysight.InstrumentServices.Abstractions.WcfServices;
using Keysight.InstrumentServices.Common;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.InstrumentServices.Common.ScpiService;
using Keysight.InstrumentServices.Common.StatusReporting;
using Keysight.InstrumentServices.Common.StatusReporting.Messages;
using Keysight.Uxm.Boards;
using Keysight.Uxm.Platform.Boards;
using Keysight.Uxm.Platform.Boards.Interfaces;
using Keysight.Uxm.Platform.Instruments;
using Keysight.Uxm.Platform.Instruments.Bootstrap;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Messages;
using Keysight.Uxm.Platform.Messages.LogDataBuilders;
using Keysight.Uxm.Platform.Messages.Messages;
using Keysight.Uxm.Platform.Services.Instruments.Interfaces.PathCorrectionData;
using Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI;
using Keysight.Uxm.Platform.Services.Instruments.Model.AGC;
using Keysight.Uxm.Platform.Services.Instruments.Model.AWG;
using Keysight.Uxm.Platform.Services.Instruments.Model.BBIQ;
using Keysight.Uxm.Platform.Services.Instruments.Model.CW;
using Keysight.Uxm.Platform.Services.Instruments.Model.DAQ;
using Keysight.Uxm.Platform.Services.Instruments.Model.Fading;
using Keysight.Uxm.Platform.Services.Instruments.Model.GNG;
using Keysight.Uxm.Platform.Services.Instruments.Model.Implementation;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interceptors;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.Model.PM;
using Keysight.Uxm.Platform.Services.Instruments.Model.RF;
using Keysight.Uxm.Platform.Services.Instruments.Model.Sync;
using Keysight.Uxm.Platform.Services.Instruments.Model.TS;
using Keysight.Uxm.Platform.Services.Instruments.Model.TTG;
using Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Services;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals.Interfaces;
using Keysight.Uxm.Platform.Services.TestModel.Model.Implementation.PlatformControl;
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Unity;
using Unity.Injection;
using Unity.Interception;
using Unity.Interception.ContainerIntegration;
using Unity.Interception.Interceptors;
using Unity.Interception.Interceptors.InstanceInterceptors.InterfaceInterception;
using Unity.Lifetime;
using Unity.Resolution;

namespace Keysight.Uxm.Platform.Services.Instruments.Bootstrap
{
    /// <summary>
    /// Extension methods on IUnityContainer. StartService drives the whole start sequence; the
    /// private Load* methods each fill one group of registrations, and the public RegisterGenerator
    /// and ResolveInstrument helpers build and read the naming scheme those registrations share.
    /// </summary>
    public static class BoostrapExtensions
    {
        /// <summary>
        /// Trace source named "Service", shared by every method here for start-up and configuration
        /// messages.
        /// </summary>
        private static readonly TraceSource Logger = TraceManager.Create("Service");
        /// <summary>
        /// Registers everything, opens the WCF hosts and, if enabled, the SCPI server. unitRole
        /// decides how many boards are set up and debugMode decides between real and stub
        /// instruments. The method runs once per container, because each WCF host is created and
        /// opened here.
        /// </summary>
        public static void StartService(this IUnityContainer container, UnitRole unitRole, bool debugMode)
        {
            // Logged before the board managers are loaded, the first step of the start sequence.
            Logger.Debug("Loading instrument manager");
            container.LoadInstrumentManager("AMC8.UXM", "10.168.1.61", "AMC2.UXM", "10.168.1.2"); // IpAddresses            

            // Start serving WCF requests
            string ipAddress = AppSettings.GetString("IpAddress");
            // Every WCF host below shares this address and this port.
            uint wcfPort = AppSettings.GetUInt("WCF_Port");

            // Register interceptors
            container.AddNewExtension<Interception>();

            // Sets up the static AutoMapper configuration before any service that maps connectors
            // or correction data is resolved.
            CreateTypeMappings();

            // Registered as a container singleton, so every resolve returns the same instance.
            container.RegisterSingleton<CommunicationCodeGenerator>();

            // Iterates by number of boards
            int numberOfBoards, i;

            // A PropsimRECore unit drives one board and every other role drives two. The loop
            // below then runs with board index 0, or with 0 and 1.
            if (unitRole == UnitRole.PropsimRECore) numberOfBoards = 1; else numberOfBoards = 2;

            // The board index i becomes the uxmId of the instrument and generator registrations.
            // It is written into their addresses and into their generator keys, so each board gets
            // its own set.
            for (i = 0; i < numberOfBoards; i++)
            {
                // In debug mode the stub instruments are paired with the stub license handler.
                // Otherwise the HiSLIP instruments are paired with the real handler.
                if (debugMode)
                {
                    LoadMockInstruments(container, i);
                    // This registration is repeated on each pass of the loop with the same
                    // mapping, so the result does not depend on the number of boards.
                    container.RegisterType<ILicenseHandler, LicenseHandlerStub>();
                }
                else
                {
                    // Each HiSLIP connection object is created here, at registration time, with
                    // its address derived from the board index.
                    LoadPsInstruments(container, i);
                    container.RegisterType<ILicenseHandler, LicenseHandler>();
                }
                // This call must follow the instrument registration for the same board. The
                // single-instrument RegisterGenerator overload resolves the generator at once, and
                // that resolve needs the named instrument to be registered already.
                LoadGenerators(container, i);
            }

            // The signal pool and the model singletons are registered before the services and SCPI
            // subsystems that may depend on them.
            LoadModels(container);

            // Registers the SCPI subsystems, the named tree builders and the ScpiServer singleton.
            // StartService resolves these at its end.
            LoadSCPIService(container);

            // Must run before the WCF hosts below are created, because each host is built from the
            // service registrations made in LoadServices. This step also resolves IRfManager.
            LoadServices(container);

            // Each call creates a host for one contract through the container and opens it at
            // once, all on the same address and port. A failure to open stops the rest of the
            // start sequence.
            WcfUtils.CreateUnityWcfServices(container, typeof(IControl), typeof(Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.Control), ipAddress, wcfPort).Open();
            WcfUtils.CreateUnityWcfServices(container, typeof(IConfiguration), typeof(Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.Configuration), ipAddress, wcfPort).Open();
            WcfUtils.CreateUnityWcfServices(container, typeof(IAwg), typeof(Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.Awg), ipAddress, wcfPort).Open();
            WcfUtils.CreateUnityWcfServices(container, typeof(IRF), typeof(Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.RF), ipAddress, wcfPort).Open();
            WcfUtils.CreateUnityWcfServices(container, typeof(IAGC), typeof(Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.AGC), ipAddress, wcfPort).Open();
            WcfUtils.CreateUnityWcfServices(container, typeof(ICw), typeof(Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.Cw), ipAddress, wcfPort).Open();
            WcfUtils.CreateUnityWcfServices(container, typeof(IPM), typeof(Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.PM), ipAddress, wcfPort).Open();
            WcfUtils.CreateUnityWcfServices(container, typeof(ITs), typeof(Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.TS), ipAddress, wcfPort).Open();
            WcfUtils.CreateUnityWcfServices(container, typeof(ISync), typeof(Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.Sync), ipAddress, wcfPort).Open();
            WcfUtils.CreateUnityWcfServices(container, typeof(IDaq), typeof(Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.Daq), ipAddress, wcfPort).Open();
            WcfUtils.CreateUnityWcfServices(container, typeof(ITtg), typeof(Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.TTG), ipAddress, wcfPort).Open();
            WcfUtils.CreateUnityWcfServices(container, typeof(IPropsim), typeof(Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.Propsim), ipAddress, wcfPort).Open();
            WcfUtils.CreateUnityWcfServices(container, typeof(IExternalCompensation), typeof(Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.ExternalCompensation), ipAddress, wcfPort).Open();
            WcfUtils.CreateUnityWcfServices(container, typeof(IInternalAlignments), typeof(Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.InternalAlignments), ipAddress, wcfPort).Open();
            WcfUtils.CreateUnityWcfServices(container, typeof(IInternalCompensation), typeof(Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.InternalCompensation), ipAddress, wcfPort).Open();
            WcfUtils.CreateUnityWcfServices(container, typeof(IGng), typeof(Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.GNG), ipAddress, wcfPort).Open();
            WcfUtils.CreateUnityWcfServices(container, typeof(IUECalSource), typeof(Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.UECalSource), ipAddress, wcfPort).Open();
            WcfUtils.CreateUnityWcfServices(container, typeof(IUECalAnalyzer), typeof(Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.UECalAnalyzer), ipAddress, wcfPort).Open();
            // The fading contract is served by the WCF.Services implementation, the same type that
            // LoadServices registers for IFading.
            WcfUtils.CreateUnityWcfServices(container, typeof(IFading), typeof(Keysight.Uxm.Platform.Services.Instruments.WCF.Services.Fading), ipAddress, wcfPort).Open();
            // The notification contract is hosted as an event service. Its implementation is
            // looked up through the manager interface, which LoadServices maps to the concrete
            // singleton.
            WcfUtils.CreateUnityWcfServiceEvents(container, typeof(IPlatformServicesNotifications), typeof(IPlatformServicesNotificationsManager), ipAddress, wcfPort).Open();
            WcfUtils.CreateUnityWcfServices(container, typeof(ISystemControl), typeof(Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.SystemControl), ipAddress, wcfPort).Open();
            WcfUtils.CreateUnityWcfServices(container, typeof(IComponentsInformation), typeof(Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.ComponentsInformation), ipAddress, wcfPort).Open();

            // Start status reporting handlers
            var statusReporterManager = container.Resolve<StatusReporterManager>();
            // The observers stay reachable through the manager. The CIU observer sums up the CIU
            // components of the RF manager, the RRH observer each head of its head containers.
            var ciuObserver = new StatusObserver("CIU", statusReporterManager);
            // The observers take the same StatusReporterManager singleton that the status event
            // host below serves.
            var rrhObserver = new StatusObserver("RRH", statusReporterManager);
            // Components are taken from the RF manager at this moment, so components added later
            // are not observed.
            var rfComponents = container.Resolve<IRfManager>().Components;
            // A CIU component that does not implement IStatusReporter is filtered out by the
            // second OfType and is never observed.
            foreach (var ciu in rfComponents.OfType<ICiuComponent>().OfType<IStatusReporter>()) ciuObserver.Observe(ciu);
            // Head containers are flattened into their individual heads. Only heads that implement
            // IStatusReporter are observed by the RRH observer.
            foreach (var head in rfComponents.OfType<InstrumentContainer<IHeadComponent>>().SelectMany(h => h.Components).OfType<IStatusReporter>()) rrhObserver.Observe(head);

            // Start status messages service
            WcfUtils.CreateUnityWcfServiceEvents(container, typeof(IExtInstrumentStatus), typeof(StatusReporterManager), ipAddress, wcfPort).Open();

            // Start sending status messages
            EventLogWriter.Instance.LogWriter = new WindowsEventLogWriter();

            // The writer is set on the line above, before this first assertion message is sent.
            // The message asserts that the service is running.
            EventLogger.SendAssertEventMsg(AssertionEventCode.SwServiceRunningAssertion, AssertState.AssertTrue);

            // A changed configuration file moves the running assertion to NoneOrUnknown. A
            // notification that reports no change sets it back to AssertTrue.
            var configuration = container.Resolve<ISystemConfiguration>();
            configuration.ConfigurationChanged += (sender, changed) =>
            {
                if (changed)
                {
                    // This path is taken only when the event reports true, which means the
                    // configuration file changed.
                    Logger.Info("Configuration file changed. Sending message to Control Panel");
                    EventLogger.SendAssertEventMsg(AssertionEventCode.SwServiceRunningAssertion, AssertState.NoneOrUnknown);
                }
                else
                {
                    EventLogger.SendAssertEventMsg(AssertionEventCode.SwServiceRunningAssertion, AssertState.AssertTrue);
                }
            };

            // Resolving the pool here creates its container-held single instance during start-up
            // instead of at the first request.
            var signalPool = container.Resolve<ISignalPoolContainer>();

            // Start SCPI server
            var scpiPort = AppSettings.GetInt("SCPI_Port");
            // A SCPI_Port setting of -1 turns the SCPI server off. Any other value starts it with
            // the 15 named tree builders listed below.
            if (scpiPort != -1)
            {
                // The resolved server is not stored. It stays alive as the container singleton
                // registered in LoadSCPIService, and every handler name below must match a name
                // registered there.
                Logger.Debug("Starting hislipPS SCPI service");
                // ScpiServer is a container singleton, so these overrides only take effect on this
                // first resolve.
                container.Resolve<ScpiServer>(
                    new ParameterOverride("deviceName", "hislipPS"),
                    new ParameterOverride("handlers", new IScpiTreeBuilder[]
                    {
                        container.Resolve<IScpiTreeBuilder>("BBIQHandler"),
                        container.Resolve<IScpiTreeBuilder>("TSHandler"),
                        container.Resolve<IScpiTreeBuilder>("DAQHandler"),
                        container.Resolve<IScpiTreeBuilder>("RFHandler"),
                        container.Resolve<IScpiTreeBuilder>("AGCHandler"),
                        container.Resolve<IScpiTreeBuilder>("CWHandler"),
                        container.Resolve<IScpiTreeBuilder>("GNGHandler"),
                        container.Resolve<IScpiTreeBuilder>("ControlHandler"),
                        container.Resolve<IScpiTreeBuilder>("AWGHandler"),
                        container.Resolve<IScpiTreeBuilder>("FadingHandler"),
                        container.Resolve<IScpiTreeBuilder>("PMHandler"),
                        container.Resolve<IScpiTreeBuilder>("TTGHandler"),
                        container.Resolve<IScpiTreeBuilder>("SyncHandler"),
                        container.Resolve<IScpiTreeBuilder>("CalibrationHandler"),
                        container.Resolve<IScpiTreeBuilder>("AlignmentHandler"),
                    }),
                    new ParameterOverride("serverPort", AppSettings.GetInt("SCPI_Port")),
                    new ParameterOverride("socketPort", AppSettings.GetInt("SocketPort")),
                    new ParameterOverride("telnetPort", AppSettings.GetInt("TelnetPort")));
            }
        }

        /// <summary>
        /// Replaces the global AutoMapper configuration with maps between the WCF connector and the
        /// domain connector, in both directions, and between CorrectionData and
        /// PathCorrectionElement.
        /// </summary>
        internal static void CreateTypeMappings()
        {
            // Mapper.Initialize is static, so this configuration applies to every later use of
            // Mapper in the process.
            Mapper.Initialize(c =>
            {
                // Maps a WCF connector to a domain connector. After the member mapping, the three
                // WCF Range objects are turned into domain Range<double> values built from their
                // From and To.
                c.CreateMap<Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Connector, Keysight.InstrumentServices.Common.Domain.Connector>()
                    .AfterMap((wc, dc) =>
                    {
                        // For example, a WCF FrequencyRange with From 10 and To 20 becomes a
                        // domain Range<double>(10, 20).
                        dc.FrequencyRange = new Keysight.InstrumentServices.Common.Domain.Range<double>(wc.FrequencyRange.From, wc.FrequencyRange.To);
                        dc.TxPowerRange = new Keysight.InstrumentServices.Common.Domain.Range<double>(wc.TxPowerRange.From, wc.TxPowerRange.To);
                        dc.RxPowerRange = new Keysight.InstrumentServices.Common.Domain.Range<double>(wc.RxPowerRange.From, wc.RxPowerRange.To);
                    });
                // Maps a domain connector back to a WCF connector. The AfterMap also fills the
                // flat fields that mirror the ranges.
                c.CreateMap<Keysight.InstrumentServices.Common.Domain.Connector, Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Connector>()
                    .AfterMap((dc, wc) =>
                    {
                        // The ranges are built with the To bound set first, but the values come
                        // from the same bounds as in the other direction.
                        wc.FrequencyRange = new Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Range { To = dc.FrequencyRange.To, From = dc.FrequencyRange.From };
                        wc.TxPowerRange = new Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Range { To = dc.TxPowerRange.To, From = dc.TxPowerRange.From };
                        wc.RxPowerRange = new Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Range { To = dc.RxPowerRange.To, From = dc.RxPowerRange.From };
                        wc.SpectrumInversion = dc.SpectrumInversion;
                        // PowerRange, MaxPower and MinPower all come from TxPowerRange, so the RX
                        // range has no effect on them.
                        wc.PowerRange = new Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Range { To = dc.TxPowerRange.To, From = dc.TxPowerRange.From };
                        // With a FrequencyRange of From 10 and To 20, the flat fields become
                        // MinFreq = 10 and MaxFreq = 20.
                        wc.MaxFreq = dc.FrequencyRange.To;
                        wc.MinFreq = dc.FrequencyRange.From;
                        wc.MaxPower = dc.TxPowerRange.To;
                        wc.MinPower = dc.TxPowerRange.From;
                    });

                        // ReverseMap adds the mapping from PathCorrectionElement back to
                        // CorrectionData with the same member rules.
                        c.CreateMap<CorrectionData, PathCorrectionElement>().ReverseMap();
                    }
            );
        }

        /// <summary>
        /// Registers the service implementations that the WCF hosts expose. Most are container
        /// singletons wrapped by an interface interceptor with a per-area error-management
        /// behavior, so calls through the interface pass through that behavior first.
        /// </summary>
        private static void LoadServices(this IUnityContainer container)
        {

            // ContainerControlledLifetimeManager keeps one instance. The WCF host and any other
            // consumer resolving IRF therefore share the same intercepted object.
            container.RegisterType<IRF, Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.RF>(new ContainerControlledLifetimeManager(),
                new Interceptor<InterfaceInterceptor>(),
                new InterceptionBehavior<RfErrorManagement>());

            // Each registration in this group follows the same pattern with its own
            // error-management behavior: a singleton plus interface interception.
            container.RegisterType<IAGC, Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.AGC>(new ContainerControlledLifetimeManager(),
                new Interceptor<InterfaceInterceptor>(),
                new InterceptionBehavior<AGCErrorManagement>());

            container.RegisterType<ICw, Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.Cw>(new ContainerControlledLifetimeManager(),
                new Interceptor<InterfaceInterceptor>(),
                new InterceptionBehavior<CwErrorManagement>());

            container.RegisterType<IPM, Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.PM>(new ContainerControlledLifetimeManager(),
                new Interceptor<InterfaceInterceptor>(),
                new InterceptionBehavior<PmErrorManagement>());

            container.RegisterType<IAwg, Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.Awg>(new ContainerControlledLifetimeManager(),
                new Interceptor<InterfaceInterceptor>(),
                new InterceptionBehavior<AwgErrorManagement>());

            container.RegisterType<IDaq, Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.Daq>(new ContainerControlledLifetimeManager(),
                new Interceptor<InterfaceInterceptor>(),
                new InterceptionBehavior<DaqErrorManagement>());

            container.RegisterType<ITs, Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.TS>(new ContainerControlledLifetimeManager(),
                new Interceptor<InterfaceInterceptor>(),
                new InterceptionBehavior<TsErrorManagement>());

            container.RegisterType<IControl, Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.Control>(new ContainerControlledLifetimeManager(),
                new Interceptor<InterfaceInterceptor>(),
                new InterceptionBehavior<ControlErrorManagement>());

            container.RegisterType<IPropsim, Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.Propsim>(new ContainerControlledLifetimeManager(),
                new Interceptor<InterfaceInterceptor>(),
                new InterceptionBehavior<PropsimErrorManagement>());

            container.RegisterType<IFading, Keysight.Uxm.Platform.Services.Instruments.WCF.Services.Fading>(new ContainerControlledLifetimeManager(),
                new Interceptor<InterfaceInterceptor>(),
                new InterceptionBehavior<FadingErrorManagement>());

            container.RegisterType<IExternalCompensation, Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.ExternalCompensation>(new ContainerControlledLifetimeManager(),
                new Interceptor<InterfaceInterceptor>(),
                new InterceptionBehavior<CompensationErrorManagement>());

            // Internal compensation uses the same error-management behavior as internal
            // alignments.
            container.RegisterType<IInternalCompensation, Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.InternalCompensation>(new ContainerControlledLifetimeManager(),
                new Interceptor<InterfaceInterceptor>(),
                new InterceptionBehavior<InternalAlignmentsErrorManagement>());

            container.RegisterType<ITtg, Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.TTG>(new ContainerControlledLifetimeManager(),
                new Interceptor<InterfaceInterceptor>(),
                new InterceptionBehavior<TtgErrorManagement>());

            container.RegisterType<IGng, Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.GNG>(new ContainerControlledLifetimeManager(),
                new Interceptor<InterfaceInterceptor>(),
                new InterceptionBehavior<GngErrorManagement>());

            container.RegisterType<ISync, Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.Sync>(new ContainerControlledLifetimeManager(),
                new Interceptor<InterfaceInterceptor>(),
                new InterceptionBehavior<SyncErrorManagement>());

            container.RegisterType<IConfiguration, Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.Configuration>(new ContainerControlledLifetimeManager(),
                new Interceptor<InterfaceInterceptor>(),
                new InterceptionBehavior<ConfigurationErrorManagement>());

            // ComponentsInformation takes every named IInstrumentComponent: the RF manager's components.
            foreach (var component in container.Resolve<IRfManager>().Components)
                container.RegisterInstance(component.Name, component);

            // ComponentsInformation is registered with the configuration error-management
            // behavior.
            container.RegisterType<IComponentsInformation, Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.ComponentsInformation>(new ContainerControlledLifetimeManager(),
                new Interceptor<InterfaceInterceptor>(),
                new InterceptionBehavior<ConfigurationErrorManagement>());

            container.RegisterType<IInternalAlignments, Keysight.Uxm.Platform.Services.Instruments.Model.Implementation.InternalAlignments>(new ContainerControlledLifetimeManager(),
                new Interceptor<InterfaceInterceptor>(),
                new InterceptionBehavior<InternalAlignmentsErrorManagement>());

            // Both the interface and the implementation are interface types here, so resolving
            // this needs IPlatformServicesNotificationsManager to have a concrete registration:
            // the next line gives it.
            container.RegisterType<IPlatformServicesNotifications, IPlatformServicesNotificationsManager>(new ContainerControlledLifetimeManager());
            // This gives the manager interface its concrete singleton. The
            // IPlatformServicesNotifications mapping above resolves through it, and the
            // notifications event host uses both.
            container.RegisterType<IPlatformServicesNotificationsManager, PlatformServicesNotificationsManager>(new ContainerControlledLifetimeManager());

            // System control is registered as a singleton without an interceptor or
            // error-management behavior.
            container.RegisterType<ISystemControl, SystemControl>(new ContainerControlledLifetimeManager());

            // One status manager: the start hands it to the status observers and the status host
            // serves it.
            container.RegisterSingleton<StatusReporterManager>();

            // UE calibration source and analyzer share the source error-management behavior.
            container.RegisterType<IUECalSource, UECalSource>(new ContainerControlledLifetimeManager(),
                new Interceptor<InterfaceInterceptor>(),
                new InterceptionBehavior<SourceErrorManagement>());

            container.RegisterType<IUECalAnalyzer, UECalAnalyzer>(new ContainerControlledLifetimeManager(),
                new Interceptor<InterfaceInterceptor>(),
                new InterceptionBehavior<SourceErrorManagement>());
        }

        /// <summary>
        /// Registers the HiSLIP instruments of one board. Each address is derived from uxmId, and
        /// each instrument is keyed "&lt;address&gt;_&lt;device&gt;". The AMC8 address carries most
        /// instruments, and the AMC2, PPM and sync addresses carry the rest.
        /// </summary>
        private static void LoadPsInstruments(this IUnityContainer container, int uxmId)
        {
            // uxmId goes into the third part of each address, so every board has distinct keys and
            // connections.
            var amc8Address = string.Format("10.168.{0}.61", uxmId);
            var ppmAddress = string.Format("10.168.{0}.60", uxmId);
            var amc2Address = string.Format("10.168.{0}.2", uxmId);
            var syncAddress = string.Format("10.168.{0}.80", uxmId);

            // A null model means the instrument is created with only a synchronous HiSLIP
            // connection. A non-null model also creates an instrument monitor; see
            // RegisterInstrument.
            container.RegisterInstrument<IInstrumentFading, InstrumentFading>(amc8Address, "hislipFading", null);
            container.RegisterInstrument<IInstrumentAWG2, InstrumentAWG>(amc8Address, "hislipAWG", InstrumentAWG.RegisterModel);
            container.RegisterInstrument<IInstrumentTs2, InstrumentTs>(amc8Address, "hislipTS", InstrumentTs.AndromedaRegisterModel);
            container.RegisterInstrument<IInstrumentGng2, InstrumentGng>(amc8Address, "hislipGng", InstrumentGng.RegisterModel);

            container.RegisterInstrument<IInstrumentCw2, InstrumentCw>(amc8Address, "hislipCW", InstrumentCw.RegisterModel);
            container.RegisterInstrument<IInstrumentPm2, InstrumentPm>(amc8Address, "hislipPM", InstrumentPm.AndromedaRegisterModel);
            container.RegisterInstrument<IInstrumentDaq2, InstrumentDaq>(amc8Address, "hislipDaq", InstrumentDaq.RegisterModel);
            container.RegisterInstrument<IInstrumentTtg2, InstrumentTtg>(amc8Address, "hislipTtg", InstrumentTtg.RegisterModel);
            // This registration has the same device name as the line above but is keyed by the PPM
            // address, so it is a second TTG instrument, not a replacement.
            container.RegisterInstrument<IInstrumentTtg2, InstrumentTtg>(ppmAddress, "hislipTtg", InstrumentTtg.RegisterModel);

            container.RegisterInstrument<IInstrumentRf2, InstrumentRF>(amc8Address, "hislipRF", null);

            container.RegisterInstrument<IInstrumentExtRfCmp, InstrumentExtRfCmp>(amc8Address, "hislipExtRfCmp", null);

            // The same "hislipRF" device name on the AMC2 address gives a key distinct from the
            // AMC8 RF instrument.
            container.RegisterInstrument<IInstrumentPpmRF, InstrumentPpmRF>(amc2Address, "hislipRF", null);

            container.RegisterInstrument<IInstrumentSync, InstrumentSync>(syncAddress, "hislipSync", null);

            container.RegisterInstrument<IInstrumentBBIQ, InstrumentBBIQ>(amc8Address, "hislipBBIQ", null);

            // Registered under the device name "hislipNRL1" on the AMC2 address.
            container.RegisterInstrument<IInstrumentPpmL1, InstrumentPpmL1_NR>(amc2Address, "hislipNRL1", null);

            // Ppm TTG
            container.RegisterType<IInstrumentPpmTtg, InstrumentPpmTtg>(string.Format("PpmTtg_{0}", uxmId),
                new InjectionConstructor(uxmId));

            // Source & Analyzer
            container.RegisterInstrument<IInstrumentSource, InstrumentSource>(amc8Address, "hislipSource", null);
            // The source and analyzer keys registered here are the two names that LoadGenerators
            // passes to the UE calibration generator.
            container.RegisterInstrument<IInstrumentAnalyzer, InstrumentAnalyzer>(amc8Address, "hislipAnalyzer", null);
        }

        /// <summary>
        /// The debug-mode counterpart of LoadPsInstruments. It registers stub instruments under the
        /// same "&lt;address&gt;_&lt;device&gt;" keys and with the same board-index addressing, so
        /// LoadGenerators and ResolveInstrument work unchanged in both modes.
        /// </summary>
        private static void LoadMockInstruments(this IUnityContainer container, int index)
        {
            // Each stub constructor receives its address string. No HiSLIP connection is created.
            var amc8Address = string.Format("10.168.{0}.61", index);
            var syncAddress = string.Format("10.168.{0}.80", index);
            var ppmAddress = string.Format("10.168.{0}.60", index);
            var amc2Address = string.Format("10.168.{0}.2", index);

            // Unlike RegisterInstrument, these registrations build the key by concatenation
            // directly. The result is the same "<address>_<device>" form.
            container.RegisterType<IInstrumentFading, Bootstrap.Stubs.StubFadingInstrument>(amc8Address + "_hislipFading", new InjectionConstructor(amc8Address));
            container.RegisterType<IInstrumentAWG2, Bootstrap.Stubs.StubAwgInstrument>(amc8Address + "_hislipAWG", new InjectionConstructor(amc8Address));
            container.RegisterType<IInstrumentTs2, Bootstrap.Stubs.StubTsInstrument>(amc8Address + "_hislipTS", new InjectionConstructor(amc8Address));
            container.RegisterType<IInstrumentGng2, Bootstrap.Stubs.StubGngInstrument>(amc8Address + "_hislipGng", new InjectionConstructor(amc8Address));

            container.RegisterType<IInstrumentCw2, Bootstrap.Stubs.StubCwInstrument>(amc8Address + "_hislipCW", new InjectionConstructor(amc8Address));
            container.RegisterType<IInstrumentPm2, Bootstrap.Stubs.StubPmInstrument>(amc8Address + "_hislipPM", new InjectionConstructor(amc8Address));
            container.RegisterType<IInstrumentDaq2, Bootstrap.Stubs.StubDaqInstrument>(amc8Address + "_hislipDaq", new InjectionConstructor(amc8Address));
            container.RegisterType<IInstrumentExtRfCmp, Bootstrap.Stubs.StubInstrumentExtRfCmp>(amc8Address + "_hislipExtRfCmp", new InjectionConstructor(amc8Address));

            container.RegisterType<IInstrumentSync, Bootstrap.Stubs.StubSyncInstrument>(syncAddress + "_hislipSync", new InjectionConstructor(syncAddress));

            container.RegisterType<IInstrumentBBIQ, Bootstrap.Stubs.StubBBIQInstrument>(amc8Address + "_hislipBBIQ", new InjectionConstructor(amc8Address));
            container.RegisterType<IInstrumentTtg2, Bootstrap.Stubs.StubTtgInstrument>(amc8Address + "_hislipTtg", new InjectionConstructor(amc8Address));
            // PPM
            container.RegisterType<IInstrumentTtg2, Bootstrap.Stubs.StubTtgInstrument>(ppmAddress + "_hislipTtg", new InjectionConstructor(ppmAddress));

            container.RegisterType<IInstrumentRf2, Bootstrap.Stubs.StubRfInstrument>(amc8Address + "_hislipRF", new InjectionConstructor(amc8Address));

            container.RegisterType<IInstrumentPpmRF, Bootstrap.Stubs.StubPpmRfInstrument>(amc2Address + "_hislipRF", new InjectionConstructor(amc2Address));

            container.RegisterType<IInstrumentPpmL1, Bootstrap.Stubs.StubPpmL1Instrument>(amc2Address + "_hislipNRL1", new InjectionConstructor(amc2Address));

            // Ppm TTG
            container.RegisterType<IInstrumentPpmTtg, Bootstrap.Stubs.StubPpmTtgInstrument>(string.Format("PpmTtg_{0}", index), new InjectionConstructor(index));

            // Source & Analyzer
            container.RegisterType<IInstrumentSource, Bootstrap.Stubs.StubSourceInstrument>(amc8Address + "_hislipSource", new InjectionConstructor(amc8Address));
            // This key and the source key match the pair that LoadGenerators hands to the UE
            // calibration generator.
            container.RegisterType<IInstrumentAnalyzer, Bootstrap.Stubs.StubAnalyzerInstrument>(amc8Address + "_hislipAnalyzer", new InjectionConstructor(amc8Address));
        }


        /// <summary>
        /// Registers the generators of one board. Each one is bound to its board's instrument by
        /// the "&lt;address&gt;_&lt;device&gt;" key and to the board index as its role number.
        /// </summary>
        private static void LoadGenerators(this IUnityContainer container, int uxmId)
        {
            // This address is derived the same way as in the instrument loaders. If the two
            // derivations differ, the ResolvedParameter lookups cannot find the instruments.
            var amc8Address = string.Format("10.168.{0}.61", uxmId);

            // The single-instrument overload resolves the generator immediately and also registers
            // it as an IGenerator instance. For board 0 the instance key is the full IAwgGen type
            // name followed by "_0".
            container.RegisterGenerator<IAwgGen, AwgGenerator, IInstrumentAWG2>(amc8Address + "_hislipAWG", uxmId);
            container.RegisterGenerator<ITsGen, TsGenerator, IInstrumentTs2>(amc8Address + "_hislipTS", uxmId);
            container.RegisterGenerator<IGngGen, GngGenerator, IInstrumentGng2>(amc8Address + "_hislipGng", uxmId);
            container.RegisterGenerator<ICwGen, CwGenerator, IInstrumentCw2>(amc8Address + "_hislipCW", uxmId);
            container.RegisterGenerator<IPMGen, PmGenerator, IInstrumentPm2>(amc8Address + "_hislipPM", uxmId);
            container.RegisterGenerator<IDaqGenerator, DaqGenerator, IInstrumentDaq2>(amc8Address + "_hislipDaq", uxmId);
            // This call uses the two-instrument overload. It registers the type only, creates
            // nothing now, and adds no IGenerator instance, unlike the calls above.
            container.RegisterGenerator<IUECalGenerator, UECalGenerator, IInstrumentSource, IInstrumentAnalyzer>(new[] { amc8Address + "_hislipSource", amc8Address + "_hislipAnalyzer" }, uxmId);
        }

        /// <summary>
        /// Registers the signal pool and the signal models as container singletons. Every consumer
        /// of a given model therefore shares one instance.
        /// </summary>
        private static void LoadModels(this IUnityContainer container)
        {
            // The pool is bound through its interface with a container-controlled lifetime, which
            // makes it a singleton just like RegisterSingleton does.
            container.RegisterType<ISignalPoolContainer, SignalPool>(new ContainerControlledLifetimeManager());
            container.RegisterSingleton<AGCModel>();
            container.RegisterSingleton<AwgModel>();
            container.RegisterSingleton<BBIQModel>();
            container.RegisterSingleton<CwModel>();
            container.RegisterSingleton<DaqModel>();
            container.RegisterSingleton<FadingModel>();
            container.RegisterSingleton<GngModel>();
            container.RegisterSingleton<PmModel>();
            container.RegisterSingleton<TtgModel>();
            container.RegisterSingleton<SyncModel>();
            container.RegisterSingleton<RFModel>();

            // The DL and UL TS models are registered as two separate singletons.
            container.RegisterSingleton<DLTsModel>();
            container.RegisterSingleton<ULTsModel>();
        }

        /// <summary>
        /// Registers the SCPI subsystems, wrapped in SCPI error-management interception, and the
        /// named tree builders. It also registers ScpiServer as a singleton, which StartService
        /// resolves with those builders.
        /// </summary>
        private static void LoadSCPIService(this IUnityContainer container)
        {
            // No lifetime manager is given, so each resolve of a subsystem creates a new
            // intercepted instance.
            container.RegisterType<ITSSubsystem, TSSubSystem>(
                new Interceptor(new InterfaceInterceptor()),
                new InterceptionBehavior<ScpiErrorManagement<TSSubSystem>>());

            container.RegisterType<IRFSubsystem, RFSubSystem>(
                 new Interceptor(new InterfaceInterceptor()),
                 new InterceptionBehavior<ScpiErrorManagement<RFSubSystem>>());

            container.RegisterType<IAGCSubsystem, AGCSubSystem>(
                 new Interceptor(new InterfaceInterceptor()),
                 new InterceptionBehavior<ScpiErrorManagement<AGCSubSystem>>());

            container.RegisterType<IDAQSubsystem, DAQSubSystem>(
                 new Interceptor(new InterfaceInterceptor()),
                 new InterceptionBehavior<ScpiErrorManagement>());

            container.RegisterType<ICWSubsystem, CWSubSystem>(
                 new Interceptor(new InterfaceInterceptor()),
                 new InterceptionBehavior<ScpiErrorManagement<CWSubSystem>>());

            container.RegisterType<IAWGSubsystem, AWGSubSystem>(
                 new Interceptor(new InterfaceInterceptor()),
                 new InterceptionBehavior<ScpiErrorManagement<AWGSubSystem>>());

            container.RegisterType<IGNGSubsystem, GngSubSystem>(
                 new Interceptor(new InterfaceInterceptor()),
                 new InterceptionBehavior<ScpiErrorManagement<GngSubSystem>>());

            container.RegisterType<IControlSubsystem, ControlSubSystem>(
                 new Interceptor(new InterfaceInterceptor()),
                 new InterceptionBehavior<ScpiErrorManagement<ControlSubSystem>>());

            container.RegisterType<ICalibrationSubsystem, CalibrationSubSystem>(
                 new Interceptor(new InterfaceInterceptor()),
                 new InterceptionBehavior<ScpiErrorManagement<CalibrationSubSystem>>());

            container.RegisterType<IAlignmentSubsystem, AlignmentSubSystem>(
                 new Interceptor(new InterfaceInterceptor()),
                 new InterceptionBehavior<ScpiErrorManagement<AlignmentSubSystem>>());

            container.RegisterType<IPMSubsystem, PMSubSystem>(
                 new Interceptor(new InterfaceInterceptor()),
                 new InterceptionBehavior<ScpiErrorManagement<PMSubSystem>>());

            container.RegisterType<ITTGSubsystem, TTGSubSystem>(
                 new Interceptor(new InterfaceInterceptor()),
                 new InterceptionBehavior<ScpiErrorManagement<TTGSubSystem>>());

            container.RegisterType<ISyncSubsystem, SyncSubsystem>(
                 new Interceptor(new InterfaceInterceptor()),
                 new InterceptionBehavior<ScpiErrorManagement<SyncSubsystem>>());

            container.RegisterType<IBBIQSubsystem, BBIQSubsystem>(
                 new Interceptor(new InterfaceInterceptor()),
                 new InterceptionBehavior<ScpiErrorManagement<BBIQSubsystem>>());

            container.RegisterType<IFadingSubsystem, FadingSubsystem>(
                 new Interceptor(new InterfaceInterceptor()),
                 new InterceptionBehavior<ScpiErrorManagement>());

            //****** Handlers ****
            container.RegisterType<IScpiTreeBuilder, TSTreeBuilder>("TSHandler");
            container.RegisterType<IScpiTreeBuilder, BBIQTreeBuilder>("BBIQHandler");
            container.RegisterType<IScpiTreeBuilder, RFTreeBuilder>("RFHandler");
            container.RegisterType<IScpiTreeBuilder, AGCTreeBuilder>("AGCHandler");
            container.RegisterType<IScpiTreeBuilder, DAQTreeBuilder>("DAQHandler");
            container.RegisterType<IScpiTreeBuilder, CWTreeBuilder>("CWHandler");
            container.RegisterType<IScpiTreeBuilder, GNGTreeBuilder>("GNGHandler");
            container.RegisterType<IScpiTreeBuilder, AWGTreeBuilder>("AWGHandler");
            container.RegisterType<IScpiTreeBuilder, FadingTreeBuilder>("FadingHandler");
            container.RegisterType<IScpiTreeBuilder, ControlTreeBuilder>("ControlHandler");
            container.RegisterType<IScpiTreeBuilder, CalibrationTreeBuilder>("CalibrationHandler");
            container.RegisterType<IScpiTreeBuilder, AlignmentTreeBuilder>("AlignmentHandler");
            container.RegisterType<IScpiTreeBuilder, PMTreeBuilder>("PMHandler");
            container.RegisterType<IScpiTreeBuilder, TTGTreeBuilder>("TTGHandler");
            container.RegisterType<IScpiTreeBuilder, SyncTreeBuilder>("SyncHandler");

            // As a container singleton, ScpiServer is built once, with the parameter overrides
            // from StartService.
            container.RegisterType<ScpiServer>(new ContainerControlledLifetimeManager());
        }


        /// <summary>
        /// Resolves an instrument by the same key RegisterInstrument builds. For board "B" and
        /// instrument "hislipRF", the key is "B_hislipRF".
        /// </summary>
        public static T ResolveInstrument<T>(this IUnityContainer container, string boardName, string instrumentName)
        {
            // Throws a Unity resolution error when no registration has that key.
            return container.Resolve<T>(boardName + "_" + instrumentName);
        }

        /// <summary>
        /// Registers generator T2 as T1 under the key "&lt;full T2 name&gt;_&lt;rol&gt;", as a
        /// container singleton. Its constructor receives the T3 instrument registered under
        /// instrumentName and the rol value. The generator is then resolved at once and also stored
        /// as an IGenerator instance under "&lt;full T1 name&gt;_&lt;rol&gt;".
        /// </summary>
        public static void RegisterGenerator<T1, T2, T3>(this IUnityContainer container, string instrumentName, int rol)
            where T1 : IGenerator
            where T2 : T1
        {
            // The constructor must accept a T3 followed by an int, in that order.
            container.RegisterType<T1, T2>(string.Format("{0}_{1}", typeof(T2).ToString(), rol), new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<T3>(instrumentName), rol));
            // Resolving here builds the generator and its instrument during registration. A
            // missing instrument key therefore fails at start-up, not at first use.
            container.RegisterInstance<IGenerator>(string.Format("{0}_{1}", typeof(T1), rol), container.Resolve<T1>(string.Format("{0}_{1}", typeof(T2).ToString(), rol)));
        }

        /// <summary>
        /// Same as the overload above, but the constructor also receives the given
        /// ISystemConfiguration after rol.
        /// </summary>
        public static void RegisterGenerator<T1, T2, T3>(this IUnityContainer container, string instrumentName, int rol, ISystemConfiguration connectors)
            where T1 : IGenerator
            where T2 : T1
        {
            container.RegisterType<T1, T2>(string.Format("{0}_{1}", typeof(T2).ToString(), rol), new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<T3>(instrumentName), rol, connectors));
            container.RegisterInstance<IGenerator>(string.Format("{0}_{1}", typeof(T1), rol), container.Resolve<T1>(string.Format("{0}_{1}", typeof(T2).ToString(), rol)));
        }

        /// <summary>
        /// Registers a two-instrument generator as a singleton. Its constructor receives T3 and T4,
        /// resolved by the two names, followed by rol. Nothing is resolved, and no IGenerator
        /// instance is added.
        /// </summary>
        public static void RegisterGenerator<T1, T2, T3, T4>(this IUnityContainer container, string registername, string[] instrumentNames, int rol)
            where T2 : T1
        {
            // A null registername falls back to the same "<full T2 name>_<rol>" key that the other
            // overloads use.
            if (registername == null)
            {
                registername = string.Format("{0}_{1}", typeof(T2).ToString(), rol);
            }

            // Exactly two names are required. An array of one or three elements throws
            // ArgumentException before anything is registered.
            if (instrumentNames.Length != 2)
            {
                throw new ArgumentException("Instrument Names must have 2 elements");
            }

            container.RegisterType<T1, T2>(registername ?? "", new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<T3>(instrumentNames[0]), new ResolvedParameter<T4>(instrumentNames[1]), rol));
        }

        /// <summary>
        /// Same as the overload above, but the key is always "&lt;full T2 name&gt;_&lt;rol&gt;".
        /// LoadGenerators uses this overload for the UE calibration generator.
        /// </summary>
        public static void RegisterGenerator<T1, T2, T3, T4>(this IUnityContainer container, string[] instrumentNames, int rol)
            where T2 : T1
        {
            if (instrumentNames.Length != 2)
            {
                throw new ArgumentException("Instrument Names must have 2 elements");
            }

            container.RegisterType<T1, T2>(string.Format("{0}_{1}", typeof(T2).ToString(), rol), new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<T3>(instrumentNames[0]), new ResolvedParameter<T4>(instrumentNames[1]), rol));
        }

        /// <summary>
        /// A three-instrument generator. The constructor order is T3, T4, rol, T5, so rol sits
        /// between the second and third instruments.
        /// </summary>
        public static void RegisterGenerator<T1, T2, T3, T4, T5>(this IUnityContainer container, string[] instrumentNames, int rol)
            where T2 : T1
        {
            if (instrumentNames.Length != 3)
            {
                throw new ArgumentException("Instrument Names must have 3 elements");
            }

            container.RegisterType<T1, T2>(string.Format("{0}_{1}", typeof(T2).ToString(), rol), new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<T3>(instrumentNames[0]), new ResolvedParameter<T4>(instrumentNames[1]), rol, new ResolvedParameter<T5>(instrumentNames[2])));
        }

        /// <summary>
        /// A four-instrument generator. The constructor order is T3, T4, rol, T5, T6, and exactly
        /// four names are required.
        /// </summary>
        public static void RegisterGenerator<T1, T2, T3, T4, T5, T6>(this IUnityContainer container, string[] instrumentNames, int rol)
            where T2 : T1
        {
            if (instrumentNames.Length != 4)
            {
                throw new ArgumentException("Instrument Names must have 4 elements");
            }

            container.RegisterType<T1, T2>(string.Format("{0}_{1}", typeof(T2).ToString(), rol), new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<T3>(instrumentNames[0]), new ResolvedParameter<T4>(instrumentNames[1]), rol, new ResolvedParameter<T5>(instrumentNames[2]), new ResolvedParameter<T6>(instrumentNames[3])));
        }

        /// <summary>
        /// Binds an instrument to a board manager instead of a HiSLIP connection. It resolves an
        /// InstrumentAccessor for deviceName and for the IBoardInstrumentManager registered under
        /// board, and passes that accessor as the single constructor argument.
        /// </summary>
        private static void RegisterInstrument<TInterface, TImplementation>(this IUnityContainer container, string board, string deviceName)
            where TImplementation : TInterface
        {
            // The accessor is resolved once, here, and the same object is handed to every instance
            // the registration creates.
            container.RegisterType<TInterface, TImplementation>(board + "_" + deviceName, new InjectionConstructor(
                container.Resolve<InstrumentAccessor>(
                    new ParameterOverride("instrument", deviceName),
                    new ParameterOverride("manager", container.Resolve<IBoardInstrumentManager>(board)))));
        }

        /// <summary>
        /// All the three-argument calls in LoadPsInstruments resolve to this overload, including
        /// those that pass null. Every connection uses port 4880 on the given host.
        /// </summary>
        private static void RegisterInstrument<TInterface, TImplementation>(this IUnityContainer container, string hostOrAddress, string deviceName, InstrumentRegisterModel model)
         where TImplementation : TInterface
        {
            // With a model, the constructor takes a synchronous instrument and a monitor built
            // from that model. Without one, it takes only the synchronous instrument.
            // TImplementation must offer the constructor that matches the case used.
            if (model != null)
                container.RegisterType<TInterface, TImplementation>(hostOrAddress + "_" + deviceName,
                    new InjectionConstructor(
                        HiSlipInstrument.HiSlipInstrumentFactory.CreateSyncInstrument(hostOrAddress, 4880, deviceName),
                        HiSlipInstrument.HiSlipInstrumentFactory.CreateInstrumentMonitor(hostOrAddress, 4880, deviceName, model)));
            else
                container.RegisterType<TInterface, TImplementation>(hostOrAddress + "_" + deviceName,
                    new InjectionConstructor(
                    HiSlipInstrument.HiSlipInstrumentFactory.CreateSyncInstrument(hostOrAddress, 4880, deviceName)));
        }
    }
}
