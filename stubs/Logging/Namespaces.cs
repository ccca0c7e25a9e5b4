// Replaces the sub-namespace Keysight.Uxm.Platform.Logging.Utility of the platform logging library,
// which AlignmentSubSystem.cs imports but takes no type from: a namespace exists in C# only through
// a type, so it holds an internal marker.
namespace Keysight.Uxm.Platform.Logging.Utility { internal static class NamespaceMarker { } }
