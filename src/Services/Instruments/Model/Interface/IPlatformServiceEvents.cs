using System.ServiceModel;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface
{
    /// <summary>
    /// Callback contract of the duplex services: the events the dispatchers send to the clients
    /// that subscribed in their session. All one-way, so a slow client never blocks the service.
    /// </summary>
    public interface IPlatformServiceEvents
    {
        [OperationContract(IsOneWay = true)]
        void OnTriggerGenerated(TrigConnector connector);

        [OperationContract(IsOneWay = true)]
        void GngOnPowerChange(int channel);

        [OperationContract(IsOneWay = true)]
        void TSOnPowerChange(OutputCellId cellId);

        [OperationContract(IsOneWay = true)]
        void CwOnPowerChange(ChannelId channel);

        [OperationContract(IsOneWay = true)]
        void AwgOnPowerChange(ChannelId channel);

        [OperationContract(IsOneWay = true)]
        void OnCaptureReady(CaptureData data);

        [OperationContract(IsOneWay = true)]
        void OnConnectorStateChange(ConnectorId connector, Direction direction);
    }

    /// <summary>
    /// Session through which a client registers its IPlatformServiceEvents callback channel.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IPlatformServiceEvents))]
    public interface IPlatformServicesNotifications
    {
        [OperationContract]
        void Subscribe();

        [OperationContract]
        void Unsubscribe();
    }

    /// <summary>
    /// What the notifications host serves: the service side of IPlatformServicesNotifications.
    /// </summary>
    public interface IPlatformServicesNotificationsManager : IPlatformServicesNotifications
    {
    }
}
