// Replaces the CIU driver library (Keysight.UXM.Platform.CIU). The service only names the driver
// interface to report the version of the assembly that holds it (ComponentsInformation); the CIU
// hardware itself is reached through the RF manager stand-in.
namespace Keysight.UXM.Platform.CIU
{
    /// <summary>The driver of the channel interface unit.</summary>
    public interface ICIUDriver
    {
    }
}
