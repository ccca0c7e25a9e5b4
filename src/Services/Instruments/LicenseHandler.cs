/*
 * Queries a license status service over WCF. LicenseClient is a duplex client whose methods
 * forward straight to the service channel. LicenseHandler builds the binding and endpoint, passes
 * itself as the callback instance, and answers availability and installed-feature queries through
 * that client. LicenseHandlerStub answers availability without contacting any service.
 */
using Keysight.Uxm.Platform.LicenseInterface;
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Security;

namespace Keysight.Uxm.Platform.Services.Instruments
{
    // Duplex client for the license status service
    class LicenseClient : DuplexClientBase<ILicenseStatus>, ILicenseStatus
    {
        /// <summary>
        /// Only hands the callback context, binding and address to DuplexClientBase; each interface
        /// method below forwards to Channel unchanged.
        /// </summary>
        public LicenseClient(InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding,
            EndpointAddress remoteAddress) : base(callbackInstance, binding, remoteAddress)
        {
        }

        public LicenseData[] GetInstalledFeatures()
        {
            return Channel.GetInstalledFeatures();
        }

        public string GetLicensePath()
        {
            return Channel.GetLicensePath();
        }

        public string GetServiceHostId()
        {
            return Channel.GetServiceHostId();
        }

        public bool IsLicenseAvailable(string featureName, string version)
        {
            return Channel.IsLicenseAvailable(featureName, version);
        }

        public void SubscribeToLicenseStatus(string featureName, string version)
        {
            Channel.SubscribeToLicenseStatus(featureName, version);
        }

        public void UnsubscribeFromLicenseStatus(string featureName, string version)
        {
            Channel.UnsubscribeFromLicenseStatus(featureName, version);
        }
    }

    public class LicenseHandler : ILicenseHandler, ILicenseStatusCallback
    {
        private LicenseClient client;

        public LicenseHandler()
        {
            // Message security with reliable sessions enabled. The one-second open timeout and
            // five-second send timeout make an unreachable service fail quickly rather than block
            // the caller.
            var binding = new NetTcpBinding(SecurityMode.Message, true)
            {
                OpenTimeout = new TimeSpan(0, 0, 1),
                SendTimeout = new TimeSpan(0, 0, 5)
            };
            // ReliableSession is checked for null before its inactivity timeout is set to one
            // minute.
            if (binding.ReliableSession != null)
            {
                binding.ReliableSession.InactivityTimeout = new TimeSpan(0, 1, 0);
            }
            binding.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.EncryptAndSign;
            binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
            // Message-level user-name credentials are used, and they are filled in on the client's
            // ClientCredentials below.
            binding.Security.Message.ClientCredentialType = MessageCredentialType.UserName;
            var endpointAddress = new EndpointAddress(new Uri("net.tcp://localhost:5121/ILicenseStatus"), EndpointIdentity.CreateDnsIdentity("KeysightLicStat"));
            // Passing this as the InstanceContext makes this handler the object that receives the
            // service's duplex callbacks.
            client = new LicenseClient(new System.ServiceModel.InstanceContext(this), binding, endpointAddress);
            var credentials = new ClientCredentials();
            ((ClientCredentials)client.Endpoint.EndpointBehaviors[typeof(ClientCredentials)]).ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.None;
            client.ClientCredentials.UserName.UserName = "LicenseAdmin";
            client.ClientCredentials.UserName.Password = "<license-service-password>";
        }

        /// <summary>
        /// Forwards to the service; WCF communication or timeout exceptions propagate to the caller
        /// unchanged.
        /// </summary>
        public bool IsLicenseAvailable(string feature, string version)
        {
            return client.IsLicenseAvailable(feature, version);
        }

        public LicenseData[] GetInstalledFeatures()
        {
            return client.GetInstalledFeatures();
        }

        public void OnLicenseStatusChange(string license, string version, LicenseStatus newState)
        {
            throw new NotImplementedException();
        }
    }

    public class LicenseHandlerStub : ILicenseHandler
    {
        public LicenseData[] GetInstalledFeatures()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reports every feature as available, whatever the name or version.
        /// </summary>
        public bool IsLicenseAvailable(string feature, string version)
        {
            return true;
        }
    }
}
