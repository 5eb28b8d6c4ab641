/*
 * A host's part in hosted mode: creates a plug-in entry, lists its lasers, creates the plug-in through
 * PluginEntry.CreatePlugin, connects the first laser, shows its screen in a window and hears the
 * controller's DeviceDroppedEvent. Without a laser, start stubs/LaserController first.
 * Usage: HostedPlugin [HP|X2|OPA]   (HP: the laser on 127.0.0.1; OPA: the one at the network address)
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Thorlabs.Device.Plugin.Plugin;
using Thorlabs.Device.Shared.Interfaces;
using Thorlabs.PluginInterfaces;

namespace HostedPlugin
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var app = new Application(); // the plug-in merges its styles into Application.Current
            string kind = args.Length > 0 ? args[0].ToUpperInvariant() : "HP";
            PluginEntry entry = kind == "X2" ? new X2PluginEntry() : kind == "OPA" ? (PluginEntry)new OPAPluginEntry() : new YFiHPDevicePluginEntry();

            DeviceInfo[] devices = ((IPluginEntry)entry).GetAvailableDevices();
            if (devices.Length == 0)
            {
                MessageBox.Show("No " + kind + " laser found. Start stubs/LaserController first.", "HostedPlugin");
                return;
            }

            DevicePlugin plugin = entry.CreatePlugin();
            PluginControler controller = plugin.GetControler();
            var status = new TextBlock { Margin = new Thickness(4) };
            status.Text = "Lasers found:" + string.Concat(devices.Select(d => Environment.NewLine + d.SerialNumber + "  " + d.Product + "  " + d.Port + "  " + d.FWVersion));
            var panel = new DockPanel();
            DockPanel.SetDock(status, Dock.Top);
            panel.Children.Add(status);
            panel.Children.Add(plugin.GetPluginUI().GetMainView());
            var window = new Window { Title = "HostedPlugin: " + devices[0].Product + " " + devices[0].SerialNumber, Content = new ScrollViewer { Content = panel }, Width = 700, Height = 900 };

            controller.DeviceDroppedEvent += id => window.Dispatcher.BeginInvoke(new Action(() => status.Text += Environment.NewLine + "Device dropped: " + id));
            try
            {
                controller.Connect(devices[0].Port);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "HostedPlugin");
                return;
            }
            status.Text += Environment.NewLine + "Connected to " + devices[0].Port;
            window.Closed += (s, e) =>
            {
                if (controller.IsConnected())
                    controller.Disconnect();
                plugin.Dispose();
            };
            app.Run(window);
        }
    }
}
