/*
 * Hosts the shell: when a device-connected event arrives it shows the plug-in's main view and
 * switches the connect button to disconnect, and it reverses this when the event carries null. It
 * also shows status texts from events and drives the language and theme menus, saving each choice
 * to the user settings. Menu items that share a Tag act as one radio group. Closing the window
 * needs a confirmation and then runs the view model's closing command.
 */
using Prism.Events;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Thorlabs.Device.Plugin.Event;
using Thorlabs.Device.Shared;
using Thorlabs.Device.Shared.Common;
using Microsoft.Practices.ServiceLocation;
using Thorlabs.Device.Shell.Localization;
using System;
using Thorlabs.Device.Shared.Shell;

namespace Thorlabs.Device.Shell.View
{
    public partial class MainWindow : RadWindow
    {
        static Shared.Localization.LocalizationManager localizationManager = ServiceLocator.Current.GetInstance<Shared.Localization.LocalizationManager>(); //don't change this to Prism named singleton, it might will break below code of languages menu which from Telerik wpf demo
        /// <summary>
        /// This is the same singleton that the bootstrapper added as a listener to the language
        /// manager.
        /// </summary>
        static Localization.LocalizationService localizationService = Localization.LocalizationService.GetInstance();

        public MainWindow(EventAggregator eventAggregator)
        {
            InitializeComponent();

            eventAggregator.GetEvent<ConnectDeviceEvent>().Subscribe(OnDeviceConnected);
            // Status events can arrive off the UI thread; Dispatcher.Invoke runs the text update
            // on the window's thread.
            eventAggregator.GetEvent<UpdateStatusEvent>().Subscribe(status => Dispatcher.Invoke(() => StatusText.Text = status));

            Header = ThorlabsProduct.ProductShortDisplayName;
            // PreviewClosed is used because its event args can cancel the close.
            PreviewClosed += Window_Closing;

        }

        /// <summary>
        /// A non-null device means connected and null means disconnected. When the product allows
        /// several connections, this handler does nothing and leaves all of this to the
        /// multi-device dialog.
        /// </summary>
        void OnDeviceConnected(DeviceDetail device)
        {
            if (ThorlabsProduct.IsAllowMultiConnection) return; //tunable laser may multi connect

            if (device != null)
            {
                this.ToolContent.Content = null;
                this.MainContent.Content = device.Plugin.GetPluginUI().GetMainView();
                connectButton.LargeImage = this.Resources["Link_Broken_OutlineDrawingImage"] as ImageSource;
                Infrastructure.RibbonButtonHelper.SetAttachedSmallImage(connectButton, this.Resources["Link_Broken_OutlineDrawingImage"] as ImageSource);
                // The text is set as a binding to the localization service rather than as a fixed
                // string, so the button label keeps following later language changes.
                connectButton.SetBinding(RadRibbonButton.TextProperty, (System.Windows.Data.BindingBase)new LocalString(ShellLocalizationKey.DisconnectRibbonButton).ProvideValue(null));

                // This must be set before the header update below, which reads SerialNo; for
                // example, product FSL1030X with serial S1 gives the header "FSL1030X - S1".
                ThorlabsProduct.SerialNo = device.SerialNumber;
            }
            else
            {
                Dispatcher.Invoke(
                    () =>
                    {
                        ToolContent.Content = null;
                        MainContent.Content = null;
                        connectButton.LargeImage = this.Resources["Link_OutlineDrawingImage"] as ImageSource;
                        Infrastructure.RibbonButtonHelper.SetAttachedSmallImage(connectButton, this.Resources["Link_OutlineDrawingImage"] as ImageSource);
                        connectButton.SetBinding(RadRibbonButton.TextProperty, (System.Windows.Data.BindingBase)new LocalString(ShellLocalizationKey.ConnectRibbonButton).ProvideValue(null));

                        // A disconnect clears the serial number, so the header falls back to the
                        // product's short display name.
                        ThorlabsProduct.SerialNo = "";
                    });
            }
            Dispatcher.Invoke(
                () =>
                {
                    this.Header = device == null ? ThorlabsProduct.ProductShortDisplayName : device.Product + " - " + ThorlabsProduct.SerialNo;
                });

            if (device != null)
            {
                // LaserType is updated only on connect; a disconnect leaves the last laser's type
                // in place.
                ThorlabsProduct.LaserType = device.Product;
            }
        }

        #region window event
        void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the window background moves keyboard focus to the grid, away from the
            // control that had it.
            BigGrid.Focus();
        }

