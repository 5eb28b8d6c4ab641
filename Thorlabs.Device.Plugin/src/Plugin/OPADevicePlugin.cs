/*
 * Builds the plug-in's UI, controller and device SDK around one data service and hands them to the
 * host through the DevicePlugin overrides. The constructor also stores the stand-alone mode in a
 * static field and registers the data service in the Unity container reached through
 * ServiceLocator.Current.
 */
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using Thorlabs.Device.Shared;
using Thorlabs.Device.Shared.Common;
using Thorlabs.PluginInterfaces;

namespace Thorlabs.Device.Plugin.Plugin
{
    public class OPADevicePlugin : DevicePlugin
    {
        /// <summary>
        /// Static, so every reader sees the mode of the most recently constructed plug-in.
        /// </summary>
        public static bool IsStandAlone = true;
        OPAPluginController controller;
        OPAPluginUI ui;
        YFiHPSDK sdk;

        public OPADevicePlugin(bool isStandAlone, Thorlabs.Device.Plugin.Model.YFiDataService dataService)
        {

            IsStandAlone = isStandAlone;
 
            PluginExtension.Init(isStandAlone);
            var container = ServiceLocator.Current.GetInstance<IUnityContainer>();
            // With no container, the data service is simply not registered and construction goes
            // on.
            if (container != null) container.RegisterInstance(dataService);

            ui = new OPAPluginUI();
            // The controller gets the same UI instance that GetPluginUI later returns.
            controller = new OPAPluginController(ui);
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
