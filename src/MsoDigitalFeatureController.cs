/*
 * Manages digital channel settings by wrapping each hardware bus in an ObservableMsoBus, which the
 * view's items control lists, and keeping channel enabled state and name aliases in step with the
 * model. InitializeComponentsInternal fills observableBuses, and
 * CollectSettingsAttributesAndEventsLists walks that list to register per-channel attribute
 * actions, so if the list is still empty then no channel actions are registered. User changes
 * arrive through the enable/disable command, the name text box events and the Clear All button.
 * Each is written into the model inside UpdateHardwareWithAction.
 */
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Controls.WaveformGraphInternal;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed class MsoDigitalFeatureController : MsoLogicAnalyzerSettingsFeatureController
    {
        private readonly MsoDigitalSettingsView digitalSettingsView = new MsoDigitalSettingsView();
        /// <summary>
        /// Shared by the view's items control, the per-channel attribute actions and the Clear All
        /// handler; all of them see the same wrapper objects.
        /// </summary>
        private readonly List<ObservableMsoBus> observableBuses = new List<ObservableMsoBus>();

        internal MsoDigitalFeatureController(InstrumentController<IMsoInstrument> controller, MsoInstrumentView view)
            : base(controller)
        {
            View = view;
        }

        /// <summary>
        /// The instrument view passed at construction; the private setter fixes it after that.
        /// </summary>
        public MsoInstrumentView View
        {
            get;
            private set;
        }

        public override FrameworkElement SettingsView
        {
            get { return digitalSettingsView; }
        }

        public override ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
        {
            return null;
        }

        public override void InitializeComponentsInternal()
        {
            // Initialize observableBus objects for each digital bus.
            foreach (IMsoBus bus in Instrument.LogicAnalyzer.HardwareBuses)
                observableBuses.Add(new ObservableMsoBus(bus));
            // Assigned after the loop, so the items control receives the list already filled.
            digitalSettingsView.digitalPortsItemsControl.ItemsSource = observableBuses;

            // Routes the enable/disable command raised inside the view, such as from a channel
            // checkbox, to EnableDisableDigitalChannelExecuted.
            digitalSettingsView.CommandBindings.Add(
                new CommandBinding(MsoCommands.EnableDisableMsoDigitalChannel,
                    EnableDisableDigitalChannelExecuted,
                    MsoCommands.CommandCanAlwaysExecute));
        }

        protected override void CollectMainAttributesAndEventsLists(
            out AttributeActionList attributeActionList,
            out Controls.EventCommandList eventCommandList)
        {
            // Initialize list of attributes with which we will need to update the controls based on the instrument attribute values.
            attributeActionList = new AttributeActionList();

            // Initialize list of event handlers for the controls.
            eventCommandList = new Controls.EventCommandList(false);
        }

        protected override void CollectSettingsAttributesAndEventsLists(
            out AttributeActionList attributeActionList,
            out Controls.EventCommandList eventCommandList)
        {
            // Initialize list of attributes with which we will need to update the controls based on the instrument attribute values.
            attributeActionList = new AttributeActionList();

            // Initialize list of event handlers for the controls.
            eventCommandList = new Controls.EventCommandList(false);

            // A name edit is committed either on lost focus or on Return, and the Return path
            // reuses the lost-focus handler.
            eventCommandList.Add(RegisterEventCommandInternal.CreateNameTextBoxLostFocusEventCommand(
                this.digitalSettingsView, this.OnDigitalChannelNameAliasChanged));
            eventCommandList.Add(RegisterEventCommandInternal.CreateNameTextBoxKeyDownEventCommand(
                this.digitalSettingsView, this.OnChannelNameKeyDown));
            eventCommandList.Add(Controls.RegisterEventCommand.CreateClickEventCommand(digitalSettingsView.ClearAllButton, OnClearAllButtonClicked));

            foreach (ObservableMsoBus bus in observableBuses)
            {
                foreach (ObservableMsoDigitalChannel observableChannel in bus.DigitalChannels)
                {
                    // Each lambda below captures the observableChannel of its own iteration,
                    // because foreach declares a fresh variable each time.
                    IMsoDigitalChannel channel = observableChannel.GetModelObject();
                    // EnabledHistory, not Enabled, drives the refresh of the wrapper's Enabled
                    // property and of the Clear All button.
                    attributeActionList.Add(
                        channel.EnabledHistory,
                        () =>
                        {
                            // Clear All is enabled while any channel on any bus is enabled; for
                            // example, one enabled channel on the second bus enables it, and none
                            // enabled disables it.
                            digitalSettingsView.ClearAllButton.IsEnabled = observableBuses.Any(bus1 => bus1.DigitalChannels.Any(channel1 => channel1.Enabled));
                            observableChannel.NotifyPropertyChanged(() => observableChannel.Enabled);
                        });
                    // A change to Enabled refreshes only IsEnabledControllable; the Enabled
                    // property itself is refreshed by the EnabledHistory action above.
                    attributeActionList.Add(
                        channel.Enabled,
                        () => observableChannel.NotifyPropertyChanged(() => observableChannel.IsEnabledControllable));
                    attributeActionList.Add(
                        channel.NameAlias,
                        () => observableChannel.NotifyPropertyChanged(() => observableChannel.NameAlias));
                }
            }
        }
        private void OnClearAllButtonClicked(object sender, EventArgs e)
        {
            // Disables every channel on every bus within a single UpdateHardwareWithAction call,
            // not one call per channel; no analytics are recorded here.
            Instrument.UpdateHardwareWithAction(() =>
                {
                    foreach (ObservableMsoBus bus in observableBuses)
                    {
                        foreach (ObservableMsoDigitalChannel observableChannel in bus.DigitalChannels)
                        {
                            IMsoDigitalChannel channel = observableChannel.GetModelObject();
                            Instrument.LogicAnalyzer.SetSignalEnabled(channel, false);
                        }
                    }
                }, false);
        }
        private void OnChannelNameKeyDown(object sender, RoutedEventArgs routedEventArgs)
        {
            // This handler is registered for key-down, so the arguments are expected to be
            // KeyEventArgs.
            KeyEventArgs e = routedEventArgs as KeyEventArgs;
            if (e.Key == Key.Return)
            {
                // We are simulating a lost focus event.
                OnDigitalChannelNameAliasChanged(sender, null);
                // Clear focus: Return focus to aggregating host view.
                GrayspaceHelper.Instance.ClearFocus();
            }
        }

        private void EnableDisableDigitalChannelExecuted(object target, ExecutedRoutedEventArgs e)
        {
            // The command parameter carries the channel wrapper, and the checkbox that raised the
            // command supplies the new state after its click has toggled it.
            ObservableMsoDigitalChannel observableChannel = (ObservableMsoDigitalChannel)e.Parameter;
            bool newEnabledState = ((CheckBox)e.OriginalSource).IsChecked.Value;

            IMsoDigitalChannel digitalChannel = observableChannel.GetModelObject();
            Instrument.UpdateHardwareWithAction(() =>
                {
                    Instrument.LogicAnalyzer.SetSignalEnabled(digitalChannel, newEnabledState);
                }, false);

            // Use is recorded only when a channel is turned on, not when it is turned off.
            if (newEnabledState)
            {
                SfpAnalytics.Instance.UsedLogicAnalyzer();
            }
        }

        private void OnDigitalChannelNameAliasChanged(object sender, RoutedEventArgs routedEventArgs)
        {
            TextBox textBox = sender as TextBox;
            // The text box's Tag carries the channel wrapper, which links the edited box to its
            // model channel.
            ObservableMsoDigitalChannel observableChannel = (ObservableMsoDigitalChannel)textBox.Tag;
            IMsoDigitalChannel channel = observableChannel.GetModelObject();

            // Limit updates to when user has actually changed the value
            if (channel.NameAlias.CurrentValue != textBox.Text)
            {
                // The flags here differ from those used by the enable, disable and Clear All
                // paths.
                Instrument.UpdateHardwareWithAction(() =>
                {
                    channel.NameAlias.CurrentValue = textBox.Text;
                }, false, false, false);
                SfpAnalytics.Instance.UsedLogicAnalyzer();
            }
        }
    }
} // End of namespace
