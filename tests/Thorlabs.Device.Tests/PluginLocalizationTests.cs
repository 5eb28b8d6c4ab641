/*
 * Checks that the plugin's localization service, once registered with the shared language manager,
 * returns an English and a Chinese text for every key of its enum, that its string indexer follows
 * each switch, and that it raises PropertyChanged once per switch. The manager is a process-wide
 * singleton, so English is restored however the test ends.
 */
using System;
using System.Linq;
using Thorlabs.Device.Plugin.Localization;
using Thorlabs.Device.Shared.Localization;
using Xunit;

namespace Thorlabs.Device.Tests
{
    public class PluginLocalizationTests
    {
        [Fact]
        public void EveryPluginTextFollowsTheLanguage_EnglishAndChinese()
        {
            var manager = LocalizationManager.GetInstance();
            var service = PluginLocalizationService.GetInstance();
            manager.AddListener(service); // as PluginExtension.Init does
            // All keys of the enum, so a key added without texts in both languages fails below.
            var keys = Enum.GetValues(typeof(PluginLocalizationKey)).Cast<PluginLocalizationKey>().ToList();
            int changes = 0;
            service.PropertyChanged += (s, e) => changes++;
            try
            {
                manager.SetLanguage("English");
                var english = keys.ToDictionary(k => k, k => service.GetLocalizationString(k));
                manager.SetLanguage("Chinese");
                var chinese = keys.ToDictionary(k => k, k => service.GetLocalizationString(k));

                Assert.Equal("Profile saved.", english[PluginLocalizationKey.SaveProfileSucceeded]);
                Assert.Equal("配置文件已保存。", chinese[PluginLocalizationKey.SaveProfileSucceeded]);
                foreach (var key in keys)
                {
                    // A missing text would come back as the key's name.
                    Assert.NotEqual(key.ToString(), english[key]);
                    Assert.NotEqual(english[key], chinese[key]);
                    // Each Chinese text must hold at least one character of the CJK Unified
                    // Ideographs block, U+4E00 to U+9FFF, so English left in the Chinese table
                    // fails.
                    Assert.Contains(chinese[key], c => c >= '\u4e00' && c <= '\u9fff');
                }

                // The screens' {LocalString Kind=...} binds the indexer and is told of each switch.
                Assert.Equal("设备状态", service["DeviceStatusStr"]);
                manager.SetLanguage("English");
                Assert.Equal("Device Status", service["DeviceStatusStr"]);
                // Three SetLanguage calls ran after the handler was attached, and the test expects
                // one notification from each.
                Assert.Equal(3, changes);
            }
            finally
            {
                manager.SetLanguage("English");
            }
        }
    }
}
