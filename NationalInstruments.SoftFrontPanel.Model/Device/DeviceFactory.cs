using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using NationalInstruments.VirtualBench;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>
    /// Finds devices and opens them. A search finds the demo devices and the connected devices listed in
    /// ConnectedDevices.txt of the settings folder (see <see cref="VirtualBenchDevice.Find"/>); a network device is
    /// reached by its name, its serial number or any address of this computer.
    /// </summary>
    public sealed class DeviceFactory : IDeviceFactory
    {
        private readonly HashSet<string> removedSerialNumbers = new HashSet<string>();
        private bool searching;

        private DeviceFactory()
        {
        }

        public static DeviceFactory Instance { get; } = new DeviceFactory();

        /// <summary>Gets or sets the kind of client this program is, as the command line names it.</summary>
        public static string ClientType { get; set; }

        public IDeviceFactoryObserver Observer { get; set; }

        /// <summary>Makes <paramref name="configurationFolder"/> (created if missing) the folder of the settings, autosaved configurations and crash logs, and loads the settings.</summary>
        public static void LoadInitializationConfigurations(Uri configurationFolder)
        {
            LocalSettings.Folder = configurationFolder.LocalPath;
            Directory.CreateDirectory(LocalSettings.Folder);
            Personalization.Instance.Load();
        }

        /// <summary>
        /// Searches for devices and tells the observer of them; until <see cref="EndSearch"/>, also of changes to the list.
        /// Like a search of the hardware, the first report comes later, posted to the caller's context (if it has one).
        /// </summary>
        public void BeginSearch()
        {
            searching = true;
            var context = SynchronizationContext.Current;
            if (context == null)
            {
                ReportAvailableDevices();
                return;
            }
            context.Post(_ =>
            {
                if (searching)
                {
                    ReportAvailableDevices();
                }
            }, null);
        }

        public void EndSearch()
        {
            searching = false;
        }

        /// <summary>Looks for the network device <paramref name="name"/>; when found, communicates with it if <paramref name="communicate"/>.</summary>
        public void AddNetworkDevice(string name, bool communicate, object userData)
        {
            name = name.Trim();
            var network = Find().Where(information => !information.IsSimulated && !information.IsUsb).ToList();
            var found = network.FirstOrDefault(information => string.Equals(information.Name, name, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(information.SerialNumber, name, StringComparison.OrdinalIgnoreCase)) ??
                (IsThisComputer(name) ? network.FirstOrDefault() : null);
            if (found == null)
            {
                Observer?.OnError(this, $"No VirtualBench was found at \"{name}\".", userData);
                return;
            }
            removedSerialNumbers.Remove(found.SerialNumber);
            if (communicate)
            {
                Communicate(found, userData);
            }
            else if (searching)
            {
                ReportAvailableDevices();
            }
        }

        /// <summary>Takes a device off the list of available devices until it is added again.</summary>
        public void RemoveDevice(IDeviceInformation information)
        {
            removedSerialNumbers.Add(information.SerialNumber);
            Observer?.OnRemoveDevice(this, information, null);
            if (searching)
            {
                ReportAvailableDevices();
            }
        }

        /// <summary>Checks that the device is there; then the observer may create it.</summary>
        public void CommunicateWithDevice(IDeviceInformation information) => Communicate(information, null);

        public void CreateDevice(IDeviceInformation information)
        {
            var found = Find().FirstOrDefault(candidate => candidate.SerialNumber == information.SerialNumber);
            if (found == null)
            {
                Observer?.OnError(this, $"{information.Name} is not connected.", null);
                return;
            }
            Observer?.OnCreateDevice(this, new Device(found), null);
        }

        private static bool IsThisComputer(string name) =>
            string.Equals(name, "localhost", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(name, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase) ||
            (IPAddress.TryParse(name, out var address) && (IPAddress.IsLoopback(address) ||
                Dns.GetHostAddresses(Dns.GetHostName()).Contains(address)));

        private List<DeviceInformation> Find() => VirtualBenchDevice.Find(Path.Combine(LocalSettings.Folder, "ConnectedDevices.txt"))
            .Select(hardware => new DeviceInformation(hardware)).ToList();

        private void Communicate(IDeviceInformation information, object userData)
        {
            if (Find().Any(candidate => candidate.SerialNumber == information.SerialNumber))
            {
                Observer?.OnCommunicateWithDevice(this, information, userData);
            }
            else
            {
                Observer?.OnError(this, $"{information.Name} is not connected.", userData);
            }
        }

        private void ReportAvailableDevices() => Observer?.OnChangeAvailableDevices(this,
            Find().Where(information => !removedSerialNumbers.Contains(information.SerialNumber)).ToList<IDeviceInformation>().AsReadOnly());
    }
}
