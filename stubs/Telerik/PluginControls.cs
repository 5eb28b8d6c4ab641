/*
 * Stand-in for the Telerik UI for WPF input controls the laser screens use: RadToggleSwitchButton,
 * RadComboBox and RadNumericUpDown (with RadRangeBaseValueChangedEventArgs). They are plain WPF
 * controls with small templates whose colours and fonts are bound to MaterialPalette.Palette, so a
 * theme switch shows at once.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Telerik.Windows.Controls
{
    /// <summary>Bindings of a control's colours and fonts to the palette.</summary>
    internal static class PaletteBindings
    {
        private sealed class ColorToBrushConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
                value is Color c ? new SolidColorBrush(c) : Binding.DoNothing;

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
                throw new NotSupportedException();
        }

        private static readonly IValueConverter ToBrush = new ColorToBrushConverter();

        /// <summary>A binding to the palette member <paramref name="name"/>; a colour becomes a brush.</summary>
        public static Binding To(string name, bool brush = true)
        {
            return new Binding(name) { Source = MaterialPalette.Palette, Converter = brush ? ToBrush : null };
        }

        public static void Apply(Control control, string background, string foreground, string border)
        {
            control.SetBinding(Control.BackgroundProperty, To(background));
            control.SetBinding(Control.ForegroundProperty, To(foreground));
            control.SetBinding(Control.BorderBrushProperty, To(border));
            control.SetBinding(Control.FontFamilyProperty, To(nameof(MaterialPalette.FontFamily), false));
            control.SetBinding(Control.FontSizeProperty, To(nameof(MaterialPalette.FontSize), false));
        }

        /// <summary>Dims the whole control by the palette's disabled opacity while it is disabled.</summary>
        public static Trigger DisabledTrigger()
        {
            var trigger = new Trigger { Property = UIElement.IsEnabledProperty, Value = false };
            trigger.Setters.Add(new Setter(UIElement.OpacityProperty, To(nameof(MaterialPalette.DisabledOpacity), false)));
            return trigger;
        }

        /// <summary>A button drawn as a small arrow (filled with the button's Foreground) on its Background.</summary>
        public static ControlTemplate ArrowButton(Type type, string arrow, HorizontalAlignment alignment)
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            var path = new FrameworkElementFactory(typeof(Path));
            path.SetValue(Path.DataProperty, Geometry.Parse(arrow));
            path.SetValue(Shape.FillProperty, new TemplateBindingExtension(Control.ForegroundProperty));
            path.SetValue(FrameworkElement.HorizontalAlignmentProperty, alignment);
            path.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            path.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 1, 4, 1));
            border.AppendChild(path);
            return new ControlTemplate(type) { VisualTree = border };
        }

        public const string UpArrow = "M0,4 L4,0 L8,4 Z";
        public const string DownArrow = "M0,0 L8,0 L4,4 Z";
    }

    /// <summary>An on/off switch: a track with a thumb that moves right and takes the accent colour when checked.</summary>
    public class RadToggleSwitchButton : ToggleButton
    {
        private static readonly ControlTemplate SwitchTemplate = CreateTemplate();

        public RadToggleSwitchButton()
        {
            Template = SwitchTemplate;
            Cursor = Cursors.Hand;
            PaletteBindings.Apply(this, nameof(MaterialPalette.ComplementaryColor), nameof(MaterialPalette.MarkerColor), nameof(MaterialPalette.DividerColor));
        }

        private static ControlTemplate CreateTemplate()
        {
            var track = new FrameworkElementFactory(typeof(Border), "Track");
            track.SetValue(FrameworkElement.WidthProperty, 36.0);
            track.SetValue(FrameworkElement.HeightProperty, 18.0);
            track.SetValue(Border.CornerRadiusProperty, new CornerRadius(9));
            track.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            track.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
            track.SetValue(Border.BorderThicknessProperty, new Thickness(1));

            var thumb = new FrameworkElementFactory(typeof(Ellipse), "Thumb");
            thumb.SetValue(FrameworkElement.WidthProperty, 14.0);
            thumb.SetValue(FrameworkElement.HeightProperty, 14.0);
            thumb.SetValue(FrameworkElement.MarginProperty, new Thickness(1));
            thumb.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);
            thumb.SetBinding(Shape.FillProperty, PaletteBindings.To(nameof(MaterialPalette.MainColor)));
            thumb.SetBinding(Shape.StrokeProperty, PaletteBindings.To(nameof(MaterialPalette.DividerColor)));
            track.AppendChild(thumb);

            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(FrameworkElement.MarginProperty, new Thickness(6, 0, 0, 0));
            content.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            panel.SetValue(Panel.BackgroundProperty, Brushes.Transparent);
            panel.AppendChild(track);
            panel.AppendChild(content);

            var template = new ControlTemplate(typeof(RadToggleSwitchButton)) { VisualTree = panel };
            var on = new Trigger { Property = ToggleButton.IsCheckedProperty, Value = true };
            on.Setters.Add(new Setter(Border.BackgroundProperty, PaletteBindings.To(nameof(MaterialPalette.AccentNormalColor)), "Track"));
            on.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right, "Thumb"));
            template.Triggers.Add(on);
            template.Triggers.Add(PaletteBindings.DisabledTrigger());
            return template;
        }
    }

    /// <summary>A drop-down list drawn with the palette's colours.</summary>
    public class RadComboBox : ComboBox
    {
        private static readonly ControlTemplate ComboTemplate = CreateTemplate();

        public RadComboBox()
        {
            Template = ComboTemplate;
            MinHeight = 24;
            PaletteBindings.Apply(this, nameof(MaterialPalette.MainColor), nameof(MaterialPalette.MarkerColor), nameof(MaterialPalette.DividerColor));
        }

        /// <summary>
        /// The template has no text box, so setting IsEditable changes nothing here, unlike
        /// Telerik's RadComboBox, which then lets the user type into the selection area.
        /// </summary>
        private static ControlTemplate CreateTemplate()
        {
            var toggle = new FrameworkElementFactory(typeof(ToggleButton));
            toggle.SetValue(Control.TemplateProperty, PaletteBindings.ArrowButton(typeof(ToggleButton), PaletteBindings.DownArrow, HorizontalAlignment.Right));
            toggle.SetValue(Control.BackgroundProperty, Brushes.Transparent);
            toggle.SetValue(Control.ForegroundProperty, new TemplateBindingExtension(Control.ForegroundProperty));
            toggle.SetValue(UIElement.FocusableProperty, false);
            toggle.SetValue(ButtonBase.ClickModeProperty, ClickMode.Press);
            toggle.SetBinding(ToggleButton.IsCheckedProperty,
                new Binding(nameof(IsDropDownOpen)) { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });

            var selection = new FrameworkElementFactory(typeof(ContentPresenter));
            selection.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(SelectionBoxItemProperty));
            selection.SetValue(ContentPresenter.ContentTemplateProperty, new TemplateBindingExtension(SelectionBoxItemTemplateProperty));
            selection.SetValue(FrameworkElement.MarginProperty, new Thickness(6, 2, 20, 2));
            selection.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            selection.SetValue(UIElement.IsHitTestVisibleProperty, false);

            var items = new FrameworkElementFactory(typeof(ItemsPresenter));
            var scroll = new FrameworkElementFactory(typeof(ScrollViewer));
            scroll.AppendChild(items);
            var dropDown = new FrameworkElementFactory(typeof(Border));
            dropDown.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            dropDown.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
            dropDown.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            dropDown.SetValue(FrameworkElement.MaxHeightProperty, new TemplateBindingExtension(MaxDropDownHeightProperty));
            dropDown.SetBinding(FrameworkElement.MinWidthProperty, new Binding(nameof(ActualWidth)) { RelativeSource = RelativeSource.TemplatedParent });
            dropDown.AppendChild(scroll);
            var popup = new FrameworkElementFactory(typeof(Popup), "PART_Popup");
            popup.SetValue(Popup.PlacementProperty, PlacementMode.Bottom);
            popup.SetValue(Popup.AllowsTransparencyProperty, true);
            popup.SetValue(UIElement.FocusableProperty, false);
            popup.SetBinding(Popup.IsOpenProperty, new Binding(nameof(IsDropDownOpen)) { RelativeSource = RelativeSource.TemplatedParent });
            popup.AppendChild(dropDown);

            var grid = new FrameworkElementFactory(typeof(Grid));
            grid.AppendChild(toggle);
            grid.AppendChild(selection);
            grid.AppendChild(popup);

            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            border.AppendChild(grid);

            var template = new ControlTemplate(typeof(RadComboBox)) { VisualTree = border };
            template.Triggers.Add(PaletteBindings.DisabledTrigger());
            return template;
        }
    }

    /// <summary>The event data of RadNumericUpDown.ValueChanged.</summary>
    public class RadRangeBaseValueChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Only the new value is carried in this stub; Telerik's value-changed event data also
        /// gives the OldValue.
        /// </summary>
        public RadRangeBaseValueChangedEventArgs(double? newValue)
        {
            NewValue = newValue;
        }

        public double? NewValue { get; }
    }

    /// <summary>A number box with up and down buttons; typing a number and pressing Enter (or leaving the box) sets Value.</summary>
    public class RadNumericUpDown : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double?), typeof(RadNumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        private static readonly ControlTemplate NumericTemplate = CreateTemplate();

        private TextBox text;
        private string shownText;

        public RadNumericUpDown()
        {
            Template = NumericTemplate;
            MinHeight = 24;
            PaletteBindings.Apply(this, nameof(MaterialPalette.MainColor), nameof(MaterialPalette.MarkerColor), nameof(MaterialPalette.DividerColor));
        }

        public event EventHandler<RadRangeBaseValueChangedEventArgs> ValueChanged;

        public double? Value
        {
            get => (double?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (RadNumericUpDown)d;
            control.ShowValue();
            control.ValueChanged?.Invoke(control, new RadRangeBaseValueChangedEventArgs((double?)e.NewValue));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            text = (TextBox)GetTemplateChild("PART_Text");
            text.KeyDown += (s, e) => { if (e.Key == Key.Enter) Commit(); };
            text.LostKeyboardFocus += (s, e) => Commit();
            ((ButtonBase)GetTemplateChild("PART_Up")).Click += (s, e) => Step(1);
            ((ButtonBase)GetTemplateChild("PART_Down")).Click += (s, e) => Step(-1);
            ShowValue();
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this) text?.Focus(); // typing goes to the number box
        }

        /// <summary>
        /// Each arrow click steps by a fixed 1, and a null Value counts as 0, so null becomes 1 or
        /// -1. No lower or upper bound is applied, unlike Telerik's RadNumericUpDown, which steps
        /// by SmallChange and keeps Value between its Minimum and Maximum.
        /// </summary>
        private void Step(double change)
        {
            Commit();
            Value = (Value ?? 0) + change;
        }

        private void Commit()
        {
            if (text == null || text.Text == shownText) return;
            if (string.IsNullOrWhiteSpace(text.Text)) Value = null;
            else if (double.TryParse(text.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double typed)) Value = typed;
            ShowValue();
        }

        private void ShowValue()
        {
            if (text == null) return;
            double? value = Value;
            text.Text = shownText = value == null ? "" : value.Value.ToString(CultureInfo.CurrentCulture);
        }

        private static ControlTemplate CreateTemplate()
        {
            var textBox = new FrameworkElementFactory(typeof(TextBox), "PART_Text");
            textBox.SetValue(Control.BackgroundProperty, Brushes.Transparent);
            textBox.SetValue(Control.ForegroundProperty, new TemplateBindingExtension(Control.ForegroundProperty));
            textBox.SetValue(TextBoxBase.CaretBrushProperty, new TemplateBindingExtension(Control.ForegroundProperty));
            textBox.SetValue(Control.BorderThicknessProperty, new Thickness(0));
            textBox.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center);

            var up = new FrameworkElementFactory(typeof(RepeatButton), "PART_Up");
            up.SetValue(Control.TemplateProperty, PaletteBindings.ArrowButton(typeof(RepeatButton), PaletteBindings.UpArrow, HorizontalAlignment.Center));
            var down = new FrameworkElementFactory(typeof(RepeatButton), "PART_Down");
            down.SetValue(Control.TemplateProperty, PaletteBindings.ArrowButton(typeof(RepeatButton), PaletteBindings.DownArrow, HorizontalAlignment.Center));
            foreach (FrameworkElementFactory button in new[] { up, down })
            {
                button.SetValue(Control.BackgroundProperty, Brushes.Transparent);
                button.SetValue(Control.ForegroundProperty, new TemplateBindingExtension(Control.ForegroundProperty));
                button.SetValue(UIElement.FocusableProperty, false);
                button.SetValue(FrameworkElement.HeightProperty, 11.0);
            }
            var buttons = new FrameworkElementFactory(typeof(StackPanel));
            buttons.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            buttons.SetValue(DockPanel.DockProperty, Dock.Right);
            buttons.AppendChild(up);
            buttons.AppendChild(down);

            var dock = new FrameworkElementFactory(typeof(DockPanel));
            dock.AppendChild(buttons);
            dock.AppendChild(textBox);

            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            border.AppendChild(dock);

            var template = new ControlTemplate(typeof(RadNumericUpDown)) { VisualTree = border };
            template.Triggers.Add(PaletteBindings.DisabledTrigger());
            return template;
        }
    }
}
