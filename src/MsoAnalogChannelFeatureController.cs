/*
 * Connects one analog channel model of a mixed-signal oscilloscope to two views: a compact channel
 * view placed in a shared settings area, and a fuller settings view shown in that area's settings
 * panel. The constructor installs the compact view, and InitializeComponentsInternal installs the
 * settings view and fills its enum pickers from the channel's attributes. The two Collect methods
 * each build a pair of lists: attribute actions, which pair a channel attribute with a delegate
 * that refreshes controls from it, and event commands, which route control events to the handlers
 * below. Each handler reads the new value from the control or event arguments, then writes it to
 * the channel inside Instrument.UpdateHardwareWithAction. The handlers collected for the settings
 * view are added when advanced settings open and removed when they close, through
 * NotifyAddSettingsHandlers and NotifyRemoveSettingsHandlers.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using NationalInstruments.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Primary controller class for applying the IChannel add-in to a mixed-signal
    /// oscilloscope (MSO).
    /// </summary>
    internal sealed class MsoAnalogChannelFeatureController : FeatureController<IMsoInstrument>
    {
        #region Constructors

        /// <summary>
        /// Constructs an instance of the <see cref="MsoAnalogChannelFeatureController"/>.
        /// </summary>
        /// <param name="controller">A reference to the instrument controller.</param>
        /// <param name="msoInstrumentView">A reference to the view.</param>
        /// <param name="channel">A reference to the channel (model).</param>
        /// <param name="channelBrush">The <see cref="SolidColorBrush"/> for the given analog channel.</param>
        /// <param name="settingsAreaControl">
        /// A reference to the <see cref="SettingsAreaControl"/> controller.
        /// </param>
        public MsoAnalogChannelFeatureController(InstrumentController<IMsoInstrument> controller,
            MsoInstrumentView msoInstrumentView,
            IMsoAnalogChannel channel,
            SolidColorBrush channelBrush,
            SettingsAreaControl settingsAreaControl)
            : base(controller)
        {
            Channel = channel;
            View = msoInstrumentView;

            // The compact channel view becomes the settings area's content, and its enable toggle
            // is painted with the channel's colour so the button matches the channel. channelView
            // already exists here because field initializers run before the constructor body.
            settingsAreaControl.Content = channelView;
            channelView.EnableDisableToggleButton.Background = channelBrush;

            // Kept for later use by InitializeComponentsInternal, the event registrations and the
            // analytics call when advanced settings open.
            this.settingsAreaControl = settingsAreaControl;
        }
        #endregion

        #region Properties

        /// <summary>
        /// References the channel (model).
        /// </summary>
        public IMsoAnalogChannel Channel { get; private set; }

        /// <summary>
        /// References the view.
        /// </summary>
        public MsoInstrumentView View { get; private set; }

        #endregion

        #region Override

        /// <inheritdoc />
        public override ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
        {
            // Returns null rather than an empty collection, so this controller adds no items to
            // the advanced settings menu.
            return null;
        }

        /// <inheritdoc />
        public override void InitializeComponentsInternal()
        {
            // The title is taken once from Channel.Name, not from NameAlias. Renaming the alias
            // therefore updates the compact view's name text but leaves this title unchanged.
            settingsAreaControl.SettingsView = channelSettingsView;
            settingsAreaControl.SettingsTitle = Channel.Name.CurrentValue;
            // OnAdvancedSettingsOpened reports this string when the panel is viewed.
            settingsAreaControl.NameForAnalytics = "Analog Channel Settings";

            // Each picker is filled from its channel attribute before the settings lists register
            // actions that select values in these pickers.
            channelSettingsView.CouplingListPicker.LoadItems(Channel.Coupling);
            channelSettingsView.FilterBandwidthListPicker.LoadItems(Channel.FilterBandwidth);
            channelSettingsView.ProbeAttenuationListPicker.LoadItems(Channel.ProbeAttenuation);
            channelSettingsView.InputImpedanceListPicker.LoadItems(Channel.InputImpedance);

            // With zero or one impedance option there is nothing to choose. For example, a channel
            // offering a single impedance gives an ItemCount of 1, so the picker's view is removed
            // from the enum container.
            if (channelSettingsView.InputImpedanceListPicker.ItemCount < 2)
            {
                channelSettingsView.HideInputImpedanceListPicker();
            }
        }

        /// <inheritdoc />
        protected override void CollectMainAttributesAndEventsLists(out AttributeActionList attributeActionList,
                                                                    out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);

            // Opening and closing advanced settings switches the settings-view handlers on and
            // off, so those handlers are active only while the panel is open.
            eventCommandList.Add(RegisterEventCommand.CreateAdvancedSettingsOpenedCommand(settingsAreaControl, OnAdvancedSettingsOpened));
            eventCommandList.Add(RegisterEventCommand.CreateAdvancedSettingsClosedCommand(settingsAreaControl, OnAdvancedSettingsClosed));
            // A toggle click writes the button's checked state into Channel.Enabled; the Enabled
            // action below then updates the button from the model.
            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(channelView.EnableDisableToggleButton, OnEnableDisableChannelClicked));

            // Channel Enabled
            attributeActionList.Add(
                Channel.Enabled,
                delegate
                {
                    AttributeUtility.UpdateControlFromModel(channelView.EnableDisableToggleButton, Channel.Enabled);
                    AttributeUtility.UpdateControlFromModel(settingsAreaControl, Channel.Enabled); // disables settings area control when channel disabled
                });
            // Channel Name Alias
            attributeActionList.Add(
                Channel.NameAlias,
                delegate
                {
                    // The compact view shows the user-editable alias, whereas the settings title
                    // uses the channel's fixed Name.
                    channelView.ChannelName.Text = Channel.NameAlias.CurrentValue;
                });
            // Channel Coupling
            attributeActionList.Add(
                Channel.Coupling,
                delegate
                {
                    // Coupling and probe attenuation show the enum attribute's string form.
                    // Bandwidth and impedance show separate indicator attributes instead. In each
                    // case an empty string hides the text block.
                    UpdateChannelIndicator(channelView.CouplingTextBlock, Channel.Coupling.CurrentValueAsString);
                });
            // Channel Bandwidth Filter
            attributeActionList.Add(
                Channel.FilterBandwidthIndicator,
                delegate
                {
                    UpdateChannelIndicator(channelView.BandwidthFilterTextBlock, Channel.FilterBandwidthIndicator.CurrentValue);
                });
            // Channel Probe Attenuation
            attributeActionList.Add(
                Channel.ProbeAttenuation,
                delegate
                {
                    UpdateChannelIndicator(channelView.ProbeAttenuationTextBlock, Channel.ProbeAttenuation.CurrentValueAsString);
                });
            // Channel Input Impedance
            attributeActionList.Add(
                Channel.InputImpedanceIndicator,
                delegate
                {
                    UpdateChannelIndicator(channelView.InputImpedanceTextBlock, Channel.InputImpedanceIndicator.CurrentValue);
                });            
            // Volts Per Division
            attributeActionList.Add(
                Channel.VoltsPerDivision,
                delegate
                {
                    AttributeUtility.UpdateControlFromModel(channelView.ChannelVoltsPerDivisionControl, Channel.VoltsPerDivision, false);
                });

            // Changing the volts-per-division selection sends the chosen value to the channel
            // through OnVoltsPerDivisionChanged.
            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(channelView.ChannelVoltsPerDivisionControl, OnVoltsPerDivisionChanged));
        }

        /// <inheritdoc />
        protected override void CollectSettingsAttributesAndEventsLists(out AttributeActionList attributeActionList,
                                                                        out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);

            // The alias is committed only when the text box loses focus, or on Return through
            // OnChannelNameKeyDown, not on every keystroke.
            eventCommandList.Add(RegisterEventCommand.CreateLostFocusEventCommand(channelSettingsView.ChannelNameTextBox, OnChannelNameAliasChanged));
            eventCommandList.Add(RegisterEventCommand.CreateKeyDownEventCommand(channelSettingsView.ChannelNameTextBox, OnChannelNameKeyDown));

            // Channel name
            attributeActionList.Add(
                Channel.NameAlias,
                delegate
                {
                    AttributeUtility.UpdateControlFromModel(channelSettingsView.ChannelNameTextBox, Channel.NameAlias);
                });

            // -- Enum attributes --
            // Channel Coupling
            eventCommandList.Add(RegisterEventCommandInternal.CreateValueChangedEventCommand<ChannelCoupling>(channelSettingsView.CouplingListPicker, OnCouplingChanged));
            // Each enum picker gets a two-way link: the value-changed command writes the user's
            // choice to the model, and this action reselects the picker's value from the model.
            attributeActionList.Add(
                Channel.Coupling,
                delegate
                {
                    channelSettingsView.CouplingListPicker.UpdateSelectedValue(Channel.Coupling, Visibility.Hidden);
                });
            // Channel Probe Attenuation
            eventCommandList.Add(RegisterEventCommandInternal.CreateValueChangedEventCommand<ChannelProbeAttenuation>(channelSettingsView.ProbeAttenuationListPicker, OnProbeAttenuationChanged));
            attributeActionList.Add(
                Channel.ProbeAttenuation,
                delegate
                {
                    channelSettingsView.ProbeAttenuationListPicker.UpdateSelectedValue(Channel.ProbeAttenuation, Visibility.Hidden);
                });

            // Vertical Offset (DC Offset)
            attributeActionList.Add(
                Channel.VerticalDivisionsOffset,
                delegate
                {
                    // The model keeps the offset in divisions while the control shows volts. The
                    // current value and both limits are converted with the channel's own
                    // conversion, so the shown range follows the channel's current scale.
                    double value = Channel.ConvertDivisionsToVolts(Channel.VerticalDivisionsOffset.CurrentValue);
                    double minimumValue = Channel.ConvertDivisionsToVolts(Channel.VerticalDivisionsOffset.Minimum);
                    double maximumValue = Channel.ConvertDivisionsToVolts(Channel.VerticalDivisionsOffset.Maximum);
                    DigitPicker control = channelSettingsView.DCOffsetControl;
                    // Range is assigned before Value, so the new value is applied against the
                    // bounds for the current conversion rather than the previous ones.
                    control.Range = Range.Create(minimumValue, maximumValue);
                    control.Value = value;
                    // The control is disabled whenever the offset attribute is not drawable, but
                    // it still shows the converted value and range.
                    control.IsEnabled = AttributeUtility.IsAttributeDrawable(Channel.VerticalDivisionsOffset);
                });

            // OnDCOffsetChanged reverses the conversion above, turning the control's volts back
            // into divisions before writing them.
            eventCommandList.Add(RegisterEventCommand.CreateValueChangedEventCommand(channelSettingsView.DCOffsetControl, OnDCOffsetChanged));

            // Drawability is checked once, while the lists are collected. If FilterBandwidth is
            // not drawable at that moment, its picker gets neither an event command nor an action.
            if (AttributeUtility.IsAttributeDrawable(Channel.FilterBandwidth))
            {
                eventCommandList.Add(RegisterEventCommandInternal.CreateValueChangedEventCommand<FilterBandwidth>(channelSettingsView.FilterBandwidthListPicker, OnFilterBandwidthChanged));
                attributeActionList.Add(Channel.FilterBandwidth,
                                        () => channelSettingsView.FilterBandwidthListPicker.UpdateSelectedValue(Channel.FilterBandwidth,
                                                                                                                Visibility.Hidden));
            }
            // Input impedance is gated on controllability rather than drawability, unlike the
            // bandwidth picker above.
            if (AttributeUtility.IsAttributeControllable(Channel.InputImpedance))
            {
                eventCommandList.Add(RegisterEventCommandInternal.CreateValueChangedEventCommand<MsoInputImpedance>(channelSettingsView.InputImpedanceListPicker, OnInputImpedanceChanged));
                attributeActionList.Add(Channel.InputImpedance,
                                        () => channelSettingsView.InputImpedanceListPicker.UpdateSelectedValue(Channel.InputImpedance,
                                                                                                               Visibility.Hidden));
            }
        }
        #endregion

        #region Event Handlers

        private void OnAdvancedSettingsClosed(object sender, EventArgs e)
        {
            // Undoes the NotifyAddSettingsHandlers call made when the panel opened, detaching the
            // settings-view lists.
            NotifyRemoveSettingsHandlers(this);
        }

        private void OnAdvancedSettingsOpened(object sender, EventArgs e)
        {
            // The view is recorded for analytics before the settings handlers are attached.
            SfpAnalytics.Instance.ViewedWindow(settingsAreaControl.NameForAnalytics);
            NotifyAddSettingsHandlers(this);
        }        

        private void OnVoltsPerDivisionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection is read here, outside the delegate, so the hardware action writes the
            // value chosen when this event fired.
            ItemPicker itemPicker = (ItemPicker)sender;
            VoltsPerDivision newVoltsPerDivision = (VoltsPerDivision)itemPicker.SelectedValue;
            Instrument.UpdateHardwareWithAction(
                delegate
                {
                    // Volts per division and vertical offset go through Update methods on the
                    // channel. The other handlers assign CurrentValue directly.
                    Channel.UpdateVoltsPerDivision(newVoltsPerDivision);
                });
        }

        private void OnProbeAttenuationChanged(object sender, ValueChangedEventArgs<ChannelProbeAttenuation> e)
        {
            ChannelProbeAttenuation newProbeAttenuation = e.NewValue;
            Instrument.UpdateHardwareWithAction(
                delegate
                {
                    Channel.UpdateProbeAttenuation(newProbeAttenuation);
                });
        }

        private void OnChannelNameAliasChanged(object sender, RoutedEventArgs routedEventArgs)
        {
            var channelNameTextBox = (TextBox)sender;
            // The text is read when the event fires. This is the only handler that calls through
            // IInstrument and passes an extra false argument to UpdateHardwareWithAction.
            var newName = channelNameTextBox.Text;
            ((IInstrument)Instrument).UpdateHardwareWithAction(delegate
                {
                    Channel.NameAlias.CurrentValue = newName;
                }, false);
        }

        private void OnChannelNameKeyDown(object sender, KeyEventArgs e)
        {
            // Return commits the alias the same way lost focus does, then clears focus. The null
            // event args are harmless because OnChannelNameAliasChanged only uses sender.
            if (e.Key == Key.Return)
            {
                OnChannelNameAliasChanged(sender, null);
                GrayspaceHelper.Instance.ClearFocus();
            }
        }

        private void OnEnableDisableChannelClicked(object sender, RoutedEventArgs routedEventArgs)
        {
            var enableDisableToggleButton = (ToggleButton)sender;
            // IsChecked is read through .Value, so this handler expects the toggle to be either
            // checked or unchecked, never indeterminate.
            var newEnabled = enableDisableToggleButton.IsChecked.Value;
            Instrument.UpdateHardwareWithAction(
                () => Channel.Enabled.CurrentValue = newEnabled);

            //Called after UpdateHardwareWithAction because isEnabled might not have updated checked accurately.
            if (newEnabled)
            {
                // Analytics records MSO use only when a channel is switched on, not when it is
                // switched off.
                SfpAnalytics.Instance.UsedMso();
            }
        }

        private void OnCouplingChanged(object sender, ValueChangedEventArgs<ChannelCoupling> e)
        {
            ChannelCoupling newCoupling = e.NewValue;
            Instrument.UpdateHardwareWithAction(
                delegate
                {
                    Channel.Coupling.CurrentValue = newCoupling;
                });
        }

        private void OnDCOffsetChanged(object sender, EventArgs e)
        {
            var dcOffsetNumericTextBox = (NumericTextBox<double>)sender;
            // Volts are converted to divisions before the hardware action, mirroring the
            // divisions-to-volts conversion in the offset attribute action.
            double dcOffset = Channel.ConvertVoltsToDivisions(dcOffsetNumericTextBox.Value);
            Instrument.UpdateHardwareWithAction(
                delegate
                {

                    Channel.UpdateVerticalDivisionsOffset(dcOffset);
                });
        }

        private void OnFilterBandwidthChanged(object sender, ValueChangedEventArgs<FilterBandwidth> e)
        {
            FilterBandwidth newFilterLimit = e.NewValue;
            Instrument.UpdateHardwareWithAction(
                delegate
                {
                    Channel.FilterBandwidth.CurrentValue = newFilterLimit;
                });
        }

        private void OnInputImpedanceChanged(object sender, ValueChangedEventArgs<MsoInputImpedance> e)
        {
            MsoInputImpedance newInputImpedance = e.NewValue;
            Instrument.UpdateHardwareWithAction(
                delegate
                {
                    Channel.InputImpedance.CurrentValue = newInputImpedance;
                });
        }
        #endregion

        #region Private Helpers

        /// <summary>
        /// Updates the GUI if indicator attribute changes.
        /// </summary>
        /// <param name="indicatorControl">A reference to the control to update.</param>
        /// <param name="indicatorText">A reference to the text used to update the control.</param>
        private void UpdateChannelIndicator(TextBlock indicatorControl, string indicatorText)
        {
            indicatorControl.Text = indicatorText;
            // Null or empty text collapses the block so it takes no layout space. For example, an
            // empty bandwidth indicator string gives Collapsed, while any non-empty string gives
            // Visible.
            indicatorControl.Visibility = string.IsNullOrEmpty(indicatorText) ? Visibility.Collapsed : Visibility.Visible;
        }
        #endregion

        #region Fields

        /// <summary>
        /// Shared with the compact view: it shows channelView, holds channelSettingsView, and is
        /// disabled along with the channel through the Enabled action.
        /// </summary>
        private readonly SettingsAreaControl settingsAreaControl;

        /// <summary>
        /// Created with the controller and placed in the settings area by the constructor, so every
        /// event registration can rely on it being non-null.
        /// </summary>
        private readonly MsoAnalogChannelView channelView = new MsoAnalogChannelView();
        /// <summary>
        /// Created eagerly with the controller, but only attached as the settings area's
        /// SettingsView in InitializeComponentsInternal.
        /// </summary>
        private readonly MsoAnalogChannelSettingsView channelSettingsView = new MsoAnalogChannelSettingsView();

        #endregion
    }
}
