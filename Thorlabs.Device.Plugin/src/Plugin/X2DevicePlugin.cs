/*
 * Builds one X2 device plugin. It stores the standalone flag in a static field, initializes plugin
 * extensions and registers the given data service in the Unity container, so container lookups get
 * this same instance. It then creates the UI, a controller bound to that UI and an SDK over the
 * same data service. The getters return these instances unchanged.
 */
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using System.Windows;
using Thorlabs.Device.Plugin.EventHandler;
using Thorlabs.Device.Plugin.Plugin;
using Thorlabs.Device.Plugin.ViewModel;
using Thorlabs.Device.Shared.Interfaces;
using Thorlabs.Device.Shared.Localization;
using Thorlabs.PluginInterfaces;

namespace Thorlabs.Device.Plugin.Plugin
{
    public class X2DevicePlugin : DevicePlugin
    {
        /// <summary>
        /// Static, so every instance shares it and the most recently constructed plugin sets its
        /// value.
        /// </summary>
        public static bool IsStandAlone = true;
        X2PluginController controller;
        X2PluginUI ui;
        YFiHPSDK sdk;

        public X2DevicePlugin(bool isStandAlone, Thorlabs.Device.Plugin.Model.YFiDataService dataService)
        {

            IsStandAlone = isStandAlone;

            PluginExtension.Init(isStandAlone);
            var container = ServiceLocator.Current.GetInstance<IUnityContainer>();
            // Registration is skipped when the service locator returns no container.
            if (container != null) container.RegisterInstance(dataService);

            ui = new X2PluginUI();
            controller = new X2PluginController(ui);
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
