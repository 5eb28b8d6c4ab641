/*
 * Lets the user pick one laser from the devices the plug-in entries find. OK (or a double click)
 * with a row selected closes the dialog with DialogResult true and the row's serial number in
 * SerialNumber; Cancel closes it with DialogResult false.
 */
using System.Windows;
using Telerik.Windows.Controls;
using Thorlabs.Device.Shared.Common;
using Thorlabs.Device.Shell.ViewModel;

namespace Thorlabs.Device.Shell.View
{
    public partial class SelectSingleDeviceWindow : RadWindow
    {
        public string SerialNumber { get; private set; }

        public SelectSingleDeviceWindow()
        {
            InitializeComponent();
            DataContext = new SelectSingleDeviceWindowViewModel();
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            ((SelectSingleDeviceWindowViewModel)DataContext).Refresh();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DeviceDetail device = DeviceGrid.SelectedItem as DeviceDetail;
            if (device == null)
                return;
            SerialNumber = device.SerialNumber;
            DialogResult = true;
        }
    }
}
