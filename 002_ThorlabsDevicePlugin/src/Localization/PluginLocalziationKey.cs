namespace Thorlabs.Device.Plugin.Localization
{
    public enum PluginLocalziationKey
    {
        SaveProfileSucceeded,
        SaveProfileFailed,
        LoadProfileSucceeded,
        LoadProfileFailed,

        DeviceStatusStr,
        StatusText1
    }
}
