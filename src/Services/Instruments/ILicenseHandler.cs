/*
 * Answers whether a feature at a given version is licensed, and lists the installed features as
 * LicenseData.
 */
using Keysight.Uxm.Platform.LicenseInterface;

namespace Keysight.Uxm.Platform.Services.Instruments
{
    public interface ILicenseHandler
    {
        bool IsLicenseAvailable(string feature, string version);
        LicenseData[] GetInstalledFeatures();
    }
}
