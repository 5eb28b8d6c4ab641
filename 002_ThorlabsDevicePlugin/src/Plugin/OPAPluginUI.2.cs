using Thorlabs.PluginInterfaces;

namespace Thorlabs.Device.Plugin.Plugin
{
    public class OPAPluginUI: IPluginUI
    {
        private View.TopView topContent;
        private View.OPAMainContent mainContent;

        public OPAPluginUI()
        {

        }

        public System.Windows.FrameworkElement GetMainView()
        {
            if (mainContent == null)
            {
                mainContent = new View.OPAMainContent();
            }
            return mainContent;
        }

        public System.Windows.FrameworkElement GetTopView()
        {
            if (topContent == null)
            {
                topContent = new View.TopView();
            }
            return topContent;
        }
    }

}
