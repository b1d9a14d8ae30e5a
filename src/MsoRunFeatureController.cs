/*
 * Connects one mixed-signal instrument's run controls to its trigger model: Auto, Normal, Single,
 * Stop, Auto Setup and Default Setup. Button events turn into trigger and display writes through
 * the instrument's hardware-update calls. Changes to trigger state, trigger mode and channel
 * enables come back through the attribute actions, which recompute the checked button and the
 * enabled buttons. When every channel is turned off, acquisition is stopped and the prior running
 * state is saved. It is restored when a channel comes back on. A modal progress window, shown on a
 * deferred dispatcher callback, follows the instrument's AutoSetup attribute while an auto setup
 * runs.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NationalInstruments.SoftFrontPanel.Controls;
using Strings = NationalInstruments.SoftFrontPanel.Resources.Strings;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Keeps track of and updates reacts to changes in Main controls related to a single instrument.
    /// </summary>
    internal sealed class MsoRunFeatureController : FeatureController<IMsoInstrument>
    {
        #region Fields

        /// <summary>
        /// Owner given to the auto setup progress window, so the dialog is modal to this window.
        /// </summary>
        private readonly Window owningWindow;
        /// <summary>
        /// Non-null from the moment a show is requested until the dialog closes or is dismissed
        /// before it appears; the deferred show callback compares against it to decide whether to
        /// still open.
        /// </summary>
        private ModalProgressWindow autoSetupProgressWindow;
        private readonly Action loadDefaultConfiguration;
        /// <summary>
        /// Trigger state and mode captured only while running, by SaveTriggerModeAndState, and
        /// replayed by RestorePreviousRunMode; until the first capture they hold their default enum
        /// values.
        /// </summary>
        private TriggerState previousTriggerState;
        private TriggerMode previousTriggerMode;
        /// <summary>
        /// Set when the last enabled channel is turned off and cleared on the first change after
        /// one is enabled again; this lets a restore happen once per all-off episode and not on
        /// every channel change.
        /// </summary>
        private bool allChannelsWereDisabled = false;

        #endregion

        /// <summary>
        /// Run mode as shown by the four radio buttons, derived from trigger state and mode by
        /// ActiveRunMode.
        /// </summary>
        private enum RunMode { Single, Auto, Normal, Stop }

        public MsoRunFeatureController(InstrumentController<IMsoInstrument> controller, MsoInstrumentView view, Window window, Action loadDefaultConfiguration)
            : base(controller)
        {
            View = view;
            owningWindow = window;
            this.loadDefaultConfiguration = loadDefaultConfiguration;
        }

        public MsoInstrumentView View { get; private set; }

        #region Overriden Stuff
        public override System.Collections.ObjectModel.ReadOnlyCollection<System.Windows.Controls.Control> CollectAdvancedSettingsMenuItems()
        {
            // No advanced settings menu items are offered for this feature.
            return null;
        }

        public override void InitializeComponentsInternal()
        {
        }

        public override void OnError(IInstrument instrument)
        {
            // Dismisses any pending or visible auto setup dialog, so an instrument error cannot
            // leave the uncloseable progress window on screen.
            ShowOrHideAutoSetupProgressWindow(false);
        }

        #endregion Overrides

        #region FeatureController Overrides

        /// <summary>
        /// Populates lists with actions to perform on attribute changes and event command to perform in GUI.
        /// </summary>
        /// <param name="attributeActionList">Actions to take when attribute change.</param>
        /// <param name="eventCommandList">Commands to take when GUI events occur.</param>
        protected override void CollectMainAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);

            // Trigger-driven actions, including all channel-enable watchers, are registered only
            // when the instrument has a trigger, because the run mode logic reads
            // Instrument.Trigger unchecked.
            if (Instrument.Trigger != null)
            {
                ITrigger trigger = Instrument.Trigger;
                // The lambda reads trigger.TriggerReason when it fires, so the view receives the
                // attribute itself rather than a value captured at registration.
                attributeActionList.Add(trigger.TriggerReason, () => OnTriggerReasonChanged(trigger.TriggerReason));
                // State and mode changes share one handler, since ActiveRunMode depends on both.
                attributeActionList.Add(trigger.TriggerState, OnAcquisitionStateChanged);
                attributeActionList.Add(trigger.Mode, OnAcquisitionStateChanged);
                // The logic analyzer enable and every scope channel enable feed the same
                // all-channels-off check.
                attributeActionList.Add(Instrument.LogicAnalyzer.Enabled, UpdateRunModeFromEnabledChannels);
                foreach (IMsoAnalogChannel channel in Instrument.Scope.AllChannels)
                {
                    attributeActionList.Add(channel.Enabled, UpdateRunModeFromEnabledChannels);
                }
            }

            // The AutoSetup attribute's current value drives the progress window: true shows it,
            // false dismisses it.
            attributeActionList.Add(Instrument.AutoSetup, () => ShowOrHideAutoSetupProgressWindow(Instrument.AutoSetup.CurrentValue));
            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(View.AutoSetupButton, OnAutoSetupButtonClicked));
            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(View.DefaultSetupButton, OnDefaultSetupButtonClicked));
            eventCommandList.Add(RegisterEventCommand.CreateCheckedEventCommand(View.NormalButton, OnNormalButtonClicked));
            eventCommandList.Add(RegisterEventCommand.CreateCheckedEventCommand(View.AutoButton, OnAutoButtonClicked));
            eventCommandList.Add(RegisterEventCommand.CreateCheckedEventCommand(View.StopButton, OnStopButtonClicked));
            eventCommandList.Add(RegisterEventCommand.CreateCheckedEventCommand(View.SingleButton, OnSingleAcquisitionButtonClicked));
        }

        /// <summary>
        /// Populates lists with actions to perform on attribute changes and event command to perform in GUI.
        /// </summary>
        /// <param name="attributeActionList">Actions to take when attribute change.</param>
        /// <param name="eventCommandList">Commands to take when GUI events occur.</param>
        protected override void CollectSettingsAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);
        }

        #endregion FeatureController Overrides

        #region Auto Setup Progress Window

        /// <summary>
        /// Dialog box is modal but program doesn't wait.
        /// </summary>
        private void ShowOrHideAutoSetupProgressWindow(bool showProgress)
        {
            // Shows only when no window is pending; any other call with a window present,
            // including a second show request, takes the dismiss path below.
            if (showProgress && autoSetupProgressWindow == null)
            {
                autoSetupProgressWindow = new ModalProgressWindow(Strings.AutoSetup, Strings.PerformingAutoSetup);
                autoSetupProgressWindow.Owner = owningWindow;
                autoSetupProgressWindow.Closing += ModalProgressWindow.AlwaysCancelDialogClose;
                // Local copy lets the deferred callback detect whether this exact window was
                // dismissed or replaced before it ran.
                ModalProgressWindow progressWindow = autoSetupProgressWindow;
                // BeginInvoke queues ShowDialog on the current thread's dispatcher, so this method
                // returns at once instead of blocking inside the modal loop. When ShowDialog
                // returns, the field is cleared.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(
                    delegate() { if (autoSetupProgressWindow == progressWindow) { progressWindow.ShowDialog(); autoSetupProgressWindow = null; } }));
            }
            else if (autoSetupProgressWindow != null)
            {
                // The Closing handler is detached first; it is attached only while the auto setup
                // is running.
                autoSetupProgressWindow.Closing -= ModalProgressWindow.AlwaysCancelDialogClose;
                if (autoSetupProgressWindow.IsVisible)
                {
                    // Setting DialogResult on a visible modal dialog closes it, which makes the
                    // queued ShowDialog call return and clear the field.
                    autoSetupProgressWindow.DialogResult = true;
                }
                else
                {
                    // Not visible yet means the queued show has not run; nulling the field makes
                    // that callback's identity check fail, so the dialog never appears.
                    autoSetupProgressWindow = null;
                }
            }
        }
        #endregion

        #region Run Button Enable and Selected State

        /// <summary>
        /// Determines whether or not run mode buttons are enabled or not.
        /// If acquisting/triggering is disabled, they should be enabled because they can start acquisition/triggering.
        /// If acquiring/triggering is enabled, then the current RunMode determines which ones are enabled.
        /// </summary>
        /// <param name="autoEnabled">Determines whether or not Auto button is enabled.</param>
        /// <param name="normalEnabled">Determines whether or not Normal button is enabled.</param>
        /// <param name="singleEnabled">Determines whether or not Single button is enabled.</param>
        /// <param name="stopEnabled">Determines whether or not Stop button is enabled.</param>
        /// <param name="autoSetupEnabled">Determines whether or not Auto Setup button is enabled.</param>
        /// <param name="defaultEnabled">Determines whether or not Default Setup button is enabled.</param>
        private void RunModeControlsEnabledStateInternal(out bool autoEnabled, out bool normalEnabled, out bool singleEnabled, out bool stopEnabled, out bool autoSetupEnabled, out bool defaultEnabled)
        {
            // Example: with no analog, math, FFT, XY or digital channel enabled, all four run
            // buttons are disabled, while Auto Setup and Default Setup stay enabled.
            bool anyChannelIsEnabled = !this.AllChannelsAreDisabled;
            bool triggerModeIsAvailable = Instrument.Trigger.Mode.Available;
            // Auto and Single also need the trigger mode attribute to be available; Normal and
            // Stop depend only on channels.
            autoEnabled = triggerModeIsAvailable && anyChannelIsEnabled;
            singleEnabled = triggerModeIsAvailable && anyChannelIsEnabled;
            normalEnabled = anyChannelIsEnabled;
            stopEnabled = anyChannelIsEnabled;
            autoSetupEnabled = true;
            defaultEnabled = true;
        }

        private void UpdateRunModeFromAcquisitionStateInternal(RunMode newRunMode, bool autoEnabled, bool normalEnabled, bool singleEnabled, bool stopEnabled, bool autoSetupEnabled, bool defaultEnabled)
        {
            // The selection is applied before the enabled states, so a button can end up checked
            // even while it is disabled.
            UpdateSelectedRunMode(newRunMode);
            View.AutoButton.IsEnabled = autoEnabled;
            View.SingleButton.IsEnabled = singleEnabled;
            View.NormalButton.IsEnabled = normalEnabled;
            View.StopButton.IsEnabled = stopEnabled;
            View.AutoSetupButton.IsEnabled = autoSetupEnabled;
            View.DefaultSetupButton.IsEnabled = defaultEnabled;
        }

        /// <summary>
        /// Selects the appropriate run mode button.
        /// </summary>
        private void UpdateSelectedRunMode(RunMode newRunMode)
        {
            // Every button is unchecked first, so exactly one ends up checked after the branch
            // below.
            View.SingleButton.IsChecked = false;
            View.NormalButton.IsChecked = false;
            View.AutoButton.IsChecked = false;
            View.StopButton.IsChecked = false;

            RadioButton activeButton = null;
            if (newRunMode == RunMode.Auto)
            {
                activeButton = View.AutoButton;
            }
            else if (newRunMode == RunMode.Normal)
            {
                activeButton = View.NormalButton;
            }
            else if (newRunMode == RunMode.Single)
            {
                activeButton = View.SingleButton;
            }
            else if (newRunMode == RunMode.Stop)
            {
                activeButton = View.StopButton;
            }
            else
            {
                // Reached only by a RunMode value outside the four named members, such as a cast
                // integer.
                throw new InvalidStateException("Invalid RunMode");
            }

            activeButton.IsChecked = true;
        }
        #endregion

        #region Attribute Changed Methods

        private void OnTriggerReasonChanged(IEnumAttribute<TriggerReason> newTriggerReason)
        {
            // Shows the trigger reason in the view's TriggerState control.
            AttributeUtility.UpdateControlFromModel(View.TriggerState, newTriggerReason, false);
        }

        #endregion

        #region GUI Control Event Callbacks

        private void OnAutoSetupButtonClicked(object sender, RoutedEventArgs e)
        {
            // Auto setup is sent to hardware only when the instrument is in Online mode; in other
            // modes the click does nothing.
            if (Instrument.InstrumentMode.CurrentValue == MonitorMode.Online)
            {
                Instrument.UpdateHardwareWithAction(()=> Instrument.DoAutoSetup(), false);
            }
        }

        private void OnDefaultSetupButtonClicked(object sender, RoutedEventArgs e)
        {

            if (Instrument.InstrumentMode.CurrentValue == MonitorMode.Online)
            {
                // Runs the default configuration action supplied to the constructor, again only
                // when the instrument is Online.
                loadDefaultConfiguration();
            }            
        }

        private void OnNormalButtonClicked(object sender, RoutedEventArgs e)
        {
            // Each run button guards on a trigger being present, because the Set methods write to
            // Instrument.Trigger.
            if (Instrument.Trigger != null)
            {   
                this.SetNormalRunMode();
            }
        }

        private void OnAutoButtonClicked(object sender, RoutedEventArgs e)
        {
            if (Instrument.Trigger != null)
            {
                SetAutoRunMode();
            }
        }

        private void OnStopButtonClicked(object sender, RoutedEventArgs e)
        {
            if (Instrument.Trigger != null)
            {
                SetStopRunMode(false);
            }
        }

        private void OnSingleAcquisitionButtonClicked(object sender, RoutedEventArgs e)
        {
            if (Instrument.Trigger != null)
            {
                SetSingleRunMode();
            }
        }

        #endregion

        #region Helper Properties

        private bool AnyChannelIsEnabled
        {
            get
            {
                // Each kind of channel is checked separately; Any returns false for an empty
                // collection, so a scope without math, FFT or XY channels adds nothing.
                bool anyChannelEnabled = Instrument.Scope.AnalogChannels.Any((IMsoAnalogChannel channel) =>
                    {
                        return channel.Enabled.CurrentValue;
                    });

                bool anyMathEnabled = Instrument.Scope.AnalogMathChannels.Any((IMsoAnalogMathChannel mathChannel) =>
                {
                    return mathChannel.Enabled.CurrentValue;
                });

                bool anyFftEnabled = Instrument.Scope.AnalogFftChannels.Any((IMsoAnalogFftChannel fftChannel) =>
                {
                    return fftChannel.Enabled.CurrentValue;
                });

                bool anyXYEnabled = Instrument.Scope.XYChannels.Any((IMsoXYChannel xyChannel) =>
                {
                    return xyChannel.Enabled.CurrentValue;
                });

                bool anyDigitalEnabled = Instrument.LogicAnalyzer.Enabled.CurrentValue;

                // Example: all analog inputs off but one FFT channel on gives true, so the run
                // buttons stay enabled.
                return anyChannelEnabled || anyMathEnabled || anyFftEnabled || anyXYEnabled || anyDigitalEnabled;
            }
        }

        private bool AllChannelsAreDisabled
        {
            get { return !this.AnyChannelIsEnabled; }
        }

        private RunMode ActiveRunMode
        {
            get
            {
                // Every branch below either overwrites this initial value or throws.
                RunMode runMode = RunMode.Auto;

                IEnumAttribute<TriggerState> triggerState = Instrument.Trigger.TriggerState;
                IEnumAttribute<TriggerMode> triggerMode = Instrument.Trigger.Mode;

                if (triggerState.CurrentValue == TriggerState.Run)
                {
                    // Mode may not be available.  Just assume Normal.
                    if (triggerMode.Available)
                    {
                        if (triggerMode.CurrentValue == TriggerMode.Normal)
                        {
                            runMode = RunMode.Normal;
                        }
                        else if (triggerMode.CurrentValue == TriggerMode.Auto)
                        {
                            runMode = RunMode.Auto;
                        }
                        else
                        {
                            throw new InvalidStateException("Invalid TriggerMode");
                        }
                    }
                    else
                    {
                        runMode = RunMode.Normal;
                    }
                }
                else if (triggerState.CurrentValue == TriggerState.Stop)
                {
                    runMode = RunMode.Stop;
                }
                else if (triggerState.CurrentValue == TriggerState.TriggerOnce)
                {
                    runMode = RunMode.Single;
                }
                else
                {
                    // Any trigger state other than Run, Stop or TriggerOnce is rejected rather
                    // than shown as a guess.
                    throw new InvalidStateException("Invalid TriggerState");
                }

                return runMode;
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Updates the run mode buttons from the acquisition state (brand new only!).
        /// </summary>
        private void OnAcquisitionStateChanged()
        {
            UpdateRunModeFromTriggerState();
        }

        private void UpdateRunModeFromTriggerState()
        {
            // Derives the checked button first, then the enabled flags, then applies both to the
            // view together.
            RunMode newRunMode = this.ActiveRunMode;

            bool autoEnabled, normalEnabled, singleEnabled, stopEnabled, autoSetupEnabled, defaultEnabled;
            this.RunModeControlsEnabledStateInternal(out autoEnabled, out normalEnabled, out singleEnabled, out stopEnabled, out autoSetupEnabled, out defaultEnabled);
            this.UpdateRunModeFromAcquisitionStateInternal(newRunMode, autoEnabled, normalEnabled, singleEnabled, stopEnabled, autoSetupEnabled, defaultEnabled);
        }

        /// <summary>
        /// If all channels are enabled, it will stop Run mode and save the 
        /// currently selected run mode until the user enabled one channel again.
        /// </summary>
        private void UpdateRunModeFromEnabledChannels()
        {
            // Example: running Normal when the last channel is turned off sets the flag, saves Run
            // and Normal, and stops with the display cleared. Turning off more channels keeps the
            // flag, finds the trigger stopped so saves nothing, and stops again.
            if (this.AllChannelsAreDisabled)
            {
                this.allChannelsWereDisabled = true;
                this.SaveTriggerModeAndState();
                SetStopRunMode(true);
            }
            else if (this.allChannelsWereDisabled)
            {
                this.allChannelsWereDisabled = false;
                if (Instrument.InstrumentMode.CurrentValue == MonitorMode.Online)
                {
                    this.RestorePreviousRunMode();
                }
            }

            // Runs on every path so the buttons always reflect the state after any stop or
            // restore.
            this.UpdateRunModeFromTriggerState();
        }

        private void RestorePreviousRunMode()
        {
            // This may happen when enabling more than one channel using the MultiChannelSelection GUI
            if (Instrument.Trigger.TriggerState.Available && Instrument.Trigger.TriggerState.CurrentValue == TriggerState.Stop)
            {
                // Replays the saved state and mode in one hardware update, for example Run and
                // Normal, or Run and Auto.
                Instrument.UpdateHardwareWithAction(() => Instrument.Trigger.Run(this.previousTriggerState, this.previousTriggerMode), false);
            }
        }

        private void SaveTriggerModeAndState()
        {
            // This may happen if any channel was already disabled, because it keeps returning stop with non-valid TriggerMode and TriggerState for those cases
            if (Instrument.Trigger.Mode.Available && Instrument.Trigger.TriggerState.Available && Instrument.Trigger.TriggerState.CurrentValue == TriggerState.Run)
            {
                this.previousTriggerMode = Instrument.Trigger.Mode.CurrentValue;
                this.previousTriggerState = Instrument.Trigger.TriggerState.CurrentValue;
            }
        }

        /// <summary>
        /// Dispatches to the matching Set method and then records the resulting trigger state and
        /// mode. The record is kept only if the instrument reports running by then.
        /// </summary>
        private void SetNewRunMode(RunMode newRunMode)
        {
            if (newRunMode == RunMode.Auto)
            {
                this.SetAutoRunMode();
            }
            else if (newRunMode == RunMode.Normal)
            {
                this.SetNormalRunMode();
            }
            else if (newRunMode == RunMode.Single)
            {
                this.SetSingleRunMode();
            }
            else if (newRunMode == RunMode.Stop)
            {
                this.SetStopRunMode(false);
            }
            else
            {
                throw new ArgumentException("Invalid RunMode");
            }

            this.SaveTriggerModeAndState();
        }

        /// <summary>
        /// Each run mode writes inside one hardware-update action. It clears the display, unfreezes
        /// persistence and then starts the trigger, so new data are not mixed with the stale trace.
        /// </summary>
        private void SetAutoRunMode()
        {
            Action autoHardwareUpdateAction = () =>
                {
                    Instrument.DisplaySettings.ClearDisplay.CurrentValue = true;
                    Instrument.DisplaySettings.FreezePersistence.CurrentValue = false;
                    Instrument.Trigger.Run(TriggerState.Run, TriggerMode.Auto);
                };
            Instrument.UpdateHardwareWithAction(autoHardwareUpdateAction, true, true, false);
            SfpAnalytics.Instance.UsedMso();
        }

        private void SetNormalRunMode()
        {
            Action normalHardwareUpdateAction = () =>
                {
                    Instrument.DisplaySettings.ClearDisplay.CurrentValue = true;
                    Instrument.DisplaySettings.FreezePersistence.CurrentValue = false;
                    Instrument.Trigger.Run(TriggerState.Run, TriggerMode.Normal);
                };
            Instrument.UpdateHardwareWithAction(normalHardwareUpdateAction, true, true, false);
            SfpAnalytics.Instance.UsedMso();
        }

        private void SetSingleRunMode()
        {
            Action singleHardwareUpdateAction = () =>
                {
                    Instrument.DisplaySettings.ClearDisplay.CurrentValue = true;
                    Instrument.DisplaySettings.FreezePersistence.CurrentValue = false;
                    // Single is TriggerOnce with Normal trigger mode.
                    Instrument.Trigger.Run(TriggerState.TriggerOnce, TriggerMode.Normal);
                };
            Instrument.UpdateHardwareWithAction(singleHardwareUpdateAction, true, true, false);
            SfpAnalytics.Instance.UsedMso();
        }

        /// <summary>
        /// clearData is true only for the automatic stop when all channels go off; the Stop button
        /// passes false, so the last trace stays on screen.
        /// </summary>
        private void SetStopRunMode(bool clearData)
        {
            Action stopHardwareUpdateAction = () =>
                {
                    if (clearData)
                    {
                        Instrument.DisplaySettings.ClearDisplay.CurrentValue = true;
                    }
                    // Persistence is frozen on stop and unfrozen by every run mode, so the stopped
                    // display holds its last state.
                    Instrument.DisplaySettings.FreezePersistence.CurrentValue = true;
                    // Stop always writes Normal as the trigger mode; the running mode is kept in
                    // previousTriggerMode only by SaveTriggerModeAndState.
                    Instrument.Trigger.Run(TriggerState.Stop, TriggerMode.Normal);
                };
            Instrument.UpdateHardwareWithAction(stopHardwareUpdateAction, false);
            SfpAnalytics.Instance.UsedMso();
        }

        #endregion
    }
}
