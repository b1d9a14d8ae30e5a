/*
 * Runs the device features against a device whose storage folder is a fresh temporary directory:
 * configuration storage, Ethernet, listed credentials, wireless, firmware update and smart
 * capture. The test class is the observer for each feature and records event names in events, some
 * with ":message" after them. Its authentication callback answers with passwords taken from a
 * queue and then retries. xUnit builds a new instance for each test, so the folder and queues
 * start empty, and Dispose removes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.UserInterface;
using NationalInstruments.VirtualBench;
using Xunit;

namespace VirtualBench.Tests
{
    public sealed class DeviceFeatureTests : IDisposable,
        IConfigurationStorageObserver, IAuthenticationObserver, IFirmwareUpdateObserver, IEthernetConfigurationObserver, ICaptureManagerObserver
    {
        /// <summary>
        /// Created per instance, so files from one test never reach another.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;
        private readonly VirtualBenchDevice hardware = new VirtualBenchDevice("VB8034-Test", "0123ABCD", "VB-8034", false);
        private readonly List<string> events = new List<string>();
        /// <summary>
        /// Set by the install or failure callback, so the test can wait for an install that reports
        /// back on another thread.
        /// </summary>
        private readonly ManualResetEventSlim updateDone = new ManualResetEventSlim();
        /// <summary>
        /// Each authentication request takes the next password; when the queue is empty the request
        /// goes unanswered.
        /// </summary>
        private readonly Queue<string> passwords = new Queue<string>();
        /// <summary>
        /// Set by the search callback to the last search result.
        /// </summary>
        private IFirmwareUpdateInformation found;

        public DeviceFeatureTests() => hardware.StorageFolder = folder;

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void StorageRenamesAndRefusesInvalidOrDuplicateNames()
        {
            File.WriteAllText(Path.Combine(folder, "a.vbconfig"), "1");
            File.WriteAllText(Path.Combine(folder, "b.vbconfig"), "2");
            var storage = new ConfigurationStorage(hardware) { Observer = this };
            // The item keeps the old name a.vbconfig while Name gives the new c.vbconfig.
            var item = new ConfigurationStorageItem("a.vbconfig", storage.ConfigurationStorageInformation.Capacity) { Name = "c" };
            storage.RenameConfiguration(storage.UriOf(item.OldNameWithExtension), storage.UriOf(item.NameWithExtension));
            // Renaming to B.vbconfig clashes with the existing b.vbconfig, so it fails even though
            // the case differs.
            storage.RenameConfiguration(storage.UriOf("c.vbconfig"), storage.UriOf("B.vbconfig"));
            // A question mark makes the name invalid, which is a second error.
            storage.RenameConfiguration(storage.UriOf("c.vbconfig"), storage.UriOf("x?.vbconfig"));
            storage.DeleteConfiguration(storage.UriOf("b.vbconfig"));
            // Only the part before ':' is compared, so error message wording does not matter.
            Assert.Equal(new[] { "rename", "error", "error", "delete" }, events.Select(e => e.Split(':')[0]));
            // After a→c and deleting b, only c.vbconfig is left.
            Assert.Equal(new[] { "c.vbconfig" }, storage.ConfigurationStorageInformation.StoredConfigurations);
        }

        [Fact]
        public void EthernetAppliesValidSettingsAndRefusesAnInvalidAddress()
        {
            var ethernet = new EthernetConfiguration(hardware) { Observer = this };
            var network = ethernet.CurrentNetwork;
            Assert.True(network.Connected.CurrentValue);
            network.SelectedMode.CurrentValue = NationalInstruments.Config.Constants.EthernetMode.Manual;
            (network.SelectedTcpIPv4Address.CurrentValue, network.SelectedTcpIPv4Subnet.CurrentValue) = ("127.0.0.300", "255.0.0.0");
            (network.SelectedTcpIPv4Gateway.CurrentValue, network.SelectedTcpIPv4DnsServer.CurrentValue) = ("127.0.0.1", "127.0.0.1");
            ethernet.UpdateConfiguration();
            network.SelectedTcpIPv4Address.CurrentValue = "127.0.0.9";
            ethernet.UpdateConfiguration();
            Assert.Equal(new[] { "error", "updated" }, events.Select(e => e.Split(':')[0]));
            // The applied address appears in TcpIPv4Address, separate from the Selected value the
            // user edits.
            Assert.Equal("127.0.0.9", network.TcpIPv4Address.CurrentValue);
        }

        [Fact]
        public void ADeviceListedWithCredentialsAsksForThemAndRefusesWrongOnes()
        {
            string list = Path.Combine(folder, "ConnectedDevices.txt");
            // Both lines list non-simulated devices; only the first carries admin:right
            // credentials.
            File.WriteAllText(list, "Lab VB-8054 FEED0002 admin:right\nOpen VB-8054 FEED0003 usb\n");
            passwords.Enqueue("wrong");
            passwords.Enqueue("right");
            foreach (var listed in VirtualBenchDevice.Find(list).Where(device => !device.IsSimulated))
            {
                new EthernetConfiguration(listed) { Observer = this, AuthenticationObserver = this }.UpdateConfiguration();
            }
            // The first device asks twice, taking "wrong" and then "right", before it updates; the
            // second updates without asking.
            Assert.Equal(new[] { "authenticate", "authenticate", "updated", "updated" }, events);
        }

        [Fact]
        public void WirelessJoinsTheNetworkAnotherDeviceHostsWithItsKey()
        {
            var host = new WirelessConfiguration(new VirtualBenchDevice("Host", "FEED0001", "VB-8054", false));
            var hostNetwork = (WirelessNetwork)host.CurrentNetwork;
            // Hosting needs a name, security type and key set before the update.
            hostNetwork.SelectedMode.CurrentValue = WirelessMode.Host;
            (hostNetwork.Name.CurrentValue, hostNetwork.SecurityType.CurrentValue, hostNetwork.SecurityKey.CurrentValue) = ("Lab", WirelessSecurity.Wpa2Personal, "passphrase");
            host.UpdateConfiguration();
            var client = new WirelessConfiguration(hardware);
            var network = (WirelessNetwork)client.CurrentNetwork;
            network.SelectedMode.CurrentValue = WirelessMode.Client;
            // Joining copies the host's network, but the client's key is set separately.
            client.ConnectToExistingNetwork(hostNetwork);
            network.SecurityKey.CurrentValue = "wrong key";
            client.UpdateConfiguration();
            // A wrong key leaves the client not connected.
            Assert.Equal(WirelessConnectionStatus.NotConnected, network.ConnectionStatus.CurrentValue);
            network.SecurityKey.CurrentValue = "passphrase";
            client.UpdateConfiguration();
            Assert.Equal("Lab", network.ConnectedNetwork.CurrentValue);
            Assert.StartsWith("127.", network.TcpIPv4Address.CurrentValue);
            // Hosting is turned off again at the end.
            hostNetwork.SelectedMode.CurrentValue = WirelessMode.Disable;
            host.UpdateConfiguration();
        }

        [Theory]
        [InlineData("secret", "installed", "2.1.0")]
        [InlineData("", "failed", "1.0.0")]
        public void FirmwareUpdateFromTheFolderIsInstalledAfterLogIn(string image, string outcome, string version)
        {
            // Two update images are in the folder; the search must choose 2.1.0, the newer one.
            File.WriteAllText(Path.Combine(folder, "VirtualBench_1.5.0.vbfw"), "x");
            // An empty image is the case that must fail, which leaves the device at its version
            // 1.0.0.
            File.WriteAllText(Path.Combine(folder, "VirtualBench_2.1.0.vbfw"), image);
            // These credentials make the install ask for a login, which is answered first wrongly
            // and then rightly, two requests in both cases.
            hardware.SetCredentials("admin", "right");
            passwords.Enqueue("wrong");
            passwords.Enqueue("right");
            SynchronizationContext.SetSynchronizationContext(null); // told on the installing thread, not queued behind this waiting test
            var update = new FirmwareUpdate(hardware) { UpdateFolder = folder, Observer = this, AuthenticationObserver = this };
            update.SearchForUpdate(true);
            Assert.Equal("2.1.0", found.Version);
            update.InstallUpdate(found);
            // The install finishes on another thread; this waits up to 5 s for either outcome.
            Assert.True(updateDone.Wait(5000));
            Assert.Contains(outcome, events);
            Assert.Equal(2, events.Count(e => e == "authenticate"));
            Assert.Equal(version, hardware.FirmwareVersion);
        }

        [Fact]
        public void NoFirmwareUpdateAndCancelledLogIn()
        {
            hardware.SetCredentials("admin", "right");
            var update = new FirmwareUpdate(hardware) { UpdateFolder = folder, Observer = this };
            update.SearchForUpdate(true);
            // An empty folder gives a result with Found false.
            Assert.False(found.Found);
            var name = new NameConfiguration(hardware) { AuthenticationObserver = this };
            name.UpdateName("Bench2");
            // No password is queued, so the request is left unanswered and the retry cancels the
            // login; the name then stays unchanged.
            Assert.Equal(new[] { "authenticate", "cancelled" }, events);
            Assert.Equal("VB8034-Test", hardware.Name);
        }

        [Fact]
        public void SmartCaptureSavesItsFilesWhenTheSignalChangesAfterStayingStable()
        {
            // The capture manager is a single shared instance, so the test disables it again at
            // its end.
            var capture = CaptureManager.Instance;
            capture.Observer = this;
            capture.UpdateOutputFolder(folder);
            capture.UpdateFilePrefix("Run");
            // Both savers write plain text, so only the files' names and existence are checked.
            capture.SaveScreenshot = uri => File.WriteAllText(uri.LocalPath, "png");
            capture.SaveData = uri => File.WriteAllText(uri.LocalPath, "csv");
            capture.UpdateEnabled(true);
            var start = DateTime.Now;
            double[] Sine(double amplitude) => Enumerable.Range(0, 100).Select(i => amplitude * Math.Sin(i / 10.0)).ToArray();
            // Samples are fed with timestamps, so no real waiting is needed.
            capture.OnAcquired(new[] { Sine(1) }, start);
            capture.OnAcquired(new[] { Sine(1.02) }, start.AddSeconds(3));
            capture.OnAcquired(new[] { Sine(2) }, start.AddSeconds(4));
            // The jump from 1 to 2 at 4 s must not produce a file yet.
            Assert.False(File.Exists(Path.Combine(folder, "Run0000.png")));
            capture.OnAcquired(new[] { Sine(2.01) }, start.AddSeconds(8));
            capture.OnAcquired(new[] { Sine(1) }, start.AddSeconds(10));
            // After the signal stays near 2 from 4 s to 8 s, the change back to 1 at 10 s writes
            // both files with the first number, 0000.
            Assert.True(File.Exists(Path.Combine(folder, "Run0000.png")) && File.Exists(Path.Combine(folder, "Run0000.csv")));
            Assert.Contains("captured:Run0000.png", events);
            capture.UpdateEnabled(false);
        }

        void IConfigurationStorageObserver.OnRenameConfiguration(IConfigurationStorage configurationStorage) => events.Add("rename");

        void IConfigurationStorageObserver.OnDeleteConfiguration(IConfigurationStorage configurationStorage) => events.Add("delete");

        void IConfigurationStorageObserver.OnError(IConfigurationStorage configurationStorage, string message) => events.Add("error:" + message);

        void IAuthenticationObserver.OnAuthenticate(IAuthentication authentication, IAuthenticationInformation information)
        {
            // Every request is recorded, answered or not.
            events.Add("authenticate");
            // With the queue empty, Action is left as the feature set it, and the retry below ends
            // in cancellation, as the no-update test expects.
            if (passwords.Count > 0)
            {
                information.Username.CurrentValue = "admin";
                information.Password.CurrentValue = passwords.Dequeue();
                information.Action.CurrentValue = AuthenticationAction.Ok;
            }
            // Retrying here is what drives the login forward.
            authentication.RetryAuthentication();
        }

        void IAuthenticationObserver.OnAuthenticationCanceled(IAuthentication authentication) => events.Add("cancelled");

        void IAuthenticationObserver.OnAuthenticationError(IAuthentication authentication, string message) => events.Add("auth error");

        void IFirmwareUpdateObserver.OnSearchForUpdate(IFirmwareUpdate firmwareUpdate, IFirmwareUpdateInformation information) => found = information;

        /// <summary>
        /// Answering false declines firmware reported as incompatible.
        /// </summary>
        bool IFirmwareUpdateObserver.OnIncompatibleFirmware(IFirmwareUpdate firmwareUpdate, IFirmwareUpdateInformation information) => false;

        void IFirmwareUpdateObserver.OnBeginUpdate(IFirmwareUpdate firmwareUpdate) => events.Add("begin");

        void IFirmwareUpdateObserver.OnUpdateProgress(IFirmwareUpdate firmwareUpdate, double percentComplete, string message)
        {
        }

        void IFirmwareUpdateObserver.OnInstallUpdate(IFirmwareUpdate firmwareUpdate)
        {
            events.Add("installed");
            // Releases the firmware test's wait on success.
            updateDone.Set();
        }

        void IFirmwareUpdateObserver.OnUpdateError(IFirmwareUpdate firmwareUpdate, string message)
        {
            events.Add("failed");
            // Releases the wait on failure as well, so the failing case does not time out.
            updateDone.Set();
        }

        void IEthernetConfigurationObserver.OnError(IEthernetConfiguration sender, string message) => events.Add("error:" + message);

        void IEthernetConfigurationObserver.OnUpdateConfiguration(IEthernetConfiguration sender) => events.Add("updated");

        void IEthernetConfigurationObserver.OnQueryConnectionStatus(IEthernetConfiguration sender)
        {
        }

        void ICaptureManagerObserver.OnCaptureDisabled(ICaptureManager captureManager)
        {
        }

        void ICaptureManagerObserver.OnCaptureStatusChanged(ICaptureManager captureManager, MsoCaptureStatus captureStatus)
        {
        }

        void ICaptureManagerObserver.OnPrepareForCapture(ICaptureManager captureManager, MsoCaptureAction captureAction, string captureDestination, out bool cancelCapture) =>
            cancelCapture = false;

        void ICaptureManagerObserver.OnCaptureCompleted(ICaptureManager captureManager, ICaptureInformation captureInformation, bool success, Exception exception) =>
            events.Add((success ? "captured:" : "failed:") + captureInformation.Filename);
    }
}
