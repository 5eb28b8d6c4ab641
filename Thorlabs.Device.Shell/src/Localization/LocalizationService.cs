/*
 * Holds the single shell localization service, created by the static constructor on first use of
 * the type and registered at once with LocalizationShell so XAML lookups share it.
 */
namespace Thorlabs.Device.Shell.Localization
{
    using Thorlabs.Device.Shared.Localization;

    public class LocalizationService : LocalizationServiceTemplate<ShellLocalizationKey>
    {
        private static LocalizationService instance = null;

        private LocalizationService()
            : base()
        {
        }

        static LocalizationService()
        {
            instance = new LocalizationService();
            LocalizationShell.RegisterService(instance);
        }

        public static LocalizationService GetInstance()
        {
            return instance;
        }

    }


}
