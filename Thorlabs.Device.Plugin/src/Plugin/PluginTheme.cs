/*
 * Merges resource dictionaries into the running WPF application's resources. Telerik Material
 * theme dictionaries are added first, each only if no merged dictionary already has the same
 * Source. The plugin's own style dictionary follows, and the color-style hook runs last when the
 * plugin is hosted rather than standalone. Application.Current must exist before
 * LoadTelerikResource runs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Telerik.Windows.Controls;
using Thorlabs.Device.Shared.Interfaces;

namespace Thorlabs.Device.Plugin.Plugin
{
    public class PluginTheme
    {
        public static void LoadTelerikResource(bool isStandAlone)
        {
            var mergedDict = new List<string>();

            foreach (var dict in mergedDict)
            {
                // Each list entry is taken as a file name under the Material theme's Themes
                // folder.
                var styleUri = string.Format("/Telerik.Windows.Themes.Material;component/Themes/" + dict);
                var style = new ResourceDictionary()
                {
                    Source = new Uri(styleUri, UriKind.RelativeOrAbsolute)
                };

                if (IsNewResourceDictionary(style))
                    Application.Current.Resources.MergedDictionaries.Add(style);
            }

            var uri = string.Format("/Thorlabs.Device.Plugin;component/Styles/PluginStyles.xaml");
            var res = new ResourceDictionary()
            {
                Source = new Uri(uri, UriKind.RelativeOrAbsolute)
            };

            // This dictionary is added without the IsNewResourceDictionary check, so each call to
            // LoadTelerikResource merges another copy.
            Application.Current.Resources.MergedDictionaries.Add(res);

            if (!isStandAlone)
                SetColorStyle();
        }

        /// <summary>
        /// Compares only the Source URIs of the application's current merged dictionaries and
        /// returns false at the first match.
        /// </summary>
        private static bool IsNewResourceDictionary(ResourceDictionary dict)
        {
            for (int i = 0; i < Application.Current.Resources.MergedDictionaries.Count; i++)
            {
                if (Application.Current.Resources.MergedDictionaries[i].Source == dict.Source)
                    return false;
            }

            return true;
        }

        public static void SetColorStyle()
        { 

        }
    }
}
