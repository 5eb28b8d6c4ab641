/*
 * Holds a single plugin localization service. The static constructor creates it on first use of
 * the type and passes it to PluginLocalizationShell, so the shell's static serviceInstance is set
 * by the time GetInstance returns. The private constructor prevents other instances, and
 * RegisterService replaces whatever service the shell held.
 */
using Thorlabs.Device.Shared.Localization;

namespace Thorlabs.Device.Plugin.Localization
{
    public class PluginLocalizationService : LocalizationServiceTemplate<PluginLocalizationKey>
    {
        private static PluginLocalizationService instance;

        private PluginLocalizationService()
        {
        }

        static PluginLocalizationService()
        {
            instance = new PluginLocalizationService();
            PluginLocalizationShell.RegisterService(instance);
        }

        public static PluginLocalizationService GetInstance()
        {
            return instance;
        }
    }

    public class PluginLocalizationShell : LocalizationClassTemplate<PluginLocalizationKey>
    {
        public static void RegisterService(ILocalizationService service)
        {
            serviceInstance = service;
        }
    }
}
