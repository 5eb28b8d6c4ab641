/*
 * Localization helper bound to the plugin's singleton localization service; the keyed constructor
 * sets Kind to the PluginLocalizationKey the caller chose.
 */
using Thorlabs.Device.Shared.Localization;

namespace Thorlabs.Device.Plugin.Localization
{
    public class LocalString : LocalizationExtensionTemplate<PluginLocalizationKey>
    {
        public LocalString() : base(PluginLocalizationService.GetInstance())
        {

        }

        public LocalString(PluginLocalizationKey kind) : base(PluginLocalizationService.GetInstance())
        {
            Kind = kind;
        }
    }
}
