/*
 * Drives the WPF application's lifetime from startup to shutdown. OnStartup finds the drive the
 * executable runs from and builds the preferences and device-factory controllers. It registers
 * shell notifications for that drive, loads the autosaved configuration, and applies the theme and
 * a culture chosen from system, personalization and command line. It then sets up analytics and
 * starts a device search. Command-line values are kept in static properties until callers clear
 * them. The dispatcher exception handler writes a crash log, may report the exception, and ends
 * the process with the exception's HRESULT as exit code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using NationalInstruments.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    public partial class App : Application
    {
        /// <summary>
        /// Registered against the application drive in OnStartup and unregistered in OnExit.
        /// </summary>
        private readonly ShellApiUtility shellApiUtility = new ShellApiUtility();

        /// <summary>
        /// Set in three steps during startup: the coerced UI culture first, then the
        /// personalization language, then any --culture argument, so the last valid one wins.
        /// </summary>
        private System.Globalization.CultureInfo culture;

        static App()
        {
            // Hardware is the default until a --renderMode argument replaces it.
            RenderMode = RenderMode.Hardware;
        }

        /// <summary>
        /// Holds the path that follows --vbconfig; it stays null when that option is absent or is
        /// the last argument.
        /// </summary>
        public static string StartupVbConfigPath { get; private set; }

        public static RenderMode RenderMode { get; private set; }
        public static string StartupDevice { get; private set; }

        public static void ClearStartupDevice()
        {
            StartupDevice = null;
        }

        public static void ClearStartupConfig()
        {
            StartupVbConfigPath = null;
        }

        /// <summary>
        /// Sets both culture properties on the calling thread only, then refreshes the device
        /// strings so they follow the new language.
        /// </summary>
        public static void SetAppWideCulture(System.Globalization.CultureInfo cultureInfo)
        {
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
            DeviceUtility.UpdateStringsForNewLanguage();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            DriveInfo applicationVolume;
            string applicationPath;
            string applicationName;
            // applicationVolume is null when no drive root matches the executable's path root.
            ProbeApplicationVolume(out applicationVolume, out applicationPath, out applicationName);
            PreferencesWindowController preferencesController = new PreferencesWindowController();
            DeviceFactoryController deviceFactoryController = new DeviceFactoryController(applicationVolume, preferencesController);
            // The direct cast throws InvalidCastException at startup if the controller does not
            // implement IPowerManagementObserver.
            IPowerManagementObserver powerManagementObserver = (IPowerManagementObserver)deviceFactoryController;
            shellApiUtility.Register(applicationVolume, OnAppRemoval, powerManagementObserver);

            base.OnStartup(e);

            NotificationCollection.Instance.Observer = null;
            // The property is read only so that its getter runs here, during startup, and not on
            // first use elsewhere.
            _ = Model.CommandUtility.Instance;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

            Uri configurationPath = WindowController.BuildAutosaveConfigurationPathInternal();
            DeviceFactory.LoadInitializationConfigurations(configurationPath);

            preferencesController.ChangeTheme();
            culture = LanguageUtility.CoerceCultureInfo(Thread.CurrentThread.CurrentUICulture);

            var languageSetting = Personalization.Instance.Language;
            if (languageSetting.CurrentValue != NationalInstruments.SoftFrontPanel.Model.Language.System)
            {
                culture = new System.Globalization.CultureInfo(languageSetting.CurrentValueAsString);
            }

            // Arguments are parsed before SetAppWideCulture, so a valid --culture overrides the
            // personalization language.
            if (e.Args != null && e.Args.Length > 0)
            {
                this.ProcessCommandLineArguments(e.Args);
            }

            SetAppWideCulture(culture);

            // Runs after argument parsing because --automatedTestingMode decides whether the
            // consent dialog appears.
            this.InitializeAnalytics();

            deviceFactoryController.BeginSearch(false, "", null);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            this.shellApiUtility.Unregister();
            Model.SfpAnalytics.Instance.FinalizeAnalytics();
            base.OnExit(e);
        }

        /// <summary>
        /// Adds one line per monitor, so two screens give two "Screen={Bounds=... WorkingArea=...
        /// Primary=...}" entries joined by newlines.
        /// </summary>
        private static string GetDisplayInfo()
        {
            var displayInfo = string.Empty;
            System.Windows.Forms.Screen.AllScreens.ForEach(screen =>
            {
                displayInfo +=
                     $"Screen={{Bounds={screen.Bounds.ToString()} WorkingArea={screen.WorkingArea.ToString()} Primary={screen.Primary.ToString()}}}\n";
            });
            return displayInfo;
        }

        private void InitializeAnalytics()
        {
            // In automated testing reporting is switched off without asking. On a first run the
            // dialog sets it, with OK meaning agree. Otherwise the stored setting stays.
            if (this.automatedTestingMode)
            {
                SfpAnalytics.Instance.ReportingEnabled = false;
            }
            else if (SfpAnalytics.Instance.IsFirstRun)
            {
                var result = Controls.SkinnedMessageBox.Show(null, Strings.AnalyticsDialogText,
                    Strings.AnalyticsDialogTitle,
                    MessageBoxButton.OKCancel, Strings.Agree, Strings.Decline, false);

                SfpAnalytics.Instance.ReportingEnabled = result == MessageBoxResult.OK;
            }

            SfpAnalytics.Instance.InitializeAnalytics();
            SfpAnalytics.Instance.UpdateDisplayInformation(GetDisplayInfo());
        }

        /// <summary>
        /// Options of the form --name=value take the text after '='. --vbconfig and --connect
        /// consume the next argument. Unknown arguments are ignored, and a repeated option
        /// overrides earlier ones. For example, ["--connect", "dev1", "--renderMode=Raster"] sets
        /// StartupDevice to "dev1", skips to index 2, and switches to Raster.
        /// </summary>
        private void ProcessCommandLineArguments(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                string argument = args[i];
                if (argument.StartsWith("--renderMode="))
                {
                    string value = argument.Substring("--renderMode=".Length);
                    // Only the exact strings "Raster" and "Hardware" are accepted; any other value
                    // leaves RenderMode unchanged.
                    if (value == "Raster")
                    {
                        RenderMode = RenderMode.Raster;
                    }
                    else if (value == "Hardware")
                    {
                        RenderMode = RenderMode.Hardware;
                    }
                }
                else if (argument.StartsWith("--culture="))
                {
                    string cultureString = argument.Substring("--culture=".Length);
                    try
                    {
                        // An unknown culture name is ignored, so the culture chosen earlier is
                        // kept.
                        culture = new System.Globalization.CultureInfo(cultureString);
                    }
                    catch (System.Globalization.CultureNotFoundException)
                    {
                    }
                }
                else if (argument == "--vbconfig")
                {
                    if (i + 1 < args.Length)
                    {
                        // Incrementing i skips the consumed value so it is not parsed as an
                        // option.
                        StartupVbConfigPath = args[i + 1]; ++i;
                    }
                }
                else if (argument == "--connect")
                {
                    if (i + 1 < args.Length)
                    {
                        StartupDevice = args[i + 1]; ++i;
                    }
                }
                else if (argument.StartsWith("--clientType="))
                {
                    // The value is stored unvalidated and may be empty.
                    DeviceFactory.ClientType = argument.Substring("--clientType=".Length);
                }
                else if (argument.Equals("--automatedTestingMode"))
                {
                    this.automatedTestingMode = true;
                }
            }
        }

        private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            ((IErrorReporter)SfpAnalytics.Instance).ReportWarning(string.Empty, e.Exception);
        }

        private void OnAppRemoval()
        {
            Window currentWindow = null;
            if (Windows != null)
            {
                // The first visible window becomes the owner of the message box. When none is
                // visible, the box is shown unowned.
                currentWindow = Windows.Cast<Window>().FirstOrDefault(x => x is not null && x.IsVisible == true);
            }

            Controls.SkinnedMessageBox.Show(
                currentWindow,
                Strings.AppRemoved,
                Strings.AppRemovalWindowTitle,
                MessageBoxButton.OK,
                Strings.Close,
                null,
                true);

            // Shutdown happens only after the user closes the message box.
            Controls.ApplicationWindow.ShutdownApp();
        }

        private void ProbeApplicationVolume(
            out DriveInfo applicationVolume,
            out string applicationPath,
            out string applicationName)
        {
            // The drive whose root name equals the path root of the executable is chosen. For
            // example, "E:\Tools" has the root "E:\", which matches drive E:. SingleOrDefault
            // returns null when none matches and throws if more than one does.
            List<DriveInfo> driveInfoList = new List<DriveInfo>(DriveInfo.GetDrives());
            applicationPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            applicationName = Path.GetFileName(Assembly.GetExecutingAssembly().Location);

            // C# forbids capturing an out parameter in a lambda, so the path is copied to a local
            // first.
            string lambdaSafeApplicationPath = applicationPath;
            applicationVolume = driveInfoList.SingleOrDefault(driveInfo => driveInfo.RootDirectory.Name == Path.GetPathRoot(lambdaSafeApplicationPath));
        }

        /// <summary>
        /// Set only by the --automatedTestingMode argument.
        /// </summary>
        private Boolean automatedTestingMode;

        private void HandleDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            var stackTrace = e.Exception.ToString();
            string crashLogPath = this.LogUnhandledException(stackTrace);

            IEnumerable<Window> allOpenedWindows = Windows.OfType<Window>();

            bool hasCrashAnalyticsWarning = false;
            // hasCrashAnalyticsWarning is false here, so this evaluates to ReportingEnabled or
            // automatedTestingMode.
            bool shouldCrashReport = SfpAnalytics.Instance.ReportingEnabled || hasCrashAnalyticsWarning || automatedTestingMode;

            if (!automatedTestingMode)
            {
                string message = Strings.CrashMessageText;
                // When reporting is off, the message adds the log path and a permission request,
                // and the Yes/No buttons let the user opt in. When reporting is on, a plain
                // message with OK is shown.
                if (!shouldCrashReport || hasCrashAnalyticsWarning)
                {
                    message += $" {Strings.CrashMessageReport}\n\n{crashLogPath}";

                    if (!shouldCrashReport)
                    {
                        message += $"\n\n{Strings.CrashMessagePermission}";
                    }
                }

                var activeWindows = allOpenedWindows.Where(w => w.IsActive);
                // A MainWindow among the active windows is preferred as owner, then any active
                // window.
                var mainWindow = activeWindows.OfType<MainWindow>().FirstOrDefault() ?? activeWindows.FirstOrDefault();
                var buttons = shouldCrashReport ? MessageBoxButton.OK : MessageBoxButton.YesNo;
                var sendAnalyticsResult = mainWindow is not null
                    ? MessageBox.Show(mainWindow, message, Strings.CrashMessageTitle, buttons, MessageBoxImage.Hand)
                    : MessageBox.Show(message, Strings.CrashMessageTitle, buttons, MessageBoxImage.Hand);
                shouldCrashReport |= sendAnalyticsResult == MessageBoxResult.Yes;
            }

            if (shouldCrashReport)
            {
                try
                {
                    // Windows are hidden before the report is sent. Errors from hiding are
                    // swallowed so the report still goes out.
                    allOpenedWindows.ForEach(w => w.Hide());
                }
                catch { }
                SfpAnalytics.Instance.ForceReportException(e.Exception);
            }

            SfpAnalytics.Instance.FinalizeAnalytics();

            int exceptionHResult = Marshal.GetHRForException(e.Exception);
            // Environment.Exit ends the process with the exception's HRESULT as exit code, so
            // FinalizeAnalytics is called explicitly just above.
            Environment.Exit(exceptionHResult);
        }

        private string LogUnhandledException(string stackTrace)
        {
            // The local timestamp has one-second resolution, so two crashes within the same second
            // write the same file name, and WriteAllText overwrites the earlier log.
            var fileName = $"VirtualBench error log {DateTime.Now:yyyy-MM-dd_HH-mm-ss}.log";
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var folder = Path.Combine(appData, "National Instruments", "NI-VirtualBench");
            var filePath = Path.Combine(folder, fileName);
            File.WriteAllText(filePath, stackTrace);

            return filePath;
        }
    }
}
