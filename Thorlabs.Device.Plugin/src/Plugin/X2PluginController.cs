/*
 * Forwards the host's plugin controller calls to the X2 main view model and sends language changes
 * to the localization manager. The constructor reads the view model from the DataContext of the
 * UI's main view and registers itself there, so that view must already hold an
 * X2MainContentViewModel.
 */
using System;
using Thorlabs.Device.Plugin.ViewModel;
using Thorlabs.Device.Shared.Interfaces;
using Thorlabs.Device.Shared.Localization;
using Thorlabs.PluginInterfaces;

namespace Thorlabs.Device.Plugin.Plugin
{
    public class X2PluginController : PluginControler
    {
        private X2MainContentViewModel mainViewModel;
        private LocalizationManager localizationManager;

        public X2PluginController(X2PluginUI ui)
        {
            localizationManager = LocalizationManager.GetInstance();
            // A DataContext of another type gives null here, and the next line then throws.
            mainViewModel = ui.GetMainView().DataContext as X2MainContentViewModel;
            mainViewModel.SetPluginControler(this);
        }

        public override void Connect(string id)
        {
            // A negative result means the open failed. On success the id is stored as the shared
            // product serial number.
            var result = mainViewModel.Connect(id);
            if (result < 0)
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
            var curLan = localizationManager.CurrentLanguage;
            // Avoids calling SetLanguage when the requested language is already active.
            if (curLan == lanId)
            {
                return;
            }

            localizationManager.SetLanguage(lanId);
        }
    }
}
