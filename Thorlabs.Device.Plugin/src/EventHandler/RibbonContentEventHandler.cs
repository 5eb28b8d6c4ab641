/*
 * Handles profile save and load requests arriving through the Prism event aggregator. The
 * constructor subscribes OnSaveProfile and OnLoadProfile. Each one calls a private worker that
 * shows a file dialog and writes or reads a DeviceProfileModel as XML. The worker returns 0 on
 * success, 1 on failure or -1 on cancel, and the handler turns that code into an UpdateStatusEvent
 * message or a message box. The last used folder is kept in the personalization config under
 * "currentDirectory". GetCurrentDirectory reads it to seed both dialogs, and SetCurrentDirectory
 * writes it after a success.
 */
using Microsoft.Practices.ServiceLocation;
using Microsoft.Win32;
using Prism.Events;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using System.Xml.Serialization;
using Thorlabs.Device.Plugin.Event;
using Thorlabs.Device.Plugin.Localization;
using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Shared;

namespace Thorlabs.Device.Plugin.EventHandler
{
    public class RibbonContentEventHandler
    {
        /// <summary>
        /// A rule counts only when its rights contain every bit of this mask; no other right is
        /// tested.
        /// </summary>
        private const FileSystemRights NECESSARY_WRITE_PRIVILEGE = FileSystemRights.Write;

        /// <summary>
        /// Resolved once at type initialization and shared by all instances, so the service locator
        /// must already be configured when this type is first touched.
        /// </summary>
        private static EventAggregator eventAggregator = ServiceLocator.Current.GetInstance<EventAggregator>();

        private static PluginLocalizationService localizationService = PluginLocalizationService.GetInstance();

        /// <summary>
        /// Prism's default Subscribe keeps only a weak reference, so this instance must stay
        /// referenced elsewhere for the handlers to keep firing; each extra instance adds another
        /// subscription.
        /// </summary>
        public RibbonContentEventHandler()
        {
            eventAggregator.GetEvent<SaveProfileEvent>().Subscribe(OnSaveProfile);
            eventAggregator.GetEvent<LoadProfileEvent>().Subscribe(OnLoadProfile);
        }

