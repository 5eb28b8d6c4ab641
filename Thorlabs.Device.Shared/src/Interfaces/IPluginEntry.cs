using Thorlabs.PluginInterfaces;

namespace Thorlabs.Device.Shared.Interfaces
{
    /// <summary>
    /// A plug-in entry the Shell asks for the lasers of its product.
    /// </summary>
    public interface IPluginEntry
    {
        DeviceInfo[] GetAvailableDevices();
    }
}
