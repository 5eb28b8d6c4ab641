/*
 * Central device service used through one shared instance. CreateEntry registers the plugin
 * entries, and GetAllDevicesDetailList polls them and keeps a cached list of DeviceDetail records
 * keyed by serial number. ConnectDevice and DisconnectDevice look devices up in that cache, drive
 * the plugin's controller and announce the change through the Prism ConnectDeviceEvent. The
 * connected device's SDK is kept in one field, and the log, settings, operating-hours and
 * time-overlap calls all pass through it; with no connection they return empty text or do nothing.
 * When multi-connection is allowed, nicknames per serial number live in a dictionary stored as XML
 * in application settings.
 */
namespace Thorlabs.Device.Shell.Infrastructure
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Windows;
    using System.Xml;
    using Microsoft.Practices.ServiceLocation;
    using Prism.Events;
    using Thorlabs.Device.Plugin.Event;
    using Thorlabs.Device.Plugin.Plugin;
    using Thorlabs.Device.Shared;
    using Thorlabs.Device.Shared.Common;
    using Thorlabs.Device.Shared.Interfaces;
    using Thorlabs.Device.Shell.Properties;
    using Thorlabs.PluginInterfaces;

    public class CommonServices
    {
        /// <summary>
        /// Created eagerly when the type is first touched, so the constructor and its settings read
        /// run once per process.
        /// </summary>
        private static CommonServices instance = new CommonServices();
        /// <summary>
        /// Stays null unless multi-connection is allowed; GetFriendlyName treats null as no
        /// nicknames.
        /// </summary>
        private Dictionary<String, String> serialNumberFriendlyNameDictionary;

        /// <summary>
        /// SDK of the device last connected; ConnectDevice sets it, DisconnectDevice clears it, and
        /// every query and setter checks it for null.
        /// </summary>
        private DeviceSDK _sdk;
        public static CommonServices GetInstance()
        {
            return instance;
        }
        /// <summary>
        /// Plugin entries polled for devices; empty until CreateEntry runs.
        /// </summary>
        private List<IPluginEntry> entryList = new List<IPluginEntry>();

        private CommonServices()
        {
            if (ThorlabsProduct.IsAllowMultiConnection)
            {
                // An empty setting would give the deserializer no XML to read, so an empty
                // dictionary is written and saved first.
                if (string.IsNullOrEmpty(Settings.Default.FriendlyName))
                {
                    this.serialNumberFriendlyNameDictionary = new Dictionary<string, string>();
                    this.SerializeFriendlyNames();
                }
                this.DeserializeFriendlyNames();
            }
            _sdk = null;
        }

        /// <summary>
        /// Must run before GetAllDeviceInfoList can report anything; each call appends three more
        /// entries, and the list is never cleared.
        /// </summary>
        public void CreateEntry()
        {
            entryList.Add(new YFiHPDevicePluginEntry());
            entryList.Add(new OPAPluginEntry());
            entryList.Add(new X2PluginEntry());
        }

        private void SerializeFriendlyNames()
        {
            DataContractSerializer ser = new DataContractSerializer(typeof(Dictionary<string, string>));
            using (MemoryStream stream = new MemoryStream())
            {
                ser.WriteObject(stream, this.serialNumberFriendlyNameDictionary);
                // WriteObject leaves the position at the end; without rewinding, ReadToEnd would
                // return an empty string and overwrite the stored names with it.
                stream.Seek(0, SeekOrigin.Begin);

                using (StreamReader reader = new StreamReader(stream))
                {
                    Settings.Default.FriendlyName = reader.ReadToEnd();
                    reader.Close();
                }
                stream.Close();
            }
            Settings.Default.Save();
        }

        private void DeserializeFriendlyNames()
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(Settings.Default.FriendlyName);
            XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(bytes,
            new XmlDictionaryReaderQuotas());
            DataContractSerializer ser = new DataContractSerializer(typeof(Dictionary<string, string>));
            // Passing true makes ReadObject check that the root element name matches the
            // dictionary's data contract.
            this.serialNumberFriendlyNameDictionary = (Dictionary<string, string>)ser.ReadObject(reader, true);
        }

        private String GetFriendlyName(String serialNumber)
        {
            if (this.serialNumberFriendlyNameDictionary == null)
                return null;

            if (serialNumberFriendlyNameDictionary.ContainsKey(serialNumber))
                return serialNumberFriendlyNameDictionary[serialNumber];

            return null;
        }

        /// <summary>
        /// update the friendlyname and save
        /// </summary>
        public void UpdateFriendlyName(String serialNumber, String friendlyName)
        {
            // Without multi-connection the dictionary was never loaded, so the call is ignored;
            // with it, an existing key is overwritten and the whole dictionary is saved again.
            if (ThorlabsProduct.IsAllowMultiConnection)
            {
                this.serialNumberFriendlyNameDictionary[serialNumber] = friendlyName;
                this.SerializeFriendlyNames();
            }
        }

        public List<DeviceInfo> GetAllDeviceInfoList()
        {
            List<DeviceInfo> devices = new List<DeviceInfo>();
            foreach (IPluginEntry entry in entryList)
            {
                devices.AddRange(entry.GetAvailableDevices());
            }
            return devices;
        }

        private List<DeviceDetail> deviceDetails;

        /// <summary>
        /// The first call builds the cache; later calls reconcile it by serial number and keep the
        /// existing DeviceDetail objects, so their IsConnected flag survives. Example: the cache
        /// holds A and B and the plugins now report B and C, so A is removed, C is added with its
        /// nickname, and B stays the same object.
        /// </summary>
        public List<DeviceDetail> GetAllDevicesDetailList()
        {
            if (deviceDetails == null)
            {
                deviceDetails = new List<DeviceDetail>();
                foreach (DeviceInfo device in GetAllDeviceInfoList())
                {
                    deviceDetails.Add(new DeviceDetail(device) { FriendlyName = this.GetFriendlyName(device.SerialNumber) });
                }
                return deviceDetails;
            }

            List<DeviceInfo> devices = GetAllDeviceInfoList();

            List<DeviceDetail> newDevicesDetails = devices.Where(d => deviceDetails.All(di => di.SerialNumber != d.SerialNumber))
                                           .Select(d => new DeviceDetail(d) { FriendlyName = this.GetFriendlyName(d.SerialNumber) }).ToList();

            List<DeviceDetail> removeDevicesDetails = deviceDetails.Where(di => devices.All(d => di.SerialNumber != d.SerialNumber)).ToList();

            foreach (DeviceDetail item in removeDevicesDetails)
                deviceDetails.Remove(item);

            foreach (DeviceDetail item in newDevicesDetails)
                deviceDetails.Add(item);

            return deviceDetails;
        }
        /// <summary>
        /// Needs GetAllDevicesDetailList to have run so that deviceDetails exists. An unknown
        /// serial number, a missing cache or a controller failure all end in the catch, which shows
        /// the exception text in a message box instead of throwing.
        /// </summary>
        public void ConnectDevice(String serialNumber)
        {
            DeviceDetail detail = null;
            try
            {
                detail = deviceDetails.FirstOrDefault(di => di.SerialNumber == serialNumber);
                if (detail == null)
                    throw new ArgumentException(serialNumber + " is not a available device serial number");
                Debug.WriteLine("conntect device " + serialNumber);
                detail.IsConnected = true;
                detail.Plugin.GetControler().Connect(detail.Port);
                
               if (detail.Product.Contains("YFI_HP"))
                    {
                        detail.Plugin.GetControler().Connect(detail.Port);
                    }


                EventAggregator eventService = ServiceLocator.Current.GetInstance<EventAggregator>();
                // Subscribers receive the chosen DeviceDetail; DisconnectDevice publishes null on
                // the same event to mean no device.
                eventService.GetEvent<ConnectDeviceEvent>().Publish(detail);

                this._sdk = detail.Plugin.GetDeviceSDK();

            }
            catch (Exception e)
            {
                if (detail != null)
                    detail.IsConnected = false;
                MessageBox.Show(e.ToString());
            }
        }

        public void DisconnectDevice(String serialNumber)
        {
            // Unlike ConnectDevice, nothing here is caught: an unknown serial number throws
            // ArgumentException to the caller.
            DeviceDetail detail = deviceDetails.FirstOrDefault(di => di.SerialNumber == serialNumber);
            if (detail == null)
                throw new ArgumentException(serialNumber + " is not a available device serial number");
            Debug.WriteLine("disconnect device " + serialNumber);
            // Cleared first, so from here on the query methods return empty text and the setters
            // do nothing.
            this._sdk = null;
            detail.IsConnected = false;
            detail.Plugin.GetControler().Disconnect();
            EventAggregator eventService = ServiceLocator.Current.GetInstance<EventAggregator>();
            eventService.GetEvent<ConnectDeviceEvent>().Publish(null);
        }

        /// <summary>
        /// Get the Device detail according to serial number,Returns null if it is not a valid serial number
        /// </summary>
        public DeviceDetail GetDeviceDetail(string serialNumber)
        {
            // Throws if GetAllDevicesDetailList has not yet built the cache.
            foreach(DeviceDetail detail in deviceDetails)
            {
                if(detail.SerialNumber == serialNumber)
                {
                    return detail;
                }
            }
            return null;
        }

        public string GetLogFile(string date_str)
        {
            
            String reply = "";
            if (this._sdk!= null)
            {
                // The command is the text GetLogFile, a comma, then date_str unchanged; whatever
                // the SDK writes to reply is returned.
                this._sdk.InvokeQueryAction("GetLogFile," + date_str, out reply);
                return reply;
            }
            return reply;
        }

        public string GetSettingsString()
        {

            String reply = "";
            if (this._sdk != null)
            {
                this._sdk.InvokeQueryAction("GetSettingsString", out reply);
                return reply;
            }
            return reply;
        }

        public string GetPOH()
        {

            String reply = "";
            if (this._sdk != null)
            {
                this._sdk.InvokeQueryAction("GetPOH", out reply);
                return reply;
            }
            return reply;
        }



        /// <summary>
        /// Both setters do nothing when no device is connected; the value goes to the SDK as given,
        /// under the named action.
        /// </summary>
        public void SetSettingsString(string settings)
        {
            if (this._sdk == null)
                return;
            this._sdk.InvokeNonQueryAction("SetSettingsString", settings);
        }
        public void SetTimeOverlapReference(string reference)
        {

            if (this._sdk == null)
                return;
            this._sdk.InvokeNonQueryAction("WriteTimeOverlap", reference);
        }
    }
}
