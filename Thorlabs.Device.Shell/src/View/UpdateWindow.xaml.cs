/*
 * Ties the update dialog's lifetime to its view model: on Loaded it asks the view model to
 * refresh, and on Closed it cancels any download in progress. Both steps do nothing unless the
 * DataContext is an UpdateWindowViewModel.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using Prism.Commands;
using Telerik.Windows.Controls;
using Thorlabs.Device.Shell.ViewModel;

namespace Thorlabs.Device.Shell.View
{
    /// <summary>
    /// UpdateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateWindow : RadWindow
    {
        public UpdateWindow()
        {
            InitializeComponent();
            // The handlers are attached in the constructor, before the window can load or close,
            // so neither event is missed.
            this.Closed += UpdateWindow_Closed;
            this.Loaded += UpdateWindow_Loaded;
        }
        private void UpdateWindow_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateWindowViewModel vm = this.DataContext as UpdateWindowViewModel;
            if (vm != null) vm.RefreshCommandExecute();
        }

        private void UpdateWindow_Closed(object sender, WindowClosedEventArgs e)
        {
            UpdateWindowViewModel vm = this.DataContext as UpdateWindowViewModel;
            if (vm != null) vm.CancelDownload();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

    }
}
