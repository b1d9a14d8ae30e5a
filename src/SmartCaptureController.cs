/*
 * Links the smart capture settings panel and the toolbar status text to the CaptureManager
 * singleton, in both directions. The constructor makes this object the manager's observer and
 * wires the view's events through an EventCommandList. User edits push values into the manager and
 * refresh the next-capture path preview. UpdateControlsFromModel pulls the manager's values back
 * into the controls inside an EventRegistrarGate. Around each capture, the observer callbacks stop
 * the device, ask before overwriting an existing file and hide the status text for the image.
 * Afterwards they restart the device, advance the file index, flash the screen and play a sound.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Microsoft.WindowsAPICodePack.Dialogs;
using NationalInstruments.Common;
using NationalInstruments.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Implements both the settings controller used by the window and the observer callbacks that
    /// the capture manager invokes around each capture.
    /// </summary>
    internal sealed class SmartCaptureController : ISmartCaptureController, ICaptureManagerObserver
    {
        private readonly MainWindow mainWindow;
        private readonly IWindowController windowController;
        private readonly SettingsAreaControl settingsButton;
        private readonly SmartCaptureSettingsView smartCaptureSettingsView = new SmartCaptureSettingsView();
        private readonly EventCommandList eventCommandList = new EventCommandList(false);
        private readonly SoundPlayer smartCaptureSoundPlayer = new SoundPlayer(Sounds.SmartCaptureSound);
        /// <summary>
        /// Maps each capture status to its toolbar text; any status not listed here is shown as the
        /// unknown-status string instead, and Undefined clears the text.
        /// </summary>
        private readonly IDictionary<MsoCaptureStatus, string> textForCaptureStatus = new Dictionary<MsoCaptureStatus, string>
            {
                {MsoCaptureStatus.Undefined, string.Empty},
                {MsoCaptureStatus.Off, Strings.CaptureStatusScopeIsStopped},
                {MsoCaptureStatus.WaitingForTrigger, Strings.CaptureStatusWaitingForTrigger},
                {MsoCaptureStatus.SignalIsDC, Strings.CaptureStatusAllSignalsAreDC},
                {MsoCaptureStatus.Searching, Strings.CaptureStatusSearching},
                {MsoCaptureStatus.Complete, Strings.CaptureStatusCaptureComplete}
            };

        /// <summary>
        /// Lower-cased destination of the last capture that got past the overwrite check; a repeat
        /// capture to the same path skips the prompt.
        /// </summary>
        private string lastCaptureDestination;
        /// <summary>
        /// File name appended to the Complete status text; it is set to empty after a report-only
        /// capture so nothing is appended.
        /// </summary>
        private string lastCaptureFilename;
        /// <summary>
        /// True from the start of the completion flash until its animation ends; ForceCaptureClick
        /// ignores clicks while it is set.
        /// </summary>
        private bool flashInProgress;

        internal SmartCaptureController(MainWindow mainWindow, IWindowController windowController)
        {
            this.mainWindow = mainWindow;
            this.windowController = windowController;
            // The manager holds a single Observer property, so this assignment replaces whatever
            // observer it had before.
            CaptureManager.Instance.Observer = this;
            settingsButton = mainWindow.SmartCaptureSettingsArea;
            settingsButton.CloseOnEnterMonitorMode = true;
            settingsButton.SettingsView = smartCaptureSettingsView;
            settingsButton.SettingsTitle = Strings.SmartCaptureFullFeatureName;
            settingsButton.NameForAnalytics = "Smart Capture Settings";
            // The command list is filled once here and registered; UpdateControlsFromModel later
            // gates the same list.
            eventCommandList.Add(GetRegisterEventCommands);
            eventCommandList.RegisterEvents();
        }

        /// <summary>
        /// Builds a new list on every read. Checked and Unchecked both route to
        /// CaptureEnabledChanged, which reads the checkbox state itself rather than relying on
        /// which event fired.
        /// </summary>
        private IEnumerable<IRegisterEventCommand> GetRegisterEventCommands
        {
            get
            {
                return new List<IRegisterEventCommand>
                    {
                        RegisterEventCommand.CreateAdvancedSettingsOpenedCommand(settingsButton,
                                                                                 SmartCaptureSettingsOpened),
                        RegisterEventCommand.CreateCheckedEventCommand(smartCaptureSettingsView.Enabled,
                                                                       CaptureEnabledChanged),
                        RegisterEventCommand.CreateUncheckedEventCommand(smartCaptureSettingsView.Enabled,
                                                                         CaptureEnabledChanged),
                        RegisterEventCommand.CreateClickEventCommand(smartCaptureSettingsView.ViewCaptures,
                                                                     ViewCapturesButtonClicked),
                        RegisterEventCommand.CreateClickEventCommand(smartCaptureSettingsView.OutputFolderButton,
                                                                     OutputFolderButtonClick),
                        RegisterEventCommand.CreateClickEventCommand(smartCaptureSettingsView.ForceCapture,
                                                                     ForceCaptureClick),
                        RegisterEventCommand.CreateTextChangedEventCommand(smartCaptureSettingsView.OutputFolder,
                                                                           OutputFolderTextChanged),
                        RegisterEventCommand.CreateTextChangedEventCommand(smartCaptureSettingsView.FilenamePrefix,
                                                                           FilenamePrefixTextChanged),
                        RegisterEventCommand.CreateValueChangedEventCommand(smartCaptureSettingsView.FileIndex,
                                                                            FileIndexValueChanged),
                        RegisterEventCommand.CreateSelectionChangedEventCommand(smartCaptureSettingsView.CaptureAction,
                                                                                ActionSelectionChanged),
                        RegisterEventCommand.CreateSelectionChangedEventCommand(smartCaptureSettingsView.SignalSensitivity,
                                                                                SignalSensitivityChanged),
                        RegisterEventCommand.CreateSelectionChangedEventCommand(smartCaptureSettingsView.RequiredStableTime,
                                                                                RequiredStableTimeChanged)
                    };
            }
        }

        void ISmartCaptureController.HideSettings()
        {
            settingsButton.CloseWindow();
        }

        void ISmartCaptureController.ShowSettings()
        {
            settingsButton.ShowSettings();
        }

        /// <summary>
        /// Refreshes every control from the manager so the enabled checkbox and other fields match
        /// the manager after capture is turned off.
        /// </summary>
        void ICaptureManagerObserver.OnCaptureDisabled(ICaptureManager captureManager)
        {
            UpdateControlsFromModel();
        }

        void ICaptureManagerObserver.OnCaptureStatusChanged(ICaptureManager captureManager, MsoCaptureStatus captureStatus)
        {
            string statusText;
            if (textForCaptureStatus.ContainsKey(captureStatus))
            {
                statusText = textForCaptureStatus[captureStatus];
                if (captureStatus == MsoCaptureStatus.Complete && !string.IsNullOrEmpty(lastCaptureFilename))
                {
                    statusText = statusText + ": " + lastCaptureFilename;
                }                
            }
            else
            {
                statusText = Strings.CaptureStatusUnknown;
            }

            mainWindow.SmartCaptureToolbarStatus.Text = statusText;
        }

        /// <summary>
        /// The out parameter is set to false first so every early return lets the capture proceed
        /// unless the user cancels below.
        /// </summary>
        void ICaptureManagerObserver.OnPrepareForCapture(ICaptureManager captureManager, MsoCaptureAction captureAction, string captureDestination, out bool cancelCapture)
        {
            cancelCapture = false;

            // Report-only captures skip stopping the device, the overwrite check and the
            // destination bookkeeping.
            if (captureAction == MsoCaptureAction.GenerateReportOnly)
            {
                return;
            }

            windowController.StopDevice();
            
            // Handle overwrite dialog
            string lowerDestination = captureDestination.ToLower();
            // Destinations are compared lower-cased, so a destination accepted once is not
            // prompted for again even if a later one differs only in letter case.
            bool overwriteAccepted = !string.IsNullOrEmpty(lastCaptureDestination) && lastCaptureDestination == lowerDestination;
            if (File.Exists(captureDestination) && !overwriteAccepted)
            {
                // Recorded before the modal prompt so the settings popup can be shown again
                // afterwards if it was open.
                bool settingsWereOpen = settingsButton.SettingsAreOpen;
                SystemSounds.Hand.Play();
                MessageBoxResult result = SkinnedMessageBox.Show(mainWindow, 
                                                              string.Format(Strings.SmartCaptureOverwritePromptText, captureDestination),
                                                              Strings.SmartCaptureOverwritePromptTitle,
                                                              MessageBoxButton.OKCancel,
                                                              Strings.SmartCaptureOverwriteAcceptButtonText,
                                                              Strings.SmartCaptureOverwriteCancelButtonText);
                if (settingsWereOpen)
                {
                    settingsButton.ShowSettings();
                }
                if (result == MessageBoxResult.Cancel)
                {
                    // Cancelling turns smart capture off, shows the settings and cancels the
                    // capture; lastCaptureDestination is left unchanged, so the same file will
                    // prompt again next time.
                    CaptureManager.Instance.UpdateEnabled(false);
                    settingsButton.ShowSettings();
                    cancelCapture = true;
                    return;
                }
            }
            
            // Update the last capture info
            lastCaptureDestination = lowerDestination;
            
            // Hide the status text and let the window render before the image is taken
            if (captureAction == MsoCaptureAction.SaveImageAndGenerateReport)
            {
                // An empty Invoke at Render priority makes the dispatcher process pending work up
                // to render priority before returning, so the hidden status is drawn before the
                // image is taken; visibility is restored in OnCaptureCompleted.
                mainWindow.SmartCaptureToolbarStatus.Visibility = Visibility.Hidden;
                mainWindow.SmartCaptureToolbarStatus.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.Render);
            }
        }

        void ICaptureManagerObserver.OnCaptureCompleted(ICaptureManager captureManager, ICaptureInformation captureInformation, bool success, Exception exception)
        {
            // Always made visible again; this undoes the hiding done for image captures and has no
            // effect otherwise.
            mainWindow.SmartCaptureToolbarStatus.Visibility = Visibility.Visible;
            
            // An export error disables smart capture and reopens the settings, but the method
            // carries on, so the device restart and the success branch below still run.
            if (exception != null)
            {
                SkinnedMessageBox.Show(mainWindow,
                                       Strings.SmartCaptureExportErrorText,
                                       Strings.SmartCaptureExportErrorTitle,
                                       true);
                CaptureManager.Instance.UpdateEnabled(false);
                settingsButton.ShowSettings();
            }

            // Restarts the device only for the same actions that stopped it in
            // OnPrepareForCapture.
            if (captureInformation.CaptureAction != MsoCaptureAction.GenerateReportOnly)
            {
                windowController.StartDevice();
            }

            if (success)
            {
                if (captureInformation.CaptureAction == MsoCaptureAction.GenerateReportOnly)
                {
                    lastCaptureFilename = string.Empty;
                }
                else
                {
                    lastCaptureFilename = captureInformation.Filename;
                    
                    // Increment the file index
                    Action callback = () =>
                    {
                        CaptureManager.Instance.UpdateEnabled(false);
                        settingsButton.ShowSettings();
                    };
                    DigitPicker fileIndexPicker = smartCaptureSettingsView.FileIndex;
                    // Bumping the picker, for example from 7 to 8, raises its value-changed event,
                    // which FileIndexValueChanged forwards to the manager and uses to refresh the
                    // path preview.
                    fileIndexPicker.TryUpdateValue(fileIndexPicker.Value + 1, callback);
                }

                // Flash the screen
                Rectangle flashCover = mainWindow.SmartCaptureFlashCover;
                // Fades the cover from white to transparent over a quarter second; an
                // AccelerationRatio of 1 means the whole fade accelerates, so it starts slowly and
                // clears quickly.
                ColorAnimation animation =
                    new ColorAnimation(Colors.White, Colors.Transparent, new Duration(TimeSpan.FromSeconds(0.25)))
                    {
                        AccelerationRatio = 1
                    };
                animation.Completed += (s, e) => { flashInProgress = false; };
                // The cast requires the cover's Fill to be a SolidColorBrush; any other brush type
                // throws here.
                SolidColorBrush brush = (SolidColorBrush)flashCover.Fill;
                flashInProgress = true;
                brush.BeginAnimation(SolidColorBrush.ColorProperty, animation);

                // Play a sound
                smartCaptureSoundPlayer.Play();
            }
        }

        /// <summary>
        /// Writes happen inside an EventRegistrarGate over the same list that wired the handlers,
        /// so these programmatic changes to the controls are kept apart from the handlers that push
        /// edits into the manager.
        /// </summary>
        private void UpdateControlsFromModel()
        {
            using (new EventRegistrarGate(eventCommandList))
            {
                // Each combo box gets its ItemsSource before its SelectedValue, so the selected
                // value can match an item in the new source.
                smartCaptureSettingsView.CaptureAction.ItemsSource = CaptureManager.Instance.CaptureAction.SupportedEnumValuePairs;
                smartCaptureSettingsView.CaptureAction.SelectedValue = CaptureManager.Instance.CaptureAction.CurrentValue;
                smartCaptureSettingsView.SignalSensitivity.ItemsSource = CaptureManager.Instance.SignalSensitivity.SupportedEnumValuePairs;
                smartCaptureSettingsView.SignalSensitivity.SelectedValue = CaptureManager.Instance.SignalSensitivity.CurrentValue;
                smartCaptureSettingsView.RequiredStableTime.ItemsSource = CaptureManager.Instance.RequiredStableTime.SupportedEnumValuePairs;
                smartCaptureSettingsView.RequiredStableTime.SelectedValue = CaptureManager.Instance.RequiredStableTime.CurrentValue;
            
                AttributeUtility.UpdateControlFromModel(smartCaptureSettingsView.Enabled, CaptureManager.Instance.Enabled);
                AttributeUtility.UpdateControlFromModel(smartCaptureSettingsView.OutputFolder, CaptureManager.Instance.OutputFolder);
                AttributeUtility.UpdateControlFromModel(smartCaptureSettingsView.FilenamePrefix, CaptureManager.Instance.FilePrefix);

                UpdateNextCapturePath();
            }
        }

        /// <summary>
        /// Records the view for analytics, then re-reads every setting from the manager each time
        /// the panel opens.
        /// </summary>
        private void SmartCaptureSettingsOpened(object sender, EventArgs e)
        {
            SfpAnalytics.Instance.ViewedWindow(settingsButton.NameForAnalytics);
            UpdateControlsFromModel();
        }

        private void CaptureEnabledChanged(object sender, EventArgs e)
        {
            // Reading Value on the nullable IsChecked throws if the checkbox is ever in the
            // indeterminate state.
            bool enable = smartCaptureSettingsView.Enabled.IsChecked.Value;
            CaptureManager.Instance.UpdateEnabled(enable);            
        }

        private void ViewCapturesButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // The folder string is parsed as a Uri and its LocalPath taken. A malformed value
                // throws, and that exception, like any from CreateDirectory or Process.Start, is
                // shown in the message box below.
                Uri outputFolderUri = new Uri(CaptureManager.Instance.OutputFolder.CurrentValue);
                string capturesPath = outputFolderUri.LocalPath;
                // Create the folder if it doesn't exist yet
                if (!Directory.Exists(capturesPath))
                {
                    Directory.CreateDirectory(capturesPath);
                }                
                // Starting a process with a folder path opens that folder in the shell.
                System.Diagnostics.Process.Start(capturesPath);
            }
            catch (Exception ex)
            {
                SkinnedMessageBox.Show(mainWindow, ex.Message, Strings.UnableToOpenFolderTitle, true);
            }
        }

        private void ForceCaptureClick(object sender, RoutedEventArgs e)
        {
            if (flashInProgress)
            {
                // Ignore force capture while the capture flash is in progress
                return;
            }

            CaptureManager.Instance.ForceCapture();
        }

        private void ActionSelectionChanged(object sender, EventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            // Unboxes SelectedValue straight to the enum; the selected value must be an
            // MsoCaptureAction.
            MsoCaptureAction action = (MsoCaptureAction)comboBox.SelectedValue;
            CaptureManager.Instance.UpdateCaptureAction(action);
            // Action, folder, prefix and index changes refresh the next-capture path preview;
            // sensitivity and stable time changes do not.
            UpdateNextCapturePath();
        }

        private void SignalSensitivityChanged(object sender, EventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            MsoCaptureSignalSensitivity sensitivity = (MsoCaptureSignalSensitivity)comboBox.SelectedValue;
            CaptureManager.Instance.UpdateSignalSensitivity(sensitivity);
        }

        private void RequiredStableTimeChanged(object sender, EventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            MsoCaptureRequiredStableTime requiredStableTime = (MsoCaptureRequiredStableTime)comboBox.SelectedValue;
            CaptureManager.Instance.UpdateRequiredStableTime(requiredStableTime);
        }

        private void OutputFolderButtonClick(object sender, RoutedEventArgs e)
        {
            // The dialog opens at the folder currently typed in the settings view, used as both
            // the initial and the default directory.
            CommonOpenFileDialog dialog = new CommonOpenFileDialog
                                              {
                                                  Title = Strings.SmartCaptureSelectFolderTitle,
                                                  IsFolderPicker = true,
                                                  InitialDirectory = smartCaptureSettingsView.OutputFolder.Text,
                                                  AddToMostRecentlyUsedList = false,
                                                  AllowNonFileSystemItems = false,
                                                  DefaultDirectory = smartCaptureSettingsView.OutputFolder.Text,
                                                  EnsureFileExists = true,
                                                  EnsurePathExists = true,
                                                  EnsureReadOnly = false,
                                                  EnsureValidNames = true,
                                                  Multiselect = false,
                                                  ShowPlacesList = true
                                              };
            
            // The dialog is owned by the window that hosts the settings view, falling back to the
            // main window when that lookup returns null.
            Window owner = settingsButton.SettingsView.GetParentWindow() ?? mainWindow;
            if (dialog.ShowDialog(owner) == CommonFileDialogResult.Ok)
            {
                // Setting Text raises TextChanged, so OutputFolderTextChanged pushes the chosen
                // folder into the manager.
                smartCaptureSettingsView.OutputFolder.Text = dialog.FileName;
            }

            // Runs whether or not a folder was picked. The settings popup is then shown again, as
            // after the overwrite prompt.
            UpdateNextCapturePath();
            settingsButton.ShowSettings();
        }

        private void OutputFolderTextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every text change, so each keystroke updates the manager's output folder and
            // the preview.
            CaptureManager.Instance.UpdateOutputFolder(smartCaptureSettingsView.OutputFolder.Text);
            UpdateNextCapturePath();
        }

        private void FilenamePrefixTextChanged(object sender, TextChangedEventArgs e)
        {
            CaptureManager.Instance.UpdateFilePrefix(smartCaptureSettingsView.FilenamePrefix.Text);
            UpdateNextCapturePath();
        }

        private void FileIndexValueChanged(object sender, ValueChangedEventArgs<double> e)
        {
            // Uses the picker's coerced value, not the event's raw value; the cast to long drops
            // any fraction, so 3.9 becomes 3.
            double newValue = smartCaptureSettingsView.FileIndex.CoercedValue;
            CaptureManager.Instance.UpdateFileIndex((long)newValue);
            UpdateNextCapturePath();
        }

        /// <summary>
        /// Any exception from computing the next destination, such as from an unusable folder or
        /// prefix, blanks the preview instead of propagating to the event handler that called this.
        /// </summary>
        private void UpdateNextCapturePath()
        {
            string nextDestination;
            try
            {
                nextDestination = CaptureManager.Instance.NextOutputDestination;
            }
            catch
            {
                nextDestination = string.Empty;
            }
            smartCaptureSettingsView.NextCapturePath.Text = nextDestination;
        }
    }
}
