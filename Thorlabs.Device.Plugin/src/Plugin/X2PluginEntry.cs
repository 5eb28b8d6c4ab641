/*
 * Lets the host discover X2 devices and create plugins for them. Discovery asks a new data service
 * for the device list and reads it as alternating serial-number and product-description fields. It
 * keeps only devices whose product field contains FSL1030X2, and each result carries a callback
 * that creates a standalone plugin. Both create methods pass the entry's current data service,
 * which each discovery replaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Thorlabs.Device.Plugin.Plugin;
using Thorlabs.Device.Shared.Common;
using Thorlabs.Device.Shared.Interfaces;
using Thorlabs.PluginInterfaces;

namespace Thorlabs.Device.Plugin.Plugin
{
    public class X2PluginEntry : PluginEntry, IPluginEntry
    {
        public X2PluginEntry()
        {
            if (dataService == null) dataService = new Thorlabs.Device.Plugin.Model.YFiDataService();
           

        }

        Thorlabs.Device.Plugin.Model.YFiDataService dataService;

        public override DevicePlugin CreatePlugin()
        {
           
            return new X2DevicePlugin(false,dataService);
        }

        public DevicePlugin CreatePluginStandalone()
        {
            return new X2DevicePlugin(true, dataService);
        }

        public override int GetAvailableDevices(out string devices)
        {
            var infos = GetAvailableDevices();
            // Serial numbers are joined with commas; for example, devices "A1" and "B2" give
            // "A1,B2", and the method returns 2.
            devices = string.Join(",", infos.Select(d => d.SerialNumber));

            return infos.Length;
        }

        public DeviceInfo[] GetAvailableDevices()
        {
            var deviceInfos = new List<DeviceInfo>();

            string result = "";
            int len = 0;

            // A new service is made on every discovery, so plugins created afterwards get it while
            // earlier plugins keep the one they were given.
            dataService = new Model.YFiDataService();
            len = dataService.List(ref result);
            if (len > 0)
            {
                var resArr = result.TrimEnd('\0').Split(',');
                // Trailing NUL characters are trimmed first, then any token that starts with a NUL
                // is dropped.
                var filteredResult = resArr.Where(results => !results.StartsWith("\0", StringComparison.Ordinal)).ToList();
                if (filteredResult.Count > 1)
                {
                    // Tokens are read in pairs: i is the serial number and i + 1 the product
                    // string. With [S1, P1, S2, P2] the loop visits i = 0 and i = 2, and an odd
                    // final token is ignored.
                    for (var i = 0; i < filteredResult.Count - 1; i += 2)
                    {
                        var productString = filteredResult[i + 1];
                        // The product string must have at least six '&'-separated fields. Field 2
                        // is the product, 3 the manufacturer and 4 the port, and field 5 is cut at
                        // its first newline to give the firmware version.
                        var values = productString.Split('&');

                        if (!values[2].Contains("FSL1030X2")) continue;

                        deviceInfos.Add(new DeviceInfo()
                        {
                            SerialNumber = filteredResult[i],
                            Product = values[2],
                            Manufactory = values[3],
                            Port = values[4],
                            FWVersion = values[5].Split('\n')[0],
                            CreatePlugin = CreatePluginStandalone
                        });
                    }
                }
            }

            return deviceInfos.ToArray();
        }
    }
}
