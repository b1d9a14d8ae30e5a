/*
 * Two WPF controls for instrument channels: a toggle for one GPIO line and a panel for one power
 * supply channel. GpioLineControl is a ToggleButton whose Value mirrors IsChecked; it can be
 * clicked or focused only while its State is Output, and each click raises StateChanged.
 * VpsChannelControl builds its own stack of text blocks and two DigitControl setpoints in its
 * constructor. It re-raises each setpoint's ValueChanged as its own event. It keeps each readback
 * text apart from its units, so setting either one rewrites the shown line.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NationalInstruments.Controls;

namespace NationalInstruments.SoftFrontPanel.Controls
{
    /// <summary>What a GPIO line does.</summary>
    public enum GpioLineState
    {
        Input,
        Output,
    }

    /// <summary>The regulation a power supply channel is in.</summary>
    public enum VpsComplianceMode
    {
        DisabledNoCompliance,
        ConstantVoltage,
        ConstantCurrent,
    }

    /// <summary>One GPIO line: its logic value, which the user can toggle while it is an output.</summary>
    public class GpioLineControl : ToggleButton
    {
        /// <summary>
        /// Set only through State, which also turns hit testing and focus on or off; StateChanged
        /// reports this value as both old and new.
        /// </summary>
        private GpioLineState state;

        /// <summary>Raised when the user changes the line's value.</summary>
        public event EventHandler<ValueChangedEventArgs<GpioLineState>> StateChanged;

        public bool Value
        {
            // An indeterminate IsChecked (null) reads as false.
            get { return IsChecked == true; }
            set { IsChecked = value; }
        }

        public GpioLineState State
        {
            get { return state; }
            set
            {
                state = value;
                // Only outputs can be toggled, by mouse or keyboard.
                IsHitTestVisible = Focusable = value == GpioLineState.Output;
            }
        }

        protected override void OnClick()
        {
            base.OnClick();
            // Both values of the event are the same, unchanged state; the line's new logic value
            // is read from Value, which the ToggleButton base has already flipped before raising
            // the click.
            StateChanged?.Invoke(this, new ValueChangedEventArgs<GpioLineState>(state, state, PropertyChangeSource.User));
        }
    }

    /// <summary>One power supply channel: voltage and current setpoints and readbacks.</summary>
    public class VpsChannelControl : UserControl
    {
        private readonly TextBlock channelName = new TextBlock();
        private readonly TextBlock operatingMode = new TextBlock();
        private readonly TextBlock voltageReadback = new TextBlock();
        private readonly TextBlock amperageReadback = new TextBlock();
        // Setpoints the user types or steps; they report only the user's changes.
        private readonly DigitControl voltageSetpoint = new DigitControl();
        private readonly DigitControl amperageSetpoint = new DigitControl();
        /// <summary>
        /// Kept apart from the shown text, which is empty for DisabledNoCompliance.
        /// </summary>
        private VpsComplianceMode complianceMode;
        /// <summary>
        /// Readback values and units are kept apart from the shown text so either can be changed
        /// later without parsing the other back out.
        /// </summary>
        private string voltageReadbackText, voltageReadbackUnits, amperageReadbackText, amperageReadbackUnits;

        public VpsChannelControl()
        {
            var panel = new StackPanel();
            panel.Children.Add(channelName);
            panel.Children.Add(operatingMode);
            panel.Children.Add(voltageReadback);
            panel.Children.Add(voltageSetpoint);
            panel.Children.Add(amperageReadback);
            panel.Children.Add(amperageSetpoint);
            Content = panel;
            // The args pass through unchanged, but the sender becomes this channel control rather
            // than the inner DigitControl, so one handler can serve several channels.
            voltageSetpoint.ValueChanged += (sender, e) => VoltageSetpointValueChanged?.Invoke(this, e);
            amperageSetpoint.ValueChanged += (sender, e) => AmperageSetpointValueChanged?.Invoke(this, e);
        }

        public event EventHandler<ValueChangedEventArgs<double>> VoltageSetpointValueChanged;

        public event EventHandler<ValueChangedEventArgs<double>> AmperageSetpointValueChanged;

        public string ChannelName
        {
            get { return channelName.Text; }
            set { channelName.Text = value; }
        }

        public Visibility OperatingModeVisibility
        {
            get { return operatingMode.Visibility; }
            set { operatingMode.Visibility = value; }
        }

        public VpsComplianceMode OperatingMode
        {
            get { return complianceMode; }
            set
            {
                complianceMode = value;
                // Any mode other than the two regulated ones shows an empty string; the block
                // still takes its place unless OperatingModeVisibility hides it.
                operatingMode.Text = value == VpsComplianceMode.ConstantVoltage ? NationalInstruments.SoftFrontPanel.Resources.Strings.ConstantVoltage
                    : value == VpsComplianceMode.ConstantCurrent ? NationalInstruments.SoftFrontPanel.Resources.Strings.ConstantCurrent : string.Empty;
            }
        }

        public string VoltageReadback
        {
            get { return voltageReadbackText; }
            // The shown text is the value, a space and the units, e.g. "1.25" with units "V" shows
            // "1.25 V"; with no units yet, only the value and a trailing space show.
            set { voltageReadbackText = value; voltageReadback.Text = value + " " + voltageReadbackUnits; }
        }

        public string VoltageReadbackUnits
        {
            get { return voltageReadbackUnits; }
            // Re-assigns the stored readback so the shown line picks up the new units; readback
            // and units can therefore be set in either order.
            set { voltageReadbackUnits = value; VoltageReadback = voltageReadbackText; }
        }

        public string AmperageReadback
        {
            get { return amperageReadbackText; }
            set { amperageReadbackText = value; amperageReadback.Text = value + " " + amperageReadbackUnits; }
        }

        public string AmperageReadbackUnits
        {
            get { return amperageReadbackUnits; }
            // Same as the voltage units: re-setting the stored readback redraws the line with the
            // new units.
            set { amperageReadbackUnits = value; AmperageReadback = amperageReadbackText; }
        }

        public Range<double> VoltageSetpointRange
        {
            get { return voltageSetpoint.Range; }
            set { voltageSetpoint.Range = value; }
        }

        public Range<double> AmperageSetpointRange
        {
            get { return amperageSetpoint.Range; }
            set { amperageSetpoint.Range = value; }
        }

        public string VoltageSetpointUnits
        {
            get { return voltageSetpoint.Units; }
            set { voltageSetpoint.Units = value; }
        }

        public string AmperageSetpointUnits
        {
            get { return amperageSetpoint.Units; }
            set { amperageSetpoint.Units = value; }
        }

        public double VoltageSetpointValue
        {
            get { return voltageSetpoint.Value; }
            set { voltageSetpoint.Value = value; }
        }

        public double AmperageSetpointValue
        {
            get { return amperageSetpoint.Value; }
            set { amperageSetpoint.Value = value; }
        }

        public bool IsVoltageSetpointEnabled
        {
            get { return voltageSetpoint.IsEnabled; }
            set { voltageSetpoint.IsEnabled = value; }
        }
    }
}
