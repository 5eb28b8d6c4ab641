using Thorlabs.Device.Shared.Localization;

namespace Thorlabs.Device.Plugin.Localization
{
    public class LocalString : LocalizationExtensionTemplate<PluginLocalziationKey>
    {
        public LocalString() : base(PluginLocalizationService.GetInstance())
        {

        }

        public LocalString(PluginLocalziationKey kind) : base(PluginLocalizationService.GetInstance())
        {
            Kind = kind;
        }
    }
}
