/*
 * Lists attached devices through YFiDataService and creates OPADevicePlugin instances for them.
 * GetAvailableDevices turns the service's comma-separated list into serial/description pairs and
 * keeps those whose product field contains FSLOPAX1. Each kept device gets a delegate that builds
 * a standalone plugin. Both factories pass whichever service instance the field holds when they
 * are called, and GetAvailableDevices replaces that instance before each listing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Thorlabs.PluginInterfaces;
using Thorlabs.Device.Shared.Common;
using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Shared.Interfaces;

namespace Thorlabs.Device.Plugin.Plugin
{
    public class OPAPluginEntry : PluginEntry, IPluginEntry
    {
        private YFiDataService dataService = null;

        public OPAPluginEntry()
        {
            if(dataService == null)
                dataService = new YFiDataService();
        }

        public override DevicePlugin CreatePlugin()
        {     
            return new OPADevicePlugin(false, dataService);
        }

        public DevicePlugin CreatePluginStandalone()
        {
            return new OPADevicePlugin(true, dataService);
        }

        /// <summary>
        /// Returns the device count along with the serials joined by commas. For example, two
        /// devices give "SN1,SN2" and 2, and no devices give an empty string and 0.
        /// </summary>
        public override int GetAvailableDevices(out string devices)
        {
            DeviceInfo[] availableDevices = GetAvailableDevices();
            devices = String.Join(",", availableDevices.Select(d => d.SerialNumber));

            return availableDevices.Length;
        }

        public DeviceInfo[] GetAvailableDevices()
        {
            List<DeviceInfo> availableDevices = new List<DeviceInfo>();
            var listResult = "";
            int result = 0;

            dataService = new YFiDataService();

            result = dataService.List(ref listResult);

            // Parsing runs only when List reports a positive result; otherwise an empty array is
            // returned.
            if(result > 0)
            {
                // Trailing NUL padding is trimmed before splitting, and entries that start with
                // NUL are dropped. What remains alternates serial number and description.
                var subArray = listResult.TrimEnd('\0').Split(',');
                var resultLists = subArray.Where(entry => !entry.StartsWith("\0", StringComparison.Ordinal)).ToList();

                if (resultLists.Count > 1)
                {
                    // Steps through the list in pairs; the Count - 1 bound skips an unpaired last
                    // entry, so five entries visit only i = 0 and i = 2.
                    for (int i = 0; i < resultLists.Count - 1; i = i + 2)
                    {
                        var currentProductString = resultLists[i + 1];

                        // Reads up to fields[5], so a description needs at least six '&'-separated
                        // fields. Only the text before the first newline of field 5 becomes the
                        // firmware version.
                        var fields = currentProductString.Split('&');
                        if (!fields[2].Contains("FSLOPAX1"))
                        {
                            continue;
                        }

                        availableDevices.Add(new DeviceInfo
                        {
                            SerialNumber = resultLists[i],
                            Product = fields[2],
                            Manufactory = fields[3],
                            Port = fields[4],
                            FWVersion = fields[5].Split('\n')[0],
                            CreatePlugin = CreatePluginStandalone
                        });
                    }
                }
            }

            return availableDevices.ToArray();
        }
    }

}
