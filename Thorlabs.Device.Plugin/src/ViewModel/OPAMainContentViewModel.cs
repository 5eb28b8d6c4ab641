/*
 * Backs the OPA main content view. It resolves the shared data service from the service locator,
 * wraps it in an OPAModel, exposes commands and plot settings, and keeps reference-spectrum files
 * in a fixed folder. Connect opens the device and starts two polling services, one each second for
 * device state and one every half second for the spectrum. A failed state poll or a Disconnect
 * closes the device and reports the drop, either through the event aggregator when standalone or
 * through the plugin controller. The HP and OPA reference selections are saved to user_profile.txt
 * on every change and restored by the constructor.
 */
using Microsoft.Practices.ServiceLocation;
using Meziantou.Framework.Win32;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System.ComponentModel;
using System;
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
using Thorlabs.Device.Shared.PollingService;
using Thorlabs.PluginInterfaces;
using calranix;

namespace Thorlabs.Device.Plugin.ViewModel
{
    public class OPAMainContentViewModel : BindableBase
    {
        #region Constructors

        /// <summary>
        /// Holds *.rfspc reference spectra and user_profile.txt. The constructor, RefSpecPaths,
        /// SaveSpectrumSelection and StoreSpectrum each create the folder if it is missing.
        /// </summary>
        public const string REF_SPEC_DIR = "C:\\Ytterbia_reference_spectra";
      public OPAMainContentViewModel()
      {
            yfiDataService = ServiceLocator.Current.GetInstance<YFiDataService>();
            // The data service calls this delegate when it needs the view's switches disabled.
            yfiDataService.DisableContent = new DisableUntilDelegate(this.DisableContent); 
            yfiHPDeviceModel = new OPAModel(yfiDataService);
            ribbonContentEventHandler = ServiceLocator.Current.GetInstance<RibbonContentEventHandler>();
            eventAggregator.GetEvent<UpdateStatusEvent>().Subscribe(this.OnStatusChange);

            yfiHPDeviceModel.OPAMode.PropertyChanged += OnOPAModeChanged;
            ClearErrorCommand = new DelegateCommand(ClearErrorCommandExecute);

            DeleteRefSpectrumCommand = new DelegateCommand(DeleteRefSpectrumCommandExecute);

            HPSpectrometerSelectionCommand = new DelegateCommand(HPSpectrometerSelectionCommandExecute);

            MCConfigureCommand = new DelegateCommand(MCConfigureCommandExecute);

            MotorResetCommand = new DelegateCommand(MotorResetCommandExecute);

            OPASpectrometerSelectionCommand = new DelegateCommand(OPASpectrometerSelectionCommandExecute);

            PowerDownCommand = new DelegateCommand(PowerDownCommandExecute);

            RunPointingOptiCommand = new DelegateCommand(RunPointingOptiCommandExecute);

            RunTimeOverlapOptiCommand = new DelegateCommand(RunTimeOverlapCommandExecute);

            SaveRefSpectrumCommand = new DelegateCommand(SaveRefSpectrumCommandExecute);

            SetPreampStateCommand = new DelegateCommand(SetPreampStateCommandExecute);

            SetPwrampStateCommand = new DelegateCommand(SetPwrampStateCommandExecute);

            SoftResetCommand = new DelegateCommand(SoftResetCommandExecute);
            OnPropertyChanged("PreampState");

            if (!Directory.Exists(REF_SPEC_DIR))
                Directory.CreateDirectory(REF_SPEC_DIR);
            // The profile holds two newline-separated paths, HP first and OPA second, as written
            // by SaveSpectrumSelection. Any other line count leaves both selections at "None".
            var userState = REF_SPEC_DIR + "\\user_profile.txt";
            if (File.Exists(userState))
            {
                var paths = File.ReadAllText(userState).Split('\n');

                if (paths.Count() != 2)
                    return;

                // A saved path is kept only if the file still exists and its name contains
                // ".rfspc"; otherwise the selection falls back to "None".
                if (File.Exists(paths[1]) && paths[1].Contains(".rfspc"))
                    OPARefSpecSelection = paths[1];
                else
                    OPARefSpecSelection = "None";
                if (File.Exists(paths[0]) && paths[0].Contains(".rfspc"))
                {
                    // OPARefSpecSelection is set before this line, so the profile rewrite
                    // triggered by the RefSpecSelection setter keeps it. Because DisplayHPSpectrum
                    // starts true, the setter also stores this path as the HP selection.
                    RefSpecSelection = paths[0];
                    HPRefSpecSelection = paths[0];
                }
                else
                    HPRefSpecSelection = "None";
                
                
                
            }
        }

