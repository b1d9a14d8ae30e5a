using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Provide utility methods for presenting attribute values as strings in various ways
    /// </summary>
    internal static class AttributeUtility
    {
        /// <summary>
        /// Set the <see cref="NumericTextBoxInt64"/> value, enabled state, and range from the attribute
        /// </summary>
        /// <param name="control"><see cref="NumericTextBoxInt64"/> to update</param>
        /// <param name="attribute"><see cref="IIntegerAttribute"/> to use to update <paramref name="control"/></param>
        public static void UpdateControlFromModel(NumericTextBoxInt64 control, IIntegerAttribute attribute)
        {
            // For a null or unavailable attribute the control is only disabled, and its
            // visibility, range and value keep their last values. Otherwise it is made visible; it
            // is never hidden here.
            control.IsEnabled = IsAttributeDrawable(attribute);
            if (control.IsEnabled)
            {
                control.Visibility = Visibility.Visible;
            }
            else
            {
                return;
            }
            // Range is assigned before Value, so the value is set once the new bounds are in
            // place.
            control.Range = Range.Create<Int64>(attribute.Minimum, attribute.Maximum);
            control.Value = attribute.CurrentValue;

        }

        /// <summary>
        /// Set the <see cref="DigitControl"/> value, enabled state, and range from the attribute
        /// </summary>
        /// <param name="control"><see cref="DigitControl"/> to update</param>
        /// <param name="attribute"><see cref="IDoubleAttribute"/> whose value, range, and access control what is set in <paramref name="control"/></param>
        public static void UpdateControlFromModel(DigitControl control, IDoubleAttribute attribute)
        {
            // Same rule as the Int64 overload, except that visibility is never touched.
            control.IsEnabled = IsAttributeDrawable(attribute);
            if (!IsAttributeDrawable(attribute))
            {
                return;
            }
            control.Range = new Range<double>(attribute.Minimum, attribute.Maximum);
            control.Value = attribute.CurrentValue;
        }

        /// <summary>
        /// Set the <see cref="IIntegerAttribute"/> value from the control if it is controllable
        /// </summary>
        /// <param name="attribute"><see cref="IIntegerAttribute"/> to update</param>
        /// <param name="control"><see cref="NumericTextBoxInt64"/> to use to update the <paramref name="attribute"/></param>
        public static void UpdateModelFromControl(IIntegerAttribute attribute, NumericTextBoxInt64 control)
        {
            // As in every UpdateModelFromControl here, a non-controllable attribute means the
            // control value is dropped without notice.
            if (IsAttributeControllable(attribute))
            {
                attribute.CurrentValue = control.Value;
            }
        }

        /// <summary>
        /// Set the <see cref="IDoubleAttribute"/> value from the control if it is controllable
        /// </summary>
        /// <param name="attribute"><see cref="IDoubleAttribute"/> to update</param>
        /// <param name="control"><see cref="DigitControl"/> to use to update the <paramref name="attribute"/> from</param>
        public static void UpdateModelFromControl(IDoubleAttribute attribute, DigitControl control)
        {
            if (IsAttributeControllable(attribute))
            {
                attribute.CurrentValue = control.Value;
            }
        }

        /// <summary>
        /// Set the <see cref="IDoubleAttribute"/>, <see cref="IEnumAttribute{VoltageMode}"/> and double offset attribute
        /// values from the control.
        /// </summary>
        /// <param name="amplitude"> 
        /// <see cref="IDoubleAttribute"/> to update 
        /// </param>
        /// <param name="voltageMode"> 
        /// <see cref="IEnumAttribute{VoltageMode}"/> to update 
        /// </param>
        /// <param name="offset">
        /// <see cref="IDoubleAttribute"/> to update 
        /// </param>
        /// <param name="control"> 
        /// <see cref="AmplitudeOffsetControl"/> to use to update the relevant 
        /// attributes from.
        /// </param>
        public static void UpdateModelFromControl(IDoubleAttribute amplitude, IEnumAttribute<VoltageMode> voltageMode, 
            IDoubleAttribute offset, AmplitudeOffsetControl control)
        {
            // Each of the three attributes is checked and written on its own, so a read-only one
            // is skipped while the others still change.
            if (IsAttributeControllable(amplitude))
            {
                amplitude.CurrentValue = control.Amplitude;
            }
            if (IsAttributeControllable(voltageMode))
            {
                // This is the inverse of the Linked mapping in the AmplitudeOffsetControl update.
                // Linked means OffsetWithCenterReference; unlinked means
                // HighAndLowLevelsWithGround.
                voltageMode.CurrentValue = control.Linked ? VoltageMode.OffsetWithCenterReference :
                    VoltageMode.HighAndLowLevelsWithGround;
            }
            if (IsAttributeControllable(offset))
            {
                offset.CurrentValue = control.Offset;
            }
        }

        /// <summary>
        /// Set the <see cref="IDoubleAttribute"/> control from the control if it is controllable
        /// </summary>
        /// <param name="attribute"><see cref="IDoubleAttribute"/> to update</param>
        /// <param name="control"><see cref="NumericTextBox{Double}"/> to use to update the <paramref name="attribute"/> from</param>
        public static void UpdateModelFromControl(IDoubleAttribute attribute, NumericTextBox<double> control)
        {
            if (IsAttributeControllable(attribute))
            {
                attribute.CurrentValue = control.Value;
            }
        }

        /// <summary>
        /// Update the <see cref="NumericTextBox{Double}"/> value, enabled state, range, 
        /// and value formatter from the attribute
        /// </summary>
        /// <param name="control"><see cref="NumericTextBox{Double}"/> to update</param>
        /// <param name="attribute"><see cref="IDoubleAttribute"/> to use to update <paramref name="control"/></param>
        public static void UpdateControlFromModel(NumericTextBox<double> control, IDoubleAttribute attribute)
        {
            control.IsEnabled = IsAttributeDrawable(attribute);
            if (control.IsEnabled)
            {
                control.Range = Range.Create<double>(attribute.Minimum, attribute.Maximum);
                control.Visibility = Visibility.Visible;
                control.Value = attribute.CurrentValue;
                // Any formatter other than MagnitudeValueFormatter is replaced on every call, so a
                // formatter set elsewhere does not survive this update.
                if (!(control.ValueFormatter is MagnitudeValueFormatter))
                {
                    // The MagnitudeValueFormatter shouldn't be constructed from the attribute,
                    // so we omit the behavior here.
                    control.ValueFormatter = new GeneralValueFormatter(attribute.FormatString);
                }
            }
        }

        /// <summary>
        /// Update the <see cref="IDigitalChannelSource"/> terminal from the <see cref="ComboBox"/> selection
        /// </summary>
        /// <param name="comboBox"><see cref="ComboBox"/> whose selected item supplies the terminal</param>
        /// <param name="channelSource"><see cref="IDigitalChannelSource"/> to update</param>
        public static void UpdateModelFromControl(IDigitalChannelSource channelSource, ComboBox comboBox)
        {
            // Precondition: the combo holds ComboBoxItem entries whose Tag is a
            // DigitalChannelName, and one of them is selected. Otherwise the casts or the null
            // selection throw.
            if (IsAttributeControllable(channelSource.Terminal))
            {
                channelSource.Terminal.CurrentValue = (DigitalChannelName)((ComboBoxItem)comboBox.SelectedItem).Tag;
            }
        }

        /// <summary>
        /// Pre-fill a <see cref="ComboBox"/> with supported values from <paramref name="attribute"/>,
        /// grouped according to <paramref name="getGroupFromEnumType"/>
        /// </summary>
        /// <param name="combo"><see cref="ComboBox"/></param>
        /// <param name="attribute"><see cref="IEnumAttribute{TEnumType}"/></param>
        /// <param name="collection">
        /// <see cref="ObservableCollection{T}"/> of <see cref="GroupedEnum{T}"/> used to populate
        /// <paramref name="combo"/> and fed to an <see cref="ICollectionView"/>, which group by ItemGroup and shows group descriptions
        /// </param>
        /// <param name="getGroupFromEnumType">
        /// <see cref="Func{T1, TResult}"/> that returns display group name from the supported type instances available for <paramref name="attribute"/>.
        /// </param>
        /// <typeparam name="TEnumType">The underlying type of <paramref name="attribute"/></typeparam>
        public static void UpdateControlFromModel<TEnumType>(ComboBox combo, IEnumAttribute<TEnumType> attribute, ObservableCollection<GroupedEnum<TEnumType>> collection, Func<TEnumType, string> getGroupFromEnumType)
            where TEnumType : struct, IConvertible
        {
            // The combo itself is not checked; a null combo fails at ItemsSource.
            Verifier.VerifyArgumentIsNotNull(attribute, "attribute");
            Verifier.VerifyArgumentIsNotNull(collection, "collection");
            Verifier.VerifyArgumentIsNotNull(getGroupFromEnumType, "getGroupFromEnumType");

            // Cleared and refilled in supported order, one entry per pair, so repeated calls do
            // not duplicate items.
            collection.Clear();
            string grouping;
            foreach (var pair in attribute.SupportedEnumValuePairs)
            {
                var keyPair = pair;
                grouping = getGroupFromEnumType(keyPair.Key);
                collection.Add(new GroupedEnum<TEnumType>(keyPair, grouping));
            }

            // GetDefaultView returns the same shared view for the same collection. Grouping is
            // therefore cleared first, so the view keeps a single GroupName description across
            // calls.
            var view = CollectionViewSource.GetDefaultView(collection);
            view.GroupDescriptions.Clear();
            view.GroupDescriptions.Add(new PropertyGroupDescription("GroupName"));
            combo.ItemsSource = view;
            combo.SelectedValue = attribute.CurrentValue;
        }
        
        /// <summary>
        /// Update the <see cref="ComboBox"/> control text, value, and enabled state from the 
        /// <see cref="IEnumAttribute{TEnumType}"/> supported and current values
        /// </summary>
        /// <param name="combo"><see cref="ComboBox"/> to update</param>
        /// <param name="attribute"><see cref="IEnumAttribute{TEnumType}"/> to use to update <paramref name="combo"/></param>
        /// <param name="unavailableControlAction"><see cref="UnavailableControlAction"/> to perform to control visibility/enabledness if the attribute is unavailable</param>
        /// <param name="supportedSubset">
        /// <see cref="IEnumerable{TEnumType}"/> which designates a subset of the values supported by the attribute to display.
        /// If null, all supported values will be displayed.</param>
        /// <param name="valueIsSelectable">
        /// A delegate that takes a TEnumType and returns whether the value 
        /// is selectable by the user. If false then the underlying combo item
        /// will be disabled.
        /// </param>
        /// <typeparam name="TEnumType"></typeparam>
        public static void UpdateControlFromModel<TEnumType>(ComboBox combo, IEnumAttribute<TEnumType> attribute, UnavailableControlAction unavailableControlAction = UnavailableControlAction.Hide, IEnumerable<TEnumType> supportedSubset = null, Func<TEnumType, bool> valueIsSelectable = null)
        {
            // A null attribute always hides the combo, whatever unavailableControlAction says.
            if (attribute == null)
            {
                combo.Visibility = Visibility.Hidden;
                return;
            }

            if (attribute.Available)
            {
                // Rebuilt from scratch on each call. Clearing the items drops the selection, so
                // nothing stays selected if no display string matches CurrentValueAsString.
                combo.Items.Clear();
                combo.Visibility = Visibility.Visible;
                combo.IsEnabled = IsAttributeDrawable(attribute);
                ReadOnlyCollection<KeyValuePair<TEnumType, string>> supportedValues = attribute.SupportedEnumValuePairs;
                if (supportedSubset != null)
                {
                    // Filtering keeps the attribute's order, not the subset's. Subset values the
                    // attribute does not support are ignored.
                    supportedValues = new ReadOnlyCollection<KeyValuePair<TEnumType, string>>(supportedValues.Where(kvp => supportedSubset.Contains(kvp.Key)).ToList());
                }
                foreach (var kvp in supportedValues)
                {
                    // Content holds the display string and Tag the enum key. The enum ComboBox
                    // reader in UpdateModelFromControl falls back to matching on Content.
                    ComboBoxItem item = new ComboBoxItem()
                    {
                        Content = kvp.Value,
                        Tag = kvp.Key
                    };
                    if (valueIsSelectable != null)
                    {
                        item.IsEnabled = valueIsSelectable(kvp.Key);
                    }
                    combo.Items.Add(item);
                    // Selection matches on display text, and a later equal string wins.
                    if (attribute.CurrentValueAsString == kvp.Value)
                    {
                        combo.SelectedIndex = combo.Items.Count - 1;
                    }
                }
            }
            else
            {
                // perform applicable action for unavailable control
                switch (unavailableControlAction)
                {
                    // DoNothing has no case and leaves the combo as it was. Recovery from these
                    // actions happens in the available branch above, which sets Visible and
                    // recomputes IsEnabled.
                    case UnavailableControlAction.Disable:
                    {
                        combo.IsEnabled = false;
                        break;
                    }
                    case UnavailableControlAction.Hide:
                    {
                        combo.Visibility = Visibility.Hidden;
                        break;
                    }
                    case UnavailableControlAction.Collapse:
                    {
                        combo.Visibility = Visibility.Collapsed;
                        break;
                    }
                }
            }
        }
       
        /// <summary>
        /// Update the <see cref="IIntegerAttribute"/> control text, value, and enabled state from the 
        /// <see cref="IIntegerAttribute"/> supported and current values
        /// </summary>
        /// <param name="comboBox"><see cref="ComboBox"/> to update</param>
        /// <param name="attribute"><see cref="IIntegerAttribute"/> to use to update <paramref name="comboBox"/></param>
        public static void UpdateControlFromModel(ComboBox comboBox, IIntegerAttribute attribute)
        {
            // Creates one item per integer from Minimum to Maximum inclusive. For example, 1..4
            // gives 1, 2, 3, 4, and CurrentValue 3 selects index 2. Minimum above Maximum leaves
            // the combo empty. Availability and enabled state are not checked here.
            comboBox.Items.Clear();
            for (long i = attribute.Minimum; i <= attribute.Maximum; i++)
            {
                ComboBoxItem item = new ComboBoxItem()
                    {
                        Content = i,
                        Tag = i
                    };
                comboBox.Items.Add(item);
                if (i == attribute.CurrentValue)
                {
                    comboBox.SelectedIndex = comboBox.Items.Count - 1;
                }
            }
        }

        /// <summary>
        /// Enable the comboBox if the cursors are on and the grid with the markers is visible.
        /// </summary>
        /// <param name="comboBox">The comboBox to be enabled/disabled.</param>
        /// <param name="attribute">The boolean attribute representing the cursor mode state.</param>
        /// <param name="displaySettings">The display class (generated from the device definition file)
        /// that contains all settings that are found in the display settings.</param>
        public static void UpdateCursorTerminalControlFromModel(ComboBox comboBox, IBooleanAttribute attribute, IDisplaySettings displaySettings)
        {
            // Check that the attribute exists.
            if(attribute == null)
            {
                comboBox.IsEnabled = false;
                return;
            }
            // Check that the attribute is available.
            if (!attribute.Available)
            {
                comboBox.IsEnabled = false;
                return;
            }
            // If cursors are off, then we can't enable the ComboBox.
            if (!attribute.CurrentValue)
            {
                comboBox.IsEnabled = false;
                return;
            }
            // Only enable cursor controls if we also have the scope grid controls that go with them.
            if (displaySettings.TimeMode.CurrentValue == MsoTimeMode.XYMode)
            {
                comboBox.IsEnabled = false;
                return;
            }
            // Reached only with an available attribute set to true and a time mode other than
            // XYMode. displaySettings is read only after the attribute checks pass, so it may be
            // null only when one of them returns early.
            comboBox.IsEnabled = true;
        }

        /// <summary>
        /// Sets visibility and text of a control, per a numeric attribute field
        /// </summary>
        /// <param name="control">
        /// <see cref="TextBlock"/> whose visibility and text are managed
        /// according to <paramref name="attributeField"/></param>
        /// <param name="attribute">
        /// The <see cref="IDoubleAttribute"/> 
        /// whose characteristics are used to set the visibility and text or
        /// <paramref name="control"/></param>
        /// <param name="attributeField"><see cref="NumericAttributeField"/> to indicate what value to display in <paramref name="control"/></param>
        public static void UpdateControlFromModel(TextBlock control, IDoubleAttribute attribute, NumericAttributeField attributeField = NumericAttributeField.Value)
        {
            // A null or unavailable attribute clears the text for every field choice. A field
            // without a case leaves the text unchanged.
            if (attribute == null || !attribute.Available)
            {
                control.Text = string.Empty;
                return;
            }
            switch(attributeField)
            {
                case NumericAttributeField.Value:
                {
                    control.Text = attribute.CurrentValue.ToString(attribute.FormatString);
                    break;
                }
                case NumericAttributeField.Units:
                {
                    control.Text = attribute.Units.ToString();
                    break;
                }
                case NumericAttributeField.FormattedUnits:
                {
                    control.Text = attribute.FormattedUnits;
                    break;
                }
                case NumericAttributeField.UnformattedValueWithUnitExponent:
                {
                    // Value and unit text are joined with no separator. Value, Minimum and Maximum
                    // all use the attribute's FormatString.
                    control.Text = attribute.CurrentValue.ToString(attribute.FormatString) + attribute.Units.ToString();
                    break;
                }
                case NumericAttributeField.FormattedValueWithUnits:
                {
                    control.Text = attribute.FormattedValueWithUnits;
                    break;
                }
                case NumericAttributeField.Maximum:
                {
                    control.Text = attribute.Maximum.ToString(attribute.FormatString);
                    break;
                }
                case NumericAttributeField.Minimum:
                {
                    control.Text = attribute.Minimum.ToString(attribute.FormatString);
                    break;
                }
            }
        }

        /// <summary>
        /// Updates visibility and text of a control, per a timestamp attribute 
        /// </summary>
        /// <param name="control">
        /// <see cref="TextBlock"/> whose visibility and text are managed
        /// </param>
        /// <param name="attribute">
        /// The <see cref="IDateTimeAttribute"/> whose <see cref="IDateTimeAttribute.CurrentValueAsString"/> is
        /// used to set <paramref name="control"/>'s text
        /// </param>
        public static void UpdateControlFromModel(TextBlock control, IDateTimeAttribute attribute)
        {
            if (IsAttributeDrawable(attribute))
            {
                control.Text = attribute.CurrentValueAsString;
            }
            else
            {
                control.Text = string.Empty;
            }
        }

        /// <summary>
        /// Sets visibility, text, maximum, and minimum of a control, per a numeric attribute field
        /// </summary>
        /// <param name="control">
        /// <see cref="AmplitudeOffsetControl"/> whose visibility and text are managed
        /// according to attribute data
        /// </param>
        /// <param name="amplitudeAttribute">
        /// <see cref="IDoubleAttribute"/> whose value is to be used for the
        /// AmplitudeDigits placeholder of <paramref name="control"/>
        /// </param>
        /// <param name="voltageModeAttribute">
        /// <see cref="IEnumAttribute{VoltageMode}"/> whose value is to be used for the
        /// Linked property of <paramref name="control"/>
        /// </param>
        /// <param name="offsetAttribute">
        /// <see cref="IDoubleAttribute"/> whose value is to be used for the
        /// OffsetDigits placeholder of <paramref name="control"/>
        /// </param>
        /// <param name="waveformType">
        ///  <see cref="IEnumAttribute{FGenWaveformType}"/> that
        ///  dictates the range of action of the control.
        /// </param>
        public static void UpdateControlFromModel(AmplitudeOffsetControl control, IDoubleAttribute amplitudeAttribute,
            IEnumAttribute<VoltageMode> voltageModeAttribute, IDoubleAttribute offsetAttribute, IEnumAttribute<FGenWaveformType> waveformType)
        {
            // Enablement follows the offset attribute alone. The amplitude and voltage mode
            // attributes only decide whether their own properties are refreshed.
            bool available = IsAttributeDrawable(offsetAttribute);
            control.IsEnabled = available;
            // Mode is set even when disabled: Sinusoid uses Balun, and every other waveform uses
            // Diff. waveformType must not be null.
            if (waveformType.CurrentValue == FGenWaveformType.Sinusoid)
            {
                control.Mode = AmplitudeOffsetControlMode.Balun;
            }
            else
            {
                control.Mode = AmplitudeOffsetControlMode.Diff;
            }
            if (available)
            {
                control.FullRange = new Range<double>(offsetAttribute.Minimum, offsetAttribute.Maximum);
                // An unavailable amplitude or voltage mode keeps the control's previous Amplitude
                // or Linked value.
                if (IsAttributeDrawable(amplitudeAttribute))
                {
                    control.Amplitude = amplitudeAttribute.CurrentValue;
                    control.AmplitudeFormatter = new GeneralValueFormatter(amplitudeAttribute.FormatString);
                }
                if (IsAttributeDrawable(voltageModeAttribute))
                {
                    control.Linked = voltageModeAttribute.CurrentValue == VoltageMode.OffsetWithCenterReference;
                }
                control.Offset = offsetAttribute.CurrentValue;
                control.OffsetFormatter = new GeneralValueFormatter(offsetAttribute.FormatString);
            }
        }

        /// <summary>
        /// Updates the enabled setting of a <see cref="SettingsAreaControl"/> based on the value of an
        /// enum attribute.
        /// </summary>
        /// <typeparam name="TEnumType">The enum type</typeparam>
        /// <param name="control">The <see cref="SettingsAreaControl"/> to update</param>
        /// <param name="attribute">The <see cref="IEnumAttribute{TEnumType}"/> to base the update on</param>
        public static void UpdateControlFromModel<TEnumType>(SettingsAreaControl control, IEnumAttribute<TEnumType> attribute)
        {
            control.IsEnabled = IsAttributeDrawable(attribute);
        }

        /// <summary>
        /// Update the <see cref="MenuItem"/> control text, value, and enabled state from the
        /// <see cref="IEnumAttribute{VoltageMode}"/>
        /// </summary>
        /// <param name="control"><see cref="MenuItem"/> to update</param>
        /// <param name="mode"><see cref="IEnumAttribute{MonitorMode}"/> to use to update <paramref name="control"/></param>
        public static void UpdateControlFromModel(MenuItem control, IEnumAttribute<MonitorMode> mode)
        {
            // Enabled only in Local monitor mode. mode must not be null.
            bool newIsEnabled = (mode.CurrentValue == MonitorMode.Local);
            control.IsEnabled = newIsEnabled;
        }

        /// <summary>
        /// Update the <see cref="MenuItem"/> enabled state from the <see cref="IEnumAttribute{TEnumType}"/>
        /// </summary>
        /// <typeparam name="TEnumType">The underlying type of <paramref name="attribute"/></typeparam>
        /// <param name="control"><see cref="MenuItem"/> to update</param>
        /// <param name="attribute"><see cref="IEnumAttribute{TEnumType}"/> to use to update <paramref name="control"/></param>
        public static void UpdateControlFromModel<TEnumType>(MenuItem control, IEnumAttribute<TEnumType> attribute)
        {
            control.IsEnabled = IsAttributeControllable(attribute);
        }

        /// <summary>
        /// Update the <see cref="MenuItem"/> control text, value, and enabled state from the 
        /// <see cref="IBooleanAttribute"/> supported and current values
        /// </summary>
        /// <param name="control"><see cref="MenuItem"/> to update</param>
        /// <param name="attribute"><see cref="IBooleanAttribute"/> to use to update <paramref name="control"/></param>
        public static void UpdateControlFromModel(MenuItem control, IBooleanAttribute attribute)
        {
            control.IsEnabled = IsAttributeControllable(attribute);
        }

        /// <summary>
        /// Update the <see cref="ToggleButton"/> control text, value, and enabled state from the
        /// <see cref="IBooleanAttribute"/> supported and current values
        /// </summary>
        /// <param name="control"><see cref="ToggleButton"/> to update</param>
        /// <param name="attribute"><see cref="IBooleanAttribute"/> to use to update <paramref name="control"/></param>
        public static void UpdateControlFromModel(ToggleButton control, IBooleanAttribute attribute)
        {
            // Enable the button if the attribute is controllable (we can turn it on or off),
            // or if the control is in remote monitor mode.
            control.IsEnabled = IsAttributeControllable(attribute)
                || InstrumentModeBehavior.GetMonitorMode(control) == MonitorMode.Remote;
            // IsChecked keeps its last value while the attribute is null or unavailable.
            if (attribute != null && attribute.Available)
            {
                control.IsChecked = attribute.CurrentValue;
            }
        }

        /// <summary>
        /// Update the <see cref="SettingsAreaControl"/> control visibility and enabled state from the 
        /// <see cref="IBooleanAttribute"/> supported and current values
        /// </summary>
        /// <param name="control"><see cref="SettingsAreaControl"/> to update</param>
        /// <param name="attribute"><see cref="IBooleanAttribute"/> that determines the visibility and enabled state of <paramref name="control"/></param>
        public static void UpdateControlFromModel(SettingsAreaControl control, IBooleanAttribute attribute)
        {
            ((UIElement)control.Content).IsEnabled = IsAttributeDrawable(attribute);
        }

        /// <summary>
        /// Updates the text of a <see cref="FrameworkElement"/> from an <see cref="IStringAttribute"/>
        /// </summary>
        /// <param name="control"><see cref="FrameworkElement"/> to update</param>
        /// <param name="attribute"><see cref="IStringAttribute"/> to use to update <paramref name="control"/></param>
        /// <param name="valueIfNotAvailable">Text to show if the attribute is not available; null leaves the text unchanged</param>
        /// <param name="unavailableAction"><see cref="UnavailableControlAction"/> to perform if the attribute is unavailable</param>
        public static void UpdateControlFromModel(FrameworkElement control, IStringAttribute attribute,
            string valueIfNotAvailable = null, UnavailableControlAction unavailableAction = UnavailableControlAction.DoNothing)
        {
            // With the default DoNothing, an unavailable attribute leaves visibility and enabled
            // state alone. Text changes only when valueIfNotAvailable is given.
            UpdateControlFromModel(AttributeTextAccessor.FromAttributeAndControl(attribute, control), valueIfNotAvailable, unavailableAction);
        }

        /// <summary>
        /// Updates the text of a <see cref="FrameworkElement"/> from an <see cref="IEnumAttribute{TValueType}"/>
        /// </summary>
        /// <typeparam name="TValueType">The underlying type of <paramref name="attribute"/></typeparam>
        /// <param name="control"><see cref="FrameworkElement"/> to update</param>
        /// <param name="attribute"><see cref="IEnumAttribute{TValueType}"/> to use to update <paramref name="control"/></param>
        /// <param name="valueIfNotAvailable">Text to show if the attribute is not available; null leaves the text unchanged</param>
        /// <param name="unavailableAction"><see cref="UnavailableControlAction"/> to perform if the attribute is unavailable</param>
        public static void UpdateControlFromModel<TValueType>(FrameworkElement control, IEnumAttribute<TValueType> attribute,
            string valueIfNotAvailable = null, UnavailableControlAction unavailableAction = UnavailableControlAction.DoNothing)
        {
            UpdateControlFromModel(AttributeTextAccessor.FromAttributeAndControl<TValueType>(attribute, control), valueIfNotAvailable, unavailableAction);
        }

        /// <summary>
        /// Updates the text of a <see cref="FrameworkElement"/> from an <see cref="IDoubleAttribute"/>
        /// </summary>
        /// <param name="control"><see cref="FrameworkElement"/> to update</param>
        /// <param name="attribute"><see cref="IDoubleAttribute"/> to use to update <paramref name="control"/></param>
        /// <param name="valueIfNotAvailable">Text to show if the attribute is not available; null leaves the text unchanged</param>
        /// <param name="unavailableAction"><see cref="UnavailableControlAction"/> to perform if the attribute is unavailable</param>
        public static void UpdateControlFromModel(FrameworkElement control, IDoubleAttribute attribute,
            string valueIfNotAvailable = null, UnavailableControlAction unavailableAction = UnavailableControlAction.DoNothing)
        {
            // Doubles are shown as FormattedValueWithUnits, not as the raw value.
            UpdateControlFromModel(AttributeTextAccessor.FromAttributeAndControl(attribute, control), valueIfNotAvailable, unavailableAction);
        }

        /// <summary>
        /// Updates the text of a <see cref="FrameworkElement"/> from an <see cref="IDateTimeAttribute"/>
        /// </summary>
        /// <param name="control"><see cref="FrameworkElement"/> to update</param>
        /// <param name="attribute"><see cref="IDateTimeAttribute"/> to use to update <paramref name="control"/></param>
        /// <param name="valueIfNotAvailable">Text to show if the attribute is not available; null leaves the text unchanged</param>
        /// <param name="unavailableAction"><see cref="UnavailableControlAction"/> to perform if the attribute is unavailable</param>
        public static void UpdateControlFromModel(FrameworkElement control, IDateTimeAttribute attribute,
            string valueIfNotAvailable = null, UnavailableControlAction unavailableAction = UnavailableControlAction.DoNothing)
        {
            UpdateControlFromModel(AttributeTextAccessor.FromAttributeAndControl(attribute, control), valueIfNotAvailable, unavailableAction);
        }

        /// <summary>
        /// Update the <see cref="MenuItem"/> control text, value, and enabled state from the 
        /// <see cref="IEnumAttribute{DmmNullOffset}"/> supported and current values
        /// </summary>
        /// <param name="control"><see cref="MenuItem"/> to update</param>
        /// <param name="attribute"><see cref="IEnumAttribute{DmmNullOffset}"/> to use to update <paramref name="control"/></param>
        public static void UpdateMenuItemCheckFromModel(MenuItem control, IEnumAttribute<DmmNullOffset> attribute)
        {
            UpdateControlFromModel<DmmNullOffset>(control, attribute);
            // Checked for any null offset other than Off. Unlike the enabled update above, this
            // reads CurrentValue directly, so attribute must not be null.
            control.IsChecked = BooleanValueFromNullOffset(attribute.CurrentValue);
        }

        /// <summary>
        /// Update the <see cref="Run"/> control text from the <see cref="IStringAttribute"/> available and current value
        /// </summary>
        /// <param name="control"><see cref="Run"/> to update</param>
        /// <param name="attribute"><see cref="IStringAttribute"/> to use to update <paramref name="control"/></param>
        /// <remarks>Leaves the text unchanged if the attribute is not available</remarks>
        public static void UpdateControlFromModel(Run control, IStringAttribute attribute)
        {
            if (IsAttributeDrawable(attribute))
            {
                control.Text = attribute.CurrentValue;
            }
        }

        /// <summary>
        /// Update the <see cref="TextBlock"/> control text from the <see cref="IStringAttribute"/> available and current value
        /// </summary>
        /// <param name="control"><see cref="TextBlock"/> to update</param>
        /// <param name="attribute"><see cref="IStringAttribute"/> to use to update <paramref name="control"/></param>
        /// <remarks>Leaves the text unchanged if the attribute is not available</remarks>
        public static void UpdateControlFromModel(TextBlock control, IStringAttribute attribute)
        {
            if (IsAttributeDrawable(attribute))
            {
                control.Text = attribute.CurrentValue;
            }
        }

        /// <summary>
        /// Update the <see cref="TextBlock"/> control text from the <see cref="IEnumAttribute{TEnumType}"/> available and current value
        /// </summary>
        /// <typeparam name="TEnumType">The underlying type of <paramref name="attribute"/></typeparam>
        /// <param name="control"><see cref="TextBlock"/> to update</param>
        /// <param name="attribute"><see cref="IEnumAttribute{TEnumType}"/> to use to update <paramref name="control"/></param>
        /// <param name="clearIfNotAvailable">
        /// Clears the text in <paramref name="control"/> if <paramref name="attribute"/>
        /// is not available
        /// </param>
        /// <remarks>
        /// Does not set any property of the control, other
        /// than the Text property.
        /// </remarks>
        public static void UpdateControlFromModel<TEnumType>(TextBlock control, IEnumAttribute<TEnumType> attribute, bool clearIfNotAvailable = false)
        {
            if (IsAttributeDrawable(attribute))
            {
                control.Text = attribute.CurrentValueAsString;
                return;
            }

            if (clearIfNotAvailable)
            {
                control.Text = String.Empty;
            }
        }

        /// <summary>
        /// Update the <see cref="RadioButton"/> control text from the <see cref="IEnumAttribute{TEnumType}"/> available and current value
        /// </summary>
        /// <typeparam name="TEnumType">The underlying type of <paramref name="attribute"/></typeparam>
        /// <param name="control"><see cref="RadioButton"/> to update</param>
        /// <param name="attribute"><see cref="IEnumAttribute{TEnumType}"/> to use to update <paramref name="control"/></param>
        /// <param name="associatedValue">TEnumType instance of the associated button</param>
        /// <remarks>Disables the control if the attribute is not available</remarks>
        public static void UpdateControlFromModel<TEnumType>(RadioButton control, IEnumAttribute<TEnumType> attribute, TEnumType associatedValue)
        where TEnumType : struct
        {
            // When unavailable the control is only disabled; IsChecked, Tag and Content keep their
            // last values.
            control.IsEnabled = IsAttributeDrawable(attribute);
            if (!IsAttributeDrawable(attribute))
            {
                return;
            }

            control.IsChecked = attribute.CurrentValue.Equals(associatedValue);
            control.Tag = associatedValue;
            // Single throws unless associatedValue appears exactly once among the supported pairs.
            string value = attribute.SupportedEnumValuePairs.Single(pair => pair.Key.Equals(associatedValue)).Value;
            // The label is a new wrapping TextBlock on each call, replacing any earlier Content.
            control.Content = new TextBlock() {  Text = value, TextWrapping = TextWrapping.Wrap };
        }

        /// <summary>
        /// Update the <see cref="IEnumAttribute{TEnumType}"/> current value from the box selection
        /// </summary>
        /// <typeparam name="TEnumType">The underlying type of <paramref name="attribute"/></typeparam>
        /// <param name="attribute"><see cref="IEnumAttribute{TEnumType}"/> to update from <paramref name="box"/></param>
        /// <param name="box"><see cref="ComboBox"/> to use to update <paramref name="attribute"/></param>
        public static void UpdateModelFromControl<TEnumType>(IEnumAttribute<TEnumType> attribute, ComboBox box)
        {
            // There are two ways to read the selection. A SelectedValue of the same runtime type
            // as CurrentValue is used directly. Otherwise the selected item must be a ComboBoxItem
            // whose Content matches exactly one supported display string. ComboBoxItem entries
            // reach this fallback when no SelectedValuePath is set, because SelectedValue is then
            // the item itself.
            if (IsAttributeControllable(attribute))
            {
                if (box.SelectedValue != null)
                {
                    if (attribute.CurrentValue.GetType().IsInstanceOfType(box.SelectedValue))
                    {
                        attribute.CurrentValue = (TEnumType)box.SelectedValue;
                        return;
                    }
                }
                if (box.SelectedItem != null)
                {
                    string currentValueAsString = ((ComboBoxItem)(box.SelectedItem)).Content.ToString();
                    // Single throws if the text matches no supported value or more than one.
                    attribute.CurrentValue = attribute.SupportedEnumValuePairs.Single(pair => pair.Value == currentValueAsString).Key;
                }
            }
        }

        /// <summary>
        /// Update the <see cref="IStringAttribute"/> current value from the box text
        /// </summary>
        /// <param name="attribute"><see cref="IStringAttribute"/> to update from <paramref name="box"/></param>
        /// <param name="box"><see cref="TextBox"/> to use to update <paramref name="attribute"/></param>
        public static void UpdateModelFromControl(IStringAttribute attribute, TextBox box)
        {
            if (IsAttributeControllable(attribute))
            {
                attribute.CurrentValue = box.Text;
            }
        }

        /// <summary>
        /// Update the <see cref="PasswordBox"/> control text from the <see cref="IStringAttribute"/> available and current value
        /// </summary>
        /// <param name="box"><see cref="PasswordBox"/> to update</param>
        /// <param name="attribute"><see cref="IStringAttribute"/> to use to update <paramref name="box"/></param>
        /// <remarks>Disables the control if the attribute is not available or is not controllable</remarks>
        public static void UpdateControlFromModel(PasswordBox box, IStringAttribute attribute)
        {
            // Collapsed only for a null attribute. An unavailable or read-only attribute leaves
            // the box visible but disabled, and the password is refreshed only while the attribute
            // is available.
            box.Visibility = GetControlVisibility(attribute);
            box.IsEnabled = IsAttributeControllable(attribute);
            if (IsAttributeDrawable(attribute))
            {
                box.Password = attribute.CurrentValue;
            }
        }
        
        /// <summary>
        /// Update the <see cref="IStringAttribute"/> current value from the box password
        /// </summary>
        /// <param name="attribute"><see cref="IStringAttribute"/> to update from <paramref name="box"/></param>
        /// <param name="box"><see cref="PasswordBox"/> to use to update <paramref name="attribute"/></param>
        public static void UpdateModelFromControl(IStringAttribute attribute, PasswordBox box)
        {
            if (IsAttributeControllable(attribute))
            {
                attribute.CurrentValue = box.Password;
            }
        }

        /// <summary>
        /// Update the <see cref="MsoDigitalSettingsView"/> enabled state from the <see cref="IBooleanAttribute"/>
        /// </summary>
        /// <param name="control"><see cref="MsoDigitalSettingsView"/> to update</param>
        /// <param name="attribute"><see cref="IBooleanAttribute"/> to use to update <paramref name="control"/></param>
        public static void UpdateControlFromModel(MsoDigitalSettingsView control, IBooleanAttribute attribute)
        {
            foreach (object dev in control.digitalPortsItemsControl.Items)
            {
                DependencyObject obj = control.digitalPortsItemsControl.ItemContainerGenerator.ContainerFromItem(dev);
            }
            // Enabled only when the attribute is controllable.
            control.IsEnabled = IsAttributeControllable(attribute);
        }

        /// <summary>
        /// Update the <see cref="Handle"/> enabled state from the 
        /// <see cref="IBooleanAttribute"/> supported and current values
        /// </summary>
        /// <param name="control"><see cref="Handle"/> to update</param>
        /// <param name="attribute"><see cref="IBooleanAttribute"/> to use to update <paramref name="control"/></param>
        public static void UpdateControlFromModel(Handle control, IBooleanAttribute attribute)
        {
            // Remote monitor mode enables the handle even for an unavailable or read-only
            // attribute.
            control.IsEnabled = IsAttributeControllable(attribute)
                || InstrumentModeBehavior.GetMonitorMode(control) == MonitorMode.Remote;
        }

        /// <summary>
        /// Calculates the minimum width for a <see cref="DigitControl"/>
        /// </summary>
        /// <param name="attribute"><see cref="IDoubleAttribute"/> attribute</param>
        /// <param name="extraCharacters">Extra characters in a string of 'X's calculated from plus a minus sign plus number of digits in attribute.NumberOfDigits and the length of the name of the units</param>
        /// <returns>Minimum control width of character string based on calculation</returns>
        public static double CalculateMinWidth(IDoubleAttribute attribute, int extraCharacters = 5)
        {
            // Measures the width of a run of 'X' in the fixed-width measurement font, with
            // NumberOfDigits + unit text length + 1 + extraCharacters characters. For example, 6
            // digits, a one-character unit and the default 5 measure 13 X's. The font fields are
            // read from Application.Current.Resources when this class is first used. Any first use
            // therefore needs a running Application holding MeasurementsCursorsFontSize and
            // FixedWidthFontFamily.
            int unitsStringLength = attribute.Units.ToString().Length;
            var totalStringLength = attribute.NumberOfDigits + unitsStringLength + 1;
            var xLengthString = new string('X', totalStringLength + extraCharacters);
            // Only the width is used; the brush does not affect it.
            var minWidth = new FormattedText(xLengthString, System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, new Typeface(MeasurementsCursorsFontFamily.Source),
                MeasurementsCursorsFontSize, Brushes.Black);
            return minWidth.Width;
        }

        /// <summary>
        /// Horizontal display DPI
        /// </summary>
        private static readonly int Dpi = (int)(Display.GetXDpiFactor() * 96.0d);
        /// <summary>
        /// Font size used for measurements and cursors
        /// </summary>
        private static readonly double MeasurementsCursorsFontSize = (double)Application.Current.Resources["MeasurementsCursorsFontSize"];
        /// <summary>
        /// Fixed-width font family used for measurements and cursors
        /// </summary>
        private static readonly System.Windows.Media.FontFamily MeasurementsCursorsFontFamily = (System.Windows.Media.FontFamily)Application.Current.Resources["FixedWidthFontFamily"];

        /// <summary>
        /// Sets the width of an element based on the DPI scale setting.
        /// </summary>
        /// <param name="element">The <see cref="FrameworkElement"/> whose width will be adjusted</param>
        public static void CoerceWidthForDpi(FrameworkElement element)
        {
            // Width is truncated to int before coercion, e.g. 400.7 becomes 400.
            element.Width = CoercePixelLengthForDpi((int)element.Width);
        }

        /// <summary>
        /// Converts an integer value representing pixels to a coerced value that will match up properly
        /// with the current scaling setting
        /// </summary>
        /// <param name="pixels">The integer value to coerce, expressed in 96-dpi pixels.</param>
        /// <returns>An integer in 96-dpi pixels that is properly coerced to match the current DPI scale setting</returns>
        /// <remarks>
        /// The method produces the value of an integer unchanged when the display DPI scale is 96. For
        /// scaling settings of 120 and 144 it coerces an integer to a closer value that is an integer
        /// number of pixels.
        /// </remarks>
        /// <example>
        /// The method is useful for converting values that the virtual display treats as integers, such
        /// as pixel counts, window dimensions, etc.  When working with such values it is important that
        /// the integer values whole correspond to an integer number of underlying device pixels using
        /// the active scaling setting.
        /// 
        /// For example, if a spectrum display plot is measured with an integer width of 400 when the 
        /// virtual display is showing with dpi scale of 144, the units are being interpreted as actually
        /// being 96-dpi pixels.  When the containing window resizes, its measured width continues to
        /// be an integer, but needs to properly match up with the calculated 144-dpi widths of the
        /// graph areas in the spectrum component.  Mapping the 400 integer to 416 or 432 integers
        /// provides this.
        /// </example>
        public static int CoercePixelLengthForDpi(int pixels)
        {
            // Dpi is computed once, on first use of this class, as the display factor times 96
            // truncated, e.g. 1.25 gives 120. Later DPI changes are not seen.
            if (Dpi == 96)  // no conversion necessary - common case
            {
                return pixels;
            }

            // determine the underlying physical dots per inch that DPI 96 units represent
            double pixelsPerPhysicalDpi = 1.0d;
            // This is the smallest step that maps to whole device pixels: at 120 DPI, 4 units are
            // 5 pixels; at 144 DPI, 2 units are 3 pixels. Other DPI values keep a step of 1 and
            // return the input unchanged. Rounding goes to the nearest multiple, with halves away
            // from zero. At 120 DPI, 401 gives 400 and 402 gives 404; at 144 DPI, 401 gives 402.
            if (Dpi == 120)
            {
                pixelsPerPhysicalDpi = 4.0d;
            }
            else if (Dpi == 144)
            {
                pixelsPerPhysicalDpi = 2.0d;
            }

            // round the value to a multiple of the physical dpi value equivalent
            return (int)(pixelsPerPhysicalDpi * Math.Round(pixels / pixelsPerPhysicalDpi, MidpointRounding.AwayFromZero));
        }

        /// <summary>
        /// Updates the <see cref="ItemPicker"/> from the <see cref="IIntegerAttribute"/>
        /// </summary>
        /// <param name="control">Control to update from <paramref name="attribute"/></param>
        /// <param name="attribute">Attribute that provides values for <paramref name="control"/></param>
        /// <param name="valueCount">
        /// Number of points wanted in control.  Values are calculated to give this number of equally spaced points,
        /// ending inclusive of <see cref="IIntegerAttribute.Minimum"/> and <see cref="IIntegerAttribute.Maximum"/>
        /// </param>
        /// <param name="collapseIfNotAvailable">
        /// Whether to collapse <paramref name="control"/> if attribute is not available
        /// </param>
        /// <remarks>
        /// Typically used for attributes that support values within a given range (Minimum - Maximum).
        /// </remarks>
        internal static void UpdateControlFromModel(ItemPicker control, IIntegerAttribute attribute,
            int valueCount, bool collapseIfNotAvailable = false)
        {
            // When unavailable the control is disabled and left as is. It is also collapsed only
            // if collapseIfNotAvailable is set.
            control.IsEnabled = IsAttributeDrawable(attribute);
            if (IsAttributeDrawable(attribute))
            {
                // The step is an integer, so the top point can fall short of Maximum: Min 0, Max
                // 10 and valueCount 4 give step 3 and keys 9, 6, 3, 0. valueCount must be at least
                // 2, since 1 divides by zero. Max - Min must be at least valueCount - 1; otherwise
                // a step of 0 repeats a key and Add throws.
                long range = (attribute.Maximum - attribute.Minimum) / (valueCount - 1);
                var theDictionary = new Dictionary<long, string>();
                // Filled from the highest value down, so index 0 is the largest key. Min 0, Max
                // 100 and valueCount 5 give 100, 75, 50, 25, 0.
                for (int i = valueCount - 1; i >= 0; i--)
                {
                    var increment = range * i;
                    var value = attribute.Minimum + increment;
                    theDictionary.Add(value, value + " " + attribute.Units.Units);
                }

                var keys = theDictionary.Keys;
                control.ItemsSource = theDictionary;
                var keyIndex = ListHelper.IndexOf(keys, attribute.CurrentValue);
                // A value between keys maps by integer division of its offset. In the example
                // above, 60 gives 60 / 25 = 2 and index 5 - 1 - 2 = 2, which is the key 50.
                control.SelectedIndex = keyIndex == -1 ? valueCount - 1 - (int)((attribute.CurrentValue - attribute.Minimum) / range) : keyIndex;
                control.Visibility = Visibility.Visible;
            }
            else
            {
                if (collapseIfNotAvailable)
                {
                    control.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Updates the <see cref="ItemPicker"/> from the <see cref="IEnumAttribute{TEnumType}"/>.
        /// </summary>
        /// <param name="control">Control to update from <paramref name="attribute"/></param>
        /// <param name="attribute">Attribute that provides values for <paramref name="control"/></param>
        /// <param name="collapseIfNotAvailable">
        /// Whether to collapse <paramref name="control"/> if attribute is not available
        /// </param>
        /// <remarks>
        /// Typically used for attributes that support values which are a subset of enum values, rather
        /// than all values within a range.
        /// </remarks>
        internal static void UpdateControlFromModel<TEnumType>(ItemPicker control, IEnumAttribute<TEnumType> attribute,
            bool collapseIfNotAvailable = false)
        {
            control.IsEnabled = IsAttributeDrawable(attribute);
            if (IsAttributeDrawable(attribute))
            {
                List<TEnumType> keys = attribute.SupportedEnumValuePairs.Select(pair => pair.Key).ToList();
                control.ItemsSource = attribute.SupportedEnumValuePairs;
                // IndexOf gives -1, meaning no selection, when CurrentValue is not among the
                // supported keys.
                control.SelectedIndex = keys.IndexOf(attribute.CurrentValue);
                control.Visibility = Visibility.Visible;
            }
            else
            {
                if (collapseIfNotAvailable)
                {
                    control.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Updates the <see cref="ComboBox"/> text, value, and enabled state from the 
        /// <see cref="IStringArrayAttribute"/> and the <see cref="IIntegerAttribute"/>
        /// supported and current values
        /// </summary>
        /// <param name="combo"><see cref="ComboBox"/></param>
        /// <param name="comboBoxItems">
        /// <see cref="IStringArrayAttribute"/> to supply items of <paramref name="combo"/>
        /// </param>
        /// <param name="selectedIndex">
        /// <see cref="IIntegerAttribute"/> to supply selected item of <paramref name="combo"/>
        /// </param>
        /// <param name="collection">
        /// <see cref="ObservableCollection{T}"/> of <see cref="GroupedEnum{T}"/> used to populate
        /// <paramref name="combo"/> and fed to an <see cref="ICollectionView"/>, which group by ItemGroup and shows group descriptions
        /// </param>
        /// <param name="getGroupFromEnumType">
        /// <see cref="Func{T1, TResult}"/> that returns display group name from the supported type instances available for <paramref name="comboBoxItems"/>.
        /// </param>
        internal static void UpdateControlFromModel(ComboBox combo, IStringArrayAttribute comboBoxItems,
            IIntegerAttribute selectedIndex, ObservableCollection<GroupedEnum<int>> collection,
            Func<int, string> getGroupFromEnumType)
        {
            Verifier.VerifyArgumentIsNotNull(combo, "combo");
            Verifier.VerifyArgumentIsNotNull(comboBoxItems, "comboBoxItems");
            Verifier.VerifyArgumentIsNotNull(selectedIndex, "selectedIndex");
            Verifier.VerifyArgumentIsNotNull(collection, "collection");
            Verifier.VerifyArgumentIsNotNull(getGroupFromEnumType, "getGroupFromEnumType");

            // Cleared even when unavailable, which leaves an empty, disabled combo with no
            // selection.
            collection.Clear();
            if (IsAttributeDrawable(comboBoxItems) && IsAttributeDrawable(selectedIndex))
            {
                string[] items = comboBoxItems.CurrentValue;
                // Each item's key is its index in the string array, which is what selectedIndex
                // refers to.
                for (int i = 0; i < comboBoxItems.Length; i++)
                {
                    var item = items[i];
                    var keyPair = new KeyValuePair<int, string>(i, item);
                    var grouping = getGroupFromEnumType.Invoke(i);
                    collection.Add(new GroupedEnum<int>(keyPair, grouping));
                }
            }

            // The same shared default view is reused across calls, so grouping is reset before the
            // single description is added.
            var view = CollectionViewSource.GetDefaultView(collection);
            view.GroupDescriptions.Clear();
            view.GroupDescriptions.Add(new PropertyGroupDescription("GroupName"));
            combo.IsEnabled = collection.Any();
            combo.ItemsSource = view;
            // Selection is applied only when CurrentValue is below the item count. For example, 3
            // items and CurrentValue 3 clear the selection.
            if (IsAttributeDrawable(selectedIndex) && combo.Items.Count > selectedIndex.CurrentValue)
            {
                combo.SelectedIndex = (int)selectedIndex.CurrentValue;
            }
            else
            {
                combo.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Updates the <see cref="TextBlock"/>'s for an attribute
        /// </summary>
        /// <param name="control">Control to update from <paramref name="attribute"/></param>
        /// <param name="attribute">Attribute that provides values for <paramref name="control"/></param>
        /// <param name="unitsControl">TextBlock that contains the units for control</param>
        /// <remarks>
        /// Typically used for attributes that support values within a given range (Minimum - Maximum).
        /// </remarks>
        internal static void UpdateControlFromModel(TextBlock control, TextBlock unitsControl, IIntegerAttribute attribute)
        {
            Verifier.VerifyArgumentIsNotNull(control, "control");
            Verifier.VerifyArgumentIsNotNull(unitsControl, "unitsControl");
            if (IsAttributeDrawable(attribute))
            {
                // Formatted with the current culture. The units come from Units.Units, not
                // Units.ToString().
                control.Text = string.Format(CultureInfo.CurrentCulture, "{0}", attribute.CurrentValue);
                unitsControl.Text = attribute.Units.Units;
            }
            else
            {
                control.Text = String.Empty;
                unitsControl.Text = String.Empty;
            }
        }

        /// <summary>
        /// Updates the <see cref="DigitControl"/> for an attribute
        /// </summary>
        /// <param name="control">Control to initalize from <paramref name="attribute"/></param>
        /// <param name="attribute">Attribute that provides values for <paramref name="control"/></param>
        internal static void InitializeControlFromModel(DigitControl control, IDoubleAttribute attribute)
        {
            // Sets units and accepted entry prefixes only; range and value come from
            // UpdateControlFromModel.
            Verifier.VerifyArgumentIsNotNull(control, "control");
            Verifier.VerifyArgumentIsNotNull(attribute, "attribute");
            control.Units = attribute.Units.Units;
            control.UpdateSupportedMetricPrefixes(attribute.Units.SupportedEntryPrefixes, MetricPrefix.Unspecified);
        }

        /// <summary>
        /// Update the <see cref="ComboBox"/> control text, value, and enabled state from the 
        /// <see cref="IAnalogChannelSource"/> supported and current values
        /// </summary>
        /// <param name="comboBox"><see cref="ComboBox"/> to update</param>
        /// <param name="channelSource"><see cref="IAnalogChannelSource"/> to use to update <paramref name="comboBox"/></param>
        internal static void UpdateControlFromModel(ComboBox comboBox, IAnalogChannelSource channelSource)
        {
            // An unavailable terminal leaves the combo's items and selection as they were.
            if (channelSource.Terminal.Available)
            {
                // Lazy query: each enumeration creates new MsoAnalogChannelTerminal objects.
                // Selection therefore goes through SelectedValuePath by terminal value rather than
                // by object identity.
                var inputs = channelSource.Terminal.SupportedEnumValuePairs
                                    .Select(kvp => new MsoAnalogChannelTerminal(kvp.Key, kvp.Value));
                comboBox.DisplayMemberPath = MsoAnalogChannelTerminal.NamePropertyName;
                comboBox.SelectedValuePath = MsoAnalogChannelTerminal.TerminalPropertyName;
                comboBox.ItemsSource = inputs;
                comboBox.SelectedValue = channelSource.Terminal.CurrentValue;
            }
        }

        /// <summary>
        /// Update the <see cref="IAnalogChannelSource"/> current value from the comboBox text
        /// </summary>
        /// <param name="channelSource"><see cref="IAnalogChannelSource"/> to update from <paramref name="comboBox"/></param>
        /// <param name="comboBox"><see cref="ComboBox"/> to use to update <paramref name="channelSource"/></param>
        /// <param name="updateAction">
        /// Controls whether the method immediately updates the supplied <paramref name="channelSource"/>; if non-null, 
        /// the method constructs the desired new input channel and passes it to the supplied <see cref="System.Action"/> 
        /// instance with the expectation that the action perform the attribute update
        /// </param>
        internal static void UpdateModelFromControl(IAnalogChannelSource channelSource, ComboBox comboBox, Action<AnalogChannelName> updateAction = null)
        {
            if (IsAttributeControllable(channelSource.Terminal))
            {
                // SelectedValue is the terminal value, through the SelectedValuePath set when
                // populating.
                var newChannelName = (AnalogChannelName)comboBox.SelectedValue;
                // A supplied updateAction replaces the direct write and is called only when the
                // terminal is controllable.
                if (updateAction != null)
                {
                    updateAction(newChannelName);
                }
                else
                {
                    channelSource.Terminal.CurrentValue = newChannelName;
                }
            }
        }

        /// <summary>
        /// Updates the <see cref="TextBlock"/> control per the values of the attribute and <paramref name="unavailableAction"/>
        /// </summary>
        /// <param name="attributeAccessor">
        /// <see cref="IAttribute"/> to use to update and <see cref="FrameworkElement"/> control to update
        /// </param>
        /// <param name="valueIfNotAvailable">
        /// Value to set the control to if the attribute is not available
        /// </param>
        /// <param name="unavailableAction">
        /// <see cref="UnavailableControlAction"/> to perform to control visibility/enabledness 
        /// if the attribute is unavailable</param>
        private static void UpdateControlFromModel(AttributeTextAccessor attributeAccessor, string valueIfNotAvailable,
            UnavailableControlAction unavailableAction)
        {
            // When available, the text is refreshed and the chosen unavailable action is undone:
            // Visible for Hide or Collapse, enabled for Disable. DoNothing touches neither.
            if (IsAttributeDrawable(attributeAccessor.Attribute))
            {
                attributeAccessor.SetText(attributeAccessor.Value);
                // perform applicable action for available and unavailable control
                if (unavailableAction == UnavailableControlAction.Hide ||
                    unavailableAction == UnavailableControlAction.Collapse)
                {
                    attributeAccessor.Control.Visibility = Visibility.Visible;
                }
                else if (unavailableAction == UnavailableControlAction.Disable)
                {
                    attributeAccessor.Control.IsEnabled = true;
                }
            }
            else
            {
                // perform applicable action for unavailable control
                if (unavailableAction == UnavailableControlAction.Hide)
                {
                    attributeAccessor.Control.Visibility = Visibility.Hidden;
                }
                else if (unavailableAction == UnavailableControlAction.Collapse)
                {
                    attributeAccessor.Control.Visibility = Visibility.Collapsed;
                }
                else if (unavailableAction == UnavailableControlAction.Disable)
                {
                    attributeAccessor.Control.IsEnabled = false;
                }

                // A null fallback keeps the last shown text.
                if (valueIfNotAvailable != null)
                {
                    attributeAccessor.SetText(valueIfNotAvailable);
                }
            }
        }
        
        /// <summary>
        /// View object for presenting MsoAnalogChannelTerminal as a human-readable channel terminal
        /// </summary>
        private sealed class MsoAnalogChannelTerminal
        {
            /// <summary>
            /// These strings are used as DisplayMemberPath and SelectedValuePath, so they must
            /// match the property names below exactly. Renaming a property without them breaks the
            /// bindings with no compile error.
            /// </summary>
            internal const string TerminalPropertyName = "Terminal";
            internal const string NamePropertyName = "Name";

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="terminal"><see cref="AnalogChannelName"/></param>
            /// <param name="name"><see cref="String"/></param>
            internal MsoAnalogChannelTerminal(
                AnalogChannelName terminal,
                string name)
            {
                Terminal = terminal;
                Name = name;
            }

            public AnalogChannelName Terminal { get; private set; }

            public string Name { get; private set; }
        }

        /// <summary>
        /// Helper class that allows updating of generic controls without creating
        /// type-specific <see cref="UpdateControlFromModel"/> overloads.
        /// </summary>
        /// <remarks>
        /// This class constructs itself using a <see cref="FrameworkElement"/> and 
        /// an <see cref="IAttribute"/> for which it creates a new <see cref="Action"/>
        /// for the former, and a new <see cref="Func{T, TResult}"/> wrapper for the
        /// latter.  Then it can normalize any attribute type to its string value
        /// without creating new attribute-specific overloads.
        /// </remarks>
        private sealed class AttributeTextAccessor
        {
            /// <summary>
            /// The value is read through the delegate on every call, so Value reflects the
            /// attribute at read time, not at construction.
            /// </summary>
            private Func<string> attributeValue;
            private Action<string> textSetter;

            /// <summary>
            /// Private constructor
            /// </summary>
            private AttributeTextAccessor()
            {
            }

            /// <summary>
            /// Gets the current value of the <see cref="IAttribute"/> as a string
            /// </summary>
            internal string Value
            {
                get
                {
                    return attributeValue();
                }
            }

            /// <summary>
            /// Gets the <see cref="IAttribute"/>
            /// </summary>
            internal IAttribute Attribute { get; private set; }

            /// <summary>
            /// Gets the <see cref="FrameworkElement"/>
            /// </summary>
            internal FrameworkElement Control { get; private set; }

            /// <summary>
            /// Creates a new <see cref="AttributeTextAccessor"/> from an <see cref="IEnumAttribute{TEnumType}"/>
            /// and its <see cref="FrameworkElement"/>
            /// </summary>
            /// <typeparam name="TEnumType">The underlying type of <paramref name="attribute"/></typeparam>
            /// <param name="attribute"><see cref="IEnumAttribute{TEnumType}"/> to use to update <paramref name="control"/></param>
            /// <param name="control"><see cref="FrameworkElement"/> to update</param>
            /// <returns>Newly constructed <see cref="AttributeTextAccessor"/></returns>
            [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "overriding is fine")]
            internal static AttributeTextAccessor FromAttributeAndControl<TEnumType>(IEnumAttribute<TEnumType> attribute, FrameworkElement control)
            {
                AttributeTextAccessor accessor = new AttributeTextAccessor();
                accessor.attributeValue = () => attribute.CurrentValueAsString;
                accessor.Attribute = attribute;
                accessor.SetControl(control);
                return accessor;
            }

            /// <summary>
            /// Creates a new <see cref="AttributeTextAccessor"/> from an <see cref="IStringAttribute"/>
            /// and its <see cref="FrameworkElement"/>
            /// </summary>
            /// <param name="attribute"><see cref="IStringAttribute"/> to use to update <paramref name="control"/></param>
            /// <param name="control"><see cref="FrameworkElement"/> to update</param>
            /// <returns>Newly constructed <see cref="AttributeTextAccessor"/></returns>
            [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "overriding is fine")]
            internal static AttributeTextAccessor FromAttributeAndControl(IStringAttribute attribute, FrameworkElement control)
            {
                AttributeTextAccessor accessor = new AttributeTextAccessor();
                accessor.attributeValue = () => attribute.CurrentValue;
                accessor.Attribute = attribute;
                accessor.SetControl(control);
                return accessor;
            }

            /// <summary>
            /// Creates a new <see cref="AttributeTextAccessor"/> from an <see cref="IDoubleAttribute"/>
            /// and its <see cref="FrameworkElement"/>
            /// </summary>
            /// <param name="attribute"><see cref="IDoubleAttribute"/> to use to update <paramref name="control"/></param>
            /// <param name="control"><see cref="FrameworkElement"/> to update</param>
            /// <returns>Newly constructed <see cref="AttributeTextAccessor"/></returns>
            [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "overriding is fine")]
            internal static AttributeTextAccessor FromAttributeAndControl(IDoubleAttribute attribute, FrameworkElement control)
            {
                AttributeTextAccessor accessor = new AttributeTextAccessor();
                accessor.attributeValue = () => attribute.FormattedValueWithUnits;
                accessor.Attribute = attribute;
                accessor.SetControl(control);
                return accessor;
            }

            /// <summary>
            /// Creates a new <see cref="AttributeTextAccessor"/> from an <see cref="IDateTimeAttribute"/>
            /// and its <see cref="FrameworkElement"/>
            /// </summary>
            /// <param name="attribute"><see cref="IDateTimeAttribute"/> to use to update <paramref name="control"/></param>
            /// <param name="control"><see cref="FrameworkElement"/> to update</param>
            /// <returns>Newly constructed <see cref="AttributeTextAccessor"/></returns>
            [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "overriding is fine")]
            internal static AttributeTextAccessor FromAttributeAndControl(IDateTimeAttribute attribute, FrameworkElement control)
            {
                AttributeTextAccessor accessor = new AttributeTextAccessor();
                accessor.attributeValue = () => attribute.CurrentValueAsString;
                accessor.Attribute = attribute;
                accessor.SetControl(control);
                return accessor;
            }

            /// <summary>
            /// Calls the text setter delegate with provided string
            /// </summary>
            /// <param name="newText">Text to set</param>
            internal void SetText(string newText)
            {
                textSetter(newText);
            }

            /// <summary>
            /// Sets the <see cref="FrameworkElement"/> <see cref="Control"/> and <see cref="textSetter"/> delegate
            /// </summary>
            /// <param name="control"></param>
            private void SetControl(FrameworkElement control)
            {
                Control = control;
                // Only TextBlock and TextBox receive text. Any other control gets a no-op setter,
                // while the caller still applies visibility and enabled state.
                if (control is TextBlock)
                {
                    textSetter = newText => { ((TextBlock)control).Text = newText; };
                }
                else if (control is TextBox)
                {
                    textSetter = newText => { ((TextBox)control).Text = newText; };
                }
                else
                {
                    // unsupported control, do nothing
                    textSetter = newText => { };
                }
            }
        }

        /// <summary>
        /// Test if an <see cref="IAttribute"/> is both available and controllable.
        /// If an attribute is not available, or is not controllable, then we cannot
        /// plan on actually using this attribute to control any values.
        /// </summary>
        /// <param name="attribute"><see cref="IAttribute"/> whose <see cref="IAttribute.Available"/> and <see cref="IAttribute.Access"/> are being tested</param>
        /// <returns>true if the attribute is available and controllable; false otherwise</returns>
        public static bool IsAttributeControllable(IAttribute attribute)
        {
            // Only ReadWrite access counts; any other access value makes these helpers treat the
            // attribute as not controllable.
            return (attribute != null) && (attribute.Available) &&
                (attribute.Access == AttributeAccess.ReadWrite);
        }

        /// <summary>
        /// Test if an <see cref="IAttribute"/> is available.
        /// Absence makes rendering it as an UI element pointless.
        /// </summary>
        /// <param name="attribute"><see cref="IAttribute"/> whose <see cref="IAttribute.Available"/> is being tested</param>
        /// <returns>true if the attribute is available; false otherwise</returns>
        public static bool IsAttributeDrawable(IAttribute attribute)
        {
            // Access is not checked, so read-only attributes are still drawable.
            return (attribute != null) && (attribute.Available);
        }

        /// <summary>
        /// Sets the <see cref="Visibility"/> of a control based on whether an attribute exists
        /// </summary>
        /// <param name="attribute"><see cref="IAttribute"/> being tested</param>
        /// <returns>The <see cref="Visibility"/> of the attribute: <see cref="Visibility.Collapsed"/> if null or <see cref="Visibility.Visible"/> otherwise</returns>
        public static System.Windows.Visibility GetControlVisibility(IAttribute attribute)
        {
            // Depends only on null: an unavailable attribute still yields Visible.
            System.Windows.Visibility attributeVisibility = (attribute != null) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            return attributeVisibility;
        }

        /// <summary>
        /// Determines whether an attribute exists and has a valid, non-"Off" value, which determines the "truthiness" of the attribute.
        /// </summary>
        /// <param name="nullOffset"> A <see cref="DmmNullOffset"/> value to evaluate. </param>
        /// <returns> <c>false</c> if <paramref name="nullOffset"/> is <see cref="DmmNullOffset.Off"/>; 
        /// <c>true</c> if it is <see cref="DmmNullOffset.On"/> </returns>
        public static bool BooleanValueFromNullOffset(DmmNullOffset nullOffset)
        {
            // Any value other than Off counts as true.
            return nullOffset != DmmNullOffset.Off;
        }

        /// <summary>
        /// Creates a new <see cref="DmmNullOffset"/> value from the "truthiness" of a boolean value.
        /// </summary>
        /// <param name="value"> The boolean value to evaluate. </param>
        /// <returns> <see cref="DmmNullOffset.Off"/> if <paramref name="value"/> was <c>false</c>, 
        /// <see cref="DmmNullOffset.On"/> if <paramref name="value"/> is <c>true</c>. </returns>
        public static DmmNullOffset NewNullOffsetFromBooleanValue(bool value)
        {
            return value ? DmmNullOffset.On : DmmNullOffset.Off;
        }

        /// <summary>
        /// A helper method to create the "Null" display used by the DMM instrument driver.
        /// </summary>
        /// <param name="digitsBeforeDecimal">
        /// The number of digits before the decimal in a normal display, which is the number of digits 
        /// reported by <see cref="IDigitalMultimeterAttributes.NumberOfDigits" /> minus the 
        /// <see cref="IDigitalMultimeterAttributes.DigitsOfPrecision"/>.
        /// </param>
        /// <param name="digitsOfPrecision"> The number of precise digits in a normal display. </param>
        /// <returns> A string which represents the DMM's null display. </returns>
        internal static string CreateNullValueString(int digitsBeforeDecimal, int digitsOfPrecision)
        {
            // Examples with '.' as the separator: (2, 3) gives --.---, (0, 2) gives -.--, and (3,
            // 0) gives ---. The separator follows the current culture, e.g. --,--- where it is a
            // comma. With precision digits, a digitsBeforeDecimal below 1 is raised to 1. Without
            // them, a negative digitsBeforeDecimal makes PadLeft throw.
            if (digitsOfPrecision > 0)
            {
                // technically, a DMM displays '0.' for the before decimal if there are precise digits, 
                // so don't allow the before decimal digits to be zero, even if they really are zero
                digitsBeforeDecimal = Math.Max(1, digitsBeforeDecimal);

                return String.Format(
                    CultureInfo.CurrentCulture, 
                    "{0}{1}{2}", 
                    String.Empty.PadLeft(digitsBeforeDecimal, '-'),
                    CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator,
                    String.Empty.PadLeft(digitsOfPrecision, '-'));
            }
            else
            {
                // no precise digits, so we just have the before decimal digits
                return String.Empty.PadLeft(digitsBeforeDecimal, '-');
            }
        }
    }
}
