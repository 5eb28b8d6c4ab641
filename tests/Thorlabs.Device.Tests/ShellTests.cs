/*
 * Tests the shell: device discovery and detail caching through the shared CommonServices, the
 * Chinese and English texts of its localization service, and the update window's refresh against a
 * local HTTP update server from UpdateServerHost, one theory row per outcome.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using LaserController;
using Thorlabs.Device.Shared;
using Thorlabs.Device.Shared.Common;
using Thorlabs.Device.Shared.Localization;
using Thorlabs.Device.Shell.Infrastructure;
using Thorlabs.Device.Shell.Localization;
using Thorlabs.Device.Shell.ViewModel;
using UpdateServer;
using Xunit;

namespace Thorlabs.Device.Tests
{
    public class ShellDeviceTests
    {
        /// <summary>
        /// Static readonly, so the entry is created once when the class is first used and every
        /// test shares it and the detail objects it keeps.
        /// </summary>
        private static readonly CommonServices services = CreateServices();

        private static CommonServices CreateServices()
        {
            // As the Shell's InitializeModules does, once per process.
            CommonServices services = CommonServices.GetInstance();
            services.CreateEntry();
            return services;
        }

        [Fact]
        public void FindsTheLasers_KeepsTheirDetailsAcrossRefreshes_DropsOneThatWentAway()
        {
            // The networked laser is the stand-in's second one on this machine.
            Thorlabs.Device.Plugin.Properties.Settings.Default.NetworkAddress = "localhost";
            using (var local = new LaserControllerHost("FSL1030X1", "L0001001", 50000))
            using (var networked = new LaserControllerHost("FSLOPAX1", "L0001002", 50001))
            {
                local.Start();
                networked.Start();

                // Sorted by serial so the checks don't depend on the order the list comes back in.
                DeviceDetail[] first = services.GetAllDevicesDetailList().OrderBy(d => d.SerialNumber).ToArray();
                Assert.Equal(new[] { "L0001001", "L0001002" }, first.Select(d => d.SerialNumber));
                Assert.Equal(new[] { "FSL1030X1", "FSLOPAX1" }, first.Select(d => d.Product));
                Assert.Equal(new[] { "127.0.0.1", "localhost" }, first.Select(d => d.Port));
                // Marked connected so the next refresh can show it keeps both the detail object
                // and its state.
                first[0].IsConnected = true;

                DeviceDetail[] again = services.GetAllDevicesDetailList().OrderBy(d => d.SerialNumber).ToArray();
                // A refresh reuses the existing detail objects for lasers still present.
                Assert.Same(first[0], again[0]);
                Assert.Same(first[1], again[1]);
                Assert.True(again[0].IsConnected);

                networked.Stop();
                // With the networked host stopped, the refresh drops its detail and
                // GetDeviceDetail no longer finds its serial.
                DeviceDetail remaining = Assert.Single(services.GetAllDevicesDetailList());
                Assert.Same(first[0], remaining);
                Assert.Same(first[0], services.GetDeviceDetail("L0001001"));
                Assert.Null(services.GetDeviceDetail("L0001002"));
                // The services object is shared, so the connection mark is cleared for later
                // tests.
                first[0].IsConnected = false;
            }
        }
    }

    public class ShellLocalizationTests
    {
        [Fact]
        public void ShellTextsSwitchToChineseAndBack()
        {
            var manager = LocalizationManager.GetInstance();
            var service = LocalizationService.GetInstance();
            manager.AddListener(service); // as the Shell's CreateShell does
            // Every key except Empty must have both texts.
            var keys = Enum.GetValues(typeof(ShellLocalizationKey)).Cast<ShellLocalizationKey>().Where(k => k != ShellLocalizationKey.Empty).ToList();
            try
            {
                manager.SetLanguage("English");
                var english = keys.ToDictionary(k => k, k => service.GetLocalizationString(k));
                manager.SetLanguage("Chinese");
                var chinese = keys.ToDictionary(k => k, k => service.GetLocalizationString(k));

                Assert.Equal("Connect", english[ShellLocalizationKey.ConnectRibbonButton]);
                Assert.Equal("连接", chinese[ShellLocalizationKey.ConnectRibbonButton]);
                foreach (var key in keys)
                {
                    Assert.NotEqual(english[key], chinese[key]);
                    // At least one character of the CJK Unified Ideographs block, U+4E00 to
                    // U+9FFF.
                    Assert.Contains(chinese[key], c => c >= '\u4e00' && c <= '\u9fff');
                }

                // The theme menu's header is bound to the indexer, and MainWindow compares it with this text.
                Assert.Equal("深色", service["Dark"]);
                manager.SetLanguage("English");
                Assert.Equal("Dark", service["Dark"]);
                // GetLocalizationString must follow the switch back just as the indexer did.
                Assert.Equal("Disconnect", service.GetLocalizationString(ShellLocalizationKey.DisconnectRibbonButton));
            }
            finally
            {
                manager.SetLanguage("English");
            }
        }
    }

    public class ShellUpdateTests
    {
        /// <summary>
        /// Binds a loopback listener to port 0 so the system picks an unused port, reads it, and
        /// releases it for the update server.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Theory]
        [InlineData("FSL1030X", "newer", ShellLocalizationKey.CanUpdate, true)]
        [InlineData("FSL1030X", "same", ShellLocalizationKey.NoNeedToUpdate, false)]
        [InlineData("OTHER", "newer", ShellLocalizationKey.NoSoftwareAvailable, false)]
        [InlineData("FSL1030X", "not a version", ShellLocalizationKey.ParsingError, false)]
        [InlineData(null, "newer", ShellLocalizationKey.ServerUnavailable, false)]
        public async Task RefreshReportsWhatTheUpdateServerOffers(string product, string offer, ShellLocalizationKey expected, bool canDownload)
        {
            Version current = new Version(ThorlabsProduct.Version);
            string offered = offer == "newer" ? new Version(current.Major + 1, 0, 0, 0).ToString()
                           : offer == "same" ? current.ToString()
                           : offer;
            int port = FreePort();
            // A null product means no server: the host is still built, with a default product, but
            // never started, so nothing listens on the port.
            using (var server = new UpdateServerHost(product ?? "FSL1030X", offered, port))
            {
                if (product != null)
                    server.Start(); // else the server is down
                // The update window reads the version file address from the shell settings.
                Thorlabs.Device.Shell.Properties.Settings.Default["UpdateAddress"] = server.Url + UpdateServerHost.VersionFile;

                var vm = new UpdateWindowViewModel();
                // A newer offer for the product the shell looks for enables download; the same
                // version needs none; a file listing only OTHER gives no software; an unparsable
                // version gives a parsing error; no listener gives server unavailable.
                await vm.RefreshCommandExecute();

                // Status is compared with the localized text of the expected key in whatever
                // language is current.
                Assert.Equal(LocalizationService.GetInstance().GetLocalizationString(expected), vm.Status);
                Assert.Equal(canDownload, vm.CanDownload);
                // LatestVersion is checked only in the two rows where a version for this product
                // was read and parsed.
                if (expected == ShellLocalizationKey.CanUpdate || expected == ShellLocalizationKey.NoNeedToUpdate)
                    Assert.Equal(offered, vm.LatestVersion);
            }
        }
    }
}
