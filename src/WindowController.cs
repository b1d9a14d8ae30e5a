/*
 * Runs the main application window of a soft front panel for a multi-instrument device. The
 * constructor builds one controller per instrument, places their views in the window, binds routed
 * commands to the menu, header buttons and key gestures, and then asks the device to load a
 * configuration. The device reports back through the observer callbacks. The first configuration
 * load positions and shows the window. Start and stop requests go through a small pending-state
 * protocol so that only one device transition runs at a time. File import and export commands
 * share one handler, which looks up a per-command FileDialogStrategy.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Path = System.IO.Path;
using WindowState = NationalInstruments.SoftFrontPanel.Model.WindowState;
using DataFormat = NationalInstruments.SoftFrontPanel.Model.DataFormat;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    partial class WindowController : IDeviceObserver, ILegalObserver, IPowerManagementObserver, IWindowController, IFileImportExportHelper
    {
        /// <summary>
        /// Indicates whether the execution of a command was triggered by an element in the header.
        /// </summary>
        private const string ButtonCommandParameter = "Button";
        /// <summary>
        /// Each routed command below is static, so every WindowController instance shares it. The
        /// text given here is overwritten by UpdateCommandText each time a controller is
        /// constructed, and CollectCommands binds each command to its handlers on the main window.
        /// </summary>
        private static RoutedUICommand firmwareUpdateCommand =
            new RoutedUICommand(Strings.SearchForUpdate, "firmwareUpdateCommand", typeof(RoutedUICommand));

        /// <summary>
        /// Bound to ConnectToDeviceExecuted, which is always enabled and starts a device search
        /// that forces the device selection dialog.
        /// </summary>
        private static RoutedUICommand connectDeviceCommand =
            new RoutedUICommand(Strings.ConnectToDevice, "connectDeviceCommand", typeof(RoutedUICommand));

        /// <summary>
        /// Opens the preferences window; the handler passes a callback that reconnects to the
        /// current device.
        /// </summary>
        private static RoutedUICommand preferencesCommand =
            new RoutedUICommand(NationalInstruments.SoftFrontPanel.Resources.Strings.PreferencesEllipse, "preferencesCommand", typeof(RoutedUICommand));

        /// <summary>
        /// PinoutExecuted casts the command parameter to PinoutType, so any element that raises
        /// this command must supply a PinoutType parameter. The command is exposed to other code
        /// through the PinoutCommand property.
        /// </summary>
        private static RoutedUICommand pinoutCommand =
            new RoutedUICommand(NationalInstruments.SoftFrontPanel.Resources.Strings.Pinout, "pinoutCommand", typeof(RoutedUICommand));

        /// <summary>
        /// Carries empty text because it is never placed in a menu. Its handler also casts the
        /// parameter to PinoutType and redraws the open pinout diagram instead of opening a window.
        /// </summary>
        private static RoutedUICommand updatePinoutCommand =
            new RoutedUICommand(string.Empty, "updatePinoutCommand", typeof(RoutedUICommand));

        /// <summary>
        /// Alt+F4 is attached as a gesture. The handler shuts down the whole application through
        /// ShutdownApp instead of only closing this window.
        /// </summary>
        private static RoutedUICommand exitCommand =
            new RoutedUICommand(NationalInstruments.SoftFrontPanel.Resources.Strings.Exit, "exitCommand", typeof(RoutedUICommand),
                new InputGestureCollection(new List<InputGesture>(new[]
                {
                    new KeyGesture(Key.F4, ModifierKeys.Alt, NationalInstruments.SoftFrontPanel.Resources.Strings.ExitCommandShortcut)
                })));

        /// <summary>
        /// Enabled through ConfigurationOnDeviceCanExecute, meaning only while the device has no
        /// error and exposes hardware storage.
        /// </summary>
        private static RoutedUICommand importConfigurationFromDeviceCommand =
            new RoutedUICommand(NationalInstruments.SoftFrontPanel.Resources.Strings.FromDevice, "importConfigurationFromDeviceCommand"
                                , typeof(RoutedUICommand));

        /// <summary>
        /// Opens an OpenFileDialog on the host; enabled unless the device has reported an error.
        /// </summary>
        private static RoutedUICommand importConfigurationFromComputerCommand =
            new RoutedUICommand(NationalInstruments.SoftFrontPanel.Resources.Strings.FromComputer, "importConfigurationFromComputerCommand"
                                , typeof(RoutedUICommand));

        /// <summary>
        /// Always enabled, because writing to the host does not depend on the device's storage.
        /// </summary>
        private static RoutedUICommand exportConfigurationToComputerCommand =
            new RoutedUICommand(NationalInstruments.SoftFrontPanel.Resources.Strings.ToComputer, "exportConfigurationToComputerCommand"
                                , typeof(RoutedUICommand));

        /// <summary>
        /// Shares the device-storage condition of the import-from-device command.
        /// </summary>
        private static RoutedUICommand exportConfigurationToDeviceCommand =
            new RoutedUICommand(NationalInstruments.SoftFrontPanel.Resources.Strings.ToDevice, "exportConfigurationToDeviceCommand"
                                , typeof(RoutedUICommand));

        /// <summary>
        /// Routed UI command to support copying either to file or the clipboard.
        /// </summary>
        private static RoutedUICommand exportScreenshotCommand =
            new RoutedUICommand(NationalInstruments.SoftFrontPanel.Resources.Strings.ExportScreenshotCommandText, "exportScreenshotCommand"
                                , typeof(RoutedUICommand), new InputGestureCollection(
                                new List<InputGesture>(new[]
                {
                    new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift, Strings.ExportScreenshotCommandShortcut)
                })));

        /// <summary>
        /// Routed UI command to support exporting all of the visible waveform traces in the application window.
        /// </summary>
        private static RoutedUICommand exportDataCommand =
            new RoutedUICommand(NationalInstruments.SoftFrontPanel.Resources.Strings.ExportDataCommandText, "exportDataCommand"
                                , typeof(RoutedUICommand), new InputGestureCollection(
                                new List<InputGesture>(new[]
                {
                    new KeyGesture(Key.X, ModifierKeys.Control | ModifierKeys.Shift, Strings.ExportDataCommandShortcut)
                })));

        /// <summary>
        /// Bound to SmartCaptureCommandExecuted rather than the file dialog handler. It is disabled
        /// once the device reports an error.
        /// </summary>
        private static RoutedUICommand smartCaptureSettingsCommand =
            new RoutedUICommand(NationalInstruments.SoftFrontPanel.Resources.Strings.SmartCaptureSettingsCommandText, "smartCaptureSettingsCommand",
                                typeof(RoutedUICommand), new InputGestureCollection(
                                new List<InputGesture>(new[]
                {
                    new KeyGesture(Key.C, ModifierKeys.Control | ModifierKeys.Shift, Strings.SmartCaptureSettingsCommandShortcut)
                })));

        /// <summary>
        /// Enabled only when the device has no error and the network configuration controller
        /// reports that it is supported.
        /// </summary>
        private static RoutedUICommand openNetworkConfigurationCommand =
            new RoutedUICommand(NationalInstruments.SoftFrontPanel.Resources.Strings.OpenNetworkConfigurationCommandText
                                , "openNetworkConfigurationCommand", typeof(RoutedUICommand));

        /// <summary>
        /// F1 is declared here as a gesture and is also added as an explicit KeyBinding in
        /// InitializeCommandsInternal. The handler toggles the help popup instead of opening a
        /// window.
        /// </summary>
        private static RoutedUICommand openHelpCommand =
            new RoutedUICommand(NationalInstruments.SoftFrontPanel.Resources.Strings.OpenHelpCommandText, "openHelpCommand"
                                , typeof(RoutedUICommand), new InputGestureCollection(
                                new List<InputGesture>(new[]
                {
                    new KeyGesture(Key.F1, ModifierKeys.None, Strings.OpenHelpCommandShortcut)
                })));

        /// <summary>
        /// Opens a modal about dialog built fresh on each execution.
        /// </summary>
        private static RoutedUICommand aboutCommand =
            new RoutedUICommand(NationalInstruments.SoftFrontPanel.Resources.Strings.About, "aboutCommand", typeof(RoutedUICommand));

        /// <summary>
        /// A plain RoutedCommand with no display text, so it is left out of UpdateCommandText. It
        /// is only attached to the notifications header button.
        /// </summary>
        private static RoutedCommand toggleNotificationCenterCommand =
                new RoutedCommand("openNotificationCenterCommand", typeof(RoutedCommand));

        // Debug Command used for debug window
        private static RoutedUICommand debugToolsCommand =
            new RoutedUICommand("Debug Tools", "debugToolsCommand", typeof(RoutedUICommand));

        // Products with pinouts (enumerable as list for generality)
        private static readonly IList<string> ProductsWithPinouts = new List<string>() { VB8012ProductTypeString, VB8034ProductTypeString, VB8054ProductTypeString };
        /// <summary>
        /// Because these are compile-time constants, the static list initializer above can use them
        /// even though they are declared after it. ProductHasPinouts matches against them with
        /// exact, case-sensitive string equality.
        /// </summary>
        internal const string VB8012ProductTypeString = "NI VB-8012";
        internal const string VB8034ProductTypeString = "NI VB-8034";
        internal const string VB8054ProductTypeString = "NI VB-8054";

        /// <summary>
        /// Bundles, as delegates, everything one file command needs: how to build its dialog, how
        /// to read the chosen path and storage location back, how to show the dialog, what to do
        /// with an accepted result, and whether to pause instruments. The dialog lives in a field
        /// between calls, so callers must run CreateDialog, then ShowDialog, then
        /// HandleDialogResult. One instance is reused for every run of its command, and each
        /// CreateDialog replaces the previous dialog.
        /// </summary>
        private sealed class FileDialogStrategy
        {
            /// <summary>
            /// Creates a file dialog with an initial directory and a default file name.
            /// </summary>
            /// <param name="mostRecentLocalDirectory">The directory that should be used for the initial directory of the dialog.</param>
            /// <param name="defaultFileName">
            /// The default file name to use for the dialog
            /// </param>
            /// <param name="format">File format</param>
            /// <returns>The file dialog that was created.</returns>
            private delegate object CreateDialogDelegate(string mostRecentLocalDirectory, string defaultFileName
                                                         , DataFormat format);

            /// <summary>
            /// Retrieves the file path from a given dialog.
            /// </summary>
            /// <param name="dialog">SaveFileDialog or OpenFileDialog to get the file path from</param>
            /// <returns>The file path as a string</returns>
            private delegate string GetFilePathDelegate(object dialog);

            /// <summary>
            /// Reports whether the chosen path is on the host or on the device. HandleDialogResult
            /// only remembers the directory when the location is the host machine.
            /// </summary>
            private delegate StorageLocation GetLocationDelegate(object dialog);

            /// <summary>
            /// Shows a given dialog with an owning dialog.
            /// </summary>
            /// <param name="dialog">Dialog to be shown.</param>
            /// <param name="owningWindow">
            /// The window that will own this dialog.  If null, the main application window will own
            /// the dialog when it is shown.
            /// </param>
            private delegate bool? ShowDialogDelegate(object dialog, Window owningWindow);

            /// <summary>
            /// Handles the result of a file dialog operation.  If the user canceled the dialog, this
            /// method does nothing.  Otherwise, performs the data operation the user requested.
            /// </summary>
            /// <param name="windowController">The window controller to be used in the operation.</param>
            /// <param name="windowToHandle">The window to be used in the operation.</param>
            /// <param name="filePath">The path of the file involved in the operation.</param>
            /// <param name="location">The storage location involved in the operation.</param>
            private delegate void HandleDialogResultDelegate(WindowController windowController, Window windowToHandle
                                                             , string filePath, StorageLocation location);

            /// <summary>
            /// Stops or starts instruments depending on input.
            /// </summary>
            /// <param name="windowController">The window controller to be used in the operation.</param>
            private delegate void StartOrStopInstrumentsDelegate(WindowController windowController);
            /// <summary>
            /// Passed to createDialog each time as the format of the file filter. The configuration
            /// strategies use Configuration, the CSV strategy uses Csv and the PNG strategy uses
            /// Image.
            /// </summary>
            private readonly DataFormat dataFormat;
            private readonly CreateDialogDelegate createDialog;
            private readonly GetFilePathDelegate getFilePath;
            private readonly GetLocationDelegate getLocation;
            private readonly ShowDialogDelegate showDialog;
            private readonly HandleDialogResultDelegate handleDialogResult;
            /// <summary>
            /// The configuration strategies give no-op lambdas for both of these. The CSV and PNG
            /// strategies stop the instruments before the dialog opens and start them again when
            /// the dialog is cancelled.
            /// </summary>
            private readonly StartOrStopInstrumentsDelegate stopInstruments;
            private readonly StartOrStopInstrumentsDelegate startInstruments;

            /// <summary>
            /// Holds a SaveFileDialog, an OpenFileDialog or a configuration storage controller,
            /// depending on the strategy. It is null until CreateDialog first runs.
            /// </summary>
            private object dialog;

            /// <summary>
            /// Private, so instances can only come from the static factory methods below, each of
            /// which supplies a full set of delegates.
            /// </summary>
            private FileDialogStrategy(DataFormat dataFormat, CreateDialogDelegate createDialog
                                       , GetFilePathDelegate getFilePath, GetLocationDelegate getLocation, ShowDialogDelegate showDialog
                                       , HandleDialogResultDelegate handleDialogResult
                                       , StartOrStopInstrumentsDelegate stopInstruments, StartOrStopInstrumentsDelegate startInstruments)
            {
                this.dataFormat = dataFormat;
                this.createDialog = createDialog;
                this.getFilePath = getFilePath;
                this.getLocation = getLocation;
                this.showDialog = showDialog;
                this.handleDialogResult = handleDialogResult;
                this.stopInstruments = stopInstruments;
                this.startInstruments = startInstruments;
            }

            /// <summary>
            /// Builds a configuration storage controller over the device's storage instead of a
            /// host dialog, ignoring the directory and file name arguments. Path and location are
            /// read back through IConfigurationStorageController, the dialog is shown with
            /// ShowImportDialog, and an accepted result goes to HandleImportCommand. Instruments
            /// are not paused.
            /// </summary>
            public static FileDialogStrategy CreateStrategyForConfigurationImportFromDevice(IConfigurationStorage configurationStorage
                                                                                            , Func<string, StorageLocation, Uri> createUri)
            {
                return new FileDialogStrategy(DataFormat.Configuration, (mostRecentLocalDirectory, defaultFileName, formatName)
                                                                        => ConfigurationStorageController.Create(configurationStorage
                                                                            , createUri), dialog
                                                                                         => ((IConfigurationStorageController)dialog).Path, dialog
                                                                                               =>
                                                                                               ((IConfigurationStorageController)dialog).
                                                                                                   Location, (dialog, owningWindow)
                                                                                                             =>
                                                                                                             ((
                                                                                                              ConfigurationStorageController
                                                                                                              )dialog).ShowImportDialog(
                                                                                                                  owningWindow),
                                                                                (windowController, windowToHandle, filePath, location)
                                                                                => CommandUtility.HandleImportCommand(windowController
                                                                                                                      , windowToHandle
                                                                                                                      , filePath, location),
                                                                                existingInstruments => { /* noop */}, existingInstruments => { /* noop */})
                       ;
            }

            /// <summary>
            /// Uses a host OpenFileDialog with an empty default file name. The location is always
            /// HostMachine, so an accepted file also updates the most recent local directory.
            /// </summary>
            public static FileDialogStrategy CreateStrategyForConfigurationImportFromComputer()
            {
                return new FileDialogStrategy(DataFormat.Configuration, (mostRecentLocalDirectory, defaultFileName, format)
                                                                        => CommandUtility.CreateOpenFileDialog(mostRecentLocalDirectory
                                                                            , string.Empty, format), dialog
                                                                                                     =>
                                                                                                     ((OpenFileDialog)dialog).FileName
                                                                                               , dialog => StorageLocation.HostMachine
                                                                                               , (dialog, owningWindow)
                                                                                                 =>
                                                                                                 ((OpenFileDialog)dialog).ShowDialog(
                                                                                                     owningWindow),
                                                                                (windowController, windowToHandle, filePath, location)
                                                                                => CommandUtility.HandleImportCommand(windowController
                                                                                                                      , windowToHandle
                                                                                                                      , filePath, location),
                                                                                existingInstruments => { /* noop */}, existingInstruments => { /* noop */})
                       ;
            }

            /// <summary>
            /// Mirrors the import-from-device strategy but shows the export dialog and routes an
            /// accepted result to HandleSaveCommand.
            /// </summary>
            public static FileDialogStrategy CreateStrategyForConfigurationExportToDevice(IConfigurationStorage configurationStorage
                                                                                          , Func<string, StorageLocation, Uri> createUri)
            {
                return new FileDialogStrategy(DataFormat.Configuration, (mostRecentLocalDirectory, defaultFileName, formatName)
                                                                        => ConfigurationStorageController.Create(configurationStorage
                                                                            , createUri), dialog
                                                                                         => ((IConfigurationStorageController)dialog).Path, dialog
                                                                                               =>
                                                                                               ((IConfigurationStorageController)dialog).
                                                                                                   Location, (dialog, owningWindow)
                                                                                                             =>
                                                                                                             ((
                                                                                                              ConfigurationStorageController
                                                                                                              )dialog).ShowExportDialog(
                                                                                                                  owningWindow),
                                                                                (windowController, windowToHandle, filePath, location)
                                                                                => CommandUtility.HandleSaveCommand(windowController
                                                                                                                    , windowToHandle
                                                                                                                    , filePath, location),
                                                                                existingInstruments => { /* noop */}, existingInstruments => { /* noop */})
                       ;
            }

            /// <summary>
            /// Uses a host SaveFileDialog prefilled with the default file name, which
            /// FileDialogCommandExecuted takes from the device name. The location is always
            /// HostMachine.
            /// </summary>
            public static FileDialogStrategy CreateStrategyForConfigurationExportToComputer()
            {
                return new FileDialogStrategy(DataFormat.Configuration, (mostRecentLocalDirectory, defaultFileName, formatName)
                                                                        =>
                                                                        CommandUtility.CreateSaveFileDialog(mostRecentLocalDirectory
                                                                            , defaultFileName, formatName), dialog
                                                                                                        =>
                                                                                                        ((SaveFileDialog)dialog).
                                                                                                            FileName
                                                                                               , dialog => StorageLocation.HostMachine
                                                                                               , (dialog, owningWindow)
                                                                                                 =>
                                                                                                 ((SaveFileDialog)dialog).ShowDialog(
                                                                                                     owningWindow),
                                                                                (windowController, windowToHandle, filePath, location)
                                                                                => CommandUtility.HandleSaveCommand(windowController
                                                                                                                    , windowToHandle
                                                                                                                    , filePath, location),
                                                                                existingInstruments => { /* noop */}, existingInstruments => { /* noop */})
                       ;
            }

            /// <summary>
            /// The only strategies that pause the device are this one and the PNG one.
            /// HandleStopInstruments runs before the dialog is shown and HandleStartInstruments
            /// runs only when the user cancels.
            /// </summary>
            public static FileDialogStrategy CreateStrategyForCsvExport()
            {
                return new FileDialogStrategy(DataFormat.Csv, (mostRecentLocalDirectory, defaultFileName, formatName)
                                                              =>
                                                              CommandUtility.CreateSaveFileDialog(mostRecentLocalDirectory
                                                                  , defaultFileName, formatName), dialog
                                                                                                  =>
                                                                                                  ((SaveFileDialog)dialog).FileName
                                                                                               , dialog => StorageLocation.HostMachine
                                                                                               , (dialog, owningWindow)
                                                                                                 =>
                                                                                                 ((SaveFileDialog)dialog).ShowDialog(
                                                                                                     owningWindow),
                                                                (windowController, windowToHandle, filePath, location)
                                                                => CommandUtility.HandleSaveCommand(windowController
                                                                                                    , windowToHandle, filePath, location),
                                                                windowController
                                                                => CommandUtility.HandleStopInstruments(windowController)
                                                              , windowController
                                                                => CommandUtility.HandleStartInstruments(windowController))
                       ;
            }

            /// <summary>
            /// The Image-format counterpart of the CSV strategy: same SaveFileDialog, same save
            /// handler, same pause and resume around the dialog.
            /// </summary>
            public static FileDialogStrategy CreateStrategyForPngWithDataExport()
            {
                return new FileDialogStrategy(DataFormat.Image, (mostRecentLocalDirectory, defaultFileName, formatName)
                                                                =>
                                                                CommandUtility.CreateSaveFileDialog(mostRecentLocalDirectory
                                                                    , defaultFileName, formatName), dialog
                                                                                                => ((SaveFileDialog)dialog).FileName
                                                                                               , dialog => StorageLocation.HostMachine
                                                                                               , (dialog, owningWindow)
                                                                                                 =>
                                                                                                 ((SaveFileDialog)dialog).ShowDialog(
                                                                                                     owningWindow),
                                                                (windowController, windowToHandle, filePath, location)
                                                                => CommandUtility.HandleSaveCommand(windowController
                                                                                                    , windowToHandle, filePath, location),
                                                                windowController
                                                                => CommandUtility.HandleStopInstruments(windowController)
                                                              , windowController
                                                                => CommandUtility.HandleStartInstruments(windowController))
                       ;
            }

            /// <summary>
            /// Directory.Exists returns false for a missing, null or empty path, so all of those
            /// are passed on as null. For example, a remembered directory on a drive that is no
            /// longer attached becomes null before createDialog runs.
            /// </summary>
            public void CreateDialog(string mostRecentLocalDirectory, string defaultFileName)
            {
                if (!Directory.Exists(mostRecentLocalDirectory))
                {
                    mostRecentLocalDirectory = null;
                }
                dialog = createDialog(mostRecentLocalDirectory, defaultFileName, dataFormat);
            }

            /// <summary>
            /// Returns the dialog's nullable result unchanged; callers treat null like false.
            /// CreateDialog must have run first, because the delegate casts and calls the stored
            /// dialog.
            /// </summary>
            public bool? ShowDialog(Window owningWindow)
            {
                return showDialog(dialog, owningWindow);
            }

            /// <summary>
            /// Reads the path and location from the dialog the user just closed, then delegates to
            /// the command's handler. For example, with an accepted host path of C:\data\run.csv,
            /// the most recent local directory becomes C:\data before the save handler runs. A
            /// device location leaves that directory unchanged.
            /// </summary>
            public void HandleDialogResult(WindowController windowController, Window windowToHandle)
            {
                var path = getFilePath(dialog);
                var location = getLocation(dialog);
                if (location == StorageLocation.HostMachine)
                {
                    windowController.UpdateMostRecentLocalDirectory(path);
                }
                handleDialogResult(windowController, windowToHandle, path, location);
            }

            /// <summary>
            /// Runs the strategy's stop delegate, which does nothing for configuration commands.
            /// </summary>
            public void StopInstruments(WindowController windowController)
            {
                stopInstruments(windowController);
            }

            /// <summary>
            /// Called only when the dialog is not accepted, to undo StopInstruments.
            /// </summary>
            public void StartInstruments(WindowController windowController)
            {
                startInstruments(windowController);
            }
        }

        /// <summary>
        /// A list of (command, function run on MenuItem) pairs that will be added to the main menu dynamically.
        /// </summary>
        private sealed class CommandAndMenuItemActionList : System.Collections.Generic.List<Tuple<RoutedUICommand, Action<MenuItem>>>
        {
            /// <summary>
            /// Wraps the pair in a Tuple so callers can add a command and its menu item action in
            /// one call. A null action means the menu item is used as created.
            /// </summary>
            public void Add(RoutedUICommand command, Action<MenuItem> initializeMenuItemAction)
            {
                Add(new Tuple<RoutedUICommand, Action<MenuItem>>(command, initializeMenuItemAction));
            }
        }

        /// <summary>
        /// Created by a field initializer, so the window exists before the constructor body runs
        /// and every helper the constructor calls can use it.
        /// </summary>
        private readonly MainWindow window = new MainWindow();
        private readonly PreferencesWindowController preferencesWindowController;
        private readonly ISmartCaptureController smartCaptureController;

        /// <summary>
        /// FileDialogCommandExecuted reads this with the indexer, so every command bound to that
        /// handler needs an entry here. Without one, executing the command throws
        /// KeyNotFoundException.
        /// </summary>
        private readonly IDictionary<RoutedUICommand, FileDialogStrategy>
                            fileDialogStrategyForCommand = new Dictionary<RoutedUICommand, FileDialogStrategy>();

        /// <summary>
        /// Indicates the one-time setup is pending from when we get initial configuration and app settings from the device.
        /// Initialization is complete after the first load configuration event.
        /// </summary>
        private bool needsInitialization = true;

        /// <summary>
        /// Persisted state of the main window, to be set as the window state after closing and subsequent opening.
        /// </summary>
        private System.Windows.WindowState persistedWindowState;

        /// <summary>
        /// ResizeAndPositionWindow looks up the persisted state with the indexer, so a stored value
        /// outside these three keys would throw.
        /// </summary>
        private readonly Dictionary<WindowState, System.Windows.WindowState> windowStateDictionary =
            new Dictionary<WindowState, System.Windows.WindowState>
            {
                {WindowState.Maximized, System.Windows.WindowState.Maximized},
                {WindowState.Minimized, System.Windows.WindowState.Minimized},
                {WindowState.Normal, System.Windows.WindowState.Normal}
            };

        /// <summary>
        /// The grid Row of the maximized instrument before it was maximized, used to restore it.
        /// </summary>
        private int maximizedControllerOriginalRow;

        /// <summary>
        /// The grid Column of the maximized instrument before it was maximized, used to restore it.
        /// </summary>
        private int maximizedControllerOriginalColumn;

        /// <summary>
        /// The margin of the instrument controller container.  This is used to reset the margin for
        /// the controller container when the window is set to show a single instrument at a time.
        /// </summary>
        private Thickness maximizedControllerOriginalMargin;

        /// <summary>
        /// Used only by ConnectToDevice to start a device search.
        /// </summary>
        private IDeviceFactoryController deviceFactoryController;

        /// <summary>
        /// Set when a device search begins and read by HandleWindowClose. If it is set, the next
        /// window close is treated as part of switching devices and the flag is cleared. Otherwise
        /// the close shuts down the application.
        /// </summary>
        private bool suppressApplicationClose;

        /// <summary>
        /// Created in the constructor from the device's product type. It serves both the pinout and
        /// update-pinout commands.
        /// </summary>
        private PinoutWindowController pinoutWindowController;

        private NetworkConfigurationController networkConfigurationController;

        /// <summary>
        /// Built in InitializeCommandsInternal, registered in RegisterEventsInternal and
        /// unregistered on close. Initialize keeps that order because registering needs the list to
        /// exist.
        /// </summary>
        private EventCommandList eventCommandList;

        /// <summary>
        /// Set by OnError. It disables several commands through their CanExecute handlers and
        /// chooses whether the preferences reconnect callback forces the selection dialog.
        /// </summary>
        private bool deviceHasError;

        private IDevice device;

        /// <summary>
        /// Built from the application base directory in the constructor and exposed read-only
        /// through SimulationDemoConfigurationUriPath.
        /// </summary>
        private Uri simulationDemoConfigurationUriPath;

        /// <summary>
        /// Points at a folder under the user's local application data and is exposed through
        /// AutosaveConfigurationUriPath.
        /// </summary>
        private Uri autosaveConfigurationUriPath;

        private Uri defaultConfigurationUriPath;

        /// <summary>
        /// Set once by CloseDevice. After that, start and stop requests only record the pending
        /// state and make no device call, and OnSaveConfiguration no longer restarts instruments.
        /// </summary>
        private bool deviceIsClosed;

        /// <summary>
        /// OnSaveConfiguration restarts the device after a save only while this is true; this class
        /// never changes it from its initial true.
        /// </summary>
        private bool restartInstrumentsAfterSave = true;

        /// <summary>
        /// True from the moment Start or Stop is called on the device until OnStart or OnStop
        /// reports back. While it is set, further requests only update pendingInstrumentState.
        /// </summary>
        private bool startingOrStoppingDevice;

        /// <summary>
        /// Records the most recently requested device state so that a request made during a
        /// transition can be replayed when the transition completes.
        /// </summary>
        private enum InstrumentsPendingState
        {
            PendingStarted,
            PendingStopped,
        }

        /// <summary>
        /// Starts as PendingStarted, the enum's default value.
        /// </summary>
        private InstrumentsPendingState pendingInstrumentState;

        private FirmwareUpdateController firmwareUpdateController;

        /// <summary>
        /// Created on the first configuration load. Until then it is null, which CloseWindow checks
        /// for.
        /// </summary>
        private NotificationsController notificationsController;

        /// <summary>
        /// Set while a combined device and application save is outstanding. It is cleared by
        /// OnSaveConfiguration or by a failed save call, which stops repeated saves from
        /// overlapping.
        /// </summary>
        private bool saving;

        private IHelpController helpController;

        /// <summary>
        /// Null while every instrument is shown in its own grid cell. Otherwise it names the single
        /// enlarged instrument, and GetVisibleInstruments exports only that instrument.
        /// </summary>
        private IInstrumentController maximizedController;

        /// <summary>
        /// The order matters. Command text is refreshed before any menu reads it. Instrument
        /// controllers and views exist before the menu, buttons and helpers are built. The
        /// configuration load runs last, and its callback is what shows the window.
        /// </summary>
        public WindowController(IDevice device, PreferencesWindowController preferencesWindowController,
                        IDeviceFactoryController deviceFactoryController)
        {
            UpdateCommandText();

            this.device = device;
            this.preferencesWindowController = preferencesWindowController;
            this.deviceFactoryController = deviceFactoryController;

            // Observers are attached before Initialize and the configuration load, so callbacks
            // raised during either one reach this controller.
            device.DeviceObserver = this;
            device.Legal.Observer = this;

            Initialize();
            CreateMainWindowMenu();
            InitializeApplicationBarButtons();
            CreateHelpController();
            CreateNetworkConfigurationController();
            CreatePinoutWindowController();

            // Assigned after Initialize, which is why DisableSmartCapture checks this field for
            // null.
            smartCaptureController = new SmartCaptureController(window, this);

            // autosave location for lastly used configuration (on host machine)
            autosaveConfigurationUriPath = BuildAutosaveConfigurationPathInternal();
            // all simulated instruments utilize this configuration file on initial load
            simulationDemoConfigurationUriPath = BuildSimulationConfigurationPathInternal();
            // Default configuration used to restore factory defaults
            defaultConfigurationUriPath = BuildDefaultConfigurationPathInternal();

            // upload the configuration from a custom file path if specified, otherwise load the default configuration from the device
            if (!string.IsNullOrEmpty(App.StartupVbConfigPath))
            {
                // Turns the startup path into a file URI with host localhost, so the device loads
                // the user-chosen file instead of its own defaults.
                UriBuilder uriBuilder = new UriBuilder
                {
                    Scheme = Uri.UriSchemeFile,
                    Host = "localhost",
                    Path = App.StartupVbConfigPath,
                };
              
                // loadFactoryDefaults is false here because an explicit file is being loaded.
                device.LoadConfigurationFromUri(uriBuilder.Uri, loadFactoryDefaults: false);
            }
            else
            {
                // A null URI together with loadFactoryDefaults true asks the device for its
                // default configuration.
                device.LoadConfigurationFromUri(null, loadFactoryDefaults: true);
            }

            window.Title = Strings.VirtualBench;
            if (device.Information.IsSimulated)
            {
                // Simulated devices get a demo-mode suffix after a space, so the title shows which
                // kind of device is connected.
                window.Title += " " + Strings.DemoMode;
            }

            // Runs after the configuration load has been requested; the file commands look up
            // their strategies in fileDialogStrategyForCommand only when executed.
            InitializeFileDialogStrategies();
        }

        /// <summary>
        /// Handles updating text of commands at runtime to facilitate localization for user-facing strings
        /// </summary>
        private static void UpdateCommandText()
        {
            // Reassigns each command's Text from the resource strings on every call, so the menus
            // reflect the resources as they stand when a controller is created, not only when the
            // static fields were first initialized. The debug tools command keeps a fixed,
            // unlocalized string.
            var textForCommands = new Dictionary<RoutedUICommand, string>
                                  {
                                      {firmwareUpdateCommand, Strings.SearchForUpdate},
                                      {connectDeviceCommand, Strings.ConnectToDevice},
                                      {preferencesCommand, Strings.PreferencesEllipse},
                                      {pinoutCommand, Strings.Pinout},
                                      {updatePinoutCommand, Strings.Empty},

                                      {exitCommand, Strings.Exit},

                                      {importConfigurationFromDeviceCommand, Strings.FromDevice},
                                      {exportConfigurationToComputerCommand, Strings.ToComputer},
                                      {importConfigurationFromComputerCommand, Strings.FromComputer},
                                      {exportConfigurationToDeviceCommand, Strings.ToDevice},
                                      {exportScreenshotCommand, Strings.ExportScreenshotCommandText},
                                      {exportDataCommand, Strings.ExportDataCommandText},
                                      {smartCaptureSettingsCommand, Strings.SmartCaptureSettingsCommandText},

                                      {openNetworkConfigurationCommand, Strings.OpenNetworkConfigurationCommandText},

                                      {openHelpCommand, Strings.OpenHelpCommandText},
                                      {aboutCommand, Strings.About},

                                      {debugToolsCommand, "Debug Tools"},
                                  };

            // Setting Text on a RoutedUICommand changes it for every menu item that shows the
            // command without its own header.
            foreach (var command in textForCommands)
            {
                command.Key.Text = command.Value;
            }
        }

        /// <summary>
        /// Exposes the static pinout command to other code, which must pass a PinoutType as the
        /// parameter.
        /// </summary>
        internal static RoutedUICommand PinoutCommand
        {
            get { return pinoutCommand; }
        }

        /// <summary>
        /// Used to redraw the pinout diagram with a new PinoutType without opening another window.
        /// </summary>
        internal static RoutedUICommand UpdatePinoutCommand
        {
            get { return updatePinoutCommand; }
        }

        #region IWindowController Members

        /// <summary>
        /// Window.Close raises the Closed event, which the event command list routes to
        /// HandleWindowClose, so closing here also closes the instrument controllers and the
        /// device.
        /// </summary>
        void IWindowController.CloseWindow()
        {
            // ensure that notification center is closed before closing window
            if (notificationsController != null)
            {
                notificationsController.Close();
            }
            window.Close();
        }

        #endregion

        #region ILegalObserver Members

        /// <summary>
        /// Shows the license window modally. Declining flushes analytics and ends the process with
        /// exit code 0, so the return statement is reached only on acceptance and returns true.
        /// ShowDialog returns a nullable bool, and .Value requires that it is not null.
        /// </summary>
        bool ILegalObserver.OnLicenseAgreementRequired(ILegal legal)
        {
            var licenseView = new EndUserLicenseAgreementWindow();
            var agreementView = licenseView.ShowDialog().Value;

            if (!agreementView)
            {
                SfpAnalytics.Instance.FinalizeAnalytics();
                Environment.Exit(0);
            }

            return agreementView;
        }
        #endregion

        #region IDeviceObserver Members

        /// <summary>
        /// The device calls this once it has handled an export request. The instruments are
        /// restarted through StartDevice, so the pending-state rules still apply.
        /// </summary>
        void IDeviceObserver.OnExportData(IDevice device)
        {
            ((IWindowController)this).StartDevice();
        }

        /// <summary>
        /// Renders the whole window into the stream the device supplies, which the device then
        /// consumes.
        /// </summary>
        void IDeviceObserver.OnGenerateScreenshot(IDevice device, MemoryStream emptyMemoryStream)
        {
            ExportWindowImageToStreamAsPngInternal(emptyMemoryStream);
        }

        /// <summary>
        /// Writes CSV data for the visible instruments (only the maximized one, if any) to the URI
        /// the device supplies.
        /// </summary>
        void IDeviceObserver.OnGenerateData(IDevice device, Uri uri)
        {
            ExportDataFromVisibleInstrumentsWithFormatToUri(DataFormat.Csv, uri);
        }

        void IDeviceObserver.OnExportScreenshot(IDevice device)
        {
            ((IWindowController)this).StartDevice();
        }

        /// <summary>
        /// Passes true so the selection dialog appears even if a device could be chosen
        /// automatically.
        /// </summary>
        void IDeviceObserver.OnSummonConnectToDeviceDialog(IDevice device)
        {
            ConnectToDevice(true);
        }

        /// <summary>
        /// After an error the device-dependent commands are disabled through deviceHasError, smart
        /// capture is switched off, and an open preferences window is closed.
        /// </summary>
        void IDeviceObserver.OnError(IDevice device)
        {
            deviceHasError = true;
            DisableSmartCapture();
            if (preferencesWindowController != null)
            {
                preferencesWindowController.Close();
            }
        }

        #endregion

        #region IPowerManagementObserver Members

        /// <summary>
        /// Aborts the device on suspend instead of stopping it in order.
        /// </summary>
        void IPowerManagementObserver.OnSuspend()
        {
            ((IWindowController)this).AbortDevice();
        }

        /// <summary>
        /// After resume, a fresh device search with the forced selection dialog replaces the
        /// aborted session.
        /// </summary>
        void IPowerManagementObserver.OnResume()
        {
            ConnectToDevice(true);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Builds the auto-save configuration path from several different components.
        /// </summary>
        /// <returns>A Uri that points to the path for the auto-saved configuration file on the host.</returns>
        internal static Uri BuildAutosaveConfigurationPathInternal()
        {
            // Combines the local application data folder with two fixed subfolder names.
            // BuildConfigurationPath adds a trailing separator, so the resulting URI names a
            // directory, not a file.
            string localAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return BuildConfigurationPath(localAppDataFolder, "National Instruments", "NI-VirtualBench");
        }

        /// <summary>
        /// Header buttons get the "Button" parameter in InitializeApplicationBarButtons, while menu
        /// items and key gestures have none. The "as string" cast turns a non-string parameter into
        /// null, which never equals the constant, so only header buttons count as button commands.
        /// </summary>
        private static bool IsButtonCommand(ExecutedRoutedEventArgs e)
        {
            bool isButtonCommand = ButtonCommandParameter.Equals(e.Parameter as string);
            return isButtonCommand;
        }

        /// <summary>
        /// Returns the application base directory with a trailing separator, as a URI.
        /// </summary>
        private Uri BuildSimulationConfigurationPathInternal()
        {
            string appDirectory = AppDomain.CurrentDomain.BaseDirectory;
            return BuildConfigurationPath(appDirectory);
        }

        /// <summary>
        /// Built in the same way as the simulation path, from the application base directory, and
        /// exposed through DefaultConfigurationUriPath.
        /// </summary>
        private Uri BuildDefaultConfigurationPathInternal()
        {
            string appDirectory = AppDomain.CurrentDomain.BaseDirectory;
            return BuildConfigurationPath(appDirectory);
        }

        /// <summary>
        /// Renders the window to a bitmap and writes it into the caller's stream; the name of that
        /// PNG encoding step comes from the method name of CommandUtility.
        /// </summary>
        private void ExportWindowImageToStreamAsPngInternal(MemoryStream emptyMemoryStream)
        {
            RenderTargetBitmap appWindowScreenshot = CommandUtility.RenderFrameworkElement(window);

            CommandUtility.SaveRenderTargetToStream(appWindowScreenshot, emptyMemoryStream);
        }

        /// <summary>
        /// Takes the first instrument of each kind with First(), which throws if the device reports
        /// none of that kind. Only the MSO controller receives LoadDefaultConfiguration as a
        /// callback. The order of the Add calls sets the order used for exports and event
        /// registration, and loopback controllers are created only after the five main ones are in
        /// the list.
        /// </summary>
        private void CreateInstrumentControllersInternal()
        {
            // Create the MSO instrument controller.
            MsoInstrumentController = new MsoInstrumentController(device.MsoInstruments.First(), window,
                                                                  LoadDefaultConfiguration, this);

            // Create the function generator instrument controller.
            FGenInstrumentController = new FGenInstrumentController(device.FGenInstruments.First(), window);

            // Create the power supply instrument controller.
            VpsInstrumentController = new VpsInstrumentController(device.VpsInstruments.First(), window);

            // Create the digital multimeter instrument controller.
            DmmInstrumentController = new DmmInstrumentController(device.DmmInstruments.First(), window);

            // Create the digital I/O instrument controller.
            GpioInstrumentController = new GpioInstrumentController(device.GpioInstruments.First());

            // Populate the list of instrument controllers.
            InstrumentControllers.Add(MsoInstrumentController);
            InstrumentControllers.Add(FGenInstrumentController);
            InstrumentControllers.Add(VpsInstrumentController);
            InstrumentControllers.Add(DmmInstrumentController);
            InstrumentControllers.Add(GpioInstrumentController);
            CreateLoopbackInstrumentControllersInternal();
        }

        /// <summary>
        /// Collects the window and help-popup event handlers plus a restore and a maximize click
        /// handler for every instrument container. The handlers are only attached when
        /// RegisterEvents runs, so this list must be complete before RegisterEventsInternal.
        /// </summary>
        private EventCommandList CollectEventCommandList()
        {
            EventCommandList eventCommands = new EventCommandList(false)
            {
                RegisterEventCommandInternal.CreateClosedEventCommand(window, HandleWindowClose),
                RegisterEventCommandInternal.CreateSizeChangedEventCommand(window, OnWindowSizeChanged),
                RegisterEventCommandInternal.CreateLocationChangedEventCommand(window, OnWindowLocationChanged),
                RegisterEventCommandInternal.CreateStateChangedEventCommand(window, OnWindowStateChanged),
                RegisterEventCommandInternal.CreateLoadedEventCommand(window, OnWindowLoaded),
                RegisterEventCommand.CreateOpenedEventCommand(window.HelpPopup, OnHelpPopupOpened),
                RegisterEventCommand.CreateClosedEventCommand(window.HelpPopup, OnHelpPopupClosed),
            };

            // Set the event commands to maximize and restore instruments.
            foreach (IInstrumentController instrumentController in InstrumentControllers)
            {
                // Get the instrument containers.
                IInstrumentContainerView container = instrumentController.Container;
                // Set the event commands specific to maximize and restore instruments.
                eventCommands.Add(RegisterEventCommand.CreateClickEventCommand(container.RestoreButton, OnRestoreButtonClick));
                // Both buttons of every container get a handler. OnMaximizeButtonClick relies on
                // the Tag that RegisterEventsInternal sets on the maximize button.
                eventCommands.Add(RegisterEventCommand.CreateClickEventCommand(container.MaximizeButton, OnMaximizeButtonClick));
            }
            
            return eventCommands;
        }

        /// <summary>
        /// Creates the main window menu with all the menu items and nested menu items
        /// which also have commands bound to handlers.
        /// </summary>
        private void CreateMainWindowMenu()
        {
            // Menu items appear in this order. Items built from a command alone get no header, so
            // WPF shows the command's Text. Copy gets an explicit header because
            // ApplicationCommands.Copy's text does not come from this class's resources.
            var menus = new List<FrameworkElement>()
                        {
                            CreateMenuItem(exportScreenshotCommand),
                            CreateMenuItem(exportDataCommand),
                            CreateMenuItem(smartCaptureSettingsCommand),
                            CreateMenuItem(ApplicationCommands.Copy, Strings.Copy),
                            new Separator(),
                            CreateMenuItem(Strings.ImportConfigurationCommandText,
                                new List<RoutedUICommand>
                                {
                                    importConfigurationFromDeviceCommand,
                                    importConfigurationFromComputerCommand
                                }),
                            CreateMenuItem(Strings.ExportConfigurationCommandText,
                                new List<RoutedUICommand>
                                {
                                    exportConfigurationToDeviceCommand,
                                    exportConfigurationToComputerCommand
                                }),
                            new Separator(),
                            CreateMenuItem(connectDeviceCommand),
                            new Separator(),
                            CreateMenuItem(openNetworkConfigurationCommand),
                            CreateMenuItem(firmwareUpdateCommand),
                            CreateMenuItem(preferencesCommand),
                            new Separator(),
                            CreateMenuItem(aboutCommand),
                            new Separator(),
                            CreateMenuItem(exitCommand)
                        };

            // Adds the items to the main menu in list order, separators included.
            foreach (FrameworkElement item in menus)
            {
                window.MainMenu.Items.Add(item);
            }
        }

        /// <summary>
        /// Creates a menu item with an associated command and header
        /// </summary>
        /// <param name="command">Command for the menu item</param>
        /// <param name="header">String identifier for the command </param>
        /// <returns></returns>
        private MenuItem CreateMenuItem(RoutedUICommand command, string header = null)
        {
            // A null header lets the MenuItem fall back to the RoutedUICommand's Text, so
            // UpdateCommandText controls these labels.
            return new MenuItem
            {
                Command = command,
                Header = header
            };
        }

        /// <summary>
        /// Creates a menu item with a list of commands
        /// Note that these commands do not have standardized UI text localization support.
        /// As such, this method should not be used for drop-down menus that have UI-exposed text (i.e File, Help in the Main Menu).
        /// </summary>
        /// <param name="header">Header for the menu item</param>
        /// <param name="commands">List of UI-exposed commands (note that the order of the specified commands is the order in which they appear in the UI)</param>
        /// <returns></returns>
        private MenuItem CreateMenuItem(string header, List<RoutedUICommand> commands)
        {
            // Each command is paired with a null action, so CreateMenuItem builds its submenu
            // items without changing them.
            var commandsAndActions = new CommandAndMenuItemActionList();
            commands.ForEach(command => commandsAndActions.Add(command, null));
            return CreateMenuItem(header, commandsAndActions);
        }

        /// <summary>
        /// Creates a menu item from a list of (command, function) pairs.  For each pair, the command is hooked up to the
        /// corresponding MenuItem and the function is executed on the created MenuItem to dynamically add a submenu.
        /// </summary>
        /// <param name="header">Value of the header for the parent MenuItem</param>
        /// <param name="commandsAndMenuItemActions">List of (RoutedUICommand, Action on MenuItem) pairs</param>
        /// <returns>The parent MenuItem linked to the main window with the corresponding nested child MenuItems and commands</returns>
        private MenuItem CreateMenuItem(string header, CommandAndMenuItemActionList commandsAndMenuItemActions)
        {
            // Builds one child item per command, runs the pair's action on it if one is given, and
            // keeps the children in list order.
            var menuItems = new List<MenuItem>();
            foreach (var commandAndAction in commandsAndMenuItemActions)
            {
                var command = commandAndAction.Item1;
                var action = commandAndAction.Item2;
                MenuItem menuItem = CreateMenuItem(command);
                if (action != null)
                {
                    action(menuItem);
                }
                menuItems.Add(menuItem);
            }
            return CreateMenuItem(header, menuItems);
        }

        /// <summary>
        /// Creates a menu item with a nested list of menu items
        /// </summary>
        /// <param name="header">Header for the menu item</param>
        /// <param name="subMenus">List of menu items that are a part of menu item</param>
        /// <returns></returns>
        private MenuItem CreateMenuItem(string header, IEnumerable<MenuItem> subMenus)
        {
            // Children are added in enumeration order, which becomes the submenu order.
            MenuItem menuItem = new MenuItem();
            menuItem.Header = header;
            foreach (var subMenu in subMenus)
            {
                menuItem.Items.Add(subMenu);
            }

            return menuItem;
        }

        private void InitializeApplicationBarButtons()
        {
            // Maps each header button to its command. The notifications button is the only one
            // bound to a plain RoutedCommand.
            var commandButtonPairs = new Dictionary<ButtonBase, RoutedCommand>
                {
                    { window.ScreenshotButton, exportScreenshotCommand },
                    { window.DataButton, exportDataCommand },
                    { window.HelpButton, openHelpCommand },
                    { window.SignalStrengthButton, openNetworkConfigurationCommand },
                    { window.NotificationsButton, toggleNotificationCenterCommand},
                };

            // The loop goes through every header button in the dictionary and assigns its command.
            foreach (var button in commandButtonPairs)
            {
                ButtonBase button2 = button.Key;
                button2.Command = button.Value;
                // A parameter already set on the button, for example in markup, is kept; only
                // buttons with a null parameter get the "Button" marker that IsButtonCommand looks
                // for.
                if (button2.CommandParameter == null)
                {
                    button2.CommandParameter = ButtonCommandParameter;
                }
            }
        }

        private void CreateNotificationsController()
        {
            // Called only on the first configuration load, so ToggleNotificationCenterExecuted and
            // CloseWindow see null before then.
            notificationsController = new NotificationsController(window);
        }

        private void CreatePinoutWindowController()
        {
            // The product type decides which pinout diagrams this controller can show.
            pinoutWindowController = new PinoutWindowController(window, device.Information.ProductType);
        }

        private void CreateHelpController()
        {
            // The simulated flag is passed so help can differ for demo devices. Event commands are
            // set up at once and cleared again in HandleWindowClose.
            helpController = new HelpController(window, device.Information.IsSimulated);
            helpController.InitializeEventCommands();
        }

        private void CreateNetworkConfigurationController()
        {
            // Receives the device directly, and its IsSupported flag feeds
            // NetworkConfigurationCanExecute.
            networkConfigurationController = new NetworkConfigurationController(device, window);
        }

        private void InitializeCommandsInternal()
        {
            // F1 opens help and Ctrl+Shift+D opens the debug tools. These bindings are on the
            // window itself, so they work wherever focus is inside it.
            var focusHelpCommand = new KeyBinding(openHelpCommand, Key.F1, ModifierKeys.None);
            window.InputBindings.Add(focusHelpCommand);
            window.InputBindings.Add(new KeyBinding(debugToolsCommand, Key.D, ModifierKeys.Control | ModifierKeys.Shift));

            // The command bindings are added before the event command list is built; both have to
            // exist before RegisterEventsInternal runs.
            window.CommandBindings.AddRange(CollectCommands());

            eventCommandList = CollectEventCommandList();
        }

        private List<CommandBinding> CollectCommands()
        {
            // Every file import and export command shares FileDialogCommandExecuted, and their
            // CanExecute handlers set the difference: some are always enabled, some need an
            // error-free device, and device-storage commands also need hardware storage.
            var commands = new List<CommandBinding>
                           {
                               new CommandBinding(exportDataCommand, FileDialogCommandExecuted, CommandCanAlwaysExecute),
                               new CommandBinding(exportScreenshotCommand, FileDialogCommandExecuted
                                                  , CommandCanAlwaysExecute),
                               new CommandBinding(smartCaptureSettingsCommand, SmartCaptureCommandExecuted
                                                  , CommandCanExecuteUnlessDeviceIsErrored),
                               new CommandBinding(importConfigurationFromDeviceCommand, FileDialogCommandExecuted,
                                                  ConfigurationOnDeviceCanExecute),
                               new CommandBinding(importConfigurationFromComputerCommand, FileDialogCommandExecuted,
                                                  CommandCanExecuteUnlessDeviceIsErrored),
                               new CommandBinding(exportConfigurationToDeviceCommand, FileDialogCommandExecuted,
                                                  ConfigurationOnDeviceCanExecute),
                               new CommandBinding(exportConfigurationToComputerCommand, FileDialogCommandExecuted,
                                                  CommandCanAlwaysExecute),
                               new CommandBinding(openHelpCommand, HelpExecuted, CommandCanAlwaysExecute),
                               new CommandBinding(openNetworkConfigurationCommand, NetworkConfigurationExecuted,
                                                  NetworkConfigurationCanExecute),
                               new CommandBinding(ApplicationCommands.Copy, CopyExecuted,
                                                  CommandCanAlwaysExecute),

                               #region Event Commands

                               new CommandBinding(connectDeviceCommand, ConnectToDeviceExecuted,
                                                  ConnectToDeviceCanExecute),
                               new CommandBinding(firmwareUpdateCommand, FirmwareUpdateExecuted,
                                                  FirmwareUpdateCanExecute),
                               new CommandBinding(preferencesCommand, PreferencesExecuted, CommandCanAlwaysExecute),
                               new CommandBinding(aboutCommand, AboutExecuted, CommandCanAlwaysExecute),
                               new CommandBinding(exitCommand, ExitExecuted, CommandCanAlwaysExecute),
                               new CommandBinding(pinoutCommand, PinoutExecuted, CommandCanAlwaysExecute),
                               new CommandBinding(updatePinoutCommand, UpdatePinoutExecuted, CommandCanAlwaysExecute),
                               new CommandBinding(toggleNotificationCenterCommand, ToggleNotificationCenterExecuted, CommandCanExecuteUnlessDeviceIsErrored),
                               new CommandBinding(debugToolsCommand, DebugToolsExecuted, CommandCanAlwaysExecute),

                               #endregion  
                           };
            return commands;
        }

        private void InitializeViewsInternal()
        {
            // Places each controller's container into its fixed placeholder in the window. The
            // controllers were initialized by InitializeViews just before.
            window.MsoPlaceholder.Child = MsoInstrumentController.Container;
            window.FgenPlaceholder.Child = FGenInstrumentController.Container;
            window.GpioPlaceholder.Child = GpioInstrumentController.Container;
            window.VpsPlaceholder.Child = VpsInstrumentController.Container;
            window.DmmPlaceholder.Child = DmmInstrumentController.Container;
            InitializeLoopbackViewsInternal();
        }

        private void CreateFirmwareUpdateControllerInternal()
        {
            // Created on the first configuration load. FirmwareUpdateCanExecute reads its
            // IsSupported flag.
            firmwareUpdateController = new FirmwareUpdateController(this, device.FirmwareUpdate, window);
        }

        private string ResolveConfigurationConflictInternal(IDevice device, string liveConfiguration
                                                            , string hostConfiguration, string defaultConfiguration)
        {
            // Always keeps the configuration currently on the device; the host and default
            // versions are ignored.
            return liveConfiguration;
        }

        private void UpdateUIThemeInternal()
        {
            // Asks the preferences controller to apply the theme from the loaded application
            // configuration.
            preferencesWindowController.ChangeTheme();
        }

        private void OnCloseInternal(IDevice device)
        {}

        private void OnSaveConfigurationInternal(IDevice device, bool includesApplicationConfiguration)
        {}

        /// <summary>
        /// Runs its body only on the first load, because the flag is cleared before anything else.
        /// With a startup file, the theme is applied and the startup setting cleared so later loads
        /// do not reuse it. The window is then positioned and shown, and its notification and
        /// firmware controllers are created. The update search passes false, presumably as a
        /// non-interactive search in contrast to the menu command's true.
        /// </summary>
        private void OnLoadConfigurationInternal(bool includesApplicationConfiguration)
        {
            if (needsInitialization)
            {
                needsInitialization = false;
                if (!string.IsNullOrEmpty(App.StartupVbConfigPath))
                {
                    UpdateUIThemeInternal();
                    App.ClearStartupConfig();
                }
                ResizeAndPositionWindow();
                Tooltip.ClearReferences();
                window.Show();
                CreateNotificationsController();
                CreateFirmwareUpdateController();
                firmwareUpdateController.SearchForUpdate(false);
            }

        }

        /// <summary>
        /// Attaches the collected handlers, then tags each maximize button with its instrument
        /// controller so OnMaximizeButtonClick can tell which instrument was clicked.
        /// </summary>
        private void RegisterEventsInternal()
        {
            // Register the event commands.
            eventCommandList.RegisterEvents();

            // Register the instruments event commands.
            foreach (IInstrumentController instrumentController in InstrumentControllers)
            {
                // Persist the instrument controller.
                IInstrumentController persistedInstrumentController = instrumentController;
                // Get the instrument container.
                IInstrumentContainerView container = instrumentController.Container;
                // Set the instrument container tag.
                container.MaximizeButton.Tag = persistedInstrumentController;
            }

            // Registers the window and its focus control with the shared helper;
            // UnregisterEventsInternal reverses both.
            GrayspaceHelper.Instance.RegisterGrayspace(window);
            GrayspaceHelper.Instance.RegisterFocusControl(window.FocusControl);
        }

        /// <summary>
        /// Applies the persisted window state once the application window has loaded.
        /// </summary>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Applies the state computed by ResizeAndPositionWindow once the window has loaded,
            // after the restored bounds have been set.
            window.WindowState = persistedWindowState;
        }

        /// <summary>
        /// Keeps track of the application window state before the application closes 
        /// (if different from the application settings loaded into the user interface)
        /// </summary>
        private void OnWindowStateChanged(object sender, EventArgs eventArgs)
        {
            // State, location and size changes all store the same snapshot, so the settings always
            // hold the latest restore bounds and state.
            CacheWindowPositionAndSize();
        }

        /// <summary>
        /// Keeps track of the application window location before the application closes
        /// (if different from the application settings loaded into the user interface)
        /// </summary>
        private void OnWindowLocationChanged(object sender, EventArgs e)
        {
            // Moving the window stores the same full snapshot as a resize or state change.
            CacheWindowPositionAndSize();
        }

        /// <summary>
        /// Keeps track of the application window size before the application closes
        /// (if different from the application settings loaded into the user interface)
        /// </summary>
        private void OnWindowSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            // Each resize event stores the snapshot again.
            CacheWindowPositionAndSize();
        }

        /// <summary>
        /// Stores size and position information about the device in app settings 
        /// for load on next app open.
        /// </summary>
        private void CacheWindowPositionAndSize()
        {
            // A minimized window is stored as Normal, so the application never reopens minimized.
            // RestoreBounds gives the normal-state rectangle even while the window is maximized,
            // so un-maximizing after a restart returns to the right size.
            var state = (window.WindowState == System.Windows.WindowState.Maximized) ?
                WindowState.Maximized : WindowState.Normal;
            WindowSettings.Instance.UpdateWindowSettings(
                top: window.RestoreBounds.Top,
                left: window.RestoreBounds.Left,
                height: window.RestoreBounds.Height,
                width: window.RestoreBounds.Width,
                state: state);
        }

        /// <summary>
        /// Responsible for loading load persisted size and position information on app load. If the
        /// device was not running at the last app close, set to percentage of screen based on primary 
        /// display. Will maximize the window if the round 90% is below the program minimum.
        /// </summary>
        private void ResizeAndPositionWindow()
        {
            // The DPI factors convert between WPF device-independent units and the device pixels
            // used by the WinForms screen API.
            double xDpiFactor = Display.GetXDpiFactor();
            double yDpiFactor = Display.GetYDpiFactor();

            double previousTop = WindowSettings.Instance.Top.CurrentValue;
            double previousLeft = WindowSettings.Instance.Left.CurrentValue;
            double previousHeight = WindowSettings.Instance.Height.CurrentValue;
            double previousWidth = WindowSettings.Instance.Width.CurrentValue;

            // Stored here and applied later by OnWindowLoaded.
            persistedWindowState = windowStateDictionary[WindowSettings.Instance.State.CurrentValue];

            bool persistedWindowOnScreen = CheckPersistedWindowOnScreenStatus(previousLeft, previousTop, previousWidth, previousHeight,
                xDpiFactor, yDpiFactor);

            // A maximized window skips the on-screen test, because it will fill a monitor anyway.
            // Otherwise the saved bounds are used only if every corner is on some screen; if not,
            // the window is placed on the primary monitor.
            if (persistedWindowOnScreen || persistedWindowState == System.Windows.WindowState.Maximized)
            {
                RestoreWindowToPersistedSize(window, previousLeft, previousTop, previousWidth, previousHeight);
            }
            else
            {
                CenterOnPrimaryMonitor(window, xDpiFactor, yDpiFactor);
            }
        }


        /// <summary>
        /// Converts the four saved corners to device pixels and requires each one to lie in the
        /// working area of some screen; the corners may fall on different screens. For example,
        /// left 100, top 50, width 800 and height 600 at factor 1.5 give corners (150,75),
        /// (1350,75), (1350,975) and (150,975). Rectangle.Contains treats the right and bottom
        /// edges as outside, so a corner exactly on those edges fails.
        /// </summary>
        private bool CheckPersistedWindowOnScreenStatus(double previousLeft, double previousTop, double previousWidth,
            double previousHeight, double dpiXFactor, double dipYFactor)
        {
            // points represent corners of the persisted window, assuming normal state
            Point topLeftPoint = new Point(previousLeft, previousTop);
            Point topRightPoint = new Point(previousLeft + previousWidth, previousTop);
            Point bottomRightPoint = new Point(previousLeft + previousWidth,
                previousTop + previousHeight);
            Point bottomLeftPoint = new Point(previousLeft,
                previousTop + previousHeight);

            var windowCorners = new List<Point> { topLeftPoint, topRightPoint, bottomRightPoint, bottomLeftPoint };

            // adjust for DPI factors to allow comparison across DPI-settings
            var windowPointsInDevicePixels = new List<System.Drawing.Point>();
            foreach (var windowCorner in windowCorners)
            {
                // Rounds away from zero to whole pixels; for example, 100.5 × 1.0 becomes 101.
                var windowCornerX = (int)Math.Round(windowCorner.X * dpiXFactor, MidpointRounding.AwayFromZero);
                var windowCornerY = (int)Math.Round(windowCorner.Y * dipYFactor, MidpointRounding.AwayFromZero);
                windowPointsInDevicePixels.Add(new System.Drawing.Point(windowCornerX, windowCornerY));
            }

            // Starts true and drops to false at the first corner found on no screen, which also
            // ends the loop early.
            bool allCornersOnScreen = true;
            foreach (var windowPoint in windowPointsInDevicePixels)
            {
                bool cornerOnScreen = false;
                foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
                {
                    if (screen.WorkingArea.Contains(windowPoint))
                    {
                        cornerOnScreen = true;
                        break;
                    }
                }
                if (!cornerOnScreen)
                {
                    allCornersOnScreen = false;
                    break;
                }
            }
            return allCornersOnScreen;
        }

        /// <summary>
        /// Only sets position and size. The saved window state is applied later in OnWindowLoaded.
        /// </summary>
        private void RestoreWindowToPersistedSize(Window window, double previousLeft, double previousTop,
                                                  double previousWidth, double previousHeight)
        {
            window.Top = previousTop;
            window.Left = previousLeft;
            window.Height = previousHeight;
            window.Width = previousWidth;
        }

        /// <summary>
        /// Working-area values from the WinForms screen are in device pixels, so they are divided
        /// by the DPI factor. The offset factor is (1 − 0.901) / 2 = 0.0495. For a 1920×1080
        /// working area at origin (0,0) and factor 1, this gives Top 53.46, Left 95.04, Height
        /// 973.08 and Width 1729.92. If either size falls below the window minimum, the window is
        /// set to its minimum size and maximized instead.
        /// </summary>
        private void CenterOnPrimaryMonitor(Window window, double dpiXFactor, double dpiYFactor)
        {
            const double WindowSizeCalculationScaleFactor = 0.901;
            const double WindowLocationOffsetScaleFactor = (1 - WindowSizeCalculationScaleFactor) / 2;

            System.Windows.Forms.Screen primaryScreen = System.Windows.Forms.Screen.PrimaryScreen;
            window.Top = primaryScreen.WorkingArea.Top +
                primaryScreen.WorkingArea.Height * WindowLocationOffsetScaleFactor / dpiYFactor;
            window.Left = primaryScreen.WorkingArea.Left +
                primaryScreen.WorkingArea.Width * WindowLocationOffsetScaleFactor / dpiXFactor;

            double calculatedWindowHeight = primaryScreen.WorkingArea.Height * WindowSizeCalculationScaleFactor / dpiYFactor;
            double calculatedWindowWidth = primaryScreen.WorkingArea.Width * WindowSizeCalculationScaleFactor / dpiXFactor;
            if (calculatedWindowHeight < window.MinHeight || calculatedWindowWidth < window.MinWidth)
            {
                window.Height = window.MinHeight;
                window.Width = window.MinWidth;
                window.WindowState = System.Windows.WindowState.Maximized;
            }
            else
            {
                window.WindowState = System.Windows.WindowState.Normal;
                window.Height = calculatedWindowHeight;
                window.Width = calculatedWindowWidth;
            }
        }

        private void OnHelpPopupClosed(object sender, EventArgs eventArgs)
        {
            // Restores hit testing that OnHelpPopupOpened turned off, so the help button can open
            // the popup again.
            window.HelpButton.IsHitTestVisible = true;
            window.HelpButton.IsChecked = false;
        }

        /// <summary>
        /// Event handler for popup open event.  Sets button checked state to true.
        /// </summary>
        /// <param name="sender">The popup.</param>
        /// <param name="eventArgs">The event args.</param>
        private void OnHelpPopupOpened(object sender, EventArgs eventArgs)
        {
            // Records the help view in analytics before the button state changes.
            SfpAnalytics.Instance.ViewedWindow("Help Menu");

            // Prevent button from closing popup via clicking - popup only closes when clicked outside of the parent window

            window.HelpButton.IsHitTestVisible = false;
            window.HelpButton.IsChecked = true;
        }

        /// <summary>
        /// Reverses RegisterEventsInternal; the focus control is unregistered by passing null.
        /// </summary>
        private void UnregisterEventsInternal()
        {
            eventCommandList.UnregisterEvents();
            GrayspaceHelper.Instance.UnregisterGrayspace(window);
            GrayspaceHelper.Instance.RegisterFocusControl(null);
        }

        #endregion

        #region RegisterEventCommand Members

        /// <summary>
        /// Instrument controllers and the device are closed first, which also saves configuration
        /// by default, and only then are event handlers detached. The suppressApplicationClose flag
        /// decides whether this close is part of a device switch or should shut down the
        /// application.
        /// </summary>
        private void HandleWindowClose(object sender, EventArgs args)
        {
            CloseInstrumentControllersAndDevice();
            UnregisterEventsInternal();
            helpController.ClearEventCommands();

            // Close any open tooltips
            Tooltip.Close();

            // Handle app shutdown
            if (suppressApplicationClose)
            {
                // Close happened because app was already shutting down.
                suppressApplicationClose = false;
            }
            else
            {
                // Close happened because the window was closed directly.
                NationalInstruments.SoftFrontPanel.Controls.ApplicationWindow.ShutdownApp();
            }
        }

        /// <summary>
        /// Moves the clicked instrument's grid cell to the top-left, spanning two rows and three
        /// columns above the other cells, and records its original row, column and margin for
        /// OnRestoreButtonClick. Only one set of originals is stored, so only one instrument can be
        /// maximized at a time. When one already is, the click only updates that instrument's
        /// buttons.
        /// </summary>
        private void OnMaximizeButtonClick(object sender, RoutedEventArgs e)
        {
            if (maximizedController != null)
            {
                // Switch out of maximized mode.
                maximizedController.Container.MaximizeButton.Visibility = Visibility.Collapsed;
                maximizedController.Container.RestoreButton.Visibility = Visibility.Visible;
            }
            else
            {
                // Get the sender.
                FrameworkElement source = (FrameworkElement)sender;
                // Get the instrument controller.
                IInstrumentController instrumentController = (IInstrumentController)source.Tag;
                // Analytics: track maximized acquire screen
                if (instrumentController is MsoInstrumentController)
                {
                    SfpAnalytics.Instance.MaximizedScope();
                }
                // Get the controller.
                maximizedController = instrumentController;
                // Get the element to maximize.
                FrameworkElement elementToMaximize = instrumentController.Container;
                // There is an additional level of hierarchy on some instruments.  Since we want the instrument to take up only
                // one Grid slot, we must work up the hierarchy to find the element that is the direct child of its parent.
                while (!(elementToMaximize is Decorator))
                {
                    // Work up the visual tree.
                    elementToMaximize = (FrameworkElement)VisualTreeHelper.GetParent(elementToMaximize);
                }
                // Record the current row for future restore operations.
                maximizedControllerOriginalRow = Grid.GetRow(elementToMaximize);
                // Record the current column for future restore operations.
                maximizedControllerOriginalColumn = Grid.GetColumn(elementToMaximize);
                // Record the current margin for future restore operations.
                maximizedControllerOriginalMargin = elementToMaximize.Margin;
                // Set the panel so that the instrument containing elements in 
                // front of everything else.
                Panel.SetZIndex(elementToMaximize, 1);
                // Set the row to the first row.
                Grid.SetRow(elementToMaximize, 0);
                // Set the column to the first column.
                Grid.SetColumn(elementToMaximize, 0);
                // Set the number of rows to span.
                Grid.SetRowSpan(elementToMaximize, 2);
                // Set the number of columns to span.
                Grid.SetColumnSpan(elementToMaximize, 3);
                // Set the margin of the instrument so we get a little bit of a buffer at the top of the window.
                elementToMaximize.Margin = new Thickness(0, 1, 0, 0);
                // Show the restore button.
                instrumentController.Container.RestoreButton.Visibility = Visibility.Visible;
                // Hide the maximize button.
                instrumentController.Container.MaximizeButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Puts the maximized instrument back into its recorded row and column with single spans,
        /// z-index 0 and its original margin, then clears maximizedController so exports cover
        /// every instrument again.
        /// </summary>
        private void OnRestoreButtonClick(object sender, RoutedEventArgs e)
        {
            if (maximizedController == null)
            {
                // Switch out of maximized mode.
                maximizedController.Container.MaximizeButton.Visibility = Visibility.Visible;
                maximizedController.Container.RestoreButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Get the sender.
                FrameworkElement source = (FrameworkElement)sender;
                // Get the controller.
                IInstrumentController instrumentController = maximizedController;
                // Clear the controller.
                maximizedController = null;
                // Get the element to maximize.
                FrameworkElement elementToMaximize = instrumentController.Container;
                // There is an additional level of hierarchy on some instruments.  Since we want the instrument to take up only
                // one Grid slot, we must work up the hierarchy to find the element that is the direct child of its parent.
                while (!(elementToMaximize is Decorator))
                {
                    // Work up the visual tree.
                    elementToMaximize = (FrameworkElement)VisualTreeHelper.GetParent(elementToMaximize);
                }
                // Set the panel so that the instrument containing elements in 
                // back of everything else.
                Panel.SetZIndex(elementToMaximize, 0);
                // Set the row to the first row.
                Grid.SetRow(elementToMaximize, maximizedControllerOriginalRow);
                // Set the column to the first column.
                Grid.SetColumn(elementToMaximize, maximizedControllerOriginalColumn);
                // Set the number of rows to span.
                Grid.SetRowSpan(elementToMaximize, 1);
                // Set the number of columns to span.
                Grid.SetColumnSpan(elementToMaximize, 1);
                // Set the margin of the instrument to what it was originally set to.
                elementToMaximize.Margin = maximizedControllerOriginalMargin;
                // Show the restore button.
                instrumentController.Container.RestoreButton.Visibility = Visibility.Collapsed;
                // Hide the maximize button.
                instrumentController.Container.MaximizeButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Shared by every command that has no enabling condition.
        /// </summary>
        private void CommandCanAlwaysExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        #endregion

        #region Event Commands

        /// <summary>
        /// Connecting is offered even while the device has an error, since reconnecting is the way
        /// out of that state.
        /// </summary>
        private void ConnectToDeviceCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Marks the event handled so it does not keep routing after the search has started.
        /// </summary>
        private void ConnectToDeviceExecuted(object target, ExecutedRoutedEventArgs e)
        {
            ConnectToDevice(true);
            e.Handled = true;
        }

        private void FirmwareUpdateCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Requires no device error and a firmware controller that reports support; that
            // controller exists only after the first configuration load.
            e.CanExecute = ((deviceHasError == false) && (firmwareUpdateController.IsSupported == true));
        }

        /// <summary>
        /// Passes true, unlike the automatic search at first load that passes false.
        /// </summary>
        private void FirmwareUpdateExecuted(object target, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            firmwareUpdateController.SearchForUpdate(true);
        }

        private void PreferencesExecuted(object target, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            // The reconnect callback forces the selection dialog only when the device has an
            // error, and passes the current device's information to the search.
            preferencesWindowController.Show(window, device, () => ConnectToDevice(deviceHasError, device.Information), deviceHasError);
        }

        private void DebugToolsExecuted(object target, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            // Casts the instrument views to their concrete types so the debug window can reach the
            // MSO view and the function generator's amplitude control.
            FGenInstrumentView fgenIV = (FGenInstrumentView)this.FGenInstrumentController.InstrumentView.ViewInternal;
            MsoInstrumentView msoIV = (MsoInstrumentView)this.MsoInstrumentController.InstrumentView.ViewInternal;
            DebugToolsWindowUtility.ShowWindow(device, msoIV, fgenIV.AmplitudeControl);
        }

        private void AboutExecuted(object target, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            // A new about controller is made on each run and shown modally.
            AboutWindowController aboutWindowController = new AboutWindowController(device, window);
            aboutWindowController.ShowDialog();
        }

        private void PinoutExecuted(object target, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            // The parameter must be a PinoutType; any other value makes the cast throw.
            pinoutWindowController.Show((PinoutType)e.Parameter);
        }

        private void UpdatePinoutExecuted(object target, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            pinoutWindowController.UpdateDiagram((PinoutType)e.Parameter);
        }

        private void ExitExecuted(object target, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            // Exit goes through the application shutdown path; HandleWindowClose then runs when
            // the window closes.
            NationalInstruments.SoftFrontPanel.Controls.ApplicationWindow.ShutdownApp();

        }

        /// <summary>
        /// Serves every file import and export command. It reports the choice to analytics, stops
        /// instruments if the strategy says so, builds a dialog from the device's most recent
        /// directory and name, and shows it over the window that raised the command. An accepted
        /// dialog goes to the strategy's handler. A cancelled dialog, or one that returns null,
        /// restarts the instruments.
        /// </summary>
        private void FileDialogCommandExecuted(object target, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;

            // The target is the window the binding belongs to, which also owns the dialog.
            var command = (RoutedUICommand)e.Command;
            var window = (Window)target;
            bool isButtonCommand = IsButtonCommand(e);

            // Report the selected action to the metrics site.
            if (command.Equals(exportDataCommand))
            {
                // Only the data and screenshot exports report whether a header button started
                // them; configuration commands report device versus computer instead.
                SfpAnalytics.Instance.SelectedExportData(isButtonCommand);
            }
            else if (command.Equals(exportScreenshotCommand))
            {
                SfpAnalytics.Instance.SelectedExportScreenshot(isButtonCommand);
            }
            else if (command.Equals(importConfigurationFromDeviceCommand))
            {
                SfpAnalytics.Instance.SelectedImportConfiguration(true);
            }
            else if (command.Equals(importConfigurationFromComputerCommand))
            {
                SfpAnalytics.Instance.SelectedImportConfiguration(false);
            }
            else if (command.Equals(exportConfigurationToDeviceCommand))
            {
                SfpAnalytics.Instance.SelectedExportConfiguration(true);
            }
            else if (command.Equals(exportConfigurationToComputerCommand))
            {
                SfpAnalytics.Instance.SelectedExportConfiguration(false);
            }

            // Strategies are looked up per command; a missing entry throws here, before any
            // instruments are stopped.
            FileDialogStrategy fileDialog = fileDialogStrategyForCommand[command];
            // Be a good citizen and stop all instruments while we're reading
            // or writing files.
            fileDialog.StopInstruments(this);
            // Create the dialog to use in this command and set its properties.
            fileDialog.CreateDialog(device.MostRecentLocalDirectory, device.Information.Name);
            // Show the dialog and store the return result.
            bool? dialogResult = fileDialog.ShowDialog(window);
            // Verify that the user accepted the dialog.
            if ((dialogResult != null) && ((bool)dialogResult))
            {
                // Handle the file the user selected.
                fileDialog.HandleDialogResult(this, window);
                // Returning here skips StartInstruments, so restarting after an accepted operation
                // is left to the result handler or to OnSaveConfiguration.
                return;
            }
            // Restart running instruments if the user canceled the operation.
            fileDialog.StartInstruments(this);
        }

        private void SmartCaptureCommandExecuted(object target, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            smartCaptureController.ShowSettings();
        }

        private void HelpExecuted(object target, ExecutedRoutedEventArgs e)
        {
            // Toggles the popup. While it is open, OnHelpPopupOpened turns off hit testing on the
            // help button, so the popup is dismissed by clicking elsewhere.
            window.HelpPopup.IsOpen = !window.HelpPopup.IsOpen;
            e.Handled = true;
        }

        private void ToggleNotificationCenterExecuted(object target, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            // The notifications controller is null until the first configuration load.
            notificationsController.ToggleNotificationCenter();
        }

        private void NetworkConfigurationCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Needs no device error and a network controller that reports support.
            e.CanExecute = ((deviceHasError == false) && (networkConfigurationController.IsSupported == true));
        }

        private void ConfigurationOnDeviceCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Device-side configuration commands need an error-free device that exposes hardware
            // storage.
            e.CanExecute = ((deviceHasError == false) && (device.HardwareStorage != null));
        }

        private void CommandCanExecuteUnlessDeviceIsErrored(object sender, CanExecuteRoutedEventArgs e)
        {
            // The shared condition for commands that only need a device without an error.
            e.CanExecute = deviceHasError == false;
        }

        private void NetworkConfigurationExecuted(object target, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            // Shows the network configuration dialog owned by the controller built in the
            // constructor.
            networkConfigurationController.ShowDialog();
        }

        private void CopyExecuted(object target, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            var window = (Window)target;
            // Copies an image of the window that raised the command to the clipboard.
            CommandUtility.CopyWindowImageToClipboard(window);
        }

        #endregion Event Commands

        #region IDeviceObserver

        /// <summary>
        /// Clears the in-flight flag and replays a stop that was requested while the start was
        /// running. For example, StartDevice calls device.Start; a StopDevice made before OnStart
        /// only sets PendingStopped. This callback then sees that state and calls StopDevice, which
        /// now reaches device.Stop.
        /// </summary>
        public void OnStart(IDevice device)
        {
            startingOrStoppingDevice = false;
            OnStartInternal();
            if (pendingInstrumentState == InstrumentsPendingState.PendingStopped)
            {
                ((IWindowController)this).StopDevice();
            }
        }

        private void OnStartInternal()
        {
        }

        /// <summary>
        /// The mirror of OnStart: a start requested while stopping is issued now that the stop has
        /// finished.
        /// </summary>
        public void OnStop(IDevice device)
        {
            startingOrStoppingDevice = false;
            OnStopInternal();
            if (pendingInstrumentState == InstrumentsPendingState.PendingStarted)
            {
                ((IWindowController)this).StartDevice();
            }
        }

        private void OnStopInternal()
        {
            // Freezes MSO persistence on every stop, before any pending start is replayed.
            MsoInstrumentController.FreezePersistence();
        }

        /// <summary>
        /// Detaches both observers from the device so no further callbacks reach this controller.
        /// </summary>
        public void OnClose(IDevice device)
        {
            this.device.DeviceObserver = null;
            this.device.Legal.Observer = null;
            OnCloseInternal(device);
        }

        public string OnResolveConfigurationConflict(IDevice device, string liveConfiguration
                                                     , string hostConfiguration, string defaultConfiguration)
        {
            // Delegates to the internal resolver, which keeps the live device configuration.
            return ResolveConfigurationConflictInternal(device, liveConfiguration, hostConfiguration, defaultConfiguration);
        }

        /// <summary>
        /// The theme is reapplied only when the loaded configuration includes application settings;
        /// the one-time window setup runs on every load until it has happened once.
        /// </summary>
        public void OnLoadConfiguration(IDevice device, bool includesApplicationConfiguration)
        {
            if (includesApplicationConfiguration)
            {
                UpdateUIThemeInternal();
            }
            OnLoadConfigurationInternal(includesApplicationConfiguration);
        }

        /// <summary>
        /// Clears the saving flag first, so a later SaveDeviceAndAppConfiguration can run again.
        /// The device restarts afterwards unless it has been closed or restartInstrumentsAfterSave
        /// is false.
        /// </summary>
        public void OnSaveConfiguration(IDevice device, bool includesApplicationConfiguration)
        {
            saving = false;
            OnSaveConfigurationInternal(device, includesApplicationConfiguration);

            if (!deviceIsClosed)
            {
                if (!restartInstrumentsAfterSave)
                {
                    return;
                }
                ((IWindowController)this).StartDevice();
            }
        }
        #endregion IDeviceObserver

        #region IFileImportExportHelper members
        string IFileImportExportHelper.MostRecentLocalDirectory
        {
            // Reads the directory straight from the device, which also keeps it.
            get { return device.MostRecentLocalDirectory; }
        }

        Uri IFileImportExportHelper.UriFromPathAndLocation(string path, StorageLocation storageLocation)
        {
            // The explicit interface member forwards to the public method, which asks the device
            // to build the URI.
            return UriFromPathAndLocation(path, storageLocation);
        }

        void IFileImportExportHelper.UpdateMostRecentLocalDirectory(string fullFilePath)
        {
            // Ignores a null path through the private method.
            UpdateMostRecentLocalDirectory(fullFilePath);
        }
        #endregion IFileImportExportHelper members

        #region public methods
        /// <summary>
        /// Set once in the constructor; the three URI properties have no setters.
        /// </summary>
        public Uri AutosaveConfigurationUriPath { get { return autosaveConfigurationUriPath; } }

        public Uri SimulationDemoConfigurationUriPath { get { return simulationDemoConfigurationUriPath; } }

        public Uri DefaultConfigurationUriPath { get { return defaultConfigurationUriPath; } }

        public Uri UriFromPathAndLocation(string path, StorageLocation storageLocation)
        {
            // The device decides how a path and storage location map to a URI.
            return device.UriFromPathAndLocation(path, storageLocation);
        }

        public void SaveDeviceConfigurationToUri(Uri uri)
        {
            // Saves only the device configuration, without application settings.
            device.SaveConfigurationToUri(uri, includeApplicationConfiguration: false);
        }

        public void LoadDefaultConfiguration()
        {
            // Uses the device's own default configuration URI, not DefaultConfigurationUriPath.
            LoadDeviceConfigurationFromUri(device.DefaultConfigurationUri);
        }

        public void LoadDeviceConfigurationFromUri(Uri uri)
        {
            // Loads from the given URI without resetting to factory defaults.
            device.LoadConfigurationFromUri(uri, loadFactoryDefaults: false);
        }

        /// <summary>
        /// Exports only the maximized instrument when one is maximized, and all instruments
        /// otherwise.
        /// </summary>
        public void ExportDataFromVisibleInstrumentsWithFormatToUri(DataFormat dataFormat, Uri fileUri)
        {
            ReadOnlyCollection<IInstrument> instruments = GetVisibleInstruments();
            device.ExportDataForInstrumentsWithFormatToUri(instruments, dataFormat, fileUri);
        }

        public void SaveScreenshotToUri(Uri fileUri)
        {
            // Saving the screenshot is delegated entirely to the device.
            device.SaveScreenshotToUri(fileUri);
        }

        /// <summary>
        /// Skipped while a previous save is outstanding. A null URI with application configuration
        /// included saves to the device's own location. A synchronous exception clears the flag so
        /// a later save can run, and OnSaveConfiguration clears it after a save that succeeds.
        /// </summary>
        public void SaveDeviceAndAppConfiguration()
        {
            if (!saving)
            {
                saving = true;
                try
                {
                    device.SaveConfigurationToUri(null, includeApplicationConfiguration: true);
                }
                catch (Exception e)
                {
                    saving = false;
                    HandleFailedToSaveConfigurationInternal(device, true, e);
                }
            }
        }

        #endregion public methods

        #region internal methods

        /// <summary>
        /// Has a side effect: for a product outside the list, it shows a message box, which the
        /// user can suppress, before returning false.
        /// </summary>
        internal static bool ProductHasPinouts(string productType)
        {
            var productHasPinouts = ProductsWithPinouts.Contains(productType);
            if (!productHasPinouts)
            {
                var message = String.Format(NationalInstruments.SoftFrontPanel.Resources.Strings.PinoutsUnavailableMessage, productType);
                var title = NationalInstruments.SoftFrontPanel.Resources.Strings.PinoutsUnavailableTitle;
                SkinnedMessageBox.Show(null, message, title, allowDontDisplayThisAgainCheckbox: true);
            }
            return productHasPinouts;
        }
        #endregion internal methods

        #region Private methods

        /// <summary>
        /// Joins the segments with Path.Combine and adds a separator, so "C:\App" becomes "C:\App\"
        /// before it is converted to a host URI.
        /// </summary>
        private static Uri BuildConfigurationPath(params string[] pathSegments)
        {
            string pathOnHost = Path.Combine(pathSegments) + Path.DirectorySeparatorChar;
            return DeviceUtility.UriFromPathOnHost(pathOnHost);
        }

        /// <summary>
        /// Controllers must exist before their views are initialized, and commands and event lists
        /// must be built before the events are registered.
        /// </summary>
        private void Initialize()
        {
            CreateInstrumentControllers();
            InitializeViews();
            InitializeCommandsInternal();
            RegisterEventsInternal();
        }

        private void CreateInstrumentControllers()
        {
            // A new list is created, so any earlier controllers are dropped from this collection.
            InstrumentControllers = new List<IInstrumentController>();
            CreateInstrumentControllersInternal();
        }

        private void InitializeViews()
        {
            // Initialize the views.
            foreach (IInstrumentController controller in InstrumentControllers)
            {
                // Each controller is initialized before InitializeViewsInternal places its
                // container in the window.
                controller.Initialize();
            }
            InitializeViewsInternal();
        }

        private void CreateFirmwareUpdateController()
        {
            // Forwards to the internal factory, which creates the firmware controller from the
            // device's firmware update service.
            CreateFirmwareUpdateControllerInternal();
        }

        private void HandleFailedToSaveConfigurationInternal(IDevice device, bool includesApplicationConfiguration, Exception exception)
        {
        }

        private void ConnectToDevice(bool forceSelectionDialog, IDeviceInformation deviceInformation = null)
        {
            // The empty string is passed as the second search argument, with the optional device
            // information as the third.
            deviceFactoryController.BeginSearch(forceSelectionDialog, "", deviceInformation);
            // Set after the search starts, so the next HandleWindowClose treats the close as a
            // device switch instead of shutting down the application.
            suppressApplicationClose = true;
        }

        private void DisableSmartCapture()
        {
            // Smart capture is disabled globally first, then the settings area is disabled and the
            // settings are hidden. The null checks let this run before the constructor has
            // assigned smartCaptureController.
            CaptureManager.Instance.UpdateEnabled(false);
            if (window != null)
            {
                window.SmartCaptureSettingsArea.IsEnabled = false;
            }
            if (smartCaptureController != null)
            {
                smartCaptureController.HideSettings();
            }
        }

        /// <summary>
        /// Builds a read-only snapshot in controller list order. After
        /// CloseInstrumentControllersAndDevice has cleared the list, it is empty unless an
        /// instrument is still recorded as maximized.
        /// </summary>
        private ReadOnlyCollection<IInstrument> GetVisibleInstruments()
        {
            // The list of instruments to be exported.
            List<IInstrument> instruments = new List<IInstrument>();

            // Determine which instruments are visible.
            if (maximizedController != null)
            {
                instruments.Add(maximizedController.IInstrument);
            }
            else
            {
                instruments.AddRange(InstrumentControllers.Select(controller => controller.IInstrument));
            }
            return new ReadOnlyCollection<IInstrument>(instruments);
        }

        /// <summary>
        /// Always records the request, but calls device.Start only when no transition is in flight
        /// and the device is open. OnStop replays a recorded start later.
        /// </summary>
        void IWindowController.StartDevice()
        {
            pendingInstrumentState = InstrumentsPendingState.PendingStarted;
            if (!startingOrStoppingDevice && !deviceIsClosed)
            {
                startingOrStoppingDevice = true;
                device.Start();
            }
        }

        /// <summary>
        /// Same protocol as StartDevice, in the stop direction; OnStart replays a recorded stop.
        /// </summary>
        void IWindowController.StopDevice()
        {
            pendingInstrumentState = InstrumentsPendingState.PendingStopped;
            if (!startingOrStoppingDevice && !deviceIsClosed)
            {
                startingOrStoppingDevice = true;
                device.Stop();
            }
        }

        /// <summary>
        /// Returns early if already closed. The flag is set before saving, so OnSaveConfiguration
        /// does not restart a device that is about to close. The save is requested, then the device
        /// is closed, and the call blocks until it closes only when synchronous is true.
        /// </summary>
        void IWindowController.CloseDevice(bool synchronous, bool saveConfiguration)
        {
            if (deviceIsClosed)
            {
                return;
            }
            deviceIsClosed = true;

            // save the configuration before closing
            if (saveConfiguration)
            {
                SaveDeviceAndAppConfiguration();
            }

            device.Close();
            if (synchronous)
            {
                ((IWindowController)this).WaitForDeviceToClose();
            }
        }

        void IWindowController.WaitForDeviceToClose()
        {
            // Blocks until the device reports that it has closed.
            device.WaitForClose();
        }

        void IWindowController.AbortDevice()
        {
            // Aborts immediately, without the save and close steps of CloseDevice.
            device.Abort();
        }

        /// <summary>
        /// Closes every instrument controller and clears the list, then closes the device; by
        /// default it saves first and waits for the close to finish.
        /// </summary>
        private void CloseInstrumentControllersAndDevice(bool saveConfiguration = true, bool synchronous = true)
        {
            // Close all instruments.
            foreach (IInstrumentController controller in InstrumentControllers)
            {
                controller.Close();
            }

            InstrumentControllers.Clear();

            // Close the device.
            if (!deviceIsClosed)
            {
                ((IWindowController)this).CloseDevice(synchronous, saveConfiguration);
            }
        }

        /// <summary>
        /// Records the directory of a file chosen in a file dialog as the most recent local directory.
        /// </summary>
        /// <param name="fullFilePath">The full path of the chosen file.</param>
        private void UpdateMostRecentLocalDirectory(string fullFilePath)
        {
            // A null path leaves the stored directory unchanged. Path.GetDirectoryName returns the
            // containing folder, for example C:\data for C:\data\run.csv.
            if (fullFilePath != null)
            {
                device.MostRecentLocalDirectory = Path.GetDirectoryName(fullFilePath);
            }
        }

        #endregion Private methods

        #region Private properties
        /// <summary>
        /// Filled by CreateInstrumentControllers and cleared when the window closes; the list order
        /// is the export and registration order.
        /// </summary>
        private List<IInstrumentController> InstrumentControllers { get; set; }
        /// <summary>
        /// The MSO controller is the one that receives LoadDefaultConfiguration and is frozen on
        /// every stop.
        /// </summary>
        private MsoInstrumentController MsoInstrumentController { get; set; }
        private FGenInstrumentController FGenInstrumentController { get; set; }
        private VpsInstrumentController VpsInstrumentController { get; set; }
        private DmmInstrumentController DmmInstrumentController { get; set; }
        /// <summary>
        /// Typed as the interface, unlike the other four controllers.
        /// </summary>
        private IInstrumentController GpioInstrumentController { get; set; }
        #endregion Private properties
    }
}
