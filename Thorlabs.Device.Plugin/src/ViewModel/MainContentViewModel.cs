/*
 * View model for a device plugin's main screen. It binds the plot's X range, the switch-enable
 * flag, the status text and the choice of reference spectrum, and it routes user commands to the
 * device model. The constructor resolves the shared data service, builds the device model and
 * restores the last chosen reference spectrum. Connect opens the device and starts two polling
 * services, one for state and one for spectrum. If a poll throws, its service stops and a
 * disconnect is broadcast. Reference spectra are kept as text files in one fixed folder, next to a
 * profile file that records the default.
 */
using Microsoft.Practices.ServiceLocation;
using Newtonsoft.Json;
using OxyPlot;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Thorlabs.Device.Plugin.Event;
using Thorlabs.Device.Plugin.EventHandler;
using Thorlabs.Device.Plugin.Localization;
using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Plugin.Plugin;
using Thorlabs.Device.Shared;
using Thorlabs.Device.Shared.Common;
using Thorlabs.Device.Shared.PollingService;
using Thorlabs.PluginInterfaces;
using calranix;

namespace Thorlabs.Device.Plugin.ViewModel
{
    public class MainContentViewModel : BindableBase
    {
        /// <summary>
        /// Folder that holds the .rfspc reference spectra and user_profile.txt; every member that
        /// reads or writes it creates it first if it is missing.
        /// </summary>
        public const String          REF_SPEC_DIR = @"C:\Ytterbia_reference_spectra";

        private YFiDataService       yfiDataService;
        private RibbonContentEventHandler ribbonContentEventHandler;
        /// <summary>
        /// Both services are created only in Connect, so they stay null until a successful connect;
        /// Disconnect checks for that.
        /// </summary>
        private PollingService       pollingService, spectrumService;
        private static PluginLocalizationService localizationService = PluginLocalizationService.GetInstance();
        /// <summary>
        /// Resolved when the type is initialized, so the service locator must already be configured
        /// before this class is first used.
        /// </summary>
        private static EventAggregator eventAggregator = ServiceLocator.Current.GetInstance<EventAggregator>();
        private         PluginControler pluginController;

        private readonly YFiHPModel   yfiHPDeviceModel;

        private       bool    switchesEnabled = true;
        /// <summary>
        /// Bound by the view to enable or grey out the device switches; DisableSwitchesFor and
        /// DisableSwitchesUntilCanceled toggle it.
        /// </summary>
        public        bool    SwitchesEnabled
        {
            get => switchesEnabled;
            set
            {
                SetProperty(ref switchesEnabled, value);
            }
        }

        public bool ManualZoomX {
            get => manualZoomX;
            set
            {
                SetProperty(ref manualZoomX, value);
            }
        }

        /// <summary>
        /// Set through OnStatusChange whenever an UpdateStatusEvent is published.
        /// </summary>
        public string StatusString
        {
            get => statusString;
            set
            {
                if (statusString == value)
                    return;

                SetProperty(ref statusString, value);
            }
        }

        private bool manualZoomX = true;
        
        /// <summary>
        /// The plot starts at 1000 to 1070 and keeps that range until the user or the auto-scale
        /// command changes it.
        /// </summary>
        private int xMax        = 1070;
        public int XMax
        {
            get => xMax;
            set
            {
                SetProperty(ref xMax, value);
            }
        }

