/*
 * Stand-in for Telerik UI for WPF's Material theme palette: the fonts, colours and opacities the
 * Shell's ApplicationTheme sets. The other stand-in controls bind to Palette, so a theme switch
 * shows at once.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows")]

namespace Telerik.Windows.Controls
{
    public class MaterialPalette : INotifyPropertyChanged
    {
        public static MaterialPalette Palette { get; } = new MaterialPalette();

        public event PropertyChangedEventHandler PropertyChanged;

        private readonly System.Collections.Generic.Dictionary<string, object> values = new System.Collections.Generic.Dictionary<string, object>();

        private T Get<T>(T fallback, [CallerMemberName] string name = null) => values.TryGetValue(name, out object v) ? (T)v : fallback;

        private void Set(object value, [CallerMemberName] string name = null)
        {
            values[name] = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public double FontSizeS { get => Get(10.0); set => Set(value); }
        public double FontSize { get => Get(12.0); set => Set(value); }
        public double FontSizeL { get => Get(14.0); set => Set(value); }
        public FontFamily FontFamily { get => Get(new FontFamily("Segoe UI")); set => Set(value); }

        public Color AccentNormalColor { get => Get(Colors.YellowGreen); set => Set(value); }
        public Color AccentHoverColor { get => Get(Colors.YellowGreen); set => Set(value); }
        public Color AccentPressedColor { get => Get(Colors.OliveDrab); set => Set(value); }
        public Color DividerColor { get => Get(Colors.LightGray); set => Set(value); }
        public Color IconColor { get => Get(Colors.Black); set => Set(value); }
        public Color MainColor { get => Get(Colors.White); set => Set(value); }
        public Color MarkerColor { get => Get(Colors.Black); set => Set(value); }
        public Color ValidationColor { get => Get(Colors.Red); set => Set(value); }
        public Color ComplementaryColor { get => Get(Colors.Gainsboro); set => Set(value); }
        public Color AlternativeColor { get => Get(Colors.WhiteSmoke); set => Set(value); }
        public Color MarkerInvertedColor { get => Get(Colors.White); set => Set(value); }
        public Color PrimaryColor { get => Get(Colors.Snow); set => Set(value); }
        public Color PrimaryNormalColor { get => Get(Colors.SteelBlue); set => Set(value); }
        public Color PrimaryFocusColor { get => Get(Colors.LightSteelBlue); set => Set(value); }
        public Color PrimaryHoverColor { get => Get(Colors.SteelBlue); set => Set(value); }
        public Color PrimaryPressedColor { get => Get(Colors.DarkSlateBlue); set => Set(value); }
        public Color RippleColor { get => Get(Colors.White); set => Set(value); }
        public Color ReadOnlyBackgroundColor { get => Get(Colors.Transparent); set => Set(value); }
        public Color ReadOnlyBorderColor { get => Get(Colors.DarkGray); set => Set(value); }
        public double PrimaryOpacity { get => Get(0.87); set => Set(value); }
        public double SecondaryOpacity { get => Get(0.54); set => Set(value); }
        public double DisabledOpacity { get => Get(0.26); set => Set(value); }
        public double DividerOpacity { get => Get(0.38); set => Set(value); }
    }
}