        // close application
        void RadMenuItemExit_Click(object sender, RadRoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        #region ribbon bar

        // language menu item
        void MenuItemLanguage_Click(object sender, RadRoutedEventArgs e)
        {
            if (sender != null)
            {
                // The item's header is the language name itself, so it must match an entry in
                // Languages or SetLanguage throws. The setting is saved only after the change
                // succeeds.
                localizationManager.SetLanguage(((RadMenuItem)sender).Header.ToString());
                Shell.Properties.Settings.Default.Language = localizationManager.CurrentLanguage;
                Shell.Properties.Settings.Default.Save();
            }

            // Uncheck the other items of the same group
            RadMenuItem checkableMenuItem = e.OriginalSource as RadMenuItem;
            // Only checkable items with a Tag take part in grouping; an item without a Tag is left
            // as it is.
            if (checkableMenuItem.IsCheckable && checkableMenuItem.Tag != null)
            {
                List<RadMenuItem> groupItems = GetSiblingGroupItems(checkableMenuItem);
                if (groupItems != null)
                {
                    foreach (RadMenuItem groupItem in groupItems)
                    {
                        if (groupItem != checkableMenuItem)
                        {
                            groupItem.IsChecked = false;
                        }
                    }
                }
            }
        }

        void RadMenuItemLanguage_Loaded(object sender, RoutedEventArgs e)
        {
            RadMenuItem item = sender as RadMenuItem;
            foreach (RadMenuItem dropdownItem in item.Items)
            {
                // Checks the item whose header equals the current language and unchecks all the
                // others, so the menu shows the restored language when it opens.
                if (dropdownItem.Header.ToString() == localizationManager.CurrentLanguage)
                    dropdownItem.IsChecked = true;
                else
                    dropdownItem.IsChecked = false;
            }
        }

        // Theme menu item
        void MenuItemTheme_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            if (sender != null)
            {
                // The header is compared with the localized "Dark" text in the current language,
                // so any other header, whatever its wording, selects the light style.
                if (((RadMenuItem)sender).Header.ToString() == localizationService.GetLocalizationString(ShellLocalizationKey.Dark))
                {
                    Infrastructure.ApplicationTheme.SetColorStyle(ColorStyle.Dark);
                    // The setting is written and saved only when it actually changes.
                    if (Shell.Properties.Settings.Default.ColorStyle != Infrastructure.ApplicationTheme.DarkThemeName)
                    {
                        Shell.Properties.Settings.Default.ColorStyle = Infrastructure.ApplicationTheme.DarkThemeName;
                        Shell.Properties.Settings.Default.Save();
                    }
                }
                else
                {
                    Infrastructure.ApplicationTheme.SetColorStyle(ColorStyle.Light);
                    if (Shell.Properties.Settings.Default.ColorStyle != Infrastructure.ApplicationTheme.LightThemeName)
                    {
                        Shell.Properties.Settings.Default.ColorStyle = Infrastructure.ApplicationTheme.LightThemeName;
                        Shell.Properties.Settings.Default.Save();
                    }
                }
            }

            // Uncheck the other items of the same group
            RadMenuItem checkableMenuItem = e.OriginalSource as RadMenuItem;
            if (checkableMenuItem.IsCheckable && checkableMenuItem.Tag != null)
            {
                List<RadMenuItem> groupItems = GetSiblingGroupItems(checkableMenuItem);
                if (groupItems != null)
                {
                    foreach (RadMenuItem groupItem in groupItems)
                    {
                        if (groupItem != checkableMenuItem)
                        {
                            groupItem.IsChecked = false;
                        }
                    }
                }
            }
        }

        void RadMenuItemTheme_Loaded(object sender, RoutedEventArgs e)
        {
            RadMenuItem item = sender as RadMenuItem;
            // This assumes the dark item is first and the light item second. It only sets one item
            // to checked and unchecks neither.
            if (Shell.Properties.Settings.Default.ColorStyle == Infrastructure.ApplicationTheme.DarkThemeName)
                (item.Items[0] as RadMenuItem).IsChecked = true;
            else
                (item.Items[1] as RadMenuItem).IsChecked = true;

        }
        // Get the items of the parent menu that share the current RadMenuItem's group tag
        List<RadMenuItem> GetSiblingGroupItems(RadMenuItem currentItem)
        {
            // A top-level item with no RadMenuItem parent has no group, so null is returned and
            // the caller skips unchecking.
            RadMenuItem menuItemParent = currentItem.ParentOfType<RadMenuItem>();
            if (menuItemParent == null)
            {
                return null;
            }
            List<RadMenuItem> currentGroupItems = new List<RadMenuItem>();
            foreach (var item in menuItemParent.Items)
            {
                // Items whose container has not been generated yield null and are skipped along
                // with untagged ones.
                RadMenuItem menuItem = menuItemParent.ItemContainerGenerator.ContainerFromItem(item) as RadMenuItem;
                if (menuItem == null || menuItem.Tag == null)
                {
                    continue;
                }
                if (menuItem.Tag.Equals(currentItem.Tag))
                {
                    currentGroupItems.Add(menuItem);
                }
            }

            return currentGroupItems;
        }
        #endregion

        void Window_Closing(object sender, WindowPreviewClosedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Closing the GUI window does not de-energize the laser. \nProceed with closing the software?",
                                                        "Warning !",
                                                        MessageBoxButton.YesNoCancel);
            // Both No and Cancel keep the window open; only Yes runs the view model's
            // ClosingCommand, and this relies on the DataContext being a MainWindowViewModel.
            if (result != MessageBoxResult.Yes)
                e.Cancel = true;
            else
                ((ViewModel.MainWindowViewModel)DataContext).ClosingCommand.Execute(null);
        }

    }

}
