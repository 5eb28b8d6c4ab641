/*
 * Supplies the host with the X2 plugin's main content and top bar views. Each view is created on
 * its first request and the same instance is returned on every later call.
 */
using System.Resources;
using System.Windows;
using Thorlabs.Device.Plugin.View;
using Thorlabs.Device.Plugin.ViewModel;
using Thorlabs.PluginInterfaces;

namespace Thorlabs.Device.Plugin.Plugin
{
    public class X2PluginUI : IPluginUI
    {
        private TopView topContent;

        private X2MainContent mainContent;

        public X2PluginUI()
        {

        }

        public FrameworkElement GetMainView()
        {
            if (mainContent == null)
            {
                mainContent = new X2MainContent();
            }

            return mainContent;
        }

        public FrameworkElement GetTopView()
        {
            if (topContent == null)
            {
                topContent = new TopView();
            }

            return topContent;
        }
    }
}
