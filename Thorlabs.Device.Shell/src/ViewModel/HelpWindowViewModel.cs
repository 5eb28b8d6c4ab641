/*
 * Exposes static product details for the help window to bind. The getters read ThorlabsProduct
 * directly and raise no change notifications.
 */
using Prism.Mvvm;
using Thorlabs.Device.Shared;

namespace Thorlabs.Device.Shell.ViewModel
{
    public class HelpWindowViewModel : BindableBase
    {
        public string CurrentVersion
        {
            get { return ThorlabsProduct.Version; }
        }

        public string ProductLongDisplayName
        {
            get { return ThorlabsProduct.ProductLongDisplayName; }
        }

        public string ProductInfoUrl
        {
            get { return ThorlabsProduct.ProductInfoUrl; }
        }

        public HelpWindowViewModel()
        {
        }

    }
}
