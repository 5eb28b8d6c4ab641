/*
 * Forwards the host's plugin controller calls to the OPA main view model and sends language
 * changes to the shared localization manager. The constructor reads the view model from the
 * DataContext of the UI's main view and registers itself with it, so that view must already hold
 * an OPAMainContentViewModel.
 */
using System;
using Thorlabs.Device.Plugin.ViewModel;
using Thorlabs.Device.Shared.Common;
using Thorlabs.Device.Shared.Interfaces;
using Thorlabs.PluginInterfaces;

namespace Thorlabs.Device.Plugin.Plugin
{
    public class OPAPluginController : PluginControler
    {
        private OPAMainContentViewModel mainViewModel;
        private Shared.Localization.LocalizationManager localizationManager;

        public OPAPluginController(OPAPluginUI ui)
        {
            localizationManager = Shared.Localization.LocalizationManager.GetInstance();
            // If the DataContext is of another type, the cast yields null and the next line
            // throws.
            mainViewModel = ui.GetMainView().DataContext as OPAMainContentViewModel;
            mainViewModel.SetPluginControler(this);
        }

        public override void Connect(string id)
        {
            // A negative result means the device could not be opened. On success the id becomes
            // the shared product serial number, which the view model later reports when the device
            // drops.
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
            // Skips SetLanguage when the requested language id is already the current one.
            if (curLan == lanId)
            {
                return;
            }

            localizationManager.SetLanguage(lanId);
        }
    }
}
