/*
 * Lets XAML reach the shell localization service: RegisterService stores a service in the base
 * template's shared static field, which LocalizationService fills from its static constructor.
 */
namespace Thorlabs.Device.Shell.Localization
{
    using Thorlabs.Device.Shared.Localization;

    /// <summary>
    /// This class is for adapt IDE of XAML desginer
    /// </summary>
    public class LocalizationShell : LocalizationClassTemplate<ShellLocalizationKey>
    {
        public static void RegisterService(ILocalizationService service)
        {
            LocalizationClassTemplate<ShellLocalizationKey>.serviceInstance = service;
        }

        public LocalizationShell()
            : base()
        {
            
        }

    }

}
