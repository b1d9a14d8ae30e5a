/*
 * Builds the feature objects of this partial Device from its hardware. Naming and the capture
 * hooks exist on every device; storage, firmware and calibration exist only on a real device, and
 * the network configurations only when its hardware has a network.
 */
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
            // The capture hooks are set before the simulated check, so a simulated device gets
            // them too.
            CaptureManager.Instance.SaveScreenshot = WriteScreenshot;
            CaptureManager.Instance.SaveData = uri => DeviceObserver?.OnGenerateData(this, uri);
            if (hardware.IsSimulated)
            {
                return;
            }
            // A folder is supplied only when none is set, giving one folder per serial number
            // under the local settings folder.
            hardware.StorageFolder ??= Path.Combine(LocalSettings.Folder, "Device Storage", hardware.SerialNumber);
            HardwareStorage = new ConfigurationStorage(hardware);
            FirmwareUpdate = new FirmwareUpdate(hardware);
            CalibrationConfiguration = new CalibrationConfiguration(hardware);
            if (hardware.HasNetwork)
            {
                EthernetConfiguration = new EthernetConfiguration(hardware);
                WirelessConfiguration = new WirelessConfiguration(hardware);
            }
        }

        /// <summary>A configuration in the device's storage (StorageLocation.ClientComputer) has its URI there.</summary>
        partial void UriOnDevice(string path, StorageLocation location, ref Uri uri)
        {
            // On a simulated device HardwareStorage stays null and the uri is left as passed in;
            // the cast reaches UriOf, which IConfigurationStorage does not declare.
            if (location == StorageLocation.ClientComputer && HardwareStorage != null)
            {
                uri = ((ConfigurationStorage)HardwareStorage).UriOf(path);
            }
        }
    }
}