        /// <summary>
        /// The payload s is ignored. Status 0 publishes the success text, 1 shows the failure box,
        /// and anything else (the -1 from a cancel) publishes an empty string to clear the status.
        /// </summary>
        public void OnSaveProfile(string s)
        {
            DeviceProfileModel profile = new DeviceProfileModel { ProductName = ThorlabsProduct.ProductName, Parameter1 = 1, Parameter2 = 2 };
            int status = SaveProfile(profile);
            if (status == 0)
            {
                eventAggregator.GetEvent<UpdateStatusEvent>().Publish(localizationService.GetLocalizationString(PluginLocalizationKey.SaveProfileSucceeded));
            }
            else if(status == 1)
            {
                // Handlers run on the publishing thread by default, so the box is marshalled to
                // the UI thread; Invoke blocks until it is dismissed.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    MessageBox.Show(localizationService.GetLocalizationString(PluginLocalizationKey.SaveProfileFailed));
                });
            }
            else
            {
                eventAggregator.GetEvent<UpdateStatusEvent>().Publish("");
            }
        }
        /// <summary>
        /// Returns -1 when the dialog is cancelled, 1 when the folder fails the write check or
        /// serialization throws, and 0 when written; only the 0 path stores the folder.
        /// </summary>
        private int SaveProfile(DeviceProfileModel profile)
        {
            var currentDirectory = GetCurrentDirectory();

            XmlSerializer serializer = new XmlSerializer(typeof(DeviceProfileModel));

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.InitialDirectory = currentDirectory;
            dialog.Filter = "Xml files (*.xml)|*.xml;";
            var folderpath = string.Empty;
            // ShowDialog returns bool?, and comparing with true treats both false and null as a
            // cancel.
            if (true != dialog.ShowDialog())
            {
                return -1;
            }

            // Keeps the folder part of the chosen path, e.g. "C:\Data\p.xml" gives "C:\Data".
            folderpath = dialog.FileName.Substring(0, dialog.FileName.LastIndexOf('\\'));
            // Checked before the FileStream is opened, so a folder whose ACL gives no write access
            // fails with 1 without attempting the write.
            if (false == HasWritePrivilege(folderpath))
            {
                return 1;
            }
            try
            {
                // FileMode.Create overwrites an existing file of the same name.
                using (var stream = new FileStream(dialog.FileName, FileMode.Create))
                {
                    serializer.Serialize(stream, profile);
                }
            }
            catch (Exception)
            {
                return 1;
            }
            currentDirectory = dialog.FileName.Substring(0, dialog.FileName.LastIndexOf('\\'));
            SetCurrentDirectory(currentDirectory);
            return 0;
        }
        /// <summary>
        /// Uses the same status mapping as OnSaveProfile; failure here covers unreadable files and
        /// XML that does not deserialize.
        /// </summary>
        public void OnLoadProfile(string s)
        {
            DeviceProfileModel profile;
            int status = LoadProfile(out profile);
            if (status == 0)
            {
                eventAggregator.GetEvent<UpdateStatusEvent>().Publish(localizationService.GetLocalizationString(PluginLocalizationKey.LoadProfileSucceeded));
            }
            else if (status == 1)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    MessageBox.Show(localizationService.GetLocalizationString(PluginLocalizationKey.LoadProfileFailed));
                });
            }
            else
            {
                eventAggregator.GetEvent<UpdateStatusEvent>().Publish("");
            }
        }
        private int LoadProfile(out DeviceProfileModel profile)
        {
            var currentDirectory = GetCurrentDirectory();
            XmlSerializer serializer = new XmlSerializer(typeof(DeviceProfileModel));

            var dialog = new OpenFileDialog();
            dialog.InitialDirectory = currentDirectory;
            dialog.Filter = "Xml files (*.xml)|*.xml;";
            // A cancel leaves profile null and returns -1 without touching the stored folder.
            if (!dialog.ShowDialog().Value)
            {
                profile = null;
                return -1;
            }

            try
            {
                using (FileStream fs = new FileStream(dialog.FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    profile = serializer.Deserialize(fs) as DeviceProfileModel;
                }
            }
            catch (Exception)
            {
                profile = null;
                return 1;
            }
            currentDirectory = dialog.FileName.Substring(0, dialog.FileName.LastIndexOf('\\'));
            SetCurrentDirectory(currentDirectory);
            return 0;
        }
        /// <summary>
        /// The saved folder is used only if it exists and passes the write check; otherwise the
        /// user's Personal folder is returned. This applies to the open dialog too.
        /// </summary>
        private string GetCurrentDirectory()
        {
            string currentDirectory;
            if (ThorlabsProduct.PersonalizationConfig.AppSettings.Settings.AllKeys.Contains("currentDirectory"))
            {
                var savedDir = ThorlabsProduct.PersonalizationConfig.AppSettings.Settings["currentDirectory"].Value;
                currentDirectory = HasWritePrivilege(savedDir) ? savedDir : Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else
            {
                currentDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            return currentDirectory;
        }
        /// <summary>
        /// Returns true only when some Allow rule and no Deny rule grants Write to the current user
        /// or one of its groups. Both explicit and inherited rules are counted. Example: Users
        /// group allowed Write but the user denied Write gives false. A missing directory, null
        /// path or null security also gives false.
        /// </summary>
        private bool HasWritePrivilege(string dirpath)
        {
            bool write = false;
            bool deny = false;
            if (null == dirpath || false == Directory.Exists(dirpath))
            {
                return false;
            }

            var dir = new DirectoryInfo(dirpath);

            var security = dir.GetAccessControl();

            if (null == security)
            {
                return false;
            }
            using var user = WindowsIdentity.GetCurrent();
            // Requesting SecurityIdentifier references lets them be compared directly with
            // user.User and the SIDs in user.Groups.
            var accessRules = security.GetAccessRules(true, true, typeof(SecurityIdentifier));
            foreach (FileSystemAccessRule rule in accessRules.Cast<FileSystemAccessRule>().Where(rule => (rule.IdentityReference.Equals(user.User) || user.Groups.Contains(rule.IdentityReference))
                && ((int)rule.FileSystemRights & (int)NECESSARY_WRITE_PRIVILEGE) == (int)NECESSARY_WRITE_PRIVILEGE))
            {
                switch (rule.AccessControlType)
                {
                    case AccessControlType.Allow:
                        write = true;
                        break;

                    case AccessControlType.Deny:
                        deny = true;
                        break;
                }
            }

            return write && !deny;
        }
        /// <summary>
        /// Updates the key or adds it if absent. Save errors are swallowed, so a failed save only
        /// means the folder is not remembered.
        /// </summary>
        private void SetCurrentDirectory(string currentDirectory)
        {
            var config = ThorlabsProduct.PersonalizationConfig;
            if (config.AppSettings.Settings.AllKeys.Contains("currentDirectory"))
            {
                config.AppSettings.Settings["currentDirectory"].Value = currentDirectory;
            }
            else
            {
                config.AppSettings.Settings.Add("currentDirectory", currentDirectory);
            }

            try
            {
                config.Save(ConfigurationSaveMode.Modified);
            }
            catch (Exception)
            {
            }
        }
    }
}
