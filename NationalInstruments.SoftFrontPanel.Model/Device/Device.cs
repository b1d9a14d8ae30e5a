/*
 * Opens one VirtualBench as a device whose six instruments share its hardware. Each instrument's
 * settings are read and written as a JSON section named after the instrument. The factory defaults
 * are captured from the newly built instruments before any configuration is loaded. Loading parses
 * the file first, applies the factory defaults when asked, then the file's "Instruments" sections,
 * then its "Application" section, and finally calls Start. Start only runs once the licence
 * agreement is accepted. File errors on explicit URIs become notifications, while errors writing
 * the autosaved configuration reach the caller. After Close, Start and loading do nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using NationalInstruments.VirtualBench;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>
    /// An opened device. Configurations are JSON files: the settings of each instrument by its name and the
    /// settings' keys, and, for the application configuration, the theme and the main window's place.
    /// </summary>
    internal sealed partial class Device : IDevice
    {
        /// <summary>
        /// Named floating-point literals let settings that are NaN or infinite be written and read
        /// back, and the converter writes enums by name rather than by number.
        /// </summary>
        internal static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            WriteIndented = true,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
            Converters = { new JsonStringEnumConverter() }
        };

        private readonly VirtualBenchDevice hardware;
        private readonly Legal legal = new Legal();
        private readonly Instrument[] instruments;
        private readonly JsonObject factoryDefaults;
        /// <summary>
        /// Set once by Close and never cleared, so a second Close returns at once.
        /// </summary>
        private bool closed;

        public Device(DeviceInformation information)
        {
            Information = information;
            hardware = information.Hardware;
            var mso = new MsoInstrument(hardware);
            var fgen = new FGenInstrument(hardware);
            var dmm = new DmmInstrument(hardware);
            var vps = new VpsInstrument(hardware);
            var gpio = new GpioInstrument(hardware);
            var loopback = new LoopbackInstrument(hardware);
            MsoInstruments = new[] { (IMsoInstrument)mso }.AsReadOnly();
            FGenInstruments = new[] { (IFGenInstrument)fgen }.AsReadOnly();
            DmmInstruments = new[] { (IDmmInstrument)dmm }.AsReadOnly();
            VpsInstruments = new[] { (IVpsInstrument)vps }.AsReadOnly();
            GpioInstruments = new[] { (IGpioInstrument)gpio }.AsReadOnly();
            LoopbackInstruments = new[] { (ILoopbackInstrument)loopback }.AsReadOnly();
            // This order is the order in which instruments are started, stopped, captured and
            // loaded.
            instruments = new Instrument[] { mso, fgen, dmm, vps, gpio, loopback };
            // Captured before InitializeDeviceFeatures and any load, so the defaults are the
            // instruments' state as constructed.
            factoryDefaults = CaptureSettings();
            InitializeDeviceFeatures();
        }

        public IDeviceInformation Information { get; }

        public ReadOnlyCollection<IMsoInstrument> MsoInstruments { get; }

        public ReadOnlyCollection<IFGenInstrument> FGenInstruments { get; }

        public ReadOnlyCollection<IDmmInstrument> DmmInstruments { get; }

        public ReadOnlyCollection<IVpsInstrument> VpsInstruments { get; }

        public ReadOnlyCollection<IGpioInstrument> GpioInstruments { get; }

        public ReadOnlyCollection<ILoopbackInstrument> LoopbackInstruments { get; }

        public IDeviceObserver DeviceObserver { get; set; }

        public ILegal Legal => legal;

        public IEthernetConfiguration EthernetConfiguration { get; private set; }

        public IWirelessConfiguration WirelessConfiguration { get; private set; }

        public IFirmwareUpdate FirmwareUpdate { get; private set; }

        public IConfigurationStorage HardwareStorage { get; private set; }

        public ICalibrationConfiguration CalibrationConfiguration { get; private set; }

        public INameConfiguration NameConfiguration { get; private set; }

        public string MostRecentLocalDirectory
        {
            // With no stored folder, the user's Documents folder is used.
            get => LocalSettings.Get(nameof(MostRecentLocalDirectory)) ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            set => LocalSettings.Set(nameof(MostRecentLocalDirectory), value);
        }

        public Uri DefaultConfigurationUri { get; } = new Uri("virtualbench:factory-defaults");

        /// <summary>
        /// One autosave file per device in the settings folder: serial number S gives S.vbconfig.
        /// </summary>
        private string AutosavePath => Path.Combine(LocalSettings.Folder, hardware.SerialNumber + ".vbconfig");

        public void Start()
        {
            // If the agreement is not accepted, no instrument starts and the observer is not told.
            if (closed || !legal.EnsureAccepted())
            {
                return;
            }
            foreach (var instrument in instruments)
            {
                instrument.OnDeviceStart();
            }
            DeviceObserver?.OnStart(this);
        }

        public void Stop()
        {
            // Stop is Abort plus the observer's OnStop; Abort alone does not notify.
            Abort();
            DeviceObserver?.OnStop(this);
        }

        public void Close()
        {
            if (closed)
            {
                return;
            }
            // Instruments are stopped before they are closed, and before the flag blocks later
            // starts.
            Abort();
            closed = true;
            foreach (var instrument in instruments)
            {
                instrument.OnDeviceClose();
            }
            DeviceObserver?.OnClose(this);
        }

        /// <summary>Returns at once: <see cref="Close"/> has finished when it returns.</summary>
        public void WaitForClose()
        {
        }

        public void Abort()
        {
            foreach (var instrument in instruments)
            {
                instrument.OnDeviceStop();
            }
        }

        public void LoadConfigurationFromUri(Uri uri, bool loadFactoryDefaults)
        {
            if (closed || !legal.EnsureAccepted())
            {
                return;
            }
            // Three cases: a null URI reads the autosave path; the default URI gives a null path
            // and forces defaults; any other URI is mapped by DeviceUtility.PathOnHost.
            bool defaults = loadFactoryDefaults || uri == DefaultConfigurationUri;
            string path = uri == null ? AutosavePath : uri == DefaultConfigurationUri ? null : DeviceUtility.PathOnHost(uri);
            JsonNode application = null;
            try
            {
                // A missing autosave file silently yields no configuration, but an explicit URI is
                // read even if missing so the failure is reported. Because parsing comes before
                // any apply, a malformed file leaves every setting unchanged, factory defaults
                // included.
                var configuration = path != null && (uri != null || File.Exists(path)) ? JsonNode.Parse(File.ReadAllText(path)) : null;
                if (defaults)
                {
                    ApplySettings(factoryDefaults);
                }
                // The file's sections overlay the defaults; with no configuration,
                // ApplySettings(null) changes nothing.
                ApplySettings(configuration?["Instruments"]?.AsObject());
                application = configuration?["Application"];
                if (application != null)
                {
                    var settings = application.Deserialize<ApplicationConfiguration>(JsonOptions);
                    Personalization.Instance.UpdateTheme(settings.Theme);
                    WindowSettings.Instance.UpdateWindowSettings(settings.Top, settings.Left, settings.Height, settings.Width, settings.WindowState);
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException ||
                exception is JsonException || exception is InvalidOperationException || exception is NotSupportedException)
            {
                // Cleared so that the observer is told no application configuration was loaded
                // when a later step failed.
                application = null;
                NotificationCollection.Instance.Add(new Notification(NotificationType.Error,
                    "The configuration could not be loaded", $"{path ?? uri?.LocalPath}: {exception.Message}"));
            }
            // The device starts even after a failed load, using whatever settings were applied.
            Start();
            DeviceObserver?.OnLoadConfiguration(this, application != null);
        }

        public void SaveConfigurationToUri(Uri uri, bool includeApplicationConfiguration)
        {
            // A null URI saves to the autosave path; the full path is needed for its directory to
            // be created.
            string path = Path.GetFullPath(uri?.LocalPath ?? AutosavePath);
            var configuration = new JsonObject { ["ProductType"] = hardware.ProductType, ["Instruments"] = CaptureSettings() };
            if (includeApplicationConfiguration)
            {
                var window = WindowSettings.Instance;
                configuration["Application"] = JsonSerializer.SerializeToNode(new ApplicationConfiguration(Personalization.Instance.Theme.CurrentValue,
                    window.Top.CurrentValue, window.Left.CurrentValue, window.Height.CurrentValue, window.Width.CurrentValue,
                    window.State.CurrentValue), JsonOptions);
            }
            void Write()
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, configuration.ToJsonString(JsonOptions));
            }
            // Autosave failures propagate to the caller; only saves to an explicit URI are
            // reported as notifications.
            if (uri == null)
            {
                Write();
            }
            else
            {
                WriteOrReport("The configuration could not be saved", path, Write);
            }
            DeviceObserver?.OnSaveConfiguration(this, includeApplicationConfiguration);
        }

        public Uri UriFromPathAndLocation(string path, StorageLocation location)
        {
            Uri uri = null;
            // If the device's storage does not claim the path, uri stays null and a host file URI
            // is returned.
            UriOnDevice(path, location, ref uri);
            return uri ?? DeviceUtility.UriFromPathOnHost(path);
        }

        public void SaveScreenshotToUri(Uri uri)
        {
            WriteOrReport("The screenshot could not be saved", uri.LocalPath, () => WriteScreenshot(uri));
            DeviceObserver?.OnExportScreenshot(this);
        }

        private void WriteScreenshot(Uri uri)
        {
            // The observer fills the stream; with no observer an empty file is written.
            using (var image = new MemoryStream())
            {
                DeviceObserver?.OnGenerateScreenshot(this, image);
                File.WriteAllBytes(uri.LocalPath, image.ToArray());
            }
        }

        /// <summary>Writes the data of <paramref name="instruments"/> as CSV; no other format is supported.</summary>
        public void ExportDataForInstrumentsWithFormatToUri(ReadOnlyCollection<IInstrument> instruments, DataFormat format, Uri uri)
        {
            // Checked before any file is opened, so an unsupported format leaves the target
            // untouched.
            if (format != DataFormat.Csv)
            {
                throw new NotSupportedException($"Data cannot be exported as {format}.");
            }
            WriteOrReport("The data could not be exported", uri.LocalPath, () =>
            {
                using (var writer = new StreamWriter(uri.LocalPath))
                {
                    writer.WriteLine("Instrument,Name,Value");
                    // Only instruments of this model's Instrument class write rows; any other
                    // IInstrument is skipped.
                    foreach (var instrument in instruments.OfType<Instrument>())
                    {
                        instrument.WriteData(writer);
                    }
                }
            });
            DeviceObserver?.OnExportData(this);
        }

        /// <summary>Runs <paramref name="write"/>; a file that cannot be written (e.g. open in another program) is told as a notification.</summary>
        private static void WriteOrReport(string title, string path, Action write)
        {
            try
            {
                write();
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                // The message reads "path: reason", e.g. "C:\data.csv: The process cannot access
                // the file".
                NotificationCollection.Instance.Add(new Notification(NotificationType.Error, title, $"{path}: {exception.Message}"));
            }
        }

        /// <summary>Device.DeviceFeatures.cs sets the device features (network, firmware, storage, calibration, name) here.</summary>
        partial void InitializeDeviceFeatures();

        /// <summary>Sets <paramref name="uri"/> to the URI of <paramref name="path"/> when the location is the device's storage.</summary>
        partial void UriOnDevice(string path, StorageLocation location, ref Uri uri);

        private JsonObject CaptureSettings()
        {
            var settings = new JsonObject();
            foreach (var instrument in instruments)
            {
                // Keyed by each instrument's current name; two instruments with the same name
                // would keep only the last one's settings.
                settings[instrument.Name.CurrentValue] = instrument.SaveSettings();
            }
            return settings;
        }

        /// <summary>Sets the settings found in <paramref name="settings"/> as the user would, then writes them to the hardware.</summary>
        private void ApplySettings(JsonObject settings)
        {
            foreach (var instrument in instruments)
            {
                // A section that is missing or not an object is skipped, and that instrument keeps
                // its current settings.
                if (settings?[instrument.Name.CurrentValue] is JsonObject section)
                {
                    instrument.UpdateHardwareWithAction(() => instrument.LoadSettings(section), false);
                }
            }
        }

        /// <summary>
        /// The property names become the JSON keys of the "Application" section, and the enums are
        /// stored by name through JsonOptions.
        /// </summary>
        private sealed record ApplicationConfiguration(UITheme Theme, double Top, double Left, double Height, double Width,
            WindowState WindowState);
    }
}
