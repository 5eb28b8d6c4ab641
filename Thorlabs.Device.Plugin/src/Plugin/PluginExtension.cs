/*
 * Prepares the process for a plugin in a fixed order. It runs the Prism bootstrapper when hosted,
 * sets the default WPF font, loads Telerik theme resources, registers plugin localization with the
 * shared manager, and records the work and install directories in ThorlabsProduct.
 * YFiHPDevicePlugin calls Init in its constructor before it builds its views.
 */
using System;
using Thorlabs.Device.Plugin.Localization;
using Thorlabs.Device.Shared;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Thorlabs.Device.Shared.Localization;

namespace Thorlabs.Device.Plugin.Plugin
{
    public class PluginExtension
    {
        public static void Init(bool isStandAlone)
        {
            if (!isStandAlone)
            {
                var bootstrapper = new PluginBootstrapper();
                // Prism's UnityBootstrapper.Run sets up the Unity container and the service
                // locator, which YFiHPDevicePlugin queries right after Init returns.
                bootstrapper.Run();
            }

            SetDefaultFont();
            PluginTheme.LoadTelerikResource(isStandAlone);
            LocalizationManager.GetInstance().AddListener(PluginLocalizationService.GetInstance());
            SetWorkDirectory(isStandAlone);
        }

        public static void SetWorkDirectory(bool isStandAlone)
        {
            // The work directory is the process's current directory in both modes.
            ThorlabsProduct.WorkDirectory = System.Environment.CurrentDirectory;

            if (isStandAlone)
            {
                // Standalone mode uses the folder of the running executable as the install
                // directory.
                ThorlabsProduct.InstallDirectory = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            }
            else
            {
                // 32 bit system
                using (var localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (var key = localKey.OpenSubKey("Software\\Thorlabs\\" + ThorlabsProduct.ProductName))
                if (key != null)
                {
                    // In hosted mode, AppPath under Software\Thorlabs\<ProductName> in the 32-bit
                    // HKLM view is used only if both the key and the folder exist. Otherwise
                    // InstallDirectory keeps its previous value.
                    string path = Convert.ToString(key.GetValue("AppPath"));
                    if (Directory.Exists(path))
                    {
                        ThorlabsProduct.InstallDirectory = path;
                    }
                }
            }
        }

        public static void SetDefaultFont()
        {
            var fontFamily = new FontFamily("Segoe UI");
            // Sets Segoe UI as the default FontFamily for TextElement and for TextBlock, each only
            // when the registered default differs from it.
            if (!TextElement.FontFamilyProperty.DefaultMetadata.DefaultValue.Equals(fontFamily))
                TextElement.FontFamilyProperty.OverrideMetadata(
                    typeof(TextElement),
                    new FrameworkPropertyMetadata(fontFamily));

            if (!TextBlock.FontFamilyProperty.DefaultMetadata.DefaultValue.Equals(fontFamily))
                TextBlock.FontFamilyProperty.OverrideMetadata(
                typeof(TextBlock),
                new FrameworkPropertyMetadata(fontFamily));
        }
    }
}
