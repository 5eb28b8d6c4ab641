/*
 * Keys for the plug-in's localized texts: profile save and load outcomes and device status
 * strings.
 */
namespace Thorlabs.Device.Plugin.Localization
{
    public enum PluginLocalizationKey
    {
        SaveProfileSucceeded,
        SaveProfileFailed,
        LoadProfileSucceeded,
        LoadProfileFailed,

        DeviceStatusStr,
        StatusText1
    }
}
