/*
 * Supplies the host with the plugin's main and top WPF views, creating each one lazily.
 */
using System.Windows.Controls;
using Thorlabs.PluginInterfaces;
using Thorlabs.Device.Plugin.View;

namespace Thorlabs.Device.Plugin.Plugin
{
    public class YFiHPPluginUI : IPluginUI
    {
        private TopView topContent;
        private MainContent mainContent;

        public YFiHPPluginUI()
        {
        }

        public System.Windows.FrameworkElement GetMainView()
        {
            // Created on the first request and reused afterwards, so the controller and the host
            // work with the same main view.
            if (mainContent == null)
            {
                mainContent = new MainContent();
            }
            return mainContent;
        }

        public System.Windows.FrameworkElement GetTopView()
        {
            if (topContent == null)
            {
                topContent = new TopView();
            }
            return topContent;
        }
    }

}
