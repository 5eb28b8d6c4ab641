/*
 * Stand-in for the maker's plug-in interface assembly (Thorlabs.PluginInterfaces), which no package
 * registry serves. It holds only what the plug-in and the Shell call: the device description a
 * plug-in entry lists, the plug-in with its controller, screen and SDK, and the attributes and
 * records that describe the SDK's exported actions.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Thorlabs.PluginInterfaces
{
    public class DeviceInfo
    {
        public string SerialNumber { get; set; }
        public string Product { get; set; }
        public string Manufactory { get; set; }
        public string Port { get; set; }
        public string FWVersion { get; set; }
        public Func<DevicePlugin> CreatePlugin { get; set; }
    }

    public abstract class PluginEntry
    {
        public abstract DevicePlugin CreatePlugin();

        /// <summary>Writes the serial numbers found, comma separated, and returns how many.</summary>
        public abstract int GetAvailableDevices(out string devices);
    }

    public abstract class DevicePlugin : IDisposable
    {
        public abstract PluginControler GetControler();
        public abstract DeviceSDK GetDeviceSDK();
        public abstract IPluginUI GetPluginUI();
        public abstract void Dispose();
    }

    public interface IPluginUI
    {
        FrameworkElement GetMainView();
        FrameworkElement GetTopView();
    }

    public abstract class PluginControler
    {
        /// <summary>Raised with the serial number when the device drops out, so the host can react.</summary>
        public event Action<string> DeviceDroppedEvent;

        public abstract void Connect(string id);
        public abstract void Disconnect();
        public abstract bool IsConnected();
        public abstract void SetLocalization(string lanId);

        public void DeviceDropped(string serialNumber)
        {
            DeviceDroppedEvent?.Invoke(serialNumber);
        }
    }

    public abstract class DeviceSDK
    {
        /// <summary>The exported actions as JSON.</summary>
        public abstract string GetActions();
        public abstract void InvokeQueryAction(string actionName, out double returnValue);
        public abstract void InvokeQueryAction(string actionName, out string returnValue);
        public abstract void InvokeNonQueryAction(string actionName, double paramValue);
        public abstract void InvokeNonQueryAction(string actionName, string strParams);
    }

    public enum BaseType
    {
        Void,
        Int,
        Double,
        String,
        Enum
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ExportActionAttribute : Attribute
    {
        public string Unit { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class ParameterAttribute : Attribute
    {
        public string Name { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public string Unit { get; set; }
    }

    public class DeviceAction
    {
        public string Name { get; set; }
        public BaseType ReturnType { get; set; }
        public string Unit { get; set; }
        public List<ActionParameter> Parameters { get; set; }
    }

    public class ActionParameter
    {
        public string Name { get; set; }
        public BaseType ParamType { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public string Unit { get; set; }
        public string EnumDefinition { get; set; }
    }
}
