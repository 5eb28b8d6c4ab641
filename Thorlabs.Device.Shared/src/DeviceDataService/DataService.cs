namespace Thorlabs.Device.Shared.DeviceDataService
{
    /// <summary>
    /// A connection to one device: deviceHandle is -1 while closed and 0 or more while open.
    /// </summary>
    public abstract class DataService
    {
        protected int deviceHandle = -1;

        public bool IsConnected => deviceHandle >= 0;

        public string SerialNO { get; set; } = "";

        public abstract int TryOpenDevice(string addr);

        public abstract int TryCloseDevice();
    }
}
