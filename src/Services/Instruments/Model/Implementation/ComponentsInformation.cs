/*
 * Builds and serves an inventory of the installed hardware as nested Component records. The
 * constructor fills the list once from the system configuration and the injected instrument
 * components. Each CIU becomes an instrument entry with its channel cards, LO cards and driver
 * version as children, and each head becomes a top-level entry. GetComponent and GetComponents
 * read that list, and UpdateComponentList can be called again to rebuild it in place.
 */
using Keysight.InstrumentServices.Abstractions;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.Model.PM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using Component = Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Component;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Implementation
{
    /// <summary>
    /// IComponentsInformation
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true,
        InstanceContextMode = InstanceContextMode.PerSession,
        ConcurrencyMode = ConcurrencyMode.Reentrant,
        IgnoreExtensionDataObject = true)]
    public class ComponentsInformation : IComponentsInformation
    {

        private readonly ISystemConfiguration configuration;
        /// <summary>
        /// Rebuilt in place by UpdateComponentList, and GetComponents hands out this same list, so
        /// callers holding it see later rebuilds.
        /// </summary>
        private readonly List<Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Component> componentsData;
        private readonly IInstrumentComponent[] components;

        /// <summary>
        /// Null arguments throw before any state is built; the list is filled here, so lookups work
        /// straight after construction.
        /// </summary>
        public ComponentsInformation(ISystemConfiguration configuration, IInstrumentComponent[] components)
        {
            this.configuration = configuration ?? throw new ArgumentNullException("configuration");
            this.components = components ?? throw new ArgumentNullException("components");
            componentsData = new List<Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Component>();

            UpdateComponentList();
        }

        public Component GetComponent(string instrumentName)
        {
            // Compares Name exactly and case-sensitively against top-level entries only, so
            // channel cards, LO cards and drivers are never found. List.Find returns null when
            // nothing matches, and the first entry wins if two share a name.
            return componentsData.Find(c => c.Name == instrumentName);
        }

        public IEnumerable<Component> GetComponents()
        {
            return componentsData;
        }
        public void UpdateComponentList()
        {
            // Clearing first makes repeated calls replace the entries rather than append to them.
            componentsData.Clear();

            foreach (var ciu in configuration.FindAll<Ciu>())
            {

                // Every CIU entry takes its name from the first ICiuComponent in the array; First
                // throws InvalidOperationException when there is none.
                var ciuComponent = components.OfType<ICiuComponent>().First();

                var ciuData = new Component()
                {
                    Name = ciuComponent.ToString(),
                    Model = "E7770",
                    Type = ComponentType.Instrument,
                    SerialNumber = ciu.SerialNumber,
                };

                foreach (var channelCard in ciu.ChannelCards)
                {
                    ciuData.Components.Add(new Component
                    {
                        Name = channelCard.ToString(),
                        SerialNumber = channelCard.SerialNumber,
                        Version = "HW = " + channelCard.HWVersion + ", FW = " + channelCard.FWVersion,
                        Type = ComponentType.Instrument
                    });
                }

                foreach (var loCard in ciu.LoCards)
                {
                    ciuData.Components.Add(new Component
                    {
                        Name = loCard.ToString(),
                        SerialNumber = loCard.SerialNumber,
                        Version = "HW = " + loCard.HWVersion + ", FW = " + loCard.FWVersion,
                        Type = ComponentType.Instrument
                    });
                }

                // The version is that of the assembly defining ICIUDriver, so every CIU entry gets
                // the same driver version.
                var assembly = typeof(Keysight.UXM.Platform.CIU.ICIUDriver).Assembly.GetName();
                ciuData.Components.Add(new Component
                {
                    Name = "CIU Driver",
                    Version = assembly.Version.ToString(),
                    Type = ComponentType.Driver
                });

                componentsData.Add(ciuData);
            }

            foreach (var head in configuration.FindAll<Head>())
            {
                var headComponent = FindHead(head);
                // Head entries have no children; Version and Model come from the configuration,
                // while Name comes from the matched component.
                var headData = new Component
                {
                    Version = head.Version,
                    SerialNumber = head.SerialNumber,
                    Name = headComponent.ToString(),
                    Model = head.Model,
                    Type = ComponentType.Instrument,
                };

                componentsData.Add(headData);
            }
        }

        /// <summary>
        /// Resolves a configured head to its component by the head's first connector. When the
        /// first IHeadComponent is an InstrumentContainer, the container's FindComponent does the
        /// lookup. Otherwise the first head component whose Connectors contain that connector is
        /// returned. First throws if there are no head components, if the head has no connectors,
        /// or if no component matches.
        /// </summary>
        private IHeadComponent FindHead(Head head)
        {
            var headsManager = components.OfType<IHeadComponent>();

            var container = headsManager.First() as InstrumentContainer<IHeadComponent>;
            if (container == null)
            {
                var headComponentInContainer = headsManager.First(c => c.Connectors.Contains(head.Connectors.First()));
                return headComponentInContainer;
            }

            return container.FindComponent(head.Connectors.First());
        }
    }
}