      #endregion

      public bool DisplayHPSpectrum
      {
         get => displayHPSpectrum;
         set => SetProperty(ref displayHPSpectrum, value);
      }
      public bool SwitchesEnabled
      {
         get => switchesEnabled;
         set => SetProperty(ref switchesEnabled, value);
      }

      public void SetPluginControler(PluginControler controller)
      {
         pluginController = controller;
      }

      public int XMax
      {
         get => xMax;
         set => SetProperty(ref xMax, value);
      }

      public int XMin
      {
         get => xMin;
         set => SetProperty(ref xMin, value);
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

      /// <summary>
      /// Accepts text only if it parses as an integer at least 10 above XMin. With XMin 1000,
      /// "1005" is ignored and "1010" is stored; unparsable text changes nothing.
      /// </summary>
      public string XMaxString
      {
         get => xMax.ToString();
         set
         {
            if (Int32.TryParse(value, out var val))
               if (val >= XMin + 10)
                  XMax = val;
         }
      }

      /// <summary>
      /// Accepts text only if it parses as an integer at least 10 below XMax. With XMax 1070,
      /// "1060" is stored and "1065" is ignored.
      /// </summary>
      public string XMinString
      {
         get => xMin.ToString();
         set
         {
            if (Int32.TryParse(value, out var val))
            {
               if (val <= XMax - 10)
                  XMin = val;
            }
         }
      }
      #region Commands

      public DelegateCommand ClearErrorCommand { get; private set; }
      public DelegateCommand DeleteRefSpectrumCommand { get; private set; }
      public DelegateCommand HardResetCommand { get; private set; }
      public DelegateCommand HPSpectrometerSelectionCommand { get; private set; }
      public DelegateCommand MCConfigureCommand { get; private set; }
      public DelegateCommand MotorResetCommand { get; private set; }
      public DelegateCommand OPASpectrometerSelectionCommand { get; private set; }
      public DelegateCommand PowerDownCommand { get; private set; }
      public DelegateCommand RunPointingOptiCommand { get; private set; }
      public DelegateCommand RunTimeOverlapOptiCommand { get; private set; }
      public DelegateCommand SaveRefSpectrumCommand { get; private set; }
      public DelegateCommand SetPreampStateCommand { get; private set; }
      public DelegateCommand SetPwrampStateCommand { get; private set; }
      public DelegateCommand SoftResetCommand { get; private set; }

      public OPAModel YFiHPModelDevice => yfiHPDeviceModel;
      private string OPARefSpecSelection = "None";
      private string HPRefSpecSelection = "None";
      /// <summary>
      /// OnOPAModeChanged switches this label between energy and power.
      /// </summary>
      public ValidatedVar<string> WildcardLabelString { get; set; } = new ValidatedVar<string>(false);

      public string YAxisTitleString
      {
         get => yAxisTitleString;
         set => SetProperty(ref yAxisTitleString, value);
      }

      /// <summary>
      /// Recomputed on every read: it lists files whose path contains ".rfspc" and appends "None"
      /// last. Views refresh it when a change is raised for "RefSpecPaths".
      /// </summary>
      public System.Collections.Generic.IEnumerable<string> RefSpecPaths
      {
         get
         {
            // create refspec dir if not exits
            if (!Directory.Exists(REF_SPEC_DIR))
               Directory.CreateDirectory(REF_SPEC_DIR);
            var refSpecPaths = Directory.EnumerateFiles(REF_SPEC_DIR).ToList();
            refSpecPaths.RemoveAll(x => !x.Contains(".rfspc"));
            refSpecPaths.Add("None");
            return refSpecPaths;
         }
      }

      /// <summary>
      /// Loads the spectrum into the model before storing the value, then files it as the HP or OPA
      /// selection according to DisplayHPSpectrum. It then rewrites user_profile.txt as "HP\nOPA",
      /// the format the constructor reads back.
      /// </summary>
      public string RefSpecSelection
      {
         get => refSpecSelection;
         set
         {
            YFiHPModelDevice.LoadRefSpectrum(value);
            SetProperty(ref refSpecSelection, value);
            if (DisplayHPSpectrum)
               this.HPRefSpecSelection = value;
            else
               OPARefSpecSelection = value;
            SaveSpectrumSelection(HPRefSpecSelection + "\n" + OPARefSpecSelection);
         }
      }
      private string referenceLegendString = "1030 Reference";
      public string ReferenceLegendString
      {
         get => referenceLegendString;
         set => SetProperty(ref referenceLegendString, value); 
      }
      private string spectrumLegendString = "1030 Spectrum";
      public string SpectrumLegendString
      {
         get => spectrumLegendString;
         set => SetProperty(ref spectrumLegendString, value); 
      }
      #endregion Commands

      #region Methods
      /// <summary>
      /// Reacts to any property name containing "Val": a true OPA mode shows "OPA Energy" and false
      /// shows "1030 Power".
      /// </summary>
      public void OnOPAModeChanged(object sender, PropertyChangedEventArgs e)
      {
         if (e.PropertyName.Contains("Val"))
         {
            if (yfiHPDeviceModel.OPAMode.Val)
                  WildcardLabelString.SetDiscrete("OPA Energy");
            else
                  WildcardLabelString.SetDiscrete("1030 Power"); 
         }
      }
      private void OnStatusChange(string status)
      {
         StatusString = status;
      }

      /// <summary>
      /// Device state is refreshed only while the power amp state, preamp state and DivIndex are
      /// all valid. An exception from GetState is taken as a lost connection: the poll is marked
      /// failed, which stops the service because StopServiceWhenExecuteFailed is set, and the
      /// device is closed and the drop broadcast.
      /// </summary>
      private void PollingExecuteEvent(object sender, PollingExecuteEventArgs e)
      {
         try
         {
            if (yfiHPDeviceModel.PowerampState.Valid && yfiHPDeviceModel.PreampState.Valid && yfiHPDeviceModel.DivIndex.Valid)
                   yfiHPDeviceModel.GetState();
           }
         catch(Exception ex)// the getstate tells us if we are still connected
         {
            // Task.Run lets the handler go on without waiting for the user to dismiss the box.
            Task.Run(() => MessageBox.Show("Device Disconnected"));
            e.IsExecutionSuccessful = false;
            yfiDataService.TryCloseDevice();
            BroadcastDeviceDisconnectedMessage();
         }
        }

      /// <summary>
      /// Queries the HP or the OPA spectrum according to DisplayHPSpectrum. Any exception marks the
      /// poll failed, which stops this service, and broadcasts the drop without closing the device.
      /// </summary>
      private void SpectrumExecuteEvent(object sender, PollingExecuteEventArgs e)
      {
            try
            {
               if (DisplayHPSpectrum)
                  yfiHPDeviceModel.QuerySpectrum();
               else
                  yfiHPDeviceModel.QueryOPASpectrum();
         }
            catch
            {
                e.IsExecutionSuccessful = false;
                BroadcastDeviceDisconnectedMessage();
         }
      }

      /// <summary>
      /// Returns the data service's open result unchanged. Only a non-negative result starts
      /// polling, sets the model's time and reads its settings and state once. The plugin
      /// controller turns a negative result into an exception.
      /// </summary>
      public int Connect(string id)
      {
         var result = yfiDataService.TryOpenDevice(id);
         if (result >= 0)
         {
            // pollingService setup
            pollingService = new PollingService();
            pollingService.PollingExecuteEvent += PollingExecuteEvent;
            pollingService.SetInterval(1000); 
            pollingService.StopServiceWhenExecuteFailed = true;

            // Each service is started only after its handler, interval and stop-on-failure flag
            // are set.
            pollingService.Start();

            // spectrum pollingService setup
            spectrumService = new PollingService();
            spectrumService.PollingExecuteEvent += SpectrumExecuteEvent;
            spectrumService.SetInterval(500);
            spectrumService.StopServiceWhenExecuteFailed = true;

            spectrumService.Start();
            yfiHPDeviceModel.SetTime();
            yfiHPDeviceModel.GetSettingsString();
            yfiHPDeviceModel.GetState();

         }

         return result;
      }

        /// <summary>
        /// Disables the switches, waits ms milliseconds without blocking and then re-enables them.
        /// It is async void, so callers do not wait for it.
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
      /// The data service's DisableContent delegate points here.
      /// </summary>
      public void DisableContent(int ms_timeout)
      {
         DisableSwitchesUntilCanceled(ms_timeout);
      }
      /// <summary>
      /// Each polling service is unsubscribed, stopped and disposed only if it was created, so this
      /// also runs when Connect never started polling. The device is then closed and the drop
      /// broadcast.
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
      /// When standalone, publishes ConnectDeviceEvent with null. When hosted, tells the plugin
      /// controller, if one is set, that the device with the stored serial number dropped.
      /// </summary>
      private void BroadcastDeviceDisconnectedMessage()
      {
         if (OPADevicePlugin.IsStandAlone)
            eventAggregator.GetEvent<ConnectDeviceEvent>().Publish(null);
         else
         {
            pluginController?.DeviceDropped(ThorlabsProduct.SerialNo);
         }

      }

      /// <summary>
      /// Puts the model back to no error, a short status of "OK" and an empty long status.
      /// </summary>
      private void ClearErrorCommandExecute()
      {
            yfiHPDeviceModel.ErrorState.SetDiscrete(false);
            yfiHPDeviceModel.ShortStatus.SetDiscrete("OK");
            yfiHPDeviceModel.LongStatus.SetDiscrete("");
        }

      /// <summary>
      /// Does nothing when there is no selection or the selection contains "None". Otherwise it
      /// deletes the file, selects the "None" entry, which also rewrites the profile, and refreshes
      /// the path list. Any exception is shown in a message box.
      /// </summary>
      private void DeleteRefSpectrumCommandExecute()
      {
         if (RefSpecSelection == null)
            return; 
         if (RefSpecSelection.Contains("None"))
            return; 
         try
         {
            File.Delete(RefSpecSelection);
            RefSpecSelection = RefSpecPaths.First(x => x.Contains("None"));
            OnPropertyChanged("RefSpecPaths");
         }
         catch (Exception ex)
         {
            MessageBox.Show(ex.ToString());
         }
      }
      private void HPSpectrometerSelectionCommandExecute()
      {
         XMax = 1070; 
         XMin = 1000;
         // The string properties read xMin and xMax directly, so their bound text updates only
         // through these explicit notifications.
         OnPropertyChanged("XMinString");
         OnPropertyChanged("XMaxString");
         // change refspec
         RefSpecSelection = HPRefSpecSelection;
         ReferenceLegendString = "1030 Reference";
         SpectrumLegendString = "1030 Spectrum"; 
         YAxisTitleString = "Power Spectrum [a.u.]";
      }
      /// <summary>
      /// A cancelled prompt does nothing and a password that does not match shows a message. Only a
      /// matching password opens the motion control window for this model.
      /// </summary>
      private void MCConfigureCommandExecute()
      {
         var creds = CredentialManager.PromptForCredentials(IntPtr.Zero, "Enter service password", "Motion Control Access", "Engineering");
            if (creds == null){}
            else if (creds.Password != "<service-password>")
               MessageBox.Show("OOPS! Wrong password!");
         else
         {
            var mc = new View.MotionControl(YFiHPModelDevice);
            mc.Show();
         }
      }
      private void MotorResetCommandExecute()
      {
         yfiHPDeviceModel.MotorReset(); 
      }

      /// <summary>
      /// Sets the plot to 750 to 900, restores the OPA reference selection and switches the labels
      /// to SHG.
      /// </summary>
      private void OPASpectrometerSelectionCommandExecute()
      {
         XMin = 750;
         XMax = 900;
         OnPropertyChanged("XMinString");
         OnPropertyChanged("XMaxString");
         // change refspec
            RefSpecSelection = OPARefSpecSelection;
         ReferenceLegendString = "OPA SHG Reference";
         SpectrumLegendString = "OPA SHG Spectrum";
         YAxisTitleString = "SHG Power Spectrum [a.u.]";
      }

      /// <summary>
      /// Powers down only on a Yes answer; No and Cancel do nothing.
      /// </summary>
      private void PowerDownCommandExecute()
      {
         MessageBoxResult res = MessageBox.Show("Are you sure you want to turn off the controller?", "Warning !", MessageBoxButton.YesNoCancel);
         if (res == MessageBoxResult.Yes)
         {
            yfiHPDeviceModel.PowerDown();
         }
      }

      private void RunPointingOptiCommandExecute()
      {
         // The optimisation starts by setting the model's flag to true.
         yfiHPDeviceModel.RunningPointingOpti.Val = true; 
      }
      private void RunTimeOverlapCommandExecute()
      {
         yfiHPDeviceModel.RunningTimeOverlapOpti.Val = true; 
      }
      private void SaveRefSpectrumCommandExecute()
      {
         // The dialog calls StoreSpectrum with the entered name and the model's OscSpectrumData.
         var dialog = new TextEntryDialog("Entery reference spectrum filename", StoreSpectrum, YFiHPModelDevice.OscSpectrumData);
         dialog.Show();
      }
      /// <summary>
      /// Saves the spectrum selection so upon startup the selectin is recovered 
      /// </summary>
      /// <param name="fname"></param>
      private void SaveSpectrumSelection(string fname)
      {
            // Overwrites the whole file each time; the constructor expects exactly two
            // newline-separated paths.
            if (!Directory.Exists(REF_SPEC_DIR))
            Directory.CreateDirectory(REF_SPEC_DIR);
         File.WriteAllText(REF_SPEC_DIR + "\\user_profile.txt", fname);
      }
      /// <summary>
      /// Writes one "x,y\n" line per point, using invariant-culture numbers, to &lt;fname&gt;.rfspc
      /// and replaces any file of that name. For example, point (1030.5, 0.25) becomes
      /// "1030.5,0.25\n". It then refreshes RefSpecPaths.
      /// </summary>
      public void StoreSpectrum(string fname, System.Collections.Generic.List<DataPoint> xy)
      {
         var data = "";
         if (!Directory.Exists(REF_SPEC_DIR))
            Directory.CreateDirectory(REF_SPEC_DIR);
         using (FileStream fs = File.Create(REF_SPEC_DIR + "\\" + fname + ".rfspc"))
         {
            foreach (var point in xy)
            {
               data = point.X.ToString(CultureInfo.InvariantCulture) + ',' + point.Y.ToString(CultureInfo.InvariantCulture) + '\n';
               for (byte i = 0; i < data.Length; i++)
               {
                  // Each character is written as a single byte.
                  fs.WriteByte(((byte)data[i]));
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

      private void SoftResetCommandExecute()
      {
            MessageBoxResult res = MessageBox.Show("Software reset will turn off the laser and reset the                          controller, proceed?", 
               "                          Software Reset Warning", MessageBoxButton.YesNoCancel);
            // Only a Yes answer resets; 30000 is passed as the timeout in milliseconds.
            if (res == MessageBoxResult.Yes)
            {
                DisableSwitchesUntilCanceled(30000);
                yfiHPDeviceModel.ModelSoftReset();
            }
      }

      /// <summary>
      /// True only when the data service exists and reports a connection.
      /// </summary>
      public bool IsConnected()
      {
         return yfiDataService != null && yfiDataService.IsConnected;
      }

      public void UpdatePlot()
      {

      }

      #endregion

      #region data fields

      /// <summary>
      /// Static fields are resolved once, when the class is first used, so the service locator must
      /// be configured before that.
      /// </summary>
      private static EventAggregator eventAggregator = ServiceLocator.Current.GetInstance<EventAggregator>();
      private static PluginLocalizationService localizationService = PluginLocalizationService.GetInstance();

      

      private YFiDataService yfiDataService;

      private RibbonContentEventHandler ribbonContentEventHandler;
      private PollingService pollingService = null;
      private PollingService spectrumService = null;
      
      private PluginControler pluginController = null;

      /// <summary>
      /// Built in the constructor around the shared data service and exposed as YFiHPModelDevice.
      /// </summary>
      private readonly OPAModel yfiHPDeviceModel;

      private string statusString;
      private string refSpecSelection;

      #endregion
      private string yAxisTitleString = "Power Spectrum [a.u.]";
      /// <summary>
      /// Starts true, so the constructor's reference selections are filed as HP selections.
      /// </summary>
      private bool displayHPSpectrum = true;
      private bool switchesEnabled = true;
      /// <summary>
      /// These defaults match the 1000 to 1070 range that HPSpectrometerSelectionCommandExecute
      /// sets.
      /// </summary>
      private int xMax = 1070;
      private int xMin = 1000;
   }
}
