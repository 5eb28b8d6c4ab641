/*
 * Binds localized text to the shared LocalizationService instance; the keyed constructor also sets
 * Kind, the ShellLocalizationKey to look up.
 */
using Thorlabs.Device.Shared.Localization;

namespace Thorlabs.Device.Shell.Localization
{
    public class LocalString : LocalizationExtensionTemplate<ShellLocalizationKey>
    {
        public LocalString() : base(LocalizationService.GetInstance())
        {
        }

        public LocalString(ShellLocalizationKey kind) : base(LocalizationService.GetInstance())
        {
            this.Kind = kind;
        }
      
    }
}
