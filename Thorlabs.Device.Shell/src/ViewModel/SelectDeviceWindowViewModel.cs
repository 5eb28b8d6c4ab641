/*
 * Backs the dialog that connects, disconnects and renames several units at once. The dialog edits
 * clones, so nothing reaches the service until Confirm compares each clone with a baseline list
 * and sends only the differences. A tri-state select-all box is kept in step with the individual
 * check boxes through PropertyChanged.
 */
using Prism.Mvvm;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

using Prism.Commands;
using Thorlabs.Device.Shell.Infrastructure;
using Thorlabs.Device.Shared;

namespace Thorlabs.Device.Shell.ViewModel
{
    public class SelectDeviceWindowViewModel : BindableBase
    {
        private CommonServices commonServices = CommonServices.GetInstance();

        public ICommand RefreshCommand { get; set; }
        public ICommand ConfirmCommand { get; set; }

        private ObservableCollection<Thorlabs.Device.Shared.Common.DeviceDetail> deviceDetailList;
        private ObservableCollection<Thorlabs.Device.Shared.Common.DeviceDetail> baselineDeviceDetailList;


        /// <summary>
        /// Null means some but not all units are checked.
        /// </summary>
        private bool? isAllSelected = null;
        public bool? IsAllSelected
        {
            get { return isAllSelected; }
            set
            {
                this.SetProperty(ref isAllSelected, value);
                // Setting true or false pushes that value to every unit; setting null, which comes
                // from a mixed selection, leaves the units alone.
                if (value.HasValue)
                {
                    foreach (var item in deviceDetailList)
                        item.IsConnected = value.Value;
                }
            }
        }

        public ObservableCollection<Thorlabs.Device.Shared.Common.DeviceDetail> DeviceDetailList
        {
            get { return deviceDetailList; }
            set { this.SetProperty(ref deviceDetailList, value); }
        }


        public SelectDeviceWindowViewModel()
        {
            RefreshCommand = new DelegateCommand(RefreshCommandExecute);
            ConfirmCommand = new DelegateCommand(ConfirmCommandExecute);
            RefreshCommandExecute();
        }

        private void RefreshCommandExecute()
        {

            // Check box and name edits land on clones, so the service's objects keep the old state
            // until Confirm. Handlers are attached to the clones only.
            deviceDetailList = new ObservableCollection<Thorlabs.Device.Shared.Common.DeviceDetail>(commonServices.GetAllDevicesDetailList().Select(device => device.Clone()));
            foreach (var item in deviceDetailList)
                item.PropertyChanged += DeviceDetailPropertyChanged;
            // This baseline comes from a second call and is not cloned. Confirm pairs items by
            // index, so both calls must return the same units in the same order.
            baselineDeviceDetailList = new ObservableCollection<Thorlabs.Device.Shared.Common.DeviceDetail>(commonServices.GetAllDevicesDetailList());
            // The field was assigned directly, bypassing SetProperty, so the binding is notified
            // here.
            OnPropertyChanged("DeviceDetailList");
            // The handler ignores its arguments; calling it sets the initial select-all state.
            DeviceDetailPropertyChanged(null, null);
        }

        private void DeviceDetailPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // With three units, none checked gives false, all three gives true, and one gives
            // null. An empty list gives false because the zero test comes first.
            int selectedCount = this.deviceDetailList.Where(di => di.IsConnected).Count();
            if (selectedCount == 0)
                IsAllSelected = false;
            else if (selectedCount == this.deviceDetailList.Count)
                IsAllSelected = true;
            else
                IsAllSelected = null;
        }

        private void ConfirmCommandExecute()
        {
            int count = deviceDetailList.Count();
            for (int index = 0; index < count; index++)
            {
                // Example: a unit checked in the dialog but not in the baseline is connected; the
                // reverse is disconnected.
                if (deviceDetailList[index].IsConnected != baselineDeviceDetailList[index].IsConnected)
                {
                    if (deviceDetailList[index].IsConnected)
                        commonServices.ConnectDevice(deviceDetailList[index].SerialNumber);
                    else
                        commonServices.DisconnectDevice(deviceDetailList[index].SerialNumber);
                }

                if (deviceDetailList[index].FriendlyName != baselineDeviceDetailList[index].FriendlyName)
                {
                    commonServices.UpdateFriendlyName(deviceDetailList[index].SerialNumber, deviceDetailList[index].FriendlyName);
                    // The baseline name is updated so that a second Confirm does not send the same
                    // rename again.
                    baselineDeviceDetailList[index].FriendlyName = deviceDetailList[index].FriendlyName;
                }
            }
        }
    }
}
