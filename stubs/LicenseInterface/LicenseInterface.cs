// Replaces the licence service's contract library (Keysight.Uxm.Platform.LicenseInterface): the
// WCF contract that LicenseHandler calls as a duplex client. Contract only: no service, no key,
// nothing that grants a licence.
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Keysight.Uxm.Platform.LicenseInterface
{
    [ServiceContract(CallbackContract = typeof(ILicenseStatusCallback))]
    public interface ILicenseStatus
    {
        [OperationContract]
        LicenseData[] GetInstalledFeatures();

        [OperationContract]
        string GetLicensePath();

        [OperationContract]
        string GetServiceHostId();

        [OperationContract]
        bool IsLicenseAvailable(string featureName, string version);

        [OperationContract]
        void SubscribeToLicenseStatus(string featureName, string version);

        [OperationContract]
        void UnsubscribeFromLicenseStatus(string featureName, string version);
    }

    public interface ILicenseStatusCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnLicenseStatusChange(string license, string version, LicenseStatus newState);
    }

    /// <summary>
    /// An installed feature as the service reports it (no member is read by the callers).
    /// </summary>
    [DataContract]
    public class LicenseData
    {
    }

    /// <summary>
    /// State of a licence in a status change (no value is read by the callers).
    /// </summary>
    [DataContract]
    public enum LicenseStatus
    {
    }
}
