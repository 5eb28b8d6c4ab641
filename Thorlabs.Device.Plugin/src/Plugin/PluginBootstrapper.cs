/*
 * Prism Unity bootstrapper with no overrides, run by PluginExtension.Init only in hosted mode.
 */
using System.Windows;
using Microsoft.Practices.Unity;
using Prism.Events;
using Prism.Unity;

namespace Thorlabs.Device.Plugin.Plugin
{
    class PluginBootstrapper : UnityBootstrapper
    {
        public PluginBootstrapper()
        {
        }
    }
}
