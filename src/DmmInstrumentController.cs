/*
 * Drives a single-channel digital multimeter front panel in WPF by keeping the view and the
 * instrument model in step. Seven toggle buttons map to measurement types and to requested-range
 * attributes. The controller registers one action per channel attribute, which refreshes the view
 * when that attribute changes. It also registers event commands, which send user input to hardware
 * through Instrument.UpdateHardwareWithAction. Two pieces of state are shared across these paths:
 * selectedButton and waitingForNewMeasurement. The null-offset click command expects
 * nullOffsetMenuItem to exist already, so CollectAdvancedSettingsMenuItems must run before
 * CollectMainAttributesAndEventsLists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using Strings = NationalInstruments.SoftFrontPanel.Resources.Strings;
using Sounds = NationalInstruments.SoftFrontPanel.Resources.Sounds;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Works only with the channel at SupportedChannelIndex. Changes in the model arrive through
    /// the attribute action list, and user changes go out through the event command list.
    /// </summary>
    internal sealed class DmmInstrumentController : InstrumentController<IDmmInstrument>
    {
        #region Data Members

        /// <summary>
        /// Font size for the reading in normal cases. FontSizeForMeasurementValue picks the reduced
        /// size only in one case: the reading is drawable, it is over range (NaN), and the
        /// culture's English name contains "French".
        /// </summary>
        const double DefaultSizeForMeasurementValue = 36.0;
        const double ReducedSizeForMeasurementValue = 26.0;

        /// <summary>
        /// Index into Instrument.Channels used by DmmChannel, so only the first channel is ever
        /// read or written.
        /// </summary>
        private const int SupportedChannelIndex = 0;
        /// <summary>
        /// Maps each of the seven measurement buttons to its measurement type. It stays empty until
        /// InitializeComponentsInternal runs. SetupSelectedButton searches it in reverse to find
        /// the button for the current type.
        /// </summary>
        private readonly IDictionary<ToggleButton, DmmMeasurementType> measurementTypeForButton;
        /// <summary>
        /// Maps each measurement button to that type's requested-range attribute.
        /// MeasurementTypeChanged and SetupSelectedButton use it to re-evaluate whether the range
        /// combo box is enabled.
        /// </summary>
        private readonly IDictionary<ToggleButton, IAttribute> rangeAttributeForButton;
        /// <summary>
        /// Created in CollectAdvancedSettingsMenuItems. inputImpedanceMenuItem stays null when the
        /// channel exposes no InputImpedance attribute.
        /// </summary>
        private MenuItem nullOffsetMenuItem;
        private MenuItem inputImpedanceMenuItem;
        private MenuItem pinoutMenuItem;
        private readonly DmmInstrumentView view = new DmmInstrumentView();
        /// <summary>
        /// Holds the click commands for the input-impedance submenu items.
        /// UpdateInputImpedanceMenuItem removes and rebuilds them each time the attribute changes.
        /// </summary>
        private EventCommandList inputImpedanceEventCommandList = new EventCommandList(false);
        /// <summary>
        /// Plays in a loop while the connection is continuous, and is stopped on close or error.
        /// </summary>
        private readonly SoundPlayer continuityTonePlayer = new SoundPlayer(Sounds.ContinuityTone);
        private Window mainWindow;
        /// <summary>
        /// Button for the measurement type currently chosen. It is null until
        /// MeasurementTypeChanged or SetupSelectedButton sets it. The helpers that index
        /// measurementTypeForButton with it need it to be set first.
        /// </summary>
        private ToggleButton selectedButton;

        /// <summary>
        /// Set to true when the user switches measurement type and cleared in OnStart. While it is
        /// true, StringForMeasurement shows the placeholder instead of a reading.
        /// </summary>
        private bool waitingForNewMeasurement;
        #endregion

        #region Constructor

        /// <summary>
        /// Both dictionaries start empty and are filled in InitializeComponentsInternal.
        /// </summary>
        public DmmInstrumentController(IDmmInstrument instrument, Window mainWindow) : base(instrument)
        {
            this.mainWindow = mainWindow;
            measurementTypeForButton = new Dictionary<ToggleButton, DmmMeasurementType>();
            rangeAttributeForButton = new Dictionary<ToggleButton, IAttribute>();
        }

        #endregion

        #region Public and Protected Properties

        /// <summary>
        /// Wraps the same view in a new InstrumentView on each access.
        /// </summary>
        public override InstrumentView InstrumentView { get { return new InstrumentView(view); } }

        public override Visibility MaximizeButtonVisibility { get { return Visibility.Collapsed; } }

        public override Visibility AdvancedSettingsMenuVisibility { get { return Visibility.Visible; } }

        #endregion

        #region Public and Protected Methods

        public override void InitializeComponentsInternal()
        {
            // One entry per button. If a button is left out here, it cannot be resolved by
            // MeasurementTypeChanged or SetupSelectedButton.
            measurementTypeForButton.AddRange(new Dictionary<ToggleButton, DmmMeasurementType>
                {
                    { view.dcVoltageButton, DmmMeasurementType.DCVoltage },
                    { view.acVoltageButton, DmmMeasurementType.ACVoltage },
                    { view.dcCurrentButton, DmmMeasurementType.DCCurrent },
                    { view.acCurrentButton, DmmMeasurementType.ACCurrent },
                    { view.resistanceButton, DmmMeasurementType.Resistance },
                    { view.diodeButton, DmmMeasurementType.Diode },
                    { view.continuityButton, DmmMeasurementType.Continuity }
                });
            rangeAttributeForButton.AddRange(new Dictionary<ToggleButton, IAttribute>
                {
                    { view.dcVoltageButton, DmmChannel.RequestedDCVoltageRange },
                    { view.acVoltageButton, DmmChannel.RequestedACVoltageRange },
                    { view.dcCurrentButton, DmmChannel.RequestedDCCurrentRange },
                    { view.acCurrentButton, DmmChannel.RequestedACCurrentRange },
                    { view.resistanceButton, DmmChannel.RequestedResistanceRange },
                    { view.diodeButton, DmmChannel.RequestedDiodeRange },
                    { view.continuityButton, DmmChannel.RequestedContinuityRange }
                });
            // Sizes the range column once, after the view's font settings are available.
            SetComboBoxWidth();
        }

        protected override ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
        {
            List<Control> advancedSettingsMenuItemList = new List<Control>();

            // Checkable, so a click toggles IsChecked before NullOffsetChanged reads it.
            nullOffsetMenuItem = new MenuItem { Header = Strings.NullOffset, IsCheckable = true };
            advancedSettingsMenuItemList.Add(nullOffsetMenuItem);

            var inputImpedanceAttribute = DmmChannel.InputImpedance;
            // The impedance submenu and the separator before it are added only when the channel
            // has this attribute.
            if (inputImpedanceAttribute != null)
            {
                inputImpedanceMenuItem = new MenuItem { Header = Strings.InputImpedance };
                advancedSettingsMenuItemList.Add(new Separator());
                advancedSettingsMenuItemList.Add(inputImpedanceMenuItem);
            }

            advancedSettingsMenuItemList.Add(new Separator());

            // Starts with the current diagram. UpdatePinoutDiagram keeps the parameter current
            // afterwards.
            pinoutMenuItem = new MenuItem { Command = WindowController.PinoutCommand, CommandParameter = DmmChannel.ConnectionDiagram.CurrentValue };
            advancedSettingsMenuItemList.Add(pinoutMenuItem);
            return new ReadOnlyCollection<Control>(advancedSettingsMenuItemList);
        }

        /// <summary>
        /// Builds two lists. The attribute action list gives one refresh action per channel
        /// attribute. The event command list gives the control handlers that write back to
        /// hardware.
        /// </summary>
        protected override void CollectMainAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);

            IDmmChannel channel = DmmChannel;

            // On entering VirtualInstrument mode, the button that matches the current type is
            // picked again, so the range combo box enablement is recomputed for that mode.
            attributeActionList.Add(Instrument.InstrumentMode, () =>
                {
                    if (Instrument.InstrumentMode.CurrentValue == MonitorMode.VirtualInstrument)
                        SetupSelectedButton();
                });
            // Formats the reading and picks its font size. The reading counts toward usage
            // analytics only while the value is available.
            attributeActionList.Add(channel.MeasurementValue, () =>
                {
                    string valueString, unitString;
                    StringForMeasurement(channel.MeasurementValue, out valueString, out unitString);
                    view.measurementValueNumeric.FontSize = FontSizeForMeasurementValue(channel.MeasurementValue, CultureInfo.CurrentCulture.EnglishName);
                    view.measurementValueNumeric.Text = valueString;
                    view.measurementValueUnitsLabel.Text = unitString;
                    
                    // Don't need to notify new pages when we get disconnected. Instead,
                    // just don't count measurements that are taken while we're are off.
                    if (channel.MeasurementValue != null && channel.MeasurementValue.Available)
                        SfpAnalytics.Instance.MonitorDmmMeasurementForUsage(channel.MeasurementValue.CurrentValue);
                });
            // Sets the enabled and checked state of all seven buttons, so exactly the button whose
            // type equals the current value is checked. The first time this runs, it also sets
            // selectedButton.
            attributeActionList.Add(channel.MeasurementType, () =>
                {
                    UpdateMeasurementTypeButton(view.dcVoltageButton, channel.MeasurementType, DmmMeasurementType.DCVoltage);
                    UpdateMeasurementTypeButton(view.acVoltageButton, channel.MeasurementType, DmmMeasurementType.ACVoltage);
                    UpdateMeasurementTypeButton(view.dcCurrentButton, channel.MeasurementType, DmmMeasurementType.DCCurrent);
                    UpdateMeasurementTypeButton(view.acCurrentButton, channel.MeasurementType, DmmMeasurementType.ACCurrent);
                    UpdateMeasurementTypeButton(view.resistanceButton, channel.MeasurementType, DmmMeasurementType.Resistance);
                    UpdateMeasurementTypeButton(view.diodeButton, channel.MeasurementType, DmmMeasurementType.Diode);
                    UpdateMeasurementTypeButton(view.continuityButton, channel.MeasurementType, DmmMeasurementType.Continuity);
                    if (selectedButton == null)
                        SetupSelectedButton();
                });
            attributeActionList.Add(channel.NullOffset, () => UpdateNullOffsetMenuItem(channel.NullOffset));
            attributeActionList.Add(channel.NullReferenceValue, () =>
                {
                    AttributeUtility.UpdateControlFromModel(view.nullReferenceValueNumeric, channel.NullReferenceValue, NumericAttributeField.Value);
                    AttributeUtility.UpdateControlFromModel(view.nullReferenceValueUnitsLabel, channel.NullReferenceValue, NumericAttributeField.Units);
                });
            attributeActionList.Add(channel.InputImpedance, () => UpdateInputImpedanceMenuItem(channel.InputImpedance));
            attributeActionList.Add(channel.ConnectionIsContinuous, () => UpdateConnectionIsContinuousInternal(channel.ConnectionIsContinuous.CurrentValue));
            // All requested-range attributes write into the one shared rangeComboBox.
            // UpdateComboBoxEnabled enables the box only when the attribute's type matches the
            // selected button.
            attributeActionList.Add(channel.RequestedACVoltageRange, () =>
                {
                    AttributeUtility.UpdateControlFromModel(view.rangeComboBox, channel.RequestedACVoltageRange);
                    UpdateComboBoxEnabled(channel.RequestedACVoltageRange, DmmMeasurementType.ACVoltage);
                });
            attributeActionList.Add(channel.RequestedDCVoltageRange, () =>
                {
                    AttributeUtility.UpdateControlFromModel(view.rangeComboBox, channel.RequestedDCVoltageRange);
                    UpdateComboBoxEnabled(channel.RequestedDCVoltageRange, DmmMeasurementType.DCVoltage);
                });
            attributeActionList.Add(channel.RequestedACCurrentRange, () =>
                {
                    AttributeUtility.UpdateControlFromModel(view.rangeComboBox, channel.RequestedACCurrentRange);
                    UpdateComboBoxEnabled(channel.RequestedACCurrentRange, DmmMeasurementType.ACCurrent);
                });
            attributeActionList.Add(channel.RequestedDCCurrentRange, () =>
                {
                    AttributeUtility.UpdateControlFromModel(view.rangeComboBox, channel.RequestedDCCurrentRange);
                    UpdateComboBoxEnabled(channel.RequestedDCCurrentRange, DmmMeasurementType.DCCurrent);
                });
            attributeActionList.Add(channel.RequestedResistanceRange, () =>
                {
                    AttributeUtility.UpdateControlFromModel(view.rangeComboBox, channel.RequestedResistanceRange);
                    UpdateComboBoxEnabled(channel.RequestedResistanceRange, DmmMeasurementType.Resistance);
                });
            attributeActionList.Add(channel.RequestedDiodeRange, () =>
                {
                    AttributeUtility.UpdateControlFromModel(view.rangeComboBox, channel.RequestedDiodeRange);
                    UpdateComboBoxEnabled(channel.RequestedDiodeRange, DmmMeasurementType.Diode);
                });
            attributeActionList.Add(channel.RequestedContinuityRange, () =>
                {
                    AttributeUtility.UpdateControlFromModel(view.rangeComboBox, channel.RequestedContinuityRange);
                    UpdateComboBoxEnabled(channel.RequestedContinuityRange, DmmMeasurementType.Continuity);
                });
            // The actual range is shown in rangeLabel. SetRangeIndicatorVisibility collapses the
            // label unless this attribute is available and its type is the selected one.
            attributeActionList.Add(channel.ActualACVoltageRange, () =>
                {
                    AttributeUtility.UpdateControlFromModel(view.rangeLabel, channel.ActualACVoltageRange, false);
                    SetRangeIndicatorVisibility(channel.ActualACVoltageRange, DmmMeasurementType.ACVoltage);
                });
            attributeActionList.Add(channel.ActualDCVoltageRange, () =>
                {
                    AttributeUtility.UpdateControlFromModel(view.rangeLabel, channel.ActualDCVoltageRange, false);
                    SetRangeIndicatorVisibility(channel.ActualDCVoltageRange, DmmMeasurementType.DCVoltage);
                });
            attributeActionList.Add(channel.ActualACCurrentRange, () =>
                {
                    AttributeUtility.UpdateControlFromModel(view.rangeLabel, channel.ActualACCurrentRange, false);
                    SetRangeIndicatorVisibility(channel.ActualACCurrentRange, DmmMeasurementType.ACCurrent);
                });
            attributeActionList.Add(channel.ActualDCCurrentRange, () =>
                {
                    AttributeUtility.UpdateControlFromModel(view.rangeLabel, channel.ActualDCCurrentRange, false);
                    SetRangeIndicatorVisibility(channel.ActualDCCurrentRange, DmmMeasurementType.DCCurrent);
                });
            attributeActionList.Add(channel.ActualResistanceRange, () =>
                {
                    AttributeUtility.UpdateControlFromModel(view.rangeLabel, channel.ActualResistanceRange, false);
                    SetRangeIndicatorVisibility(channel.ActualResistanceRange, DmmMeasurementType.Resistance);
                });
            attributeActionList.Add(channel.ActualDiodeRange, () =>
                {
                    AttributeUtility.UpdateControlFromModel(view.rangeLabel, channel.ActualDiodeRange, false);
                    SetRangeIndicatorVisibility(channel.ActualDiodeRange, DmmMeasurementType.Diode);
                });
            attributeActionList.Add(channel.ActualContinuityRange, () =>
                {
                    AttributeUtility.UpdateControlFromModel(view.rangeLabel, channel.ActualContinuityRange, false);
                    SetRangeIndicatorVisibility(channel.ActualContinuityRange, DmmMeasurementType.Continuity);
                });
            attributeActionList.Add(channel.ConnectionDiagram, () => UpdatePinoutDiagram(channel.ConnectionDiagram));

            // Requires nullOffsetMenuItem, which CollectAdvancedSettingsMenuItems creates.
            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(nullOffsetMenuItem, NullOffsetChanged));
            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(view.rangeComboBox, RangeChanged));
            // All seven buttons share one Checked handler, which reads the sender to tell which
            // button was chosen.
            eventCommandList.Add(RegisterEventCommand.CreateCheckedEventCommand(view.dcVoltageButton, MeasurementTypeChanged));
            eventCommandList.Add(RegisterEventCommand.CreateCheckedEventCommand(view.acVoltageButton, MeasurementTypeChanged));
            eventCommandList.Add(RegisterEventCommand.CreateCheckedEventCommand(view.dcCurrentButton, MeasurementTypeChanged));
            eventCommandList.Add(RegisterEventCommand.CreateCheckedEventCommand(view.acCurrentButton, MeasurementTypeChanged));
            eventCommandList.Add(RegisterEventCommand.CreateCheckedEventCommand(view.resistanceButton, MeasurementTypeChanged));
            eventCommandList.Add(RegisterEventCommand.CreateCheckedEventCommand(view.diodeButton, MeasurementTypeChanged));
            eventCommandList.Add(RegisterEventCommand.CreateCheckedEventCommand(view.continuityButton, MeasurementTypeChanged));
        }

        /// <summary>
        /// Example: a drawable NaN reading with culture "French (France)" gives 26. A numeric
        /// reading, or any culture without "French" in its name, gives 36.
        /// </summary>
        private static double FontSizeForMeasurementValue(IDoubleAttribute measurement, string cultureName)
        {
            double size = DefaultSizeForMeasurementValue;
            if (AttributeUtility.IsAttributeDrawable(measurement) && double.IsNaN(measurement.CurrentValue) && cultureName.Contains("French"))
                size = ReducedSizeForMeasurementValue;
            return size;
        }

        #endregion

        #region User Input Handlers

        /// <summary>
        /// Clears every reading field at once and raises waitingForNewMeasurement. Stale values
        /// then stay hidden until OnStart clears the flag.
        /// </summary>
        private void MeasurementTypeChanged(object sender, EventArgs e)
        {
            waitingForNewMeasurement = true;
            view.measurementValueNumeric.FontSize = DefaultSizeForMeasurementValue;
            view.measurementValueNumeric.Text = NullValueStringForDmmReadings;
            view.measurementValueUnitsLabel.Text = string.Empty;
            view.rangeLabel.Text = string.Empty;
            view.nullReferenceValueNumeric.Text = string.Empty;
            view.nullReferenceValueUnitsLabel.Text = string.Empty;
            // Safe to cast because this handler is registered only on the measurement
            // ToggleButtons.
            selectedButton = (ToggleButton)sender;

            // When no measurement is available, the drawable check in UpdateComboBoxEnabled would
            // skip the update, so the evaluation is forced here.
            if (!DmmChannel.MeasurementValue.Available) // Only enable combo box here if it couldn't be enabled by the attribute action list enabling the measurement type
                UpdateComboBoxEnabled(rangeAttributeForButton[selectedButton], DmmChannel.MeasurementType.CurrentValue, true);
            // Copied into locals so the deferred hardware action uses the values from the moment
            // of the click, even if selectedButton changes later.
            var channel = DmmChannel;
            var button = selectedButton;
            Instrument.UpdateHardwareWithAction(() =>
                {
                    // The write is skipped when the model reports the measurement type as
                    // read-only.
                    if (channel.MeasurementType.Access != AttributeAccess.ReadOnly)
                        channel.MeasurementType.CurrentValue = measurementTypeForButton[button];
                });
            SfpAnalytics.Instance.UsedDmm();
        }

        #endregion

        #region Attribute IAction Helpers

        /// <summary>
        /// Changes IsEnabled only in VirtualInstrument mode, and only when the attribute is
        /// drawable or forceEvaluation is set. Otherwise the current state is left alone. Example:
        /// with the DC voltage button selected, a call for ACVoltage disables the box and a call
        /// for DCVoltage enables it.
        /// </summary>
        private void UpdateComboBoxEnabled(IAttribute attribute, DmmMeasurementType measurementType, bool forceEvaluation = false)
        {
            if (AttributeUtility.IsAttributeDrawable(attribute) || forceEvaluation)
                if (Instrument.InstrumentMode.CurrentValue == MonitorMode.VirtualInstrument)
                    view.rangeComboBox.IsEnabled = measurementTypeForButton[selectedButton] == measurementType;
        }

        /// <summary>
        /// Looks up the button whose mapped type equals the channel's current type. First throws if
        /// no button maps to that type.
        /// </summary>
        private void SetupSelectedButton()
        {
            selectedButton = measurementTypeForButton.Keys.First(key => measurementTypeForButton[key] == DmmChannel.MeasurementType.CurrentValue);
            UpdateComboBoxEnabled(rangeAttributeForButton[selectedButton], measurementTypeForButton[selectedButton], true);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Marks the click as handled and passes on the toggled checked state as the new
        /// null-offset setting.
        /// </summary>
        private void NullOffsetChanged(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            var item = (MenuItem)sender;
            UpdateNullOffsetEnabled(item.IsChecked);
        }

        private void InputImpedanceChanged(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            IDmmChannel channel = DmmChannel;
            MenuItem item = (MenuItem)sender;
            // Tag holds the enum key that UpdateInputImpedanceMenuItem assigned when it built this
            // item.
            DmmInputImpedance inputImpedance = (DmmInputImpedance)item.Tag;
            Instrument.UpdateHardwareWithAction(() => { channel.InputImpedance.CurrentValue = inputImpedance; });
        }

        /// <summary>
        /// Reads the chosen item's text and maps it back to an enum key. It uses the first
        /// requested-range attribute that is available, checked in this order: DC voltage, AC
        /// voltage, DC current, AC current, resistance, diode.
        /// </summary>
        private void RangeChanged(object sender, EventArgs e)
        {
            IDmmChannel channel = DmmChannel;
            ComboBox comboBox = (ComboBox)sender;
            // The text is read on the UI thread before the deferred action runs. Single in the
            // action throws unless exactly one supported pair has this display text.
            string currentValueAsString = ((ComboBoxItem)comboBox.SelectedItem).Content.ToString();
            Instrument.UpdateHardwareWithAction(() =>
                {
                    if (channel.RequestedDCVoltageRange.Available)
                        channel.UpdateRequestedDCVoltageRange(channel.RequestedDCVoltageRange.SupportedEnumValuePairs.Single(pair => pair.Value == currentValueAsString).Key);
                    else if (channel.RequestedACVoltageRange.Available)
                        channel.UpdateRequestedACVoltageRange(channel.RequestedACVoltageRange.SupportedEnumValuePairs.Single(pair => pair.Value == currentValueAsString).Key);
                    else if (channel.RequestedDCCurrentRange.Available)
                        channel.UpdateRequestedDCCurrentRange(channel.RequestedDCCurrentRange.SupportedEnumValuePairs.Single(pair => pair.Value == currentValueAsString).Key);
                    else if (channel.RequestedACCurrentRange.Available)
                        channel.UpdateRequestedACCurrentRange(channel.RequestedACCurrentRange.SupportedEnumValuePairs.Single(pair => pair.Value == currentValueAsString).Key);
                    else if (channel.RequestedResistanceRange.Available)
                        channel.UpdateRequestedResistanceRange(channel.RequestedResistanceRange.SupportedEnumValuePairs.Single(pair => pair.Value == currentValueAsString).Key);
                    else if (channel.RequestedDiodeRange.Available)
                        channel.UpdateRequestedDiodeRange(channel.RequestedDiodeRange.SupportedEnumValuePairs.Single(pair => pair.Value == currentValueAsString).Key);
                });
        }

        #endregion

        #region Attribute UI Update Methods

        private void SetRangeIndicatorVisibility(IAttribute attribute, DmmMeasurementType measurementType)
        {
            // Visible only when the attribute is available and its type is the selected button's
            // type. In every other case the label is collapsed.
            view.rangeLabel.Visibility = attribute.Available && measurementTypeForButton[selectedButton] == measurementType ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the continuity visual and loops the tone while continuous. Otherwise it hides the
        /// visual and stops the tone.
        /// </summary>
        private void UpdateConnectionIsContinuousInternal(bool connectionIsContinuous)
        {
            if (connectionIsContinuous)
            {
                view.continuityVisual.Visibility = Visibility.Visible;
                continuityTonePlayer.PlayLooping();
            }
            else
            {
                view.continuityVisual.Visibility = Visibility.Collapsed;
                continuityTonePlayer.Stop();
            }
        }

        private void UpdateMeasurementTypeButton(ToggleButton control, IEnumAttribute<DmmMeasurementType> activeMeasurementType, DmmMeasurementType buttonType)
        {
            // The button is disabled when the attribute cannot be drawn, and it is checked only
            // when its type is the current value.
            control.IsEnabled = AttributeUtility.IsAttributeDrawable(activeMeasurementType);
            control.IsChecked = activeMeasurementType.CurrentValue == buttonType;
        }

        private void UpdateNullOffsetMenuItem(IEnumAttribute<DmmNullOffset> nullOffset)
        {
            AttributeUtility.UpdateMenuItemCheckFromModel(nullOffsetMenuItem, nullOffset);
        }

        /// <summary>
        /// Rebuilds the submenu. It detaches the old item handlers, clears the items, makes one
        /// checkable item per supported value with the current value checked, and reattaches the
        /// handlers.
        /// </summary>
        private void UpdateInputImpedanceMenuItem(IEnumAttribute<DmmInputImpedance> inputImpedance)
        {
            // Left empty so that only the impedance event commands are removed and added again.
            AttributeActionList notUsedAttributeActionList = new AttributeActionList();
            IFeatureChangeNotifier notifier = this;
            notifier.RemoveHandlers(notUsedAttributeActionList, inputImpedanceEventCommandList);
            inputImpedanceEventCommandList.Clear();

            inputImpedanceMenuItem.Items.Clear();
            if (AttributeUtility.IsAttributeDrawable(inputImpedance))
                foreach (KeyValuePair<DmmInputImpedance, string> pair in inputImpedance.SupportedEnumValuePairs)
                {
                    var menuItem = new CustomMenuItem { Header = pair.Value, Tag = pair.Key, IsCheckable = true, IsChecked = pair.Key == inputImpedance.CurrentValue, IsEnabled = AttributeUtility.IsAttributeControllable(inputImpedance) };
                    inputImpedanceEventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(menuItem, InputImpedanceChanged));
                    inputImpedanceMenuItem.Items.Add(menuItem);
                }

            notifier.AddHandlers(notUsedAttributeActionList, inputImpedanceEventCommandList);
            // Example: two supported values give two items, so the submenu is enabled. An
            // attribute that cannot be drawn gives zero items, so the submenu is disabled.
            inputImpedanceMenuItem.IsEnabled = inputImpedanceMenuItem.Items.Count > 1;
        }

        private void UpdatePinoutDiagram(IEnumAttribute<PinoutType> diagram)
        {
            // Updates the menu parameter, then runs the update command with the view as its
            // target.
            pinoutMenuItem.CommandParameter = diagram.CurrentValue;
            WindowController.UpdatePinoutCommand.Execute(diagram.CurrentValue, view);
        }

        #endregion

        #region UI Helpers

        /// <summary>
        /// Example: with "." as the decimal separator this yields "---.---", and with "," it yields
        /// "---,---".
        /// </summary>
        internal static string NullValueStringForDmmReadings { get { return "---" + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + "---"; } }

        /// <summary>
        /// Sizes the range column from the rendered width of Strings.AutoRangeLowDCCurrent.
        /// Example: text 80.3 wide becomes 81, plus 25, plus a left padding of 2, plus a left
        /// border of 1 counted twice, giving 110.
        /// </summary>
        private void SetComboBoxWidth()
        {
            const double surround = 25.0;
            FormattedText text = new FormattedText(Strings.AutoRangeLowDCCurrent, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(view.rangeComboBox.FontFamily.Source), view.rangeComboBox.FontSize, Brushes.Black);
            view.ComboBoxColumn.Width = new GridLength(Math.Ceiling(text.Width) + surround + view.rangeComboBox.Padding.Left + view.rangeComboBox.BorderThickness.Left * 2.0);
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Always resolves to the channel at SupportedChannelIndex.
        /// </summary>
        private IDmmChannel DmmChannel { get { return Instrument.Channels[SupportedChannelIndex]; } }
        private bool CanUpdateMeasurement
        {
            get
            {
                // Blocks updates while either the local flag or the channel's own
                // WaitingForNewMeasurement flag is set.
                bool waiting = waitingForNewMeasurement || DmmChannel.WaitingForNewMeasurement.CurrentValue;
                return !waiting;
            }
        }
        #endregion

        #region Private and Internal Methods

        /// <summary>
        /// Gives one of three results. A drawable reading that may update shows its formatted value
        /// and units. A NaN reading shows the over-range text with no units. Any other case shows
        /// the placeholder with no units.
        /// </summary>
        public void StringForMeasurement(IDoubleAttribute measurement, out string measurementString, out string unitString)
        {
            bool drawable = AttributeUtility.IsAttributeDrawable(measurement);
            if (drawable && CanUpdateMeasurement)
            {
                if (double.IsNaN(measurement.CurrentValue))
                {
                    measurementString = Strings.OverRange;
                    unitString = string.Empty;
                }
                else
                {
                    measurementString = measurement.FormattedValue;
                    unitString = measurement.FormattedUnits;
                }
            }
            else
            {
                measurementString = NullValueStringForDmmReadings;
                unitString = string.Empty;
            }
        }

        #endregion

        #region Instrument States

        public override void OnClose(IInstrument instrument)
        {
            base.OnClose(instrument);
            // Hides the continuity visual and stops the tone so it does not keep playing after the
            // instrument closes.
            UpdateConnectionIsContinuousInternal(false);
        }

        public override void OnError(IInstrument instrument)
        {
            base.OnError(instrument);
            // Same reset as OnClose, so an error also stops the looping tone.
            UpdateConnectionIsContinuousInternal(false);
        }

        public override void OnStart(IInstrument instrument)
        {
            base.OnStart(instrument);

            // Clearing the flag lets StringForMeasurement show readings again after a start.
            waitingForNewMeasurement = false;
        }

        #endregion

        #region Attribute Command Methods

        private void UpdateNullOffsetEnabled(bool enabled)
        {
            // Converts the menu's checked state to a null-offset value and applies it through the
            // deferred hardware update.
            Instrument.UpdateHardwareWithAction(() => DmmChannel.UpdateNullOffset(AttributeUtility.NewNullOffsetFromBooleanValue(enabled)));
        }

        #endregion
    }
}
