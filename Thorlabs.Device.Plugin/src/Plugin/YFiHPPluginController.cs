/*
 * Forwards host connect, disconnect and status calls to the MainContentViewModel held as the main
 * view's data context. It also switches the shared localization language when asked.
 */
using System;
using Thorlabs.PluginInterfaces;
using Thorlabs.Device.Shared.Localization;
using Thorlabs.Device.Plugin.ViewModel;

namespace Thorlabs.Device.Plugin.Plugin
{
    public class YFiHPPluginController : PluginControler
    {
        private LocalizationManager localizationManager;
        private MainContentViewModel mainViewModel;

        public YFiHPPluginController(YFiHPPluginUI ui)
        {
            localizationManager = LocalizationManager.GetInstance();
            // Needs the main view's DataContext to be a MainContentViewModel; that view model then
            // receives this controller.
            mainViewModel = ui.GetMainView().DataContext as MainContentViewModel;
            mainViewModel.SetPluginControler(this);
        }

        public override void Connect(string id)
        {
            // A negative result from the view model is raised as an exception, and the serial
            // number is stored only after a successful connect.
            if (mainViewModel.Connect(id) < 0)
            {
                throw new Exception("connect failed");
            }

            Shared.ThorlabsProduct.SerialNo = id;
        }

        public override void Disconnect()
        {
            mainViewModel.Disconnect();
        }

        public override bool IsConnected()
        {
            return mainViewModel.IsConnected();
        }

        public override void SetLocalization(string lanId)
        {
            var curLanId = localizationManager.CurrentLanguage;
            // Skips SetLanguage when the requested language is already the current one.
            if (curLanId != lanId)
            {
                localizationManager.SetLanguage(lanId);
            }
        }
    }
}
