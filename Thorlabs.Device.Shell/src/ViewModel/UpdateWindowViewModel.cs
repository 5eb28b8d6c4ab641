/*
 * Backs the update dialog. RefreshCommandExecute reads the update server's version file (the
 * UpdateAddress setting), an XML list of <Product Name="..." Version="..." File="..."/>, and
 * compares the entry for this product with the running version; the download's File is relative
 * to the version file's address. DownloadCommand saves the file into the user's Downloads folder,
 * showing its progress; CancelDownload stops it and the partial file is removed.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml.Linq;
using Prism.Commands;
using Prism.Mvvm;
using Thorlabs.Device.Shared;
using Thorlabs.Device.Shell.Localization;
using Thorlabs.Device.Shell.Properties;

namespace Thorlabs.Device.Shell.ViewModel
{
    public class UpdateWindowViewModel : BindableBase
    {
        public ICommand RefreshCommand { get; private set; }
        public ICommand DownloadCommand { get; private set; }

        public string CurrentVersion
        {
            get { return ThorlabsProduct.Version; }
        }

        public string ProductInfoUrl
        {
            get { return ThorlabsProduct.ProductInfoUrl; }
        }

        public string LatestVersion
        {
            get { return latestVersion; }
            set { this.SetProperty(ref latestVersion, value); }
        }

        public string Status
        {
            get { return status; }
            set { this.SetProperty(ref status, value); }
        }

        public bool CanDownload
        {
            get { return canDownload; }
            set { this.SetProperty(ref canDownload, value); }
        }

        public int DownloadProgress
        {
            get { return downloadProgress; }
            set { this.SetProperty(ref downloadProgress, value); }
        }

        private LocalizationService localizationService = LocalizationService.GetInstance();
        private string latestVersion = "";
        private string status = "";
        private bool canDownload = false;
        private int downloadProgress = 0;
        private Uri downloadUri;
        private WebClient downloadClient;

        public UpdateWindowViewModel()
        {
            RefreshCommand = new DelegateCommand(() => RefreshCommandExecute());
            DownloadCommand = new DelegateCommand(DownloadCommandExecute);
        }

        /// <summary>The returned task ends when the status is known.</summary>
        public async Task RefreshCommandExecute()
        {
            CanDownload = false;
            LatestVersion = "";
            string versionFile;
            try
            {
                using (WebClient client = new WebClient())
                    versionFile = await client.DownloadStringTaskAsync(Settings.Default.UpdateAddress);
            }
            catch (WebException)
            {
                Status = localizationService.GetLocalizationString(ShellLocalizationKey.ServerUnavailable);
                return;
            }

            try
            {
                XElement product = XDocument.Parse(versionFile).Root.Elements("Product")
                                            .FirstOrDefault(p => (string)p.Attribute("Name") == ThorlabsProduct.ProductName);
                if (product == null)
                {
                    Status = localizationService.GetLocalizationString(ShellLocalizationKey.NoSoftwareAvailable);
                    return;
                }
                Version latest = new Version((string)product.Attribute("Version"));
                downloadUri = new Uri(new Uri(Settings.Default.UpdateAddress), (string)product.Attribute("File"));
                LatestVersion = latest.ToString();
                CanDownload = latest > new Version(CurrentVersion);
                Status = localizationService.GetLocalizationString(CanDownload ? ShellLocalizationKey.CanUpdate : ShellLocalizationKey.NoNeedToUpdate);
            }
            catch (Exception)
            {
                Status = localizationService.GetLocalizationString(ShellLocalizationKey.ParsingError);
            }
        }

        private async void DownloadCommandExecute()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, Path.GetFileName(downloadUri.LocalPath));
            CanDownload = false;
            DownloadProgress = 0;
            downloadClient = new WebClient();
            downloadClient.DownloadProgressChanged += (s, e) => DownloadProgress = e.ProgressPercentage;
            try
            {
                await downloadClient.DownloadFileTaskAsync(downloadUri, file);
                Status = localizationService.GetLocalizationString(ShellLocalizationKey.DownloadCompleted) + " " + file;
            }
            catch (WebException)
            {
                File.Delete(file);
                Status = localizationService.GetLocalizationString(ShellLocalizationKey.DownloadError);
                CanDownload = true;
            }
            finally
            {
                downloadClient.Dispose();
                downloadClient = null;
            }
        }

        public void CancelDownload()
        {
            if (downloadClient != null)
                downloadClient.CancelAsync();
        }
    }
}
