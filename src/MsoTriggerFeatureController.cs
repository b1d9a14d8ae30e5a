using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Acts as the controller for trigger user controls
    /// </summary>
    internal sealed class MsoTriggerFeatureController : FeatureController<IMsoInstrument>
    {
        /// <summary>
        /// Hosts the selected trigger type's SettingsView inside the advanced settings area.
        /// </summary>
        private readonly MsoTriggerSettingsView triggerSettingsView = new MsoTriggerSettingsView();
        /// <summary>
        /// Placeholder controllers for trigger types the instrument does not report. They are still
        /// offered in the combo box after the supported types.
        /// </summary>
        private readonly IList<MsoTriggerTypeFeatureController> missingTriggerControllers = new List<MsoTriggerTypeFeatureController>();
        /// <summary>
        /// Covers Immediate, Edge, Pattern, Glitch, Unknown and PulseWidth. Any other TriggerType
        /// makes the lookup in UpdateTriggerControllerInternal throw.
        /// </summary>
        private readonly IDictionary<TriggerType, MsoTriggerTypeFeatureController> featureControllerForTriggerType = new Dictionary<TriggerType, MsoTriggerTypeFeatureController>();
        private readonly CompositeFeatureController compositeController = new CompositeFeatureController();
        private readonly SettingsAreaControl settingsAreaControl;

        /// <summary>
        /// Null until the first UpdateTriggerController. UpdateViewsInternal dereferences it, so it
        /// must be set before the views are updated.
        /// </summary>
        private MsoTriggerTypeFeatureController currentFeatureController;
        private ITrigger trigger;
        /// <summary>
        /// Set in InitializeComponentsInternal. The attribute and event lambdas read it at run
        /// time, so they rely on that having happened.
        /// </summary>
        private ITriggerChannelSource mainTrigger;
        /// <summary>
        /// Tells UpdateTriggerController whether the sub-controller's settings handlers are
        /// currently attached and must be swapped too.
        /// </summary>
        private bool advancedSettingsAreOpen;

        /// <summary>
        /// Initializes a new instance of the TriggerFeatureController.
        /// </summary>
        /// <param name="controller">The instrument controller used by this feature controller.</param>
        /// <param name="view">The instrument view used by this feature controller.</param>
        /// <param name="settingsAreaControl">The control containing the advanced settings view.</param>
        public MsoTriggerFeatureController(InstrumentController<IMsoInstrument> controller, MsoInstrumentView view, SettingsAreaControl settingsAreaControl)
            : base(controller)
        {
            View = view;
            this.settingsAreaControl = settingsAreaControl;

            trigger = Instrument.Trigger;

            // We always create these controllers since we already have the UI and there's no IModel equivalents.
            featureControllerForTriggerType[TriggerType.Immediate] = new MsoImmediateTriggerFeatureController(InstrumentController);
            featureControllerForTriggerType[TriggerType.Edge] = new MsoEdgeTriggerFeatureController(InstrumentController, view);
            featureControllerForTriggerType[TriggerType.Pattern] = new MsoPatternTriggerFeatureController(InstrumentController);
            featureControllerForTriggerType[TriggerType.Glitch] = new MsoGlitchTriggerFeatureController(InstrumentController);
            featureControllerForTriggerType[TriggerType.Unknown] = new MsoUnknownTriggerFeatureController(InstrumentController);

            // PulseWidth always gets an entry. When unsupported, a placeholder stands in and is
            // also listed in missingTriggerControllers so the combo box still offers it.
            MsoTriggerTypeFeatureController widthController;
            if (SupportsPulseWidth)
            {
                widthController = new MsoPulseWidthTriggerFeatureController(InstrumentController);
            }
            else
            {
                widthController = new MsoMissingTriggerFeatureController(InstrumentController, TriggerType.PulseWidth);
                missingTriggerControllers.Add(widthController);
            }

            featureControllerForTriggerType[TriggerType.PulseWidth] = widthController;

            // Because they are a heterogenous collection and they react to changes in the same way,
            // we use a composite controller to manage those specific operations. The rest of the
            // logic in here depends on specifics.

            featureControllerForTriggerType.Values.ForEach(compositeController.Add);
        }

        /// <summary>
        /// Gets the View
        /// </summary>
        public MsoInstrumentView View { get; private set; }

        /// <summary>
        /// Menu items come only from the per-type controllers; this controller adds none of its
        /// own.
        /// </summary>
        public override sealed ReadOnlyCollection<System.Windows.Controls.Control> CollectAdvancedSettingsMenuItems()
        {
            return compositeController.CollectAdvancedSettingsMenuItems();
        }

        /// <summary>
        /// Inititializes the trigger controller handlers
        /// </summary>
        public override sealed void InitializeComponentsInternal()
        {
            settingsAreaControl.SettingsView = triggerSettingsView;
            settingsAreaControl.SettingsTitle = NationalInstruments.SoftFrontPanel.Resources.Strings.Trigger;
            settingsAreaControl.NameForAnalytics = "Scope Trigger Settings";

            // Child controllers are initialized before the first UpdateTriggerController attaches
            // one of them.
            compositeController.InitializeComponentsInternal();
            compositeController.InitializeHandlers();

            // No IModel equivalent for this one.
            mainTrigger = trigger.Triggers.First(); // There will always only be one trigger
            // The combo box is filled before the controller switch. UpdateTriggerController ends
            // in UpdateViewsInternal, which reads mainTrigger, so mainTrigger must be assigned
            // first.
            UpdateTriggerTypeFromModelInternal(mainTrigger.DesiredType);
            UpdateTriggerController(mainTrigger.DesiredType.CurrentValue, mainTrigger.DesiredType.CurrentValueAsString);
            UpdateViewsInternal();
        }

        protected override void CollectMainAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);

            eventCommandList.Add(RegisterEventCommand.CreateAdvancedSettingsOpenedCommand(settingsAreaControl, OnAdvancedSettingsOpened));
            eventCommandList.Add(RegisterEventCommand.CreateAdvancedSettingsClosedCommand(settingsAreaControl, OnAdvancedSettingsClosed));

            if (trigger != null)
            {
                // Used only to register the DesiredType attribute. The callback reads mainTrigger
                // instead.
                var trig = trigger.Triggers.First();

                attributeActionList.Add(trigger.TriggerState, () => UpdateTriggerButtons());
                attributeActionList.Add(trig.DesiredType, () => OnDesiredTriggerTypeChanged(mainTrigger.DesiredType));
                attributeActionList.Add(trigger.Mode, () => UpdateTriggerButtons());
            }

            // The button state is kept by UpdateTriggerButtons, and the click handler re-checks
            // CanForceTrigger.
            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(View.ForceTrigger, OnForceTriggerClicked));

            // A second opened handler rebuilds the type list and the active controller each time
            // the settings window opens.
            eventCommandList.Add(RegisterEventCommand.CreateAdvancedSettingsOpenedCommand(
                settingsAreaControl, (sender, e) => OnDesiredTriggerTypeChanged(mainTrigger.DesiredType)));

            // Appending the composite lists keeps every child controller's main attributes live
            // while this controller is active.
            attributeActionList.Add(compositeController.MainAttributeActionList);
            eventCommandList.Add(compositeController.MainEventCommandList);
        }

        protected override void CollectSettingsAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);

            // Registered only in the settings lists, so user type changes are handled only while
            // the settings window is open.
            eventCommandList.Add(
                RegisterEventCommand.CreateSelectionChangedEventCommand(
                    triggerSettingsView.TriggerTypeComboBox,
                    OnTriggerTypeChanged));

            attributeActionList.Add(compositeController.SettingsAttributeActionList);
            eventCommandList.Add(compositeController.SettingsEventCommandList);
        }

        /// <summary>
        /// Handles a advanced settings opened event
        /// </summary>
        /// <param name="sender">The object source of the event</param>
        /// <param name="e">The event arguments</param>
        private void OnAdvancedSettingsOpened(object sender, EventArgs e)
        {
            SfpAnalytics.Instance.ViewedWindow(settingsAreaControl.NameForAnalytics);
            NotifyAddSettingsHandlers(this);
            // Set after the handlers are added. UpdateTriggerController uses it to mirror this for
            // the active sub-controller.
            advancedSettingsAreOpen = true;
        }

        /// <summary>
        /// Handles a advanced settings closed event
        /// </summary>
        /// <param name="sender">The object source of the event</param>
        /// <param name="e">The event arguments</param>
        private void OnAdvancedSettingsClosed(object sender, EventArgs e)
        {
            NotifyRemoveSettingsHandlers(this);
            advancedSettingsAreOpen = false;
        }

        /// <summary>
        /// Updates all the trigger views
        /// </summary>
        private void UpdateViewsInternal()
        {
            triggerSettingsView.ActiveTriggerSettingsView.Content = currentFeatureController.SettingsView;

            // With no settings view, the separator is hidden and the window is closed rather than
            // left empty.
            triggerSettingsView.AdvancedSettingsSeparator.Visibility = (currentFeatureController.SettingsView == null)
                ? Visibility.Collapsed : Visibility.Visible;

            if (currentFeatureController.SettingsView == null)
            {
                settingsAreaControl.CloseWindow();
            }
            else
            {
                UpdateSettingsViewSize();
            }

            // A null MainView leaves the previous main view in place.
            if (currentFeatureController.MainView != null)
            {
                View.TriggerViewContentPresenter.Content = currentFeatureController.MainView;
            }

            // we just set something on the page - regenerate button text
            AttributeUtility.UpdateControlFromModel(settingsAreaControl, mainTrigger.DesiredType);
        }

        /// <summary>
        /// Updates the size of the settings view using the default size if it has one.
        /// </summary>
        private void UpdateSettingsViewSize()
        {
            var newWindowSize = GetDesiredPopoutWindowSize(triggerSettingsView);

            settingsAreaControl.SetWindowSize(newWindowSize.Height, newWindowSize.Width);
        }

        /// <summary>
        /// Sets the trigger controller correctly based on the trigger type.
        /// </summary>
        /// <param name="newTriggerType">The enum representation of the trigger type.</param>
        /// <param name="triggerTypeAsString">The user friendly string
        /// representation of the trigger type.</param>
        private void UpdateTriggerControllerInternal(TriggerType newTriggerType, string triggerTypeAsString)
        {
            // triggerTypeAsString is not read here. Throws KeyNotFoundException for a type missing
            // from the dictionary.
            currentFeatureController = featureControllerForTriggerType[newTriggerType];
        }

        /// <summary>
        /// Used in the callback when the combo box item changes based on user input
        /// e.g. if the user selects a different selection from the list.
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">Events arguments passed to the event</param>
        private void OnTriggerTypeChanged(object sender, RoutedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            // SelectedItem is null after Items.Clear in UpdateTriggerTypeFromModelInternal, so
            // that case is skipped.
            FrameworkElement item = comboBox.SelectedItem as FrameworkElement;
            if (item != null)
            {
                // Tag holds the TriggerType stored when the item was created.
                var triggerType = (TriggerType)item.Tag;

                // This local shadows the trigger field.
                var trigger = Instrument.Trigger.Triggers.First().DesiredType;
                // If the type is already current, or is a placeholder the instrument does not
                // support, only the local controller is switched and nothing is written to
                // hardware.
                if ((triggerType == trigger.CurrentValue) ||
                    !trigger.SupportedEnumValuePairs.Any(kvp => kvp.Key == triggerType))
                {
                    UpdateTriggerController(triggerType, null);
                    return;
                }

                // The view does not switch here. It follows the DesiredType attribute action,
                // which calls OnDesiredTriggerTypeChanged.
                InstrumentController.Instrument.UpdateHardwareWithAction(
                    () => Instrument.Trigger.Triggers.First().DesiredType.CurrentValue = triggerType, true, true, false);
            }
        }

        /// <summary>
        /// Updates the trigger buttons controls taking into account different factors
        /// </summary>
        private void UpdateTriggerButtons()
        {
            if (trigger != null)
            {
                View.ForceTrigger.IsEnabled = CanForceTrigger();
            }
        }

        /// <summary>
        /// Handles the click of the force trigger button.
        /// </summary>
        /// <param name="sender">The object source of the event</param>
        /// <param name="e">The event arguments</param>
        private void OnForceTriggerClicked(object sender, RoutedEventArgs e)
        {
            // Re-checked because the trigger state may have changed since the button was last
            // enabled.
            if ((trigger != null) && CanForceTrigger())
            {
                ForceTrigger();
            }
        }

        /// <summary>
        /// Updates the trigger type from the model
        /// </summary>
        /// <param name="triggerType">Type of the trigger.</param>
        private void UpdateTriggerTypeFromModelInternal(IEnumAttribute<TriggerType> triggerType)
        {
            ComboBox comboBox = triggerSettingsView.TriggerTypeComboBox;
            // Clearing drops the current selection. If nothing below matches, the combo box is
            // left with no selection.
            comboBox.Items.Clear();

            bool isVisible;

            // Immediate, Glitch and Unknown are still added, but collapsed and disabled, so
            // SelectedIndex can point at them when one is the current value.
            foreach (var enumValuePair in triggerType.SupportedEnumValuePairs)
            {
                //No supported trigger will be shown
                if (enumValuePair.Key == TriggerType.Immediate)
                {
                    isVisible = false;
                }
                //No supported trigger will be shown
                else if (enumValuePair.Key == TriggerType.Glitch)
                {
                    isVisible = false;
                }
                    //No supported trigger will be shown
                else if(enumValuePair.Key == TriggerType.Unknown)
                {
                    isVisible = false;
                }
                else
                {
                    isVisible = true;
                }

                var newItem = new ComboBoxItem
                                  {
                                      Content = enumValuePair.Value,
                                      Tag = enumValuePair.Key,
                                      Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed,
                                      IsEnabled = isVisible
                                  };

                comboBox.Items.Add(newItem);

                // Matched by display string, not by key.
                if (triggerType.CurrentValueAsString == enumValuePair.Value)
                {
                    comboBox.SelectedIndex = comboBox.Items.Count - 1;
                }
            }

            // Placeholders come after the supported types and are never auto-selected here. Only a
            // user choice selects them.
            foreach (var triggerController in missingTriggerControllers)
            {
                var newItem = new ComboBoxItem
                    {
                        Content = trigger.StringForTriggerType[triggerController.TriggerType],
                        Tag = triggerController.TriggerType,
                        Visibility = Visibility.Visible,
                        IsEnabled = true
                    };

                comboBox.Items.Add(newItem);
            }
        }

        /// <summary>
        /// Convenience method to determine if the device supports PulseWidth.
        /// </summary>
        /// <value><c>true</c> if pulse width is supported; otherwise, <c>false</c>.</value>
        private bool SupportsPulseWidth
        {
            get
            {
                // Queried on every access, so it reflects the instrument's current supported
                // types. First throws if the instrument has no triggers.
                var mainTrigger = InstrumentController.Instrument.Trigger.Triggers.First();
                var supportedTriggerTypes = mainTrigger.DesiredType.SupportedEnumValuePairs.Select(pair => pair.Key);
                return supportedTriggerTypes.Contains(TriggerType.PulseWidth);
            }
        }

        /// <summary>
        /// Force the trigger.
        /// </summary>
        private void ForceTrigger()
        {
            // The trigger is forced before the clear flags are set and the refresh reads them
            // back.
            Instrument.Trigger.ForceTrigger();

            // New data should be shown if acquisition is
            // running and display persist or scope averaging is on.
            Instrument.DisplaySettings.ClearPersistence.CurrentValue = true;
            Instrument.Scope.AcquisitionSettings.ClearAveraging.CurrentValue = true;

            // Force a refresh. Has to happen synchronously.
            InstrumentController.Instrument.Refresh();
        }

        /// <summary>
        /// Convenience method to determine if the ForceTrigger function should
        /// be enabled or disabled.
        /// </summary>
        /// <returns><c>true</c> if ForceTrigger call can be performed.</returns>
        private bool CanForceTrigger()
        {
            // True whenever the state is anything other than Triggered.
            bool isTriggered = trigger.TriggerState.CurrentValue != TriggerState.Triggered;

            // Check to see if we are connected and not acquiring.
            bool isControllable = trigger.TriggerState.IsAttributeControllable()
                                  && trigger.Mode.IsAttributeControllable();

            // A force trigger can only be issued while the trigger attributes are
            // controllable and the trigger state is not "Triggered" yet.
            return isControllable && isTriggered;
        }

        /// <summary>
        /// Handles a trigger type change.
        /// </summary>
        /// <param name="newDesiredTriggerType">The new trigger type.</param>
        private void OnDesiredTriggerTypeChanged(IEnumAttribute<TriggerType> newDesiredTriggerType)
        {
            // If pulse width is not supported and we are in pulse width, we don't update the list.
            if (SupportsPulseWidth || newDesiredTriggerType.CurrentValue != TriggerType.PulseWidth)
            {
                UpdateTriggerTypeFromModelInternal(newDesiredTriggerType);
            }

            // Runs even when the list is kept, so the controller and views always follow the new
            // value.
            UpdateTriggerController(newDesiredTriggerType.CurrentValue, newDesiredTriggerType.CurrentValueAsString);
        }

        private void UpdateTriggerController(TriggerType newDesiredTriggerType, string newTypeAsString)
        {
            // Old handlers are detached before the switch and new ones attached after the views
            // update, so only one type controller reacts at a time.
            NotifyRemoveMainHandlers(currentFeatureController);

            // Settings handlers are swapped only while the window is open, matching
            // OnAdvancedSettingsOpened and OnAdvancedSettingsClosed.
            if (advancedSettingsAreOpen)
            {
                NotifyRemoveSettingsHandlers(currentFeatureController);
            }

            UpdateTriggerControllerInternal(newDesiredTriggerType, newTypeAsString);
            UpdateViewsInternal();

            NotifyAddMainHandlers(currentFeatureController);

            if (advancedSettingsAreOpen)
            {
                NotifyAddSettingsHandlers(currentFeatureController);
            }
        }
    }
}
