/*
 * The generic parts of a localization service: the texts are the TKey assembly's
 * Properties/Resources (English) and Resources.zh-CN (Chinese), named after the key. XAML reaches
 * them through a markup extension whose binding follows a language change.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Resources;
using System.Windows.Data;
using System.Windows.Markup;

namespace Thorlabs.Device.Shared.Localization
{
    public class LocalizationServiceTemplate<TKey> : ILocalizationService, INotifyPropertyChanged
    {
        private readonly ResourceManager resourceManager =
            new ResourceManager(typeof(TKey).Assembly.GetName().Name + ".Properties.Resources", typeof(TKey).Assembly);

        private CultureInfo culture = CultureInfo.InvariantCulture;

        public event PropertyChangedEventHandler PropertyChanged;

        public string GetLocalizationString(TKey key)
        {
            return resourceManager.GetString(key.ToString(), culture) ?? key.ToString();
        }

        /// <summary>For bindings: the text of the key with this name.</summary>
        public string this[string key] => GetLocalizationString((TKey)Enum.Parse(typeof(TKey), key));

        public void SetCulture(CultureInfo culture)
        {
            this.culture = culture;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Binding.IndexerName));
        }
    }

    /// <summary>
    /// {LocalString Kind=Key} shows the key's text and follows a language change.
    /// </summary>
    public class LocalizationExtensionTemplate<TKey> : MarkupExtension
    {
        private readonly LocalizationServiceTemplate<TKey> service;

        public LocalizationExtensionTemplate(LocalizationServiceTemplate<TKey> service)
        {
            this.service = service;
        }

        public TKey Kind { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var binding = new Binding("[" + Kind + "]") { Source = service, Mode = BindingMode.OneWay };
            return binding.ProvideValue(serviceProvider);
        }
    }

    /// <summary>
    /// Holds the service a part registers, so that XAML and designers can reach it.
    /// </summary>
    public class LocalizationClassTemplate<TKey>
    {
        protected static ILocalizationService serviceInstance;

        public LocalizationClassTemplate()
        {
        }
    }
}
