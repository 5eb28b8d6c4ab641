/*
 * Enumerates the two laser plugin kinds, YFI_HP and OPA.
 */
namespace Thorlabs.Device.Plugin.Plugin
{
    public enum LaserPluginType
    {
        YFI_HP, OPA
    }
}
