/*
 * Serializable data holder for a product name and two integer parameters.
 */
using System;

namespace Thorlabs.Device.Plugin.Model
{
    [Serializable]
    public class DeviceProfileModel
    {
        public string ProductName { get; set; }
        public int Parameter1 { get; set; }
        public int Parameter2 { get; set; }
    }
}
