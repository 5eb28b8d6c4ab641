/*
 * Stand-in for the Telerik UI for WPF parts the Shell uses: RadWindow (here a plain WPF Window with
 * Header, PreviewClosed and Closed), the ribbon (RadRibbonView with its ApplicationMenu and tabs,
 * RadRibbonTab, RadRibbonGroup, RadRibbonButton), RadMenuItem whose Click carries
 * RadRoutedEventArgs, and ParentOfType<T>(). Colours and fonts are bound to MaterialPalette.Palette,
 * so a theme switch shows at once.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Telerik.Windows
{
    /// <summary>The event data of RadMenuItem.Click.</summary>
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }
    }
}

namespace Telerik.Windows.Controls
{
    public class WindowPreviewClosedEventArgs : EventArgs
    {
        /// <summary>Set to true to keep the window open.</summary>
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Carries no data in this stub; Telerik's closed-event data also reports the window's
    /// DialogResult and PromptResult.
    /// </summary>
    public class WindowClosedEventArgs : EventArgs
    {
    }

    /// <summary>A window whose title is its Header; PreviewClosed may cancel the closing.</summary>
    public class RadWindow : Window
    {
        /// <summary>
        /// Header only becomes the Window's Title through ToString, so content that is not text
        /// shows as that text, unlike Telerik's RadWindow, which presents the Header content itself
        /// in its own title bar.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            nameof(Header), typeof(object), typeof(RadWindow), new PropertyMetadata(null, (d, e) => ((Window)d).Title = e.NewValue?.ToString()));

        public RadWindow()
        {
            PaletteBindings.Apply(this, nameof(MaterialPalette.MainColor), nameof(MaterialPalette.MarkerColor), nameof(MaterialPalette.DividerColor));
        }

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public event EventHandler<WindowPreviewClosedEventArgs> PreviewClosed;

        public new event EventHandler<WindowClosedEventArgs> Closed;

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            var args = new WindowPreviewClosedEventArgs();
            PreviewClosed?.Invoke(this, args);
            if (args.Cancel)
                e.Cancel = true;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Closed?.Invoke(this, new WindowClosedEventArgs());
        }
    }

    public static class ParentOfTypeExtensions
    {
        /// <summary>
        /// The nearest ancestor of type T, along the logical tree where there is one, else the visual
        /// tree. A RadWindow is here its own host window, so it answers ParentOfType&lt;Window&gt;() itself.
        /// </summary>
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            if (element is RadWindow && element is T)
                return (T)element;
            DependencyObject parent = element;
            do
            {
                parent = LogicalTreeHelper.GetParent(parent) ?? (parent is Visual ? VisualTreeHelper.GetParent(parent) : null);
            }
            while (parent != null && !(parent is T));
            return (T)parent;
        }
    }

    /// <summary>A menu item whose Click carries Telerik's RadRoutedEventArgs.</summary>
    public class RadMenuItem : MenuItem
    {
        public static new readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click", RoutingStrategy.Bubble, typeof(EventHandler<RadRoutedEventArgs>), typeof(RadMenuItem));

        public new event EventHandler<RadRoutedEventArgs> Click
        {
            add => AddHandler(ClickEvent, value);
            remove => RemoveHandler(ClickEvent, value);
        }

        protected override void OnClick()
        {
            base.OnClick();
            RaiseEvent(new RadRoutedEventArgs(ClickEvent, this));
        }
    }

    /// <summary>
    /// The application menu: a menu bar whose items open their sub-items. It keeps the system's menu
    /// colours, which its drop-downs are drawn with, and takes the palette's font.
    /// </summary>
    public class ApplicationMenu : Menu
    {
        public ApplicationMenu()
        {
            SetResourceReference(BackgroundProperty, SystemColors.MenuBarBrushKey);
            SetResourceReference(ForegroundProperty, SystemColors.MenuTextBrushKey);
            SetBinding(FontFamilyProperty, PaletteBindings.To(nameof(MaterialPalette.FontFamily), false));
            SetBinding(FontSizeProperty, PaletteBindings.To(nameof(MaterialPalette.FontSize), false));
        }
    }

    /// <summary>The ribbon: its ApplicationMenu above the tab headers, and the selected tab's groups below.</summary>
    public class RadRibbonView : TabControl
    {
        public static readonly DependencyProperty ApplicationMenuProperty = DependencyProperty.Register(
            nameof(ApplicationMenu), typeof(object), typeof(RadRibbonView));

        private static readonly ControlTemplate RibbonTemplate = CreateTemplate();

        public RadRibbonView()
        {
            Template = RibbonTemplate;
            PaletteBindings.Apply(this, nameof(MaterialPalette.AlternativeColor), nameof(MaterialPalette.MarkerColor), nameof(MaterialPalette.DividerColor));
        }

        public object ApplicationMenu
        {
            get => GetValue(ApplicationMenuProperty);
            set => SetValue(ApplicationMenuProperty, value);
        }

        private static ControlTemplate CreateTemplate()
        {
            var menu = new FrameworkElementFactory(typeof(ContentPresenter));
            menu.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ApplicationMenuProperty));
            menu.SetValue(DockPanel.DockProperty, Dock.Top);

            var headers = new FrameworkElementFactory(typeof(TabPanel));
            headers.SetValue(Panel.IsItemsHostProperty, true);
            headers.SetValue(DockPanel.DockProperty, Dock.Top);

            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(SelectedContentProperty));
            content.SetValue(ContentPresenter.ContentTemplateProperty, new TemplateBindingExtension(SelectedContentTemplateProperty));
            content.SetValue(FrameworkElement.MarginProperty, new Thickness(4));

            var dock = new FrameworkElementFactory(typeof(DockPanel));
            dock.AppendChild(menu);
            dock.AppendChild(headers);
            dock.AppendChild(content);

            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new Thickness(0, 0, 0, 1));
            border.AppendChild(dock);
            return new ControlTemplate(typeof(RadRibbonView)) { VisualTree = border };
        }
    }

    /// <summary>A ribbon tab: its Header in the tab strip, its groups side by side.</summary>
    [ContentProperty(nameof(Items))]
    public class RadRibbonTab : TabItem
    {
        private static readonly ControlTemplate TabTemplate = CreateTemplate();

        private readonly ItemsControl groups = new ItemsControl { ItemsPanel = HorizontalPanel() };

        public RadRibbonTab()
        {
            Template = TabTemplate;
            Content = groups;
            PaletteBindings.Apply(this, nameof(MaterialPalette.AlternativeColor), nameof(MaterialPalette.MarkerColor), nameof(MaterialPalette.AccentNormalColor));
        }

        public ItemCollection Items => groups.Items;

        internal static ItemsPanelTemplate HorizontalPanel()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            return new ItemsPanelTemplate(panel);
        }

        private static ControlTemplate CreateTemplate()
        {
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(HeaderProperty));
            header.SetValue(FrameworkElement.MarginProperty, new Thickness(12, 4, 12, 4));

            var border = new FrameworkElementFactory(typeof(Border), "Tab");
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new Thickness(0));
            border.AppendChild(header);

            var template = new ControlTemplate(typeof(RadRibbonTab)) { VisualTree = border };
            var selected = new Trigger { Property = IsSelectedProperty, Value = true };
            selected.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(0, 0, 0, 2), "Tab"));
            template.Triggers.Add(selected);
            return template;
        }
    }

    /// <summary>A group of ribbon buttons side by side, its Header below them.</summary>
    public class RadRibbonGroup : HeaderedItemsControl
    {
        private static readonly ControlTemplate GroupTemplate = CreateTemplate();

        public RadRibbonGroup()
        {
            Template = GroupTemplate;
            ItemsPanel = RadRibbonTab.HorizontalPanel();
            PaletteBindings.Apply(this, nameof(MaterialPalette.AlternativeColor), nameof(MaterialPalette.MarkerColor), nameof(MaterialPalette.DividerColor));
        }

        private static ControlTemplate CreateTemplate()
        {
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(HeaderProperty));
            header.SetValue(DockPanel.DockProperty, Dock.Bottom);
            header.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            header.SetBinding(UIElement.OpacityProperty, PaletteBindings.To(nameof(MaterialPalette.SecondaryOpacity), false));

            var dock = new FrameworkElementFactory(typeof(DockPanel));
            dock.AppendChild(header);
            dock.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));

            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new Thickness(0, 0, 1, 0));
            border.SetValue(Border.PaddingProperty, new Thickness(4, 2, 4, 2));
            border.AppendChild(dock);
            return new ControlTemplate(typeof(RadRibbonGroup)) { VisualTree = border };
        }
    }

    public enum ButtonSize
    {
        Small,
        Medium,
        Large
    }

    /// <summary>A ribbon button: its LargeImage above its Text (the image smaller unless Size is Large).</summary>
    public class RadRibbonButton : Button
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(RadRibbonButton));

        public static readonly DependencyProperty LargeImageProperty = DependencyProperty.Register(
            nameof(LargeImage), typeof(ImageSource), typeof(RadRibbonButton));

        /// <summary>
        /// The LargeImage is always shown and always sits above the Text, with only its height
        /// switching between 32 for Large and 16 otherwise. Telerik's RadRibbonButton instead shows
        /// its SmallImage for Small and Medium, and drops the text at Small.
        /// </summary>
        public static readonly DependencyProperty SizeProperty = DependencyProperty.Register(
            nameof(Size), typeof(ButtonSize), typeof(RadRibbonButton),
            new PropertyMetadata(ButtonSize.Medium, (d, e) => ((RadRibbonButton)d).image.Height = (ButtonSize)e.NewValue == ButtonSize.Large ? 32 : 16));

        private readonly Image image = new Image { Height = 16, Stretch = Stretch.Uniform };

        public RadRibbonButton()
        {
            image.SetBinding(Image.SourceProperty, new Binding(nameof(LargeImage)) { Source = this });
            var text = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, TextAlignment = TextAlignment.Center };
            text.SetBinding(TextBlock.TextProperty, new Binding(nameof(Text)) { Source = this });
            Content = new StackPanel { Children = { image, text } };
            MinWidth = 56;
            Margin = new Thickness(2);
            Padding = new Thickness(4, 2, 4, 2);
            BorderThickness = new Thickness(0);
            SetBinding(ForegroundProperty, PaletteBindings.To(nameof(MaterialPalette.MarkerColor)));
            SetBinding(BackgroundProperty, PaletteBindings.To(nameof(MaterialPalette.ComplementaryColor)));
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ImageSource LargeImage
        {
            get => (ImageSource)GetValue(LargeImageProperty);
            set => SetValue(LargeImageProperty, value);
        }

        public ButtonSize Size
        {
            get => (ButtonSize)GetValue(SizeProperty);
            set => SetValue(SizeProperty, value);
        }
    }
}