        private int xMin        = 1000;
        public int XMin 
        {
            get => xMin;
            set
            {
                SetProperty(ref xMin, value);
            }
        }
        /// <summary>
        /// Text that cannot be parsed, or a value less than 10 above XMin, is silently ignored.
        /// With XMin at 1000, "1005" is rejected and "1010" is accepted.
        /// </summary>
        public String XMaxString {
            get => xMax.ToString();
            set 
            {
                if (int.TryParse(value, out int x))
                {
                    if (x >= XMin + 10)
                    {
                        XMax = x;
                    }
                }
            }
        }
        /// <summary>
        /// Mirror of XMaxString: the value must be at least 10 below XMax, otherwise it is ignored.
        /// </summary>
        public String XMinString {
            get => xMin.ToString();
            set 
            {
                if (int.TryParse(value, out int x))
                {
                    if (x <= XMax - 10)
                    {
                        XMin = x;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilt on every read. It keeps any file whose path contains ".rfspc" anywhere, not only
        /// as the extension, and always appends the "None" entry, so the list is never empty. After
        /// files change, raise a change for this property so the view reads it again.
        /// </summary>
        public IEnumerable<string> RefSpecPaths
        {
            get
            {
                if(!Directory.Exists(REF_SPEC_DIR))
                {
                    Directory.CreateDirectory(REF_SPEC_DIR);
                }
                List<string> refSpecPaths = Directory.EnumerateFiles(REF_SPEC_DIR).ToList();
                refSpecPaths.RemoveAll(x => !x.Contains(".rfspc"));
                refSpecPaths.Add("None");
                return refSpecPaths;
            }
        }
        private string refSpecSelection;
        /// <summary>
        /// Each assignment loads the spectrum into the model and saves it as the startup default,
        /// even when the value is unchanged or is "None".
        /// </summary>
        public string RefSpecSelection
        {
            get => refSpecSelection;
            set
            {
                YFiHPModelDevice.LoadRefSpectrum(value);
                SaveSpectrumSelection(value);
                SetProperty(ref refSpecSelection, value);
            }
        }

        public DelegateCommand ClearErrorCommand { get; private set; }
        public DelegateCommand DeleteRefSpectrumCommand { get; private set; }
        public DelegateCommand HardResetCommand { get; private set; }
        public DelegateCommand ManualScaleXCommand { get; private set; }
        public DelegateCommand MotorResetCommand { get; private set; }
        public DelegateCommand PowerDownCommand { get; private set; }
        public DelegateCommand SaveRefSpectrumCommand { get; private set; }
        public DelegateCommand SetPreampStateCommand { get; private set; }
        public DelegateCommand SetPwrampStateCommand { get; private set; }
        public DelegateCommand SoftResetCommand { get; private set; }

        private string serialNumber;

        public YFiHPModel YFiHPModelDevice { get => yfiHPDeviceModel; }

        private String statusString;

        public MainContentViewModel()  
        {
            string startup_spectrum = "";
            yfiDataService = ServiceLocator.Current.GetInstance<YFiDataService>();
            // Gives the data service a callback it can use to disable this view's switches.
            yfiDataService.DisableContent = DisableContent;
            yfiHPDeviceModel = new YFiHPModel(yfiDataService);      
            ribbonContentEventHandler = ServiceLocator.Current.GetInstance<RibbonContentEventHandler>();
            eventAggregator.GetEvent<UpdateStatusEvent>().Subscribe(OnStatusChange);

            ClearErrorCommand           = new DelegateCommand(ClearErrorCommandExecute);
            DeleteRefSpectrumCommand    = new DelegateCommand(DeleteRefSpectrumCommandExecute);
            ManualScaleXCommand         = new DelegateCommand(ManualScaleXCommandExecute);
            MotorResetCommand           = new DelegateCommand(MotorResetCommandExecute);
            PowerDownCommand            = new DelegateCommand(PowerDownCommandExecute);
            SaveRefSpectrumCommand      = new DelegateCommand(SaveRefSpectrumCommandExecute);
            SetPreampStateCommand       = new DelegateCommand(SetPreampStateCommandExecute);
            SetPwrampStateCommand       = new DelegateCommand(SetPwrampStateCommandExecute);
            SoftResetCommand            = new DelegateCommand(SoftResetCommandExecute);


            OnPropertyChanged("PreampState");
            // ManualZoomX starts true, so this parses the string properties back into XMax and
            // XMin and leaves the default range in place.
            ManualScaleXCommandExecute();
            if (!Directory.Exists(REF_SPEC_DIR))
            {
                Directory.CreateDirectory(REF_SPEC_DIR);
            }
            // The default is restored only when the profile file exists; without it
            // RefSpecSelection stays null.
            if (File.Exists(REF_SPEC_DIR + "\\user_profile.txt"))
            {
                startup_spectrum = File.ReadAllText(REF_SPEC_DIR + "\\user_profile.txt");
                // The saved path is used only if that file still exists and looks like a reference
                // spectrum.
                if (File.Exists(startup_spectrum) && startup_spectrum.Contains(".rfspc")) //User default spectrum
                {
                    RefSpecSelection = startup_spectrum;
                }
                else if(RefSpecPaths.Count() > 0) //Most recent
                {
                    // Picks the most recently written file. File.GetLastWriteTimeUtc returns the
                    // earliest placeholder time for a path that does not exist instead of
                    // throwing, so "None" sorts last unless there are no spectrum files.
                    startup_spectrum = RefSpecPaths.OrderByDescending(x => File.GetLastWriteTimeUtc(x).Ticks).First();
                    RefSpecSelection = startup_spectrum;
                }
            }
        }

        #region Plugin methods
        public void SetPluginControler(PluginControler controller)
        {
            pluginController = controller;
        }

        private void OnStatusChange(string status)
        {
            StatusString = status;
        }

        /// <summary>
        /// Runs on each 1000 ms tick. The state is read only when all three cached values are
        /// valid. On an exception, the message box is shown on a separate task, the failed flag
        /// stops the service, and the device is closed before the disconnect is broadcast.
        /// </summary>
        private void PollingExecuteEvent(object sender, PollingExecuteEventArgs e)
        {
            try
            {
                if (yfiHPDeviceModel.PowerampState.Valid && yfiHPDeviceModel.PreampState.Valid && yfiHPDeviceModel.DivIndex.Valid)
                {                  
                    yfiHPDeviceModel.GetState();
                }
            }
            catch (System.Exception)
            {
                Task.Run(() => { System.Windows.MessageBox.Show("Device Disconnected");});
                e.IsExecutionSuccessful = false;
                yfiDataService.TryCloseDevice();
                BroadcastDeviceDisconnectedMessage();
            }
        }

        /// <summary>
        /// Runs every 500 ms. A failure stops only this service and broadcasts the disconnect; it
        /// does not close the device here.
        /// </summary>
        private void SpectrumExecuteEvent(object sender, PollingExecuteEventArgs e)
        {
            try
            {
                yfiHPDeviceModel.QuerySpectrum();
            }
            catch (System.Exception)
            {
                e.IsExecutionSuccessful = false;
                BroadcastDeviceDisconnectedMessage();
            }
        }

        /// <summary>
        /// A negative result from TryOpenDevice means failure; nothing is started and the code is
        /// returned as it is. On success both pollers start first, then the clock is set, settings
        /// and state are read, and the id is stored.
        /// </summary>
        public int Connect(String id)
        {                      
            int ret = yfiDataService.TryOpenDevice(id);
            if (ret >= 0)
            {
                pollingService = new PollingService();
                pollingService.PollingExecuteEvent += PollingExecuteEvent;
                pollingService.SetInterval(1000);
                pollingService.StopServiceWhenExecuteFailed = true;
                pollingService.Start();

                spectrumService = new PollingService();
                spectrumService.PollingExecuteEvent += SpectrumExecuteEvent;
                spectrumService.SetInterval(500);
                spectrumService.StopServiceWhenExecuteFailed = true;
                spectrumService.Start();

                yfiHPDeviceModel.SetTime();
                yfiHPDeviceModel.GetSettingsString();
                yfiHPDeviceModel.GetState();
                serialNumber = id;
            }
            return ret;
        }

        /// <summary>
        /// An async void method, so callers continue at once; the switches are re-enabled after ms
        /// milliseconds.
        /// </summary>
        private async void DisableSwitchesFor(int ms) 
        {
            SwitchesEnabled = false;
            await Task.Delay(ms);
            SwitchesEnabled = true;
        }
        private async void DisableSwitchesUntilCanceled(int ms_timeout)
        {
            SwitchesEnabled = false;
            SwitchesEnabled = true; 
            
        }

        /// <summary>
        /// Public entry point that the data service calls through the callback set in the
        /// constructor.
        /// </summary>
        public void DisableContent(int ms_timeout)
        {
            DisableSwitchesUntilCanceled(ms_timeout);
        }

        /// <summary>
        /// Handlers are detached before stopping, so no further ticks reach this view model. The
        /// device is closed and the disconnect is broadcast even if Connect never succeeded.
        /// </summary>
        public void Disconnect()
        {
            if (pollingService != null)
            {
                pollingService.PollingExecuteEvent -= PollingExecuteEvent;
                pollingService.Stop();
                pollingService.Dispose();
            }
            if (spectrumService != null)
            {
                spectrumService.PollingExecuteEvent -= SpectrumExecuteEvent;
                spectrumService.Stop();
                spectrumService.Dispose();
            }
            yfiDataService.TryCloseDevice();
            BroadcastDeviceDisconnectedMessage();
        }

        /// <summary>
        /// In stand-alone mode this publishes ConnectDeviceEvent with a null payload. When hosted,
        /// it reports the drop to the controller only if SetPluginControler was called.
        /// </summary>
        private void BroadcastDeviceDisconnectedMessage()
        {
            if (YFiHPDevicePlugin.IsStandAlone)
            {
                eventAggregator.GetEvent<ConnectDeviceEvent>().Publish(null);
            }
            else
            {
                if(pluginController != null)
                    pluginController.DeviceDropped(ThorlabsProduct.SerialNo);
            }
        }
        #endregion
        #region Yfi 15 Commands
        /// <summary>
        /// Resets the model's error flag and status texts to their cleared values: false, "OK" and
        /// empty.
        /// </summary>
        private void ClearErrorCommandExecute()
        {
            yfiHPDeviceModel.ErrorState.SetDiscrete(false);
            yfiHPDeviceModel.ShortStatus.SetDiscrete("OK");
            yfiHPDeviceModel.LongStatus.SetDiscrete("");
        }

        /// <summary>
        /// Nothing happens when no spectrum is selected or "None" is selected. After the delete,
        /// selecting "None" also loads it into the model and writes it to the profile file. Any
        /// error, including one from the delete, is shown in a message box.
        /// </summary>
        private void DeleteRefSpectrumCommandExecute()
        {
            if (RefSpecSelection is null)
            {
                return;
            }
            else if (RefSpecSelection.Contains("None"))
            {
                return;
            }
            try
            {
                File.Delete(RefSpecSelection);
                RefSpecSelection = RefSpecPaths.First(x => x.Contains("None"));
                OnPropertyChanged("RefSpecPaths");
            }
            catch(Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            
        }
        /// <summary>
        /// In auto mode with data, the range is fitted to the X of the first and last spectrum
        /// points, truncated to int, so 1012.7 becomes 1012. The string properties are notified by
        /// hand because the int setters notify only themselves. These direct assignments bypass the
        /// 10-unit gap that only the string setters enforce.
        /// </summary>
        private void ManualScaleXCommandExecute()
        {
            if (ManualZoomX == false && YFiHPModelDevice.OscSpectrumData.Count > 0)
            {
                XMax = (int)YFiHPModelDevice.OscSpectrumData.Last().X;
                XMin = (int)YFiHPModelDevice.OscSpectrumData.First().X;
                OnPropertyChanged("XMaxString");
                OnPropertyChanged("XMinString");
            }
            else
            {
                // The strings mirror the fields, so this branch reapplies the current range.
                XMax = int.Parse(XMaxString);
                XMin = int.Parse(XMinString);
            }
        }
        private void MotorResetCommandExecute()
        {
            yfiHPDeviceModel.MotorReset();
        }

        /// <summary>
        /// The controller is powered down only on Yes; No, Cancel or closing the box does nothing.
        /// </summary>
        private void PowerDownCommandExecute()
        {
            MessageBoxResult result = MessageBox.Show("Are you sure you want to turn off the controller?", "Warning !", MessageBoxButton.YesNoCancel);
            if (result == MessageBoxResult.Yes)
            {
                yfiHPDeviceModel.PowerDown();
            }     
        }

        /// <summary>
        /// Opens a non-modal dialog and passes StoreSpectrum as the callback along with the current
        /// spectrum points; the file is written only when the dialog calls back.
        /// </summary>
        private void SaveRefSpectrumCommandExecute()
        {
            TextEntryDialog spectrumEntryDialog = new TextEntryDialog("Entery reference spectrum filename", StoreSpectrum, YFiHPModelDevice.OscSpectrumData);
            spectrumEntryDialog.Show();
            
        }

        /// <summary>
        /// Overwrites the profile file with the full path, or "None", that the constructor reads at
        /// the next start.
        /// </summary>
        private void SaveSpectrumSelection(string fname)
        {
            //Save the selected spectrum as user profile default
            if (!Directory.Exists(REF_SPEC_DIR))
            {
                Directory.CreateDirectory(REF_SPEC_DIR);
            }
            File.WriteAllText(REF_SPEC_DIR + "\\user_profile.txt", fname);
        }

        /// <summary>
        /// Writes REF_SPEC_DIR\fname.rfspc and replaces any existing file of that name. Each point
        /// becomes an "X,Y\n" line in invariant culture, so (1030.5, 0.25) gives "1030.5,0.25\n".
        /// Each char is cast to a byte, so only single-byte characters come out unchanged.
        /// </summary>
        public void StoreSpectrum(string fname, List<DataPoint> xy)
        {
            string line = "";
            if (!Directory.Exists(REF_SPEC_DIR))
            {
                Directory.CreateDirectory(REF_SPEC_DIR);
            }
            using (FileStream fs = File.Create(REF_SPEC_DIR + "\\" + fname + ".rfspc"))
            {
                foreach(DataPoint s in xy)
                {
                    line = s.X.ToString(CultureInfo.InvariantCulture) + "," + s.Y.ToString(CultureInfo.InvariantCulture) + "\n";
                    for(byte e = 0; e < line.Length; e++)
                    {
                        fs.WriteByte((byte)line[e]);
                    }
                }
            }
            OnPropertyChanged("RefSpecPaths");            
        }

        private void SetPreampStateCommandExecute()
        {

        }

        private void SetPwrampStateCommandExecute()
        {
        }

        /// <summary>
        /// Only on Yes are the switches disabled and the model's soft reset started.
        /// </summary>
        private void SoftResetCommandExecute()
        {
            MessageBoxResult result = MessageBox.Show("Software reset will turn off the laser and reset the                          controller, proceed?", "                          Software Reset Warning", MessageBoxButton.YesNoCancel);
            if (result == MessageBoxResult.Yes)
            {
                DisableSwitchesUntilCanceled(30000);
                yfiHPDeviceModel.ModelSoftReset();
            }            
        }

        #endregion
        #region apearance controllers        
        /// <summary>
        /// False when there is no data service, otherwise the service's own connection flag.
        /// </summary>
        public bool IsConnected()
        {
            return yfiDataService != null && yfiDataService.IsConnected;
        }
        public void UpdatePlot()
        {
        }
        #endregion
    }
}
