/*
 * Connects, disconnects and renames several lasers at once (where the product allows more than
 * one): the check boxes choose the lasers to be connected, the names are editable, and OK applies
 * the changes through the view model's ConfirmCommand and closes the dialog.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Thorlabs.Device.Shell.ViewModel;

namespace Thorlabs.Device.Shell.View
{
    public partial class SelectDeviceWindow : RadWindow
    {
        public SelectDeviceWindow()
        {
            InitializeComponent();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DeviceGrid.CommitEdit(DataGridEditingUnit.Row, true);
            ((SelectDeviceWindowViewModel)DataContext).ConfirmCommand.Execute(null);
            Close();
        }
    }
}
