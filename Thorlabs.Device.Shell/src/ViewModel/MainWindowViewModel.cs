/*
 * Backs the main window's ribbon, where each command opens a modal dialog owned by the
 * application's main window. Connection state is kept here only for single-device mode: a
 * successful pick stores the serial number and sets IsConnected, and that flag drives the connect
 * button's label and what Connect and Closing do next. All device calls go through the shared
 * CommonServices instance.
 */
using Microsoft.Practices.ServiceLocation;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Thorlabs.Device.Shared.Common;
using Thorlabs.Device.Shell.Localization;
using Thorlabs.Device.Shell.Infrastructure;
using Thorlabs.Device.Shell.View;
using Thorlabs.Device.Shared;
using Thorlabs.Device.Plugin.Event;

namespace Thorlabs.Device.Shell.ViewModel
{
    public class MainWindowViewModel : BindableBase
    {
        public ICommand ConnectionCommand { get; private set; }
        public ICommand SWOptionsCommand { get; private set; }
        public ICommand SWUpdateCommand { get; private set; }
        public ICommand SupportCommand { get; private set; }
        public ICommand HelpCommand { get; private set; }
        public ICommand ClosingCommand { get; private set; }


        /// <summary>
        /// The ribbon button binds to this key, and IsConnected switches it between the connect and
        /// disconnect texts.
        /// </summary>
        public ShellLocalizationKey ConnectButtonLocalizationKind
        {
            get { return connectButtonLocalizationKind; }
            set { this.SetProperty(ref connectButtonLocalizationKind, value); }
        }

        public bool IsConnected
        {
            get { return isConnected; }
            set
            {
                this.SetProperty(ref isConnected, value);

                // The key is reassigned even when SetProperty saw no change, so the label always
                // matches the flag.
                if (value)
                    ConnectButtonLocalizationKind = ShellLocalizationKey.DisconnectRibbonButton;
                else
                    ConnectButtonLocalizationKind = ShellLocalizationKey.ConnectRibbonButton;
            }
        }

        /// <summary>
        /// Only the single-device path sets this, and only while the selection dialog is open.
        /// </summary>
        public bool IsConnecting
        {
            get { return isConnecting; }
            set
            {
                this.SetProperty(ref isConnecting, value);
            }
        }

        private CommonServices commonServices = CommonServices.GetInstance();
        private ShellLocalizationKey connectButtonLocalizationKind = ShellLocalizationKey.ConnectRibbonButton;
        private bool isConnected = false;
        private bool isConnecting = false;
        /// <summary>
        /// Set only after a successful single-device pick, then reused by both disconnect paths.
        /// </summary>
        private string serialNumber;

        public MainWindowViewModel()
        {
            ConnectionCommand = new Prism.Commands.DelegateCommand(ConnectionCommandExecute);
            SWOptionsCommand = new Prism.Commands.DelegateCommand<StackPanel>(SWOptionsCommandExecute);
            SWUpdateCommand = new Prism.Commands.DelegateCommand(SWUpdateCommandExecute);
            SupportCommand = new Prism.Commands.DelegateCommand(SupportCommandExecute);
            HelpCommand = new Prism.Commands.DelegateCommand(HelpCommandExecute);
            ClosingCommand = new Prism.Commands.DelegateCommand(ClosingCommandExecute);
            // A laser that drops out is published as no device: the button goes back to Connect.
            ServiceLocator.Current.GetInstance<EventAggregator>().GetEvent<ConnectDeviceEvent>().Subscribe(device => { if (device == null) IsConnected = false; });
        }

        /// <summary>
        /// Only the single-device path sets IsConnected, so this disconnects just that unit.
        /// Resetting LaserType also affects HelpCommandExecute, which checks it for "OPA".
        /// </summary>
        private void ClosingCommandExecute()
        {
            if (IsConnected)
            {
                commonServices.DisconnectDevice(serialNumber);
                IsConnected = false;
                ThorlabsProduct.LaserType = "FSL1030X";
            }
        }

        private void ConnectionCommandExecute()
        {
            // IsAllowMultiConnection chooses between a connect/disconnect toggle for one unit and
            // a dialog that manages many.
            if (!ThorlabsProduct.IsAllowMultiConnection)
            {
                if (!IsConnected)
                {
                    IsConnecting = true;
                    var window = new SelectSingleDeviceWindow()
                    {
                        Owner = Application.Current.MainWindow
                    };

                    window.ShowDialog();
                    bool? result = window.DialogResult;

                    // Only an accepted dialog connects; cancelling or closing it leaves the state
                    // unchanged.
                    if (result.HasValue && result.Value == true)
                    {
                        serialNumber = window.SerialNumber;
                        commonServices.ConnectDevice(serialNumber);

                        IsConnected = commonServices.GetDeviceDetail(serialNumber).IsConnected;
                    }
                    // This is cleared whatever the dialog returned, so the busy state never
                    // outlives the dialog.
                    IsConnecting = false;
                }
                else
                {
                    commonServices.DisconnectDevice(serialNumber);
                    IsConnected = false;
                }
            }
            else
            {
                // In this mode the dialog's own view model connects and disconnects units, so
                // IsConnected and serialNumber here stay untouched.
                var connectWindow = new SelectDeviceWindow()
                {
                    Owner = Application.Current.MainWindow
                };
                connectWindow.ShowDialog();
            }
        }

        private void SWOptionsCommandExecute(StackPanel sp)
        {
            String runtimeHours;
            // GetPOH returns runtime hours as comma-separated text, which is split below.
            runtimeHours = commonServices.GetPOH();

            var window = new OptionWindow()
            {
                Owner = Application.Current.MainWindow,
            };

            window.GetSettingsString = new DelGetSettingsString(commonServices.GetSettingsString);
            window.SetSettingsString = new DelSetSettingsString(commonServices.SetSettingsString);
            window.SetTimeOverlapReference = new DelSetSettingsString(commonServices.SetTimeOverlapReference);
            window.GetLogFile = new DelGetLogFile(commonServices.GetLogFile);

            // The runtime text is shown only when at least three fields exist, for example
            // "120,80,40" becomes OSC 120 hr, Preamp 80 hr and Pwramp 40 hr. Shorter text leaves
            // the window without runtime lines.
            if (runtimeHours.Split(',').Length >= 3)
            {
                window.UpdatePOH("OSC Runtime = " + runtimeHours.Split(',')[0] + " hr" +
                                 "\r\nPreamp Runtime = " + runtimeHours.Split(',')[1] + " hr" +
                                 "\r\nPwramp Runtime = " + runtimeHours.Split(',')[2] + " hr");
            }

            window.ShowDialog();
        }

        private void SWUpdateCommandExecute()
        {
            var window = new UpdateWindow()
            {
                Owner = Application.Current.MainWindow,
            };

            window.ShowDialog();
        }

        private void SupportCommandExecute()
        {
            var window = new SupportWindow()
            {
                Owner = Application.Current.MainWindow,
            };

            window.ShowDialog();
        }

        private void HelpCommandExecute()
        {
            var window = new HelpWindow()
            {
                Owner = Application.Current.MainWindow,
            };

            // The match is case-sensitive; any other laser type leaves HWType at the window's
            // default.
            if (ThorlabsProduct.LaserType.Contains("OPA"))
                window.HWType = HelpWindow.HelpWindowProductType.FSL1030OPA;

            window.ShowDialog();
        }
    }
}
