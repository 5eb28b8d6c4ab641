/*
 * Wraps a DeviceInfo, forwarding product, serial number and port to it, and adds connected and
 * selected flags that raise change notifications. The driver plugin is created from the DeviceInfo
 * on first read of Plugin and cached; Connect and Disconnect go through its controller. Clones are
 * shallow, sharing the DeviceInfo and any plugin already created.
 */
using System;
using System.Xml.Serialization;
using Prism.Mvvm;
using Thorlabs.PluginInterfaces;

namespace Thorlabs.Device.Shared.Common
{
    public class DeviceDetail : BindableBase, ICloneable
    {
        private bool isConnected = false;
        private bool isSelected = false;
        private DeviceInfo deviceInfo;
        private string friendlyName;
        private DevicePlugin plugin;
        public string Product { get => deviceInfo.Product; set => deviceInfo.Product = value; }
        public string SerialNumber { get => deviceInfo.SerialNumber; set=> deviceInfo.SerialNumber = value; }
        public string Port { get => deviceInfo.Port; set => deviceInfo.Port = value; }

        public string FriendlyName
        {
            // Falls back to Port when the name is null or empty; with no name and Port "COM3",
            // this returns "COM3".
            get => string.IsNullOrEmpty(friendlyName) ? Port : friendlyName;
            set { friendlyName = value; }
        }
        public bool IsConnected { get => isConnected;
            set
            {
                SetProperty(ref isConnected, value);
            } }
        public bool IsSelected { get=>isSelected; set => SetProperty(ref isSelected, value); }
        public DevicePlugin Plugin { 
            get {
                if(plugin == null)
                    plugin = deviceInfo.CreatePlugin() as DevicePlugin;
                return plugin;
            } }

        public DeviceDetail(DeviceInfo device)
        {
            this.deviceInfo = device;
        }

        public DeviceDetail Clone() => (DeviceDetail)MemberwiseClone();

        object ICloneable.Clone() => MemberwiseClone();
        public void Connect(string connectStr)
        {
            // When Plugin is null, nothing is called.
            Plugin?.GetControler().Connect(connectStr);
    }

        public void Disconnect()
        {
            Plugin?.GetControler().Disconnect();
        }
    }
}
