/*
 * Keeps the program's language and tells every localization service that listens when it changes.
 * The language names are the ones the Shell's language menu shows as headers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Thorlabs.Device.Shared.Localization
{
    /// <summary>
    /// A service whose texts follow the program's language.
    /// </summary>
    public interface ILocalizationService
    {
        void SetCulture(CultureInfo culture);
    }

    public class LocalizationManager
    {
        private static readonly Dictionary<string, CultureInfo> cultures = new Dictionary<string, CultureInfo>
        {
            { "English", CultureInfo.InvariantCulture },
            { "Chinese", new CultureInfo("zh-CN") },
        };

        // Built after the language table, which the constructor reads.
        private static readonly LocalizationManager instance = new LocalizationManager();

        private readonly List<ILocalizationService> listeners = new List<ILocalizationService>();

        public static LocalizationManager GetInstance()
        {
            return instance;
        }

        public List<string> Languages { get; } = new List<string>(cultures.Keys);

        public string CurrentLanguage { get; private set; } = "English";

        /// <summary>
        /// Throws ArgumentException for a name that is not in Languages.
        /// </summary>
        public void SetLanguage(string language)
        {
            if (!cultures.ContainsKey(language))
                throw new ArgumentException(language + " is not a supported language");
            CurrentLanguage = language;
            lock (listeners)
            {
                foreach (var listener in listeners)
                    listener.SetCulture(cultures[language]);
            }
        }

        /// <summary>
        /// The listener takes the current language at once; adding it again changes nothing.
        /// </summary>
        public void AddListener(ILocalizationService service)
        {
            lock (listeners)
            {
                if (!listeners.Contains(service))
                    listeners.Add(service);
            }
            service.SetCulture(cultures[CurrentLanguage]);
        }
    }
}
