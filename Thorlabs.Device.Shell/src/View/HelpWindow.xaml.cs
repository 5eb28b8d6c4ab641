/*
 * Shows product help: a link either opens its own web address or carries a keyword that picks the
 * online manual for the laser model in HWType, or one of the local SDK sample and licence folders.
 * HWType defaults to FSL1030X1. A folder link falls back to the application base directory when
 * its folder is absent, and any exception while starting the shell is caught and ignored.
 */
using System;
using System.Diagnostics;
using System.Windows.Navigation;
using Telerik.Windows.Controls;

namespace Thorlabs.Device.Shell.View
{
    /// <summary>
    /// HelpWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HelpWindow : RadWindow
    {
        public enum HelpWindowProductType
        {
            FSL1030X1,
            FSL1030X2,
            FSL1030OPA
        }
        /// <summary>
        /// This is read only when the Manual link is clicked, so a change while the window is open
        /// applies on the next click.
        /// </summary>
        public HelpWindowProductType HWType { get; set; } = HelpWindowProductType.FSL1030X1;

        /// <summary>
        /// This path is relative to the application base directory, which ends in a separator, so a
        /// base of C:\App\bin\ gives C:\App\bin\..\Sample\..., a folder under C:\App.
        /// </summary>
        private string cppSDKFolder = @"..\Sample\Thorlabs_DeviceX_C++SDK";
        private string labViewSDKFolder = @"..\Sample\Thorlabs_DeviceX_LabVIEWSDK";
        private string pythonSDKFolder = @"..\Sample\Thorlabs_DeviceX_PythonSDK";
        private string licenseFolder = @"..\License";
        public HelpWindow()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The link's absolute address goes to the shell, which opens it with the default
            // handler; marking the event handled stops the hyperlink from navigating itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void Hyperlink_OpenFolder(object sender, RequestNavigateEventArgs e)
        {
            string folderPath = "";

            try
            {
                // The link's URI text is a plain keyword matched exactly; any other text matches
                // no case, so nothing opens.
                switch (e.Uri.ToString())
                {
                    case "Manual":
                        switch (this.HWType)
                        {
                            case HelpWindowProductType.FSL1030X1:
                            // FSL1030X2 and any unlisted value share the FSL1030X1 manual; only
                            // FSL1030OPA gets its own.
                            case HelpWindowProductType.FSL1030X2:
                            default:
                                Process.Start(new ProcessStartInfo("https://manuals.example/_sd.cfm?fileName=TTN286794-D02.pdf&partNumber=FSL1030X1"));
                                break;
                            case HelpWindowProductType.FSL1030OPA:
                                Process.Start(new ProcessStartInfo("https://manuals.example/_sd.cfm?fileName=TTN309574-D02.pdf&partNumber=FSLOPAX1"));
                                break;
                        }
                        break;
                    case "CPPSDK":
                        folderPath = AppDomain.CurrentDomain.BaseDirectory + cppSDKFolder;
                        // Starting a directory path opens it in the file browser; if the sample
                        // folder is missing, the base directory opens instead, so the click still
                        // shows a folder.
                        if (System.IO.Directory.Exists(folderPath)) { Process.Start(folderPath); }
                        else { Process.Start(AppDomain.CurrentDomain.BaseDirectory); }
                        break;
                    case "LabViewSDK":
                        folderPath = AppDomain.CurrentDomain.BaseDirectory + labViewSDKFolder;
                        if (System.IO.Directory.Exists(folderPath)) { Process.Start(folderPath); }
                        else { Process.Start(AppDomain.CurrentDomain.BaseDirectory); }
                        break;
                    case "PythonSDK":
                        folderPath = AppDomain.CurrentDomain.BaseDirectory + pythonSDKFolder;
                        if (System.IO.Directory.Exists(folderPath)) { Process.Start(folderPath); }
                        else { Process.Start(AppDomain.CurrentDomain.BaseDirectory); }
                        break;
                    case "License":
                        folderPath = AppDomain.CurrentDomain.BaseDirectory + licenseFolder;
                        if (System.IO.Directory.Exists(folderPath)) { Process.Start(folderPath); }
                        else { Process.Start(AppDomain.CurrentDomain.BaseDirectory); }
                        break;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
