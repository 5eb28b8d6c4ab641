/*
 * Holds the list the single-device picker shows, built from clones so edits in the dialog stay off
 * the source objects. A caller can pass a list to show; otherwise the list is fetched from the
 * shared service.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Prism.Mvvm;
using Thorlabs.Device.Shared.Common;
using Thorlabs.Device.Shared;
using Thorlabs.Device.Shell.Infrastructure;

namespace Thorlabs.Device.Shell.ViewModel
{
    public class SelectSingleDeviceWindowViewModel : BindableBase
    {
        private CommonServices commonServices = CommonServices.GetInstance();

        private ObservableCollection<Thorlabs.Device.Shared.Common.DeviceDetail> deviceDetailList;
        private IReadOnlyList<Thorlabs.Device.Shared.Common.DeviceDetail> tempDeviceDetailList;

        public ObservableCollection<Thorlabs.Device.Shared.Common.DeviceDetail> DeviceDetailList
        {
            get { return deviceDetailList; }
            set { this.SetProperty(ref deviceDetailList, value); }
        }

        /// <summary>
        /// When a list is passed, tempDeviceDetailList stays null, because only Refresh sets it.
        /// </summary>
        public SelectSingleDeviceWindowViewModel(IReadOnlyList<Thorlabs.Device.Shared.Common.DeviceDetail> deviceList = null)
        {
            if (deviceList == null)
                Refresh();
            else
            {
                deviceDetailList = new ObservableCollection<Thorlabs.Device.Shared.Common.DeviceDetail>(deviceList.Select(d => d.Clone()));
                OnPropertyChanged("DeviceDetailList");
            }
        }

        /// <summary>
        /// Refresh can be called again to reload, and it replaces the whole collection instead of
        /// editing it.
        /// </summary>
        public void Refresh()
        {
            tempDeviceDetailList = commonServices.GetAllDevicesDetailList();
            deviceDetailList = new ObservableCollection<Thorlabs.Device.Shared.Common.DeviceDetail>(tempDeviceDetailList.Select(d => d.Clone()));
            OnPropertyChanged("DeviceDetailList");
        }
    }
}
