using System;
using System.IO;

namespace NationalInstruments.SoftFrontPanel.Model
{
    internal sealed partial class Device
    {
        /// <summary>Creates the device features: a simulated device only renames; a connected one has them all.</summary>
        partial void InitializeDeviceFeatures()
        {
            NameConfiguration = new NameConfiguration(hardware);
            CaptureManager.Instance.SaveScreenshot = SaveScreenshotToUri;
            CaptureManager.Instance.SaveData = uri => DeviceObserver?.OnGenerateData(this, uri);
            if (hardware.IsSimulated)
            {
                return;
            }
            hardware.StorageFolder ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "National Instruments", "NI-VirtualBench", "Device Storage", hardware.SerialNumber);
            HardwareStorage = new ConfigurationStorage(hardware);
            FirmwareUpdate = new FirmwareUpdate(hardware);
            CalibrationConfiguration = new CalibrationConfiguration(hardware);
            if (hardware.HasNetwork)
            {
                EthernetConfiguration = new EthernetConfiguration(hardware);
                WirelessConfiguration = new WirelessConfiguration(hardware);
            }
        }

        /// <summary>Gets the URI of the configuration <paramref name="name"/> in the device's storage (StorageLocation.ClientComputer).</summary>
        private Uri DeviceStorageUri(string name) => ((ConfigurationStorage)HardwareStorage).UriOf(name);
    }
}
