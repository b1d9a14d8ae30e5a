/*
 * Checks the device factory and an open device: search results, opening, licence prompts, saving
 * and loading configurations, personalization per settings folder, data and screenshot export,
 * software buses, and where search results are reported. The constructor writes a device list into
 * a unique temporary folder and points the factory's initialization at it. The test class observes
 * the factory, the opened device, its legal prompt and a logic analyzer, and logs events as short
 * strings. Licence answers come from a queue, so each test queues exactly as many answers as it
 * expects prompts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using NationalInstruments.SoftFrontPanel.Model;
using Xunit;

namespace VirtualBench.Tests
{
    public class DeviceTests : IDeviceFactoryObserver, IDeviceObserver, ILegalObserver, ILogicAnalyzerObserver, IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps each test's list, autosave and settings apart.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "vb-tests-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> events = new List<string>();
        private readonly Queue<bool> answers = new Queue<bool>();
        private ReadOnlyCollection<IDeviceInformation> available;
        private IDevice device;

        public DeviceTests()
        {
            Directory.CreateDirectory(folder);
            // One USB device, one network device whose line includes a '#' comment, and a
            // malformed line.
            File.WriteAllText(Path.Combine(folder, "ConnectedDevices.txt"), "Bench1 VB-8034 0123ABCD usb\nLab VB-8054 7788 # network\nbad line\n");
            // The trailing separator makes the URI name the folder itself.
            DeviceFactory.LoadInitializationConfigurations(DeviceUtility.UriFromPathOnHost(folder + Path.DirectorySeparatorChar));
            // The factory is shared, so each instance takes over as its observer.
            DeviceFactory.Instance.Observer = this;
        }

        public void Dispose()
        {
            // The device is closed before its folder is deleted.
            device?.Close();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SearchReportsTheDevicesAndAChosenOneOpens()
        {
            Search();
            // Three simulated devices are always offered, one of each product.
            Assert.Equal(new[] { "NI VB-8012", "NI VB-8034", "NI VB-8054" },
                available.Where(information => information.IsSimulated).Select(information => information.ProductType));
            var bench = available.Single(information => !information.IsSimulated && information.IsUsb);
            Assert.Equal(("Bench1", "0123ABCD", "NI VB-8034"), (bench.Name, bench.SerialNumber, bench.ProductType));
            // Three simulated plus Bench1 and Lab gives 5; the malformed line adds nothing.
            Assert.Equal(5, available.Count);

            DeviceFactory.Instance.CommunicateWithDevice(available[0]);
            // No user data is passed, so the event ends in a space after the name.
            Assert.Equal("communicate VB8012-Demo ", events.Last());
            DeviceFactory.Instance.CreateDevice(available[0]);
            Assert.Equal("NI VB-8012", device.Information.ProductType);

            // No listed device matches "nowhere", so the factory reports an error.
            DeviceFactory.Instance.AddNetworkDevice("nowhere", true, null);
            Assert.StartsWith("error No VirtualBench", events.Last());
            DeviceFactory.Instance.AddNetworkDevice("127.0.0.1", true, "user");
            Assert.Equal("communicate Lab user", events.Last());
            DeviceFactory.Instance.RemoveDevice(bench);
            Assert.DoesNotContain(available, information => information.Name == "Bench1");
            DeviceFactory.Instance.EndSearch();
        }

        [Fact]
        public void OpeningAsksForTheLicenceAndTheNextStartLoadsTheAutosavedConfiguration()
        {
            OpenDemoDevice();
            // A declined licence stops the load before the device starts, leaving only the prompt.
            answers.Enqueue(false);
            device.LoadConfigurationFromUri(null, true);
            Assert.Equal(new[] { "licence" }, events);
            answers.Enqueue(true);
            device.LoadConfigurationFromUri(null, true);
            // The second load asks again and, once accepted, starts and loads.
            Assert.Equal(new[] { "licence", "licence", "start", "loaded False" }, events);
            SetFrequency(2500);
            // Saving with a null URI and true writes the autosave, which keeps the frequency and
            // the current theme.
            device.SaveConfigurationToUri(null, true);
            device.Close();

            // The theme is changed after the autosave, so loading it must bring back the earlier
            // Dark.
            Personalization.Instance.UpdateTheme(UITheme.Light);
            OpenDemoDevice();
            // Reopening alone does not apply the autosave.
            Assert.NotEqual(2500, Frequency.CurrentValue);
            device.LoadConfigurationFromUri(null, true);
            Assert.Equal((2500.0, UITheme.Dark), (Frequency.CurrentValue, Personalization.Instance.Theme.CurrentValue));
            // There is no licence event this time, so an accepted licence is remembered after the
            // device closes.
            Assert.Equal(new[] { "start", "loaded True" }, events);
        }

        [Fact]
        public void PersonalizationPersistsPerSettingsFolder()
        {
            Personalization.Instance.UpdateTheme(UITheme.Light);
            Personalization.Instance.UpdateLanguage(Language.French);
            // A folder with no saved settings gives the defaults Dark and System.
            DeviceFactory.LoadInitializationConfigurations(new Uri(Path.Combine(folder, "other") + Path.DirectorySeparatorChar));
            Assert.Equal((UITheme.Dark, Language.System), (Personalization.Instance.Theme.CurrentValue, Personalization.Instance.Language.CurrentValue));
            DeviceFactory.LoadInitializationConfigurations(new Uri(folder + Path.DirectorySeparatorChar));
            // Returning to the first folder restores what was set there; the language reads as its
            // culture name.
            Assert.Equal((UITheme.Light, "fr-FR"), (Personalization.Instance.Theme.CurrentValue, Personalization.Instance.Language.CurrentValueAsString));
        }

        [Fact]
        public void ConfigurationSavesAndLoadsTheSettingsAndDataIsExported()
        {
            OpenDemoDevice();
            answers.Enqueue(true);
            double saved = Frequency.CurrentValue;
            var file = new Uri(Path.Combine(folder, "a.vbconfig"));
            device.SaveConfigurationToUri(file, false);
            SetFrequency(2500);
            device.LoadConfigurationFromUri(new UriBuilder { Scheme = Uri.UriSchemeFile, Host = "localhost", Path = file.LocalPath }.Uri, false);
            Assert.Equal(saved, Frequency.CurrentValue);
            Assert.Equal(new[] { "saved False", "licence", "start", "loaded False" }, events);

            // Corrupt content still ends in a load event and adds a notification with the title
            // below.
            File.WriteAllText(file.LocalPath, "{ broken");
            device.LoadConfigurationFromUri(file, false);
            Assert.Equal("loaded False", events.Last());
            Assert.Contains(NotificationCollectionTitles(), title => title == "The configuration could not be loaded");

            var export = new Uri(Path.Combine(folder, "data.csv"));
            device.ExportDataForInstrumentsWithFormatToUri(new IInstrument[] { device.FGenInstruments[0] }.AsReadOnly(), DataFormat.Csv, export);
            // The export starts with a header row, followed by one row per setting named
            // Instrument.Setting.
            Assert.Equal("Instrument,Name,Value", File.ReadLines(export.LocalPath).First());
            Assert.Contains($"FGen,FGen.Frequency,{saved}", File.ReadAllLines(export.LocalPath));
            device.SaveScreenshotToUri(export);
            // The screenshot file holds just the byte written by OnGenerateScreenshot below.
            Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(export.LocalPath));
            Assert.Equal(new[] { "exported", "screenshot" }, events.TakeLast(2));

            // A file that cannot be written is told, and the device is told the export ended (it restarts).
            var locked = new Uri(Path.Combine(folder, "missing", "x.csv"));
            // The target folder does not exist, so the write fails.
            device.ExportDataForInstrumentsWithFormatToUri(new IInstrument[0].AsReadOnly(), DataFormat.Csv, locked);
            Assert.Equal("exported", events.Last());
            Assert.Contains(NotificationCollectionTitles(), title => title == "The data could not be exported");

            // --vbconfig names its file file://localhost/<path>.
            var fromOption = new UriBuilder { Scheme = Uri.UriSchemeFile, Host = "localhost", Path = file.LocalPath }.Uri;
            Assert.Equal(file.LocalPath, DeviceUtility.PathOnHost(fromOption));
        }

        [Fact]
        public void ConfigurationRestoresTheSoftwareBusesInAFreshDevice()
        {
            OpenDemoDevice();
            var mso = device.MsoInstruments[0];
            mso.UpdateHardwareWithAction(() =>
            {
                // All bus changes are made in one hardware update.
                mso.LogicAnalyzer.AddSoftwareBus(BusType.I2c);
                mso.LogicAnalyzer.AddSoftwareBus(BusType.Spi);
                var spi = (ISpiBus)mso.LogicAnalyzer.SoftwareBuses[1];
                spi.Clock.Terminal.CurrentValue = DigitalChannelName.Channel5;
                // With no chip-select polarity, chip select is not used, so its terminal is
                // unavailable after the restore.
                spi.ChipSelectPolarity.CurrentValue = ChipSelectPolarity.None;
                spi.WordSizeInBits.CurrentValue = 16;
                spi.NameAlias.CurrentValue = "flash";
                ((II2cBus)mso.LogicAnalyzer.SoftwareBuses[0]).AddressDisplayFormat.CurrentValue = DataDisplayFormatType.Decimal;
            });
            var file = new Uri(Path.Combine(folder, "buses.vbconfig"));
            device.SaveConfigurationToUri(file, false);
            device.Close();

            OpenDemoDevice();
            var analyzer = device.MsoInstruments[0].LogicAnalyzer;
            // The fresh device has a Parallel bus the file does not have, so loading must remove
            // it.
            analyzer.AddSoftwareBus(BusType.Parallel);
            analyzer.Observer = this;
            answers.Enqueue(true);
            device.LoadConfigurationFromUri(file, false);
            // The Parallel bus is removed and both saved buses added, in order, before the device
            // starts.
            Assert.Equal(new[] { "licence", "-Parallel 1", "+I2C 1", "+SPI 1", "start", "loaded False" }, events);
            // The restored SPI bus appears first among the digital signals.
            var restored = (ISpiBus)analyzer.DigitalSignals[0];
            Assert.Equal(("flash", DigitalChannelName.Channel5, 16L, false), (restored.NameAlias.CurrentValue, restored.Clock.Terminal.CurrentValue,
                restored.WordSizeInBits.CurrentValue, restored.ChipSelect.Terminal.Available));
            Assert.Equal(DataDisplayFormatType.Decimal, analyzer.SoftwareBuses.OfType<II2cBus>().Single().AddressDisplayFormat.CurrentValue);
        }

        [Fact]
        public void SearchReportsLaterOnTheCallersContext()
        {
            var context = new QueueContext();
            // The search reports through the current context, so its results wait in the queue.
            SynchronizationContext.SetSynchronizationContext(context);
            DeviceFactory.Instance.BeginSearch();
            // Nothing has been reported until the queued work runs.
            Assert.Null(available);
            context.Run();
            Assert.Equal(3, available.Count(information => information.IsSimulated));
        }

        /// <summary>Searches with no context, so the devices are reported at once.</summary>
        private static void Search()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            DeviceFactory.Instance.BeginSearch();
        }

        /// <summary>
        /// Frequency of the first function generator channel, reread on every access so it follows
        /// the current device.
        /// </summary>
        private IDoubleAttribute Frequency => device.FGenInstruments[0].Channels[0].Frequency;

        /// <summary>
        /// The change goes through a hardware update, so the instrument handles it as a user
        /// change.
        /// </summary>
        private void SetFrequency(double hertz) => device.FGenInstruments[0].UpdateHardwareWithAction(() => Frequency.CurrentValue = hertz);

        /// <summary>
        /// The titles come from what the recorder is told while it is the observer; the test relies
        /// on the collection telling it during the assignment.
        /// </summary>
        private static IEnumerable<string> NotificationCollectionTitles()
        {
            var observer = new NotificationRecorder();
            NotificationCollection.Instance.Observer = observer;
            NotificationCollection.Instance.Observer = null;
            return observer.Titles;
        }

        private void OpenDemoDevice()
        {
            Search();
            // The first simulated device found is opened; its creation callback stores it in
            // device.
            DeviceFactory.Instance.CreateDevice(available.First(information => information.IsSimulated));
            device.DeviceObserver = this;
            device.Legal.Observer = this;
            // Events from the search and opening are dropped, so tests see only what follows.
            events.Clear();
        }

        /// <summary>
        /// Holds posted callbacks until Run, so a test controls when reports arrive.
        /// </summary>
        private sealed class QueueContext : SynchronizationContext
        {
            private readonly Queue<Action> posted = new Queue<Action>();

            public override void Post(SendOrPostCallback callback, object state) => posted.Enqueue(() => callback(state));

            public void Run()
            {
                // Callbacks posted while the queue is running are also run, because the loop
                // checks the count each time.
                while (posted.Count > 0)
                {
                    posted.Dequeue()();
                }
            }
        }

        private sealed class NotificationRecorder : INotificationCollectionObserver
        {
            /// <summary>
            /// A deferred query over the collection passed in, evaluated when the titles are read.
            /// </summary>
            public IEnumerable<string> Titles = Enumerable.Empty<string>();

            public void OnAddNotification(INotificationCollection c, INotification n, ReadOnlyCollection<INotification> all) => Titles = all.Select(x => x.Title);

            public void OnUpdateNotifications(INotificationCollection c, ReadOnlyCollection<INotification> all) => Titles = all.Select(x => x.Title);
        }

        /// <summary>
        /// The application is never reported as running on a device.
        /// </summary>
        bool IDeviceFactoryObserver.ApplicationIsOnDevice => false;

        void IDeviceFactoryObserver.OnChangeAvailableDevices(IDeviceFactory f, ReadOnlyCollection<IDeviceInformation> devices) => available = devices;

        void IDeviceFactoryObserver.OnCommunicateWithDevice(IDeviceFactory f, IDeviceInformation information, object userData) =>
            events.Add($"communicate {information.Name} {userData}");

        void IDeviceFactoryObserver.OnCreateDevice(IDeviceFactory f, IDevice created, object userData) => device = created;

        void IDeviceFactoryObserver.OnRemoveDevice(IDeviceFactory f, IDeviceInformation information, object userData) => events.Add("removed");

        void IDeviceFactoryObserver.OnError(IDeviceFactory f, string message, object userData) => events.Add("error " + message);

        bool ILegalObserver.OnLicenseAgreementRequired(ILegal legal)
        {
            events.Add("licence");
            // Dequeue throws when the queue is empty, so a prompt the test did not expect fails
            // it.
            return answers.Dequeue();
        }

        void IDeviceObserver.OnStart(IDevice d) => events.Add("start");

        void IDeviceObserver.OnStop(IDevice d) => events.Add("stop");

        void IDeviceObserver.OnClose(IDevice d) => events.Add("close");

        void IDeviceObserver.OnLoadConfiguration(IDevice d, bool application) => events.Add("loaded " + application);

        void IDeviceObserver.OnSaveConfiguration(IDevice d, bool application) => events.Add("saved " + application);

        void IDeviceObserver.OnExportData(IDevice d) => events.Add("exported");

        /// <summary>
        /// The single byte 1 is what the export test reads back from the screenshot file.
        /// </summary>
        void IDeviceObserver.OnGenerateScreenshot(IDevice d, MemoryStream stream) => stream.WriteByte(1);

        void IDeviceObserver.OnGenerateData(IDevice d, Uri uri) { }

        void IDeviceObserver.OnExportScreenshot(IDevice d) => events.Add("screenshot");

        void IDeviceObserver.OnSummonConnectToDeviceDialog(IDevice d) { }

        void IDeviceObserver.OnError(IDevice d) => events.Add("device error");

        void ILogicAnalyzerObserver.OnAddSoftwareBus(ILogicAnalyzer l, ISoftwareBus bus) => events.Add("+" + bus.Name.CurrentValue);

        void ILogicAnalyzerObserver.OnRemoveSoftwareBus(ILogicAnalyzer l, ISoftwareBus bus) => events.Add("-" + bus.Name.CurrentValue);
    }
}
