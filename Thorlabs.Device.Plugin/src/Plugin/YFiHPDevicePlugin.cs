/*
 * Builds a YFiHP plugin from a UI, a controller and an SDK that share one YFiDataService. Before
 * building them it initializes the plugin environment for hosted or standalone use.
 */
using Thorlabs.PluginInterfaces;
using Thorlabs.Device.Plugin.Model;
using Microsoft.Practices.Unity;
using Microsoft.Practices.ServiceLocation;
using Thorlabs.Device.Shared;

namespace Thorlabs.Device.Plugin.Plugin
{
    public class YFiHPDevicePlugin : DevicePlugin
    {
        /// <summary>
        /// Static, so it holds the mode of the most recently constructed plugin.
        /// </summary>
        public static bool IsStandAlone = true;

        private YFiHPPluginController controller;
        private YFiHPPluginUI ui;
        private YFiHPSDK sdk;

        public YFiHPDevicePlugin(bool isStandAlone, YFiDataService dataService)
        {
            IsStandAlone = isStandAlone;
            // Must run first, because in hosted mode it runs the bootstrapper that the
            // service-locator lookup below relies on.
            PluginExtension.Init(isStandAlone);

            var container = ServiceLocator.Current.GetInstance<IUnityContainer>();
            if(container != null)
                container.RegisterInstance(dataService);

            ui = new YFiHPPluginUI();
            // The controller reads its view model from the UI's main view, so the UI has to exist
            // first.
            controller = new YFiHPPluginController(ui);
            sdk = new YFiHPSDK(dataService);
        }

        public override void Dispose()
        {

        }

        public override PluginControler GetControler()
        {
            return controller;
        }

        public override DeviceSDK GetDeviceSDK()
        {
            return sdk;
        }

        public override IPluginUI GetPluginUI()
        {
            return ui;
        }
    }
}
