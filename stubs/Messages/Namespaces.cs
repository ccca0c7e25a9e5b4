// Replaces the sub-namespaces of the platform messages library that the service imports but takes
// no type from: a namespace exists in C# only through a type, so each holds an internal marker.
namespace Keysight.Uxm.Platform.Messages.Hardware { internal static class NamespaceMarker { } }
namespace Keysight.Uxm.Platform.Messages.Configuration { internal static class NamespaceMarker { } }
namespace Keysight.Uxm.Platform.Messages.LogDataBuilders { internal static class NamespaceMarker { } }
namespace Keysight.Uxm.Platform.Messages.Messages { internal static class NamespaceMarker { } }
namespace Keysight.Uxm.Platform.Messages.Instruments.Tests { internal static class NamespaceMarker { } }
namespace Keysight.Uxm.Platform.Messages.Instruments.ExternalCompensation { internal static class NamespaceMarker { } }
