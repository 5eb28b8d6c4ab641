/*
 * View model for the main device panel: it opens the device through a data service, polls state
 * every second and the spectrum every half second, and exposes commands, the plot X range and
 * reference-spectrum selection to the view. Connect starts both pollers only after the device
 * opens. A failed poll stops its poller and reports the device as dropped, either on the event
 * aggregator when stand-alone or to the plugin controller. Reference spectra are .rfspc text files
 * in one fixed folder, where user_profile.txt remembers the last selected path so the constructor
 * can restore it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using Microsoft.Practices.ServiceLocation;

using Prism.Commands;
using Prism.Events;

using calranix;

using Thorlabs.Device.Plugin.Event;
using Thorlabs.Device.Plugin.EventHandler;
using Thorlabs.Device.Plugin.Localization;
using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Plugin.Plugin;
using Thorlabs.Device.Shared;
using Thorlabs.Device.Shared.Common;
using Thorlabs.Device.Shared.PollingService;
using Thorlabs.PluginInterfaces;

namespace Thorlabs.Device.Plugin.ViewModel
{	
	public class X2MainContentViewModel : Prism.Mvvm.BindableBase
	{
		#region Data Members
		/// <summary>
		/// Static, so both are resolved once when the type is first used; the service locator must
		/// already be set up by then.
		/// </summary>
		private static PluginLocalizationService localizationService = PluginLocalizationService.GetInstance();
		private static EventAggregator eventAggregator = ServiceLocator.Current.GetInstance<EventAggregator>();
		
		/// <summary>
		/// Holds the reference spectrum files and user_profile.txt; each method here that uses it
		/// creates it when missing.
		/// </summary>
		public const string REF_SPEC_DIR = @"C:\Ytterbia_reference_spectra";

		private YFiDataService yfiDataService;

		private RibbonContentEventHandler ribbonContentEventHandler;

		private PollingService pollingService;
		/// <summary>
		/// Second poller, for spectrum data only; both are created in Connect and stopped in
		/// Disconnect.
		/// </summary>
		private PollingService spectrumService;

		private PluginControler pluginController;

        private readonly YFiHPModel yfiHPDeviceModel;

        private string serialNumber;

        private bool switchesEnabled = true;
        public bool SwitchesEnabled
        {
            get
            {
                return switchesEnabled;
            }
            set
            {           
                SetProperty(ref switchesEnabled, value);
            }
        }

        private string statusString;

        private bool manualZoomX = true;
        public bool ManualZoomX
        {
            get
            {
                return manualZoomX;
            }
            set
            {
                SetProperty(ref manualZoomX, value);
            }
        }

        /// <summary>
        /// The X range starts at 1000 to 1070 until the user or auto scaling changes it.
        /// </summary>
        private int xMax = 1070;
        public int XMax
        {
            get
            {
                return xMax;
            }
            set
            {
                SetProperty(ref xMax, value);
            }
        }

        private int xMin = 1000;
        public int XMin
        {
            get
            {
                return xMin;
            }
            set
            {
                SetProperty(ref xMin, value);
            }
        }

        public string StatusString
        {
            get => statusString;
            set
            {
                if (statusString == value) return;
                SetProperty(ref statusString, value);
            }
        }

        public string XMaxString
        {
            get
            {
                return xMax.ToString();
            }
            set
            {
                int t;
                if (int.TryParse(value, out t))
                {
                    // Rejects values closer than 10 above XMin; with XMin 1000, "1005" is ignored
                    // and "1010" is taken. Unparsable text is ignored too, leaving XMax unchanged.
                    if (t >= XMin + 10)
                    {
                        XMax = t;
                    }
                }
            }
        }

        public string XMinString
        {
            get
            {
                return xMin.ToString();
            }
            set
            {
                int t;
                if (int.TryParse(value, out t))
                {
                    // Same 10-unit gap from the other side: with XMax 1070, XMin can be at most
                    // 1060.
                    if (t <= (XMax - 10))
                    {
                        XMin = t;
                    }
                }
            }
        }

        public IEnumerable<string> RefSpecPaths
        {
            get
            {
                if(!Directory.Exists(REF_SPEC_DIR))
                {
                    Directory.CreateDirectory(REF_SPEC_DIR);
                }

                // Rebuilt on each read: full paths in the folder are listed, those without
                // ".rfspc" are dropped, and a "None" entry is appended, so the list is never
                // empty.
                List<string> refSpecPaths = Directory.EnumerateFiles(REF_SPEC_DIR).ToList();

                //only show these files
                refSpecPaths.RemoveAll(x => !x.Contains(".rfspc"));
                refSpecPaths.Add("None");
                return refSpecPaths;
            }
        }

        private string refSpecSelection; 
        public string RefSpecSelection
        {
            get
            {
                return refSpecSelection;
            }

            set
            {
                // The model loads the chosen file before the choice is written to user_profile.txt
                // and stored; "None" is passed on the same way.
                YFiHPModelDevice.LoadRefSpectrum(value);

                SaveSpectrumSelection(value);

                SetProperty(ref refSpecSelection, value);
            }
        }

		#region Commands
		public DelegateCommand ClearErrorCommand
		{
			get;
			private set;
		}

        public DelegateCommand DeleteRefSpectrumCommand
        {
            get;
            private set;
        }

		public DelegateCommand HardResetCommand
		{
			get;
			private set;
		}

		public DelegateCommand ManualScaleXCommand
		{
			get;
			private set;
		}

        public DelegateCommand MotorResetCommand
        {
            get;
            private set;
        }

		public DelegateCommand PowerDownCommand
		{
			get;
			private set;
		}

        public DelegateCommand SaveRefSpectrumCommand
        {
            get;
            private set;
        }

        public DelegateCommand SetPreampStateCommand
        {
            get;
            private set;
        }

        public DelegateCommand SetPwrampStateCommand
        {
            get;
            private set;
        }

		public DelegateCommand SoftResetCommand
		{
			get;
			private set;
		}
		#endregion Commands

        public YFiHPModel YFiHPModelDevice
        {
            get => yfiHPDeviceModel;
        }

		#endregion Data Members


		#region Constructors
		public X2MainContentViewModel()
		{
			string fname = "";

			yfiDataService = ServiceLocator.Current.GetInstance<YFiDataService>();
			// Gives the data service a callback into this view model before the model that uses
			// the service is built.
			yfiDataService.DisableContent = DisableContent;

			yfiHPDeviceModel = new YFiHPModel(yfiDataService);

			ribbonContentEventHandler = ServiceLocator.Current.GetInstance<RibbonContentEventHandler>();

			eventAggregator.GetEvent<UpdateStatusEvent>().Subscribe(OnStatusChange);

			// Build Commands
			ClearErrorCommand = new DelegateCommand(ClearErrorCommandExecute);
			DeleteRefSpectrumCommand = new DelegateCommand(DeleteRefSpectrumCommandExecute);
			ManualScaleXCommand = new DelegateCommand(ManualScaleXCommandExecute);
			MotorResetCommand = new DelegateCommand(MotorResetCommandExecute);
			PowerDownCommand = new DelegateCommand(PowerDownCommandExecute);
			SaveRefSpectrumCommand = new DelegateCommand(SaveRefSpectrumCommandExecute);
			SetPreampStateCommand = new DelegateCommand(SetPreampStateCommandExecute);
			SetPwrampStateCommand = new DelegateCommand(SetPwrampStateCommandExecute);
			SoftResetCommand = new DelegateCommand(SoftResetCommandExecute);

			OnPropertyChanged("PreampState");
			// ManualZoomX starts true, so this call only reparses the default range.
			ManualScaleXCommandExecute();

			if(!Directory.Exists(REF_SPEC_DIR))
			{
				Directory.CreateDirectory(REF_SPEC_DIR);
			}

			// Without user_profile.txt nothing is selected and RefSpecSelection stays null.
			if (File.Exists(REF_SPEC_DIR + "\\user_profile.txt"))
			{
				fname = File.ReadAllText(REF_SPEC_DIR + "\\user_profile.txt");
				// A saved path is reused only if the file still exists and its name contains
				// ".rfspc".
				if(File.Exists(fname) && fname.Contains(".rfspc"))
				{
					RefSpecSelection = fname;
				}
				else if (RefSpecPaths.Count() > 0)
				{
					// RefSpecPaths always holds "None", so this branch runs whenever the saved
					// path is unusable. The newest file by write time wins; "None" normally names
					// no file, so it sorts last and is chosen only when the folder has no spectra.
					// Going through the setter reloads the spectrum and rewrites user_profile.txt.
					fname = RefSpecPaths.OrderByDescending(x => File.GetLastWriteTimeUtc(x).Ticks).First();
					RefSpecSelection = fname;
				}
			}
		}
		#endregion Constructors

		public void SetPluginControler( PluginControler controller)
		{
			pluginController = controller;
		}

		private void OnStatusChange( string status)
		{
			StatusString = status;
		}

		private void PollingExecuteEvent(object sender, PollingExecuteEventArgs e)
		{
			try
			{
				// State is read only while PowerampState, PreampState and DivIndex all report
				// Valid; otherwise the tick does nothing.
				if (yfiHPDeviceModel.PowerampState.Valid && yfiHPDeviceModel.PreampState.Valid && yfiHPDeviceModel.DivIndex.Valid)
				{
					yfiHPDeviceModel.GetState();
				}
		}
			catch (Exception)
			{
				// The message box runs on a pool thread so this handler goes on at once to mark
				// the failure, close the device and report the drop.
				Task.Run(() =>
				{
					MessageBox.Show("Device Disconnected");
				});
				// With StopServiceWhenExecuteFailed set in Connect, marking the tick failed stops
				// this poller.
				e.IsExecutionSuccessful = false;
				yfiDataService.TryCloseDevice();
				BroadcastDeviceDisconnectedMessage();
				return;
			}
		}

		private void SpectrumExecuteEvent(object sender, PollingExecuteEventArgs e)
		{
			try
			{
				yfiHPDeviceModel.QuerySpectrum();
			}
			catch (Exception)
			{
				// Unlike the state poller, a spectrum failure does not close the device; it only
				// stops this poller and reports the drop.
				e.IsExecutionSuccessful = false;
				BroadcastDeviceDisconnectedMessage();
				return;
			}
		}

		#region Methods

		#region Public Methods

		public int Connect(string id)
		{
			// A negative result means the device did not open; then no poller starts, serialNumber
			// is left unchanged and the value is returned as is.
			int ret = yfiDataService.TryOpenDevice(id);

			if (ret >= 0)
			{
				// Start polling service
				pollingService = new PollingService();
				pollingService.PollingExecuteEvent += new EventHandler<PollingExecuteEventArgs>(PollingExecuteEvent);
				// State poll every 1000 ms and spectrum poll every 500 ms; each stops itself after
				// its first failed tick.
				pollingService.SetInterval(1000);
				pollingService.StopServiceWhenExecuteFailed = true;
				pollingService.Start();

				spectrumService = new PollingService();
				spectrumService.PollingExecuteEvent += new EventHandler<PollingExecuteEventArgs>(SpectrumExecuteEvent);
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
		/// async void: the call returns at the await, and SwitchesEnabled comes back true after the
		/// delay without the caller waiting.
		/// </summary>
		private async void DisableSwitchesFor(int ms)
		{
			SwitchesEnabled = false;

			await Task.Delay(ms);

			SwitchesEnabled = true;
		}

		private async void DisableSwitchesUntilCanceled( int ms_timeout)
		{
			SwitchesEnabled = false;

			SwitchesEnabled = true;
		}

		/// <summary>
		/// Given to the data service as its DisableContent callback in the constructor.
		/// </summary>
		public void DisableContent(int ms_timeout)
		{
			DisableSwitchesUntilCanceled(ms_timeout);
		}

		public void Disconnect()
		{
			//stop polling service
			if (pollingService != null)
			{
				// Either poller may be null if Connect never succeeded; handlers are detached
				// before stopping so no later tick reaches this view model.
				pollingService.PollingExecuteEvent -= this.PollingExecuteEvent;
				pollingService.Stop();
				pollingService.Dispose();
			}

			if (spectrumService != null)
			{
				spectrumService.PollingExecuteEvent -= this.SpectrumExecuteEvent;
				spectrumService.Stop();
				spectrumService.Dispose();
			}

			// Close the device
			yfiDataService.TryCloseDevice();

			// Disconnect reports the device as dropped even when it was never opened.
			BroadcastDeviceDisconnectedMessage();
		}

		#endregion Public Methods
		#region Private Methods
		private void BroadcastDeviceDisconnectedMessage()
		{
			// Stand-alone mode publishes a null ConnectDeviceEvent; hosted mode tells the plugin
			// controller, using ThorlabsProduct.SerialNo rather than the stored serialNumber. If
			// neither applies, nothing is reported.
			if (X2DevicePlugin.IsStandAlone)
			{
				// Not loaded from the host viewer - set stand alone
				eventAggregator.GetEvent<ConnectDeviceEvent>().Publish(null);
			}

			else if (pluginController != null)
			{
				pluginController.DeviceDropped(ThorlabsProduct.SerialNo);
			}
		}

		private void ClearErrorCommandExecute()
		{
            // Resets the model's error flag to false, short status to "OK" and long status to
            // empty.
            yfiHPDeviceModel.ErrorState.SetDiscrete(false);
            yfiHPDeviceModel.ShortStatus.SetDiscrete("OK");
            yfiHPDeviceModel.LongStatus.SetDiscrete("");
        }

        private void DeleteRefSpectrumCommandExecute()
        {
            // Nothing is deleted with no selection or with any path containing "None", which
            // covers the "None" entry.
            if (RefSpecSelection == null)
            {
                return;
            }else if (RefSpecSelection.Contains("None"))
            {
                return;
            }

            try
            {
                File.Delete(RefSpecSelection);
                // Selecting "None" through the setter also loads it in the model and saves it to
                // user_profile.txt; if File.Delete throws, the selection stays and the error text
                // is shown.
                RefSpecSelection = RefSpecPaths.First(x => x.Contains("None"));
                OnPropertyChanged(nameof(RefSpecPaths));
            }
            catch(Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

		private void ManualScaleXCommandExecute()
		{
            // Auto mode with data takes the range from the first and last spectrum points, cut to
            // int: X from 1010.7 to 1065.2 gives 1010 to 1065, with no 10-unit gap check.
            // Otherwise the current range is reparsed from its text form.
            if (ManualZoomX == false && yfiHPDeviceModel.OscSpectrumData.Count > 0)
            {
                XMax = (int)yfiHPDeviceModel.OscSpectrumData.Last().X;
                XMin = (int)yfiHPDeviceModel.OscSpectrumData[0].X;
                // Setting XMax and XMin raises only their own change, so the text properties are
                // notified here.
                OnPropertyChanged(nameof(XMaxString));
                OnPropertyChanged(nameof(XMinString));
            }
            else
            {
                XMax = int.Parse(XMaxString);
                XMin = int.Parse(XMinString);
            }
		}
			
        private void MotorResetCommandExecute()
        {
            yfiHPDeviceModel.MotorReset();
        }

		private void PowerDownCommandExecute()
		{
            // Only Yes powers down; No and Cancel do nothing.
            MessageBoxResult result = MessageBox.Show("Are you sure you want to turn off the controller?","Warning !",MessageBoxButton.YesNoCancel);
            if (result == MessageBoxResult.Yes)
            {
                yfiHPDeviceModel.PowerDown();
            }
		}

        private void SaveRefSpectrumCommandExecute()
        {
            TextEntryDialog dialog;
            // The dialog gets StoreSpectrum as its callback along with the model's current
            // spectrum points.
            dialog = new TextEntryDialog("Entery reference spectrum filename", StoreSpectrum, YFiHPModelDevice.OscSpectrumData);
            dialog.Show();
        }

        private void SaveSpectrumSelection(string fname)
        {
            if (!Directory.Exists(REF_SPEC_DIR))
            {
                Directory.CreateDirectory(REF_SPEC_DIR);
            }

            // Overwrites the file with just the path, which the constructor reads back to restore
            // the selection.
            File.WriteAllText(REF_SPEC_DIR + "\\user_profile.txt", fname);
        }

        public void StoreSpectrum(string fname, List<OxyPlot.DataPoint> xy)
        {
            string buffer = "";

            if (!Directory.Exists(REF_SPEC_DIR))
            {
                Directory.CreateDirectory(REF_SPEC_DIR);
            }

            // File.Create replaces any existing file of the same name.
            using (FileStream fs = File.Create(REF_SPEC_DIR + "\\" + fname + ".rfspc"))
            {
                foreach (var point in xy)
                {
                    // Each point becomes one line "x,y\n" in invariant culture, so (1030.5, 0.25)
                    // gives "1030.5,0.25\n"; each character is written as one byte.
                    buffer = point.X.ToString(CultureInfo.InvariantCulture) + "," + point.Y.ToString(CultureInfo.InvariantCulture) + "\n";
                    for (byte i = 0; i < buffer.Length; i++)
                    {
                        fs.WriteByte(((byte)buffer[i]));
                    }
                }
            }

            // Notifies the list so the new file appears in RefSpecPaths.
            OnPropertyChanged(nameof(RefSpecPaths));
        }
        
        private void SetPreampStateCommandExecute()
        {
        }

        private void SetPwrampStateCommandExecute()
        {
        }

        private void SoftResetCommandExecute()
        {
            MessageBoxResult result = MessageBox.Show("Software reset will turn off the laser and reset the                          controller, proceed?", "                          Software Reset Warning", MessageBoxButton.YesNoCancel);
            // Only Yes starts the reset.
            if (result == MessageBoxResult.Yes )
            {   
                DisableSwitchesUntilCanceled(30000);
                yfiHPDeviceModel.ModelSoftReset();
            }
        }
        #endregion Private Methods

        public bool IsConnected()
        {
			// False when the data service was not resolved or reports no connection.
			if(yfiDataService != null && yfiDataService.IsConnected)
			{
				return true;
			}

            return false;
        }

		public void UpdatePlot()
		{
		}
        #endregion Methods
    }
}
