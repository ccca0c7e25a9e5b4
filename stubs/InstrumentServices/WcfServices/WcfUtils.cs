// Replaces the WCF hosting helper of the instrument-services common library
// (Keysight.InstrumentServices.Abstractions.WcfServices.WcfUtils) on Mono's System.ServiceModel.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using Unity;

namespace Keysight.InstrumentServices.Abstractions.WcfServices
{
    /// <summary>
    /// Opens services on net.tcp (no security) at net.tcp://ipAddress:port/ContractName with
    /// instances from the Unity container. Mono can't share a port between two hosts, so the
    /// first host created takes the given port and each next one the following port.
    /// </summary>
    public static class WcfUtils
    {
        /// <summary>Hosts created so far (the next host takes basePort + this).</summary>
        private static int hostsCreated;

        /// <summary>
        /// A host whose instances are resolved from the container as the contract type, each time
        /// WCF needs one (so the container's lifetime and interception apply), with the
        /// implementation's [ServiceBehavior].
        /// </summary>
        public static ServiceHost CreateUnityWcfServices(IUnityContainer container, Type contractType, Type implementationType, string ipAddress, uint port)
        {
            return CreateHost(container, contractType, implementationType, ipAddress, port, () => container.Resolve(contractType));
        }

        /// <summary>
        /// A host for an event (callback) contract, served by one instance resolved now: the
        /// contract's registration when there is one, else the implementation type.
        /// </summary>
        public static ServiceHost CreateUnityWcfServiceEvents(IUnityContainer container, Type contractType, Type implementationType, string ipAddress, uint port)
        {
            var instance = container.IsRegistered(contractType) ? container.Resolve(contractType) : container.Resolve(implementationType);
            return CreateHost(container, contractType, implementationType, ipAddress, port, () => instance);
        }

        public static NetTcpBinding CreateBinding()
        {
            return new NetTcpBinding(SecurityMode.None)
            {
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferSize = int.MaxValue,
                ReceiveTimeout = TimeSpan.FromDays(1),
                SendTimeout = TimeSpan.FromMinutes(5),
                ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max,
            };
        }

        private static ServiceHost CreateHost(IUnityContainer container, Type contractType, Type implementationType, string ipAddress, uint port, Func<object> instance)
        {
            if (!contractType.IsInterface)
            {
                throw new ArgumentException($"{contractType} is not a service contract interface.", nameof(contractType));
            }

            var index = Interlocked.Increment(ref hostsCreated) - 1;
            var address = new Uri($"net.tcp://{ipAddress}:{port + (uint)index}/{contractType.Name}");

            // The instances are container objects (often interception proxies), so the host is
            // described by the type of such an instance when the implementation is not a class.
            var serviceType = implementationType.IsClass && !implementationType.IsAbstract ? implementationType : instance().GetType();
            var host = new ServiceHost(serviceType);
            host.AddServiceEndpoint(contractType, CreateBinding(), address);

            var behavior = host.Description.Behaviors.Find<ServiceBehaviorAttribute>();
            var declared = implementationType.GetCustomAttributes(typeof(ServiceBehaviorAttribute), true).OfType<ServiceBehaviorAttribute>().FirstOrDefault();
            if (declared != null)
            {
                behavior.InstanceContextMode = declared.InstanceContextMode;
                behavior.ConcurrencyMode = declared.ConcurrencyMode;
                behavior.IncludeExceptionDetailInFaults = declared.IncludeExceptionDetailInFaults;
                behavior.IgnoreExtensionDataObject = declared.IgnoreExtensionDataObject;
            }

            host.Description.Behaviors.Add(new ContainerInstanceBehavior(instance));
            // The .NET Framework's own session limit (Mono keeps a handful of sessions per host, and
            // also stops accepting sessions at the call limit, so that limit is raised to match).
            host.Description.Behaviors.Add(new ServiceThrottlingBehavior
            {
                MaxConcurrentCalls = 100 * Environment.ProcessorCount,
                MaxConcurrentSessions = 100 * Environment.ProcessorCount,
                MaxConcurrentInstances = 116 * Environment.ProcessorCount,
            });
            return host;
        }

        /// <summary>Hands WCF the container's instances; they belong to the container, so nothing is released.</summary>
        private sealed class ContainerInstanceBehavior : IServiceBehavior, IInstanceProvider
        {
            private readonly Func<object> instance;

            public ContainerInstanceBehavior(Func<object> instance)
            {
                this.instance = instance;
            }

            public object GetInstance(InstanceContext instanceContext) => instance();

            public object GetInstance(InstanceContext instanceContext, Message message) => instance();

            public void ReleaseInstance(InstanceContext instanceContext, object instance)
            {
            }

            public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
            {
            }

            public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
                foreach (var dispatcher in serviceHostBase.ChannelDispatchers.OfType<ChannelDispatcher>())
                {
                    foreach (var endpoint in dispatcher.Endpoints)
                    {
                        endpoint.DispatchRuntime.InstanceProvider = this;
                    }
                }
            }

            public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
            }
        }
    }
}
