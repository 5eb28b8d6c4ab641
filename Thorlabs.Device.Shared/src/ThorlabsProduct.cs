/*
 * What the program knows of itself and of the laser it serves: names shown to the user, the
 * connected laser's serial number and type, the folders it works in, and the per-user
 * personalization file in which the profile handler keeps the last folder it used.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace Thorlabs.Device.Shared
{
    public static class ThorlabsProduct
    {
        public const string ProductName = "FSL1030X";
        public const string ProductShortDisplayName = "FSL1030X";
        public const string ProductLongDisplayName = "FSL1030X Laser Control";
        public const string ProductInfoUrl = "https://manuals.example/FSL1030X";

        /// <summary>One laser at a time; the multi-device dialog is for products that allow more.</summary>
        public static bool IsAllowMultiConnection { get; } = false;

        public static string SerialNo { get; set; } = "";

        /// <summary>The connected laser's product; the family name when none is connected.</summary>
        public static string LaserType { get; set; } = "FSL1030X";

        public static string WorkDirectory { get; set; } = Environment.CurrentDirectory;
        public static string InstallDirectory { get; set; } = AppDomain.CurrentDomain.BaseDirectory;

        public static string Version => (Assembly.GetEntryAssembly() ?? typeof(ThorlabsProduct).Assembly).GetName().Version.ToString();

        private static Configuration personalizationConfig;

        /// <summary>A file of its own under the user's application data, created on first save.</summary>
        public static Configuration PersonalizationConfig
        {
            get
            {
                if (personalizationConfig == null)
                {
                    string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ProductName);
                    Directory.CreateDirectory(folder);
                    var map = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(folder, "Personalization.config") };
                    personalizationConfig = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
                }
                return personalizationConfig;
            }
        }
    }
}
