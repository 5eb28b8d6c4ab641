/*
 * Supplies the host with the OPA plugin's two views, the main content and the top bar. Each view
 * is created on its first request and then reused, so every later caller gets the same instance.
 */
using Telerik.Windows.Controls;
using Thorlabs.Device.Plugin.View;
using Thorlabs.PluginInterfaces;
using System.Windows;

namespace Thorlabs.Device.Plugin.Plugin
{
    public class OPAPluginUI : IPluginUI
    {
        private TopView topContent;

        private OPAMainContent mainContent;

        public OPAPluginUI()
        {

        }

        public FrameworkElement GetMainView()
        {
            if (mainContent == null)
            {
                mainContent = new OPAMainContent();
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
