/*
 * Declares Prism pub/sub events: one carries a DeviceDetail for connecting, and three carry string
 * payloads for profiles and status text.
 */
using Prism.Events;
using Thorlabs.Device.Shared.Common;

namespace Thorlabs.Device.Plugin.Event
{
    public class ConnectDeviceEvent : PubSubEvent<DeviceDetail>
    {
    }

    public class LoadProfileEvent : PubSubEvent<string>
    {
    }

    public class SaveProfileEvent : PubSubEvent<string>
    {
    }

    public class UpdateStatusEvent : PubSubEvent<string>
    {
    }
}
