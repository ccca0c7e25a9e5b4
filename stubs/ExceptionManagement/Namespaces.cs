// Replaces the platform exception management library's namespace
// (Keysight.Uxm.Platform.ExceptionManagement): InstrumentNames.cs and Boards/Interfaces/IInstruments.cs
// import it but take no type from it; a namespace exists in C# only through a type, so it holds an
// internal marker.
namespace Keysight.Uxm.Platform.ExceptionManagement { internal static class NamespaceMarker { } }
