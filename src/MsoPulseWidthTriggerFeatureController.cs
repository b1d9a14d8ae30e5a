/*
 * Connects a pulse-width trigger from the instrument model to two WPF views: a main view bound to
 * an observable wrapper, and a settings view with controls for terminal, polarity, voltage
 * threshold, comparison mode and two limits. The constructor picks the trigger, and
 * InitializeComponentsInternal loads the controls from it. The two Collect methods pair model
 * attributes with refresh actions and controls with handlers. Model changes flow out to the views;
 * user edits flow back through the instrument's hardware-update calls.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using NationalInstruments.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;
namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed partial class MsoPulseWidthTriggerFeatureController : MsoTriggerTypeFeatureController
    {
        /// <summary>
        /// Wraps currentTrigger for data binding; it only reports changes when this controller
        /// calls NotifyPropertyChanged on it.
        /// </summary>
        private readonly ObservablePulseWidthTriggerChannelSource observableTriggerChannelSource;
        private readonly IPulseWidthTriggerChannelSource currentTrigger;
        private readonly ObservableCollection<GroupedEnum<TriggerTerminalName>> triggerTerminals = new ObservableCollection<GroupedEnum<TriggerTerminalName>>();
        private readonly MsoPulseWidthTriggerSettingsView settingsView = new MsoPulseWidthTriggerSettingsView();
        private readonly MsoPulseWidthTriggerView mainView = new MsoPulseWidthTriggerView();

        internal MsoPulseWidthTriggerFeatureController(InstrumentController<IMsoInstrument> controller) : base(controller)
        {
            // Takes the first trigger of the instrument. First throws if the collection is empty,
            // and the as cast yields null when that trigger is not a pulse-width source.
            currentTrigger = Instrument.Trigger.Triggers.First() as IPulseWidthTriggerChannelSource;
            observableTriggerChannelSource = new ObservablePulseWidthTriggerChannelSource(currentTrigger);
        }

        internal override FrameworkElement SettingsView
        {
            get { return settingsView; }
        }

        internal override FrameworkElement MainView
        {
            get { return mainView; }
        }

        public override ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
        {
            return null;
        }

        internal override TriggerType TriggerType
        {
            get { return TriggerType.PulseWidth; }
        }

        public override void InitializeComponentsInternal()
        {
            // The main view binds to the wrapper rather than to the model, so bindings see
            // ChannelColorKey and Polarity as plain properties.
            mainView.DataContext = observableTriggerChannelSource;
            settingsView.TriggerPolarityListPicker.LoadItems(currentTrigger.Polarity);
            settingsView.TriggerComparisonModeListPicker.LoadItems(currentTrigger.ComparisonMode);
            UpdateTerminalControl();
            // The supported terminal values are loaded as items first. The selection is then set
            // from the model's current value.
            settingsView.TerminalControl.ItemsSource = currentTrigger.Terminal.SupportedEnumValuePairs;
            settingsView.TerminalControl.SelectedValue = currentTrigger.Terminal.CurrentValue;
            // The delay control is filled from the trigger subsystem's DelayIndicator, not from
            // this trigger source.
            AttributeUtility.InitializeControlFromModel(settingsView.TriggerDelay, Instrument.Trigger.DelayIndicator);
            AttributeUtility.InitializeControlFromModel(settingsView.TriggerLimitOneControl, currentTrigger.LimitOne);
            AttributeUtility.InitializeControlFromModel(settingsView.TriggerLimitTwoControl, currentTrigger.LimitTwo);
        }

        /// <summary>
        /// The main view only reacts to terminal and polarity changes. Its other fields are not
        /// refreshed here.
        /// </summary>
        protected override void CollectMainAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);
            attributeActionList.Add(currentTrigger.Terminal, UpdateChannelSourceNameIndicator);
            attributeActionList.Add(currentTrigger.Polarity, UpdateChannelColor);
        }

        /// <summary>
        /// Each model attribute is paired with a refresh action for its control, and each control
        /// with a handler that writes back to that attribute. The result is a two-way link for
        /// terminal, polarity, threshold, comparison mode and both limits.
        /// </summary>
        protected override void CollectSettingsAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);
            attributeActionList.Add(currentTrigger.Terminal, UpdateTerminalControl);
            eventCommandList.Add(RegisterTerminal(settingsView.TerminalControl, OnTerminalChanged));
            // A polarity change also swaps the comparison-mode icons between the normal and
            // inverted sets; see UpdatePolarityType.
            attributeActionList.Add(currentTrigger.Polarity, () => UpdatePolarityType(currentTrigger.Polarity));
            eventCommandList.Add(RegisterEventCommandInternal.CreateValueChangedEventCommand<PulseWidthPolarity>(settingsView.TriggerPolarityListPicker, OnPolarityTypeChanged));
            attributeActionList.Add(currentTrigger.AnalogTriggerLevel, () => UpdateVoltageThreshold(currentTrigger.AnalogTriggerLevel));
            eventCommandList.Add(RegisterEventCommand.CreateValueChangedEventCommand(settingsView.TriggerVoltageThreshold, OnVoltageThresholdChanged));
            attributeActionList.Add(currentTrigger.ComparisonMode, () => UpdateComparisonMode(currentTrigger.ComparisonMode));
            eventCommandList.Add(RegisterEventCommandInternal.CreateValueChangedEventCommand<PulseWidthComparisonMode>(settingsView.TriggerComparisonModeListPicker, OnComparisonModeChanged));
            attributeActionList.Add(currentTrigger.LimitOne, () => UpdateLimitControl(settingsView.TriggerLimitOneControl, currentTrigger.LimitOne));
            // Each limit control gets its own handler, created around the attribute it edits. This
            // way the two controls never write to each other's limit.
            eventCommandList.Add(RegisterEventCommand.CreateValueChangedEventCommand(settingsView.TriggerLimitOneControl, CreateLimitChangedHandler(currentTrigger.LimitOne)));
            attributeActionList.Add(currentTrigger.LimitTwo, () => UpdateLimitControl(settingsView.TriggerLimitTwoControl, currentTrigger.LimitTwo));
            eventCommandList.Add(RegisterEventCommand.CreateValueChangedEventCommand(settingsView.TriggerLimitTwoControl, CreateLimitChangedHandler(currentTrigger.LimitTwo)));

            // The force-trigger refreshes and handler are registered only when the settings view
            // exposes a force-trigger control.
            if (null != settingsView.ForceTrigger)
            {
                var trigger = Instrument.Trigger;
                attributeActionList.Add(trigger.TriggerState, () => UpdateForceTrigger(settingsView));
                attributeActionList.Add(trigger.Mode, () => UpdateForceTrigger(settingsView));
                eventCommandList.Add(RegisterForceTrigger(settingsView, OnForceTriggerRequested));
            }
            // Trigger delay wiring is added last, into the same two lists.
            CollectTriggerDelayAttributesAndEventsList(attributeActionList, eventCommandList, settingsView.TriggerDelay);
        }   

        private static IRegisterEventCommand RegisterTerminal(Selector control, SelectionChangedEventHandler handler)
        {
            return RegisterEventCommand.CreateSelectionChangedEventCommand(control, handler);
        }

        //eventhandler
        private void OnTerminalChanged(object sender, SelectionChangedEventArgs selectionChangedEventArgs)
        {
            // The handler is registered on TerminalControl, so the sender is that control. Its
            // SelectedValue is unboxed to a terminal name before the model is written.
            var terminalType = (TriggerTerminalName)((ComboBox)sender).SelectedValue;
            Instrument.UpdateHardwareWithAction(() => currentTrigger.Terminal.CurrentValue = terminalType);
        }

        private void OnPolarityTypeChanged(object sender, ValueChangedEventArgs<PulseWidthPolarity> valueChangedEventArgs)
        {
            Instrument.UpdateHardwareWithAction(() => currentTrigger.Polarity.CurrentValue = valueChangedEventArgs.NewValue);
        }

        private void OnVoltageThresholdChanged(object sender, EventArgs e)
        {
            // The sender is the TriggerVoltageThreshold control this handler was registered on.
            // Its value is copied into AnalogTriggerLevel inside the hardware-update action.
            var voltageThreshold = (DigitPicker)sender;
            Instrument.UpdateHardwareWithAction(() => AttributeUtility.UpdateModelFromControl(currentTrigger.AnalogTriggerLevel, voltageThreshold));
        }

        private void OnComparisonModeChanged(object sender, ValueChangedEventArgs<PulseWidthComparisonMode> valueChangedEventArgs)
        {
            Instrument.UpdateHardwareWithAction(() => currentTrigger.ComparisonMode.CurrentValue = valueChangedEventArgs.NewValue);
        }

        /// <summary>
        /// Builds a value-changed handler bound to one limit attribute. Unlike the other handlers,
        /// it goes through the MSO controller's ScheduleHardwareUpdateAfterDelay instead of
        /// Instrument.UpdateHardwareWithAction.
        /// </summary>
        private EventHandler<ValueChangedEventArgs<double>> CreateLimitChangedHandler(IDoubleAttribute attribute)
        {
            var limit = attribute;
            return (sender, e) =>
                {
                    // The sender is the limit control the handler was registered on, and its value
                    // is copied into the bound attribute.
                    var picker = (DigitControl)sender;
                    ((MsoInstrumentController)InstrumentController).ScheduleHardwareUpdateAfterDelay(
                        () => AttributeUtility.UpdateModelFromControl(limit, picker));
                };
        }

        //#eventhandler

        //attributehandler
        private void UpdatePolarityType(IEnumAttribute<PulseWidthPolarity> polarityType)
        {
            settingsView.TriggerPolarityListPicker.UpdateSelectedValue(polarityType, Visibility.Hidden);
            // Picks the icon keys from the new polarity. Positive gets the normal set; any other
            // value gets the Invert set.
            var tooltipDictionary = settingsView.CollectComparisonModeTooltips(polarityType.CurrentValue);
            settingsView.TriggerComparisonModeListPicker.UpdateIcons(tooltipDictionary);
        }

        private void UpdateVoltageThreshold(IDoubleAttribute doubleAttribute)
        {
            AttributeUtility.UpdateControlFromModel(settingsView.TriggerVoltageThreshold, doubleAttribute);
        }

        private void UpdateComparisonMode(IEnumAttribute<PulseWidthComparisonMode> comparisonMode)
        {
            settingsView.TriggerComparisonModeListPicker.UpdateSelectedValue(comparisonMode, Visibility.Hidden);
        }

        private void UpdateLimitControl(DigitControl limitControl, IDoubleAttribute doubleAttribute)
        {
            Verifier.VerifyArgumentIsNotNull(limitControl, "limitControl");
            Verifier.VerifyArgumentIsNotNull(doubleAttribute, "doubleAttribute");
            AttributeUtility.UpdateControlFromModel(limitControl, doubleAttribute);
            // Hidden rather than Collapsed keeps the limit's layout space, so the controls around
            // it do not shift.
            limitControl.Visibility = AttributeUtility.IsAttributeDrawable(doubleAttribute)
                                                        ? Visibility.Visible
                                                        : Visibility.Hidden;
            // A limit that is shown but not controllable stays visible while ignoring mouse input.
            limitControl.IsHitTestVisible = AttributeUtility.IsAttributeControllable(doubleAttribute);
        }

        //#attributehandler

        private void UpdateChannelSourceNameIndicator()
        {
            // The indicator shows the channel's alias name, while the color key depends on the
            // terminal. Both are refreshed when the terminal changes.
            string channelName = currentTrigger.Channel.NameAlias.CurrentValue;
            mainView.ChannelSourceNameIndicator.Text = channelName;
            observableTriggerChannelSource.NotifyPropertyChanged(() => observableTriggerChannelSource.ChannelColorKey);
        }

        private void UpdateChannelColor()
        {
            observableTriggerChannelSource.NotifyPropertyChanged(() => observableTriggerChannelSource.Polarity);
        }

        /// <summary>
        /// Exposes derived values of the trigger source for binding. The values are computed on
        /// every read and do not raise change notices on their own.
        /// </summary>
        private sealed class ObservablePulseWidthTriggerChannelSource : ObservableModelObject<IPulseWidthTriggerChannelSource>
        {
            public ObservablePulseWidthTriggerChannelSource(IPulseWidthTriggerChannelSource triggerChannelSource) : base(triggerChannelSource)
            {
            }

            public string ChannelColorKey
            {
                get
                {
                    string colorKey;
                    // Uses the edge-trigger controller's shared terminal-to-color table. A
                    // terminal missing from that table yields no key.
                    MsoEdgeTriggerFeatureController.ChannelColorKeyForTerminalName.TryGetValue(ModelObject.Terminal.CurrentValue, out colorKey);
                    return colorKey;
                }
            }

            public PulseWidthPolarity Polarity
            {
                get { return ModelObject.Polarity.CurrentValue; }
            }
        }
    }
}
