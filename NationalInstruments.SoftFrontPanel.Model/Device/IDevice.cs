using System;
using System.Collections.ObjectModel;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>An opened VirtualBench: its instruments, configurations and device features.</summary>
    public partial interface IDevice
    {
        IDeviceInformation Information { get; }

        ReadOnlyCollection<IMsoInstrument> MsoInstruments { get; }

        ReadOnlyCollection<IFGenInstrument> FGenInstruments { get; }

        ReadOnlyCollection<IDmmInstrument> DmmInstruments { get; }

        ReadOnlyCollection<IVpsInstrument> VpsInstruments { get; }

        ReadOnlyCollection<IGpioInstrument> GpioInstruments { get; }

        ReadOnlyCollection<ILoopbackInstrument> LoopbackInstruments { get; }

        IDeviceObserver DeviceObserver { get; set; }

        /// <summary>Gets the licence agreement, which must be accepted before the device is used.</summary>
        ILegal Legal { get; }

        IEthernetConfiguration EthernetConfiguration { get; }

        IWirelessConfiguration WirelessConfiguration { get; }

        IFirmwareUpdate FirmwareUpdate { get; }

        /// <summary>Gets the configurations stored on the device; null when the device has no storage.</summary>
        IConfigurationStorage HardwareStorage { get; }

        ICalibrationConfiguration CalibrationConfiguration { get; }

        INameConfiguration NameConfiguration { get; }

        /// <summary>Gets or sets the folder last used in a file dialog; it persists.</summary>
        string MostRecentLocalDirectory { get; set; }

        /// <summary>Gets the URI that loads the factory defaults.</summary>
        Uri DefaultConfigurationUri { get; }

        /// <summary>Starts the instruments; the licence agreement must be accepted first.</summary>
        void Start();

        void Stop();

        void Close();

        void WaitForClose();

        /// <summary>Stops the instruments at once without telling the device observer (e.g. when the computer suspends).</summary>
        void Abort();

        /// <summary>
        /// Loads a configuration and starts the device. A null <paramref name="uri"/> loads the autosaved one;
        /// <paramref name="loadFactoryDefaults"/> first sets all settings to their factory defaults.
        /// </summary>
        void LoadConfigurationFromUri(Uri uri, bool loadFactoryDefaults);

        /// <summary>Saves all settings; a null <paramref name="uri"/> saves the autosaved configuration.</summary>
        void SaveConfigurationToUri(Uri uri, bool includeApplicationConfiguration);

        Uri UriFromPathAndLocation(string path, StorageLocation location);

        void SaveScreenshotToUri(Uri uri);

        void ExportDataForInstrumentsWithFormatToUri(ReadOnlyCollection<IInstrument> instruments, DataFormat format, Uri uri);
    }
}
