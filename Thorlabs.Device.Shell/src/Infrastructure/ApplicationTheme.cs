/*
 * Configures the global Telerik Material palette. SetFontFamily fixes the font and its three
 * sizes, and SetColorStyle overwrites the palette colours and opacities with a light or a dark set
 * chosen by index. Both write shared static palette state, so the last call made decides what the
 * palette holds. The name constants give the two themes text names.
 */
namespace Thorlabs.Device.Shell.Infrastructure
{
    using System.Windows.Media;
    using Telerik.Windows.Controls;
    using Thorlabs.Device.Shared.Shell;

    public class ApplicationTheme
    {
        public ApplicationTheme()
        {
        }

        /// <summary>
        /// Small, normal and large sizes are 10, 12 and 14, so each step is 2 units; all three use
        /// Segoe UI.
        /// </summary>
        public static void SetFontFamily()
        {
            MaterialPalette.Palette.FontSizeS = 10;
            MaterialPalette.Palette.FontSize = 12;
            MaterialPalette.Palette.FontSizeL = 14;
            MaterialPalette.Palette.FontFamily = new FontFamily("Segoe UI");
        }

        /// <summary>
        /// Index 0 selects the light set. Every other value, including 1, negatives and
        /// out-of-range numbers, falls into the dark set, because default shares its block with
        /// case 1. Both branches assign the same properties, so switching fully replaces the
        /// previous theme's values.
        /// </summary>
        public static void SetColorStyle(int index)
        {
            switch (index)
            {
                case ColorStyle.Light:
                    // Colour strings use #AARRGGBB. The accent colours and the primary normal,
                    // focus, hover and pressed colours are the same in both themes, so only
                    // surfaces, markers, icons, dividers and borders change between them.
                    MaterialPalette.Palette.AccentNormalColor = (Color)ColorConverter.ConvertFromString("#FFD1EC3C");
                    MaterialPalette.Palette.AccentHoverColor = (Color)ColorConverter.ConvertFromString("#FFE4F577");
                    MaterialPalette.Palette.AccentPressedColor = (Color)ColorConverter.ConvertFromString("#FF8CBD18");
                    // Alpha 1F is 31 of 255, about 12 percent, which gives a faint black divider
                    // over the white main colour.
                    MaterialPalette.Palette.DividerColor = (Color)ColorConverter.ConvertFromString("#1F000000");
                    MaterialPalette.Palette.IconColor = (Color)ColorConverter.ConvertFromString("#FF000000");
                    MaterialPalette.Palette.MainColor = (Color)ColorConverter.ConvertFromString("#FFFFFFFF");
                    MaterialPalette.Palette.MarkerColor = (Color)ColorConverter.ConvertFromString("#FF000000");
                    MaterialPalette.Palette.ValidationColor = (Color)ColorConverter.ConvertFromString("#FFD50000");
                    MaterialPalette.Palette.ComplementaryColor = (Color)ColorConverter.ConvertFromString("#FFE0E0E0");
                    MaterialPalette.Palette.AlternativeColor = (Color)ColorConverter.ConvertFromString("#FFF5F5F5");
                    MaterialPalette.Palette.MarkerInvertedColor = (Color)ColorConverter.ConvertFromString("#FFFFFFFF");
                    MaterialPalette.Palette.PrimaryColor = (Color)ColorConverter.ConvertFromString("#FFFAFAFA");
                    MaterialPalette.Palette.PrimaryNormalColor = (Color)ColorConverter.ConvertFromString("#FF0086AF");
                    MaterialPalette.Palette.PrimaryFocusColor = (Color) ColorConverter.ConvertFromString("#FF9FA8DA");
                    MaterialPalette.Palette.PrimaryHoverColor = (Color) ColorConverter.ConvertFromString("#FF006F94");
                    MaterialPalette.Palette.PrimaryPressedColor = (Color) ColorConverter.ConvertFromString("#FF005B70");
                    MaterialPalette.Palette.RippleColor = (Color) ColorConverter.ConvertFromString("#FFFFFFFF");
                    // Alpha 00 makes the read-only background fully transparent in both themes, so
                    // read-only fields differ between themes only by border colour.
                    MaterialPalette.Palette.ReadOnlyBackgroundColor = (Color)ColorConverter.ConvertFromString("#00FFFFFF");
                    MaterialPalette.Palette.ReadOnlyBorderColor = (Color)ColorConverter.ConvertFromString("#FFABABAB");
                    // These opacities lie between 0 and 1 and are identical in both themes; 0.87
                    // means 87 percent for primary content.
                    MaterialPalette.Palette.PrimaryOpacity = 0.87;
                    MaterialPalette.Palette.SecondaryOpacity = 0.54;
                    MaterialPalette.Palette.DisabledOpacity = 0.26;
                    MaterialPalette.Palette.DividerOpacity = 0.38;
                    break;

                default:
                case ColorStyle.Dark:
                    MaterialPalette.Palette.AccentNormalColor = (Color)ColorConverter.ConvertFromString("#FFD1EC3C");
                    MaterialPalette.Palette.AccentHoverColor = (Color)ColorConverter.ConvertFromString("#FFE4F577");
                    MaterialPalette.Palette.AccentPressedColor = (Color)ColorConverter.ConvertFromString("#FF8CBD18");
                    // Alpha 40 is 64 of 255, about 25 percent white, so dark-theme dividers are
                    // more opaque than the light theme's 12 percent black.
                    MaterialPalette.Palette.DividerColor = (Color) ColorConverter.ConvertFromString("#40FFFFFF");
                    MaterialPalette.Palette.IconColor = (Color) ColorConverter.ConvertFromString("#FFF2F2F2");
                    MaterialPalette.Palette.MainColor = (Color) ColorConverter.ConvertFromString("#FF252525");
                    MaterialPalette.Palette.MarkerColor = (Color) ColorConverter.ConvertFromString("#FFFFFFFF");
                    MaterialPalette.Palette.ValidationColor = (Color) ColorConverter.ConvertFromString("#FFD50000");
                    MaterialPalette.Palette.ComplementaryColor = (Color) ColorConverter.ConvertFromString("#FF5F5F5F");
                    MaterialPalette.Palette.AlternativeColor = (Color) ColorConverter.ConvertFromString("#FF3F3F3F");
                    MaterialPalette.Palette.MarkerInvertedColor = (Color) ColorConverter.ConvertFromString("#FFFFFFFF");
                    // Surfaces invert here: main #FF252525 and primary #FF0D0D0D are near-black,
                    // where the light set uses white and #FFFAFAFA.
                    MaterialPalette.Palette.PrimaryColor = (Color) ColorConverter.ConvertFromString("#FF0D0D0D");
                    MaterialPalette.Palette.PrimaryNormalColor = (Color)ColorConverter.ConvertFromString("#FF0086AF");
                    MaterialPalette.Palette.PrimaryFocusColor = (Color) ColorConverter.ConvertFromString("#FF9FA8DA");
                    MaterialPalette.Palette.PrimaryHoverColor = (Color) ColorConverter.ConvertFromString("#FF006F94");
                    MaterialPalette.Palette.PrimaryPressedColor = (Color) ColorConverter.ConvertFromString("#FF005B70");
                    MaterialPalette.Palette.RippleColor = (Color) ColorConverter.ConvertFromString("#FF000000");
                    MaterialPalette.Palette.ReadOnlyBackgroundColor = (Color)ColorConverter.ConvertFromString("#00FFFFFF");
                    MaterialPalette.Palette.ReadOnlyBorderColor = (Color) ColorConverter.ConvertFromString("#FF7F7F7F");
                    MaterialPalette.Palette.PrimaryOpacity = 0.87;
                    MaterialPalette.Palette.SecondaryOpacity = 0.54;
                    MaterialPalette.Palette.DisabledOpacity = 0.26;
                    MaterialPalette.Palette.DividerOpacity = 0.38;
                    break;
            }
        }

        /// <summary>
        /// Text names for the two themes; SetColorStyle takes an index and does not read them.
        /// </summary>
        public const string DarkThemeName = "Dark";
        public const string LightThemeName = "Light";
    }
}
