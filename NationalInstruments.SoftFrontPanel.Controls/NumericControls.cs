/*
 * Two numeric entry controls and the rules one of them applies to typed text. DigitControl keeps
 * its own double, clamps every new value to Range in SetValue, and raises ValueChanged only for
 * changes the user made by key, wheel or committed text. DigitPicker builds on
 * NumericTextBoxDouble and screens each typed character, paste and Ctrl shortcut before the text
 * box takes it. Refused input shows a tooltip warning for three seconds. DigitEntryRules does the
 * per-character checks for both typing and pasting, inserting accepted characters one at a time so
 * that later characters are judged against earlier ones.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using NationalInstruments.Controls;
using NationalInstruments.SoftFrontPanel.Controls.Numerics;
using NationalInstruments.SoftFrontPanel.Controls.Numerics.Common;
using Strings = NationalInstruments.SoftFrontPanel.Resources.Strings;

namespace NationalInstruments.SoftFrontPanel.Controls
{
    /// <summary>
    /// Shows a value digit by digit; the arrow keys and the mouse wheel step it by <see cref="MinimumValueChange"/>,
    /// and typed text is taken on Enter or when focus leaves.
    /// </summary>
    public class DigitControl : UserControl
    {
        /// <summary>
        /// The whole visual of the control; its text is rewritten from the stored value on every
        /// SetValue.
        /// </summary>
        private readonly TextBox textBox = new TextBox();
        /// <summary>
        /// The stored value; it is always the clamped result, never the raw text.
        /// </summary>
        private double value;

        public DigitControl()
        {
            Content = textBox;
            textBox.KeyDown += OnTextBoxKeyDown;
            textBox.LostFocus += (sender, e) => CommitText();
            // Math.Sign turns any wheel delta into one step up or down, so a large notch still
            // moves a single step.
            textBox.MouseWheel += (sender, e) => Step(Math.Sign(e.Delta));
        }

        /// <summary>Brings the shown value within <see cref="Range"/> after the range changed.</summary>
        public void CheckRange()
        {
            // Passing fromUser false clamps and redraws without raising ValueChanged.
            SetValue(value, false);
        }

        public event EventHandler<ValueChangedEventArgs<double>> ValueChanged;

        public Range<double> Range { get; set; }

        public double Value
        {
            get { return value; }
            // Programmatic sets are clamped the same way but raise no ValueChanged, so bound code
            // is not told about its own writes.
            set { SetValue(value, false); }
        }

        public string Units { get; set; }

        public int DigitsToDisplay { get; set; } = 6;

        /// <summary>The smallest step of the value; 0 for one step of the last shown digit.</summary>
        public double MinimumValueChange { get; set; }

        /// <summary>Sets the metric prefixes the user may type after the number.</summary>
        public void UpdateSupportedMetricPrefixes(System.Collections.Generic.IEnumerable<Model.MetricPrefix> prefixes, Model.MetricPrefix defaultPrefix)
        {
            // The tooltip lists the prefix names joined by spaces, e.g. "Milli None Kilo".
            textBox.ToolTip = string.Join(" ", prefixes.Select(prefix => prefix.ToString()));
            textBox.Tag = defaultPrefix;
        }

        private void SetValue(double newValue, bool fromUser)
        {
            if (Range != null)
            {
                // Clamps into [Minimum, Maximum]; with Range 0 to 10, setting 12 stores 10 and
                // setting -3 stores 0.
                newValue = Math.Max(Range.Minimum, Math.Min(Range.Maximum, newValue));
            }
            double oldValue = value;
            value = newValue;
            textBox.Text = DisplayText(newValue);
            // Also suppressed when clamping leaves the value unchanged, e.g. stepping up while
            // already at Maximum.
            if (fromUser && oldValue != newValue)
            {
                ValueChanged?.Invoke(this, new ValueChangedEventArgs<double>(oldValue, newValue, PropertyChangeSource.User));
            }
        }

        /// <summary>The text the box shows for <paramref name="shownValue"/>.</summary>
        private string DisplayText(double shownValue) => EngineeringFormat.Format(shownValue, DigitsToDisplay) + Units;

        private void Step(int direction)
        {
            // A positive MinimumValueChange wins; with 0.5 and a value of 2, one Up gives 2.5, or
            // 2.2 if Range.Maximum is 2.2.
            double step = MinimumValueChange > 0 ? MinimumValueChange : EngineeringFormat.LastDigitStep(value, DigitsToDisplay);
            SetValue(value + direction * step, true);
        }

        private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Step(e.Key == Key.Up ? 1 : -1);
                e.Handled = true;
            }
            else if (e.Key == Key.Enter)
            {
                CommitText();
                e.Handled = true;
            }
        }

        private void CommitText()
        {
            // Unedited text is not parsed again, so leaving focus keeps the stored value instead
            // of the value read back from its display.
            if (textBox.Text == DisplayText(value))
            {
                return;
            }
            double parsed;
            // Strips a trailing unit before parsing, so "12.5V" with Units "V" is parsed as
            // "12.5".
            string text = Units != null && textBox.Text.EndsWith(Units, StringComparison.Ordinal)
                ? textBox.Text.Substring(0, textBox.Text.Length - Units.Length) : textBox.Text;
            // A failed parse sets the old value again, which restores its display text and raises
            // nothing because old and new are equal.
            SetValue(EngineeringFormat.TryParse(text, out parsed) ? parsed : value, true);
        }
    }

    /// <summary>
    /// A numeric text box that checks typed and pasted text as it is entered and warns about what it refuses:
    /// text that is not a number, too many digits, a minus sign that is repeated, misplaced or not allowed.
    /// </summary>
    public class DigitPicker : NumericTextBoxDouble, IDigitPickerDebugTests
    {
        /// <summary>Most significant digits a double holds.</summary>
        private const int MaximumDigits = 15;

        private readonly ToolTip warning = new ToolTip { Placement = PlacementMode.Bottom };
        /// <summary>
        /// Restarted by each warning, so the tooltip closes three seconds after the latest one.
        /// </summary>
        private readonly DispatcherTimer warningTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };

        public DigitPicker()
        {
            warning.PlacementTarget = this;
            warningTimer.Tick += (sender, e) => { warningTimer.Stop(); warning.IsOpen = false; };
            TextBox.PreviewTextInput += OnTextInput;
            DataObject.AddPastingHandler(TextBox, OnPasting);
            // handledEventsToo is true so Ctrl shortcuts are still seen after the inner text box
            // has handled the key.
            AddHandler(Keyboard.PreviewKeyDownEvent, new KeyEventHandler(OnPreviewKeyDownForShortcuts), true);
        }

        /// <summary>Gets the value brought within Range.</summary>
        public double CoercedValue
        {
            // Clamps without changing Value; with Range -5 to 5 and Value 8 this gives 5.
            get { return Range == null ? Value : Math.Max(Range.Minimum, Math.Min(Range.Maximum, Value)); }
        }

        /// <summary>Sets <paramref name="newValue"/> if the range holds it, else calls <paramref name="onOutOfRange"/>.</summary>
        public bool TryUpdateValue(double newValue, Action onOutOfRange)
        {
            // Both bounds are inclusive, and a null Range accepts any value.
            if (Range != null && (newValue < Range.Minimum || newValue > Range.Maximum))
            {
                onOutOfRange?.Invoke();
                return false;
            }
            Value = newValue;
            return true;
        }

        void IDigitPickerDebugTests.ShowWarning(string message)
        {
            ShowWarning(message);
        }

        private bool NegativeAllowed
        {
            // A Range starting at 0 or above forbids the minus sign.
            get { return Range == null || Range.Minimum < 0; }
        }

        private void OnTextInput(object sender, TextCompositionEventArgs e)
        {
            string message = DigitEntryRules.Check(TextBox.Text, TextBox.SelectionStart, TextBox.SelectionLength, e.Text,
                NegativeAllowed, MaximumDigits);
            if (message != null)
            {
                // Marking the input handled keeps the characters out of the text box.
                e.Handled = true;
                ShowWarning(message);
            }
        }

        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            double pasted;
            string text = e.DataObject.GetData(DataFormats.UnicodeText) as string;
            // Tried in order: text that does not parse as a number, then the digit total with the
            // selection replaced, e.g. 12 existing digits plus a pasted "4567" gives 16 > 15, then
            // the per-character rules on the trimmed text.
            string message = text == null || !double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out pasted)
                ? Strings.UnableToPasteText
                : DigitEntryRules.CountDigits(TextBox.Text.Remove(TextBox.SelectionStart, TextBox.SelectionLength) + text) > MaximumDigits
                ? Strings.MaximumDigitsReached
                : DigitEntryRules.Check(TextBox.Text, TextBox.SelectionStart, TextBox.SelectionLength, text.Trim(), NegativeAllowed, MaximumDigits);
            if (message != null)
            {
                // Cancelling leaves the text box unchanged.
                e.CancelCommand();
                ShowWarning(message);
            }
        }

        private void OnPreviewKeyDownForShortcuts(object sender, KeyEventArgs e)
        {
            bool control = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            // Ctrl pressed on its own passes, and only Ctrl with C, V, X, A or Z is let through;
            // Ctrl+Y, for example, is blocked and warned about.
            if (control && e.Key != Key.LeftCtrl && e.Key != Key.RightCtrl && e.Key != Key.C && e.Key != Key.V
                && e.Key != Key.X && e.Key != Key.A && e.Key != Key.Z)
            {
                e.Handled = true;
                ShowWarning(Strings.ShortcutNotAvailableOrRecognized);
            }
        }

        private void ShowWarning(string message)
        {
            warning.Content = message;
            warning.IsOpen = true;
            // Stop before Start resets the interval when a warning is already showing.
            warningTimer.Stop();
            warningTimer.Start();
        }
    }
}

namespace NationalInstruments.SoftFrontPanel.Controls.Numerics
{
    /// <summary>The rules for text typed into a <see cref="DigitPicker"/>.</summary>
    internal static class DigitEntryRules
    {
        /// <summary>Returns the warning for inserting <paramref name="input"/>, or null if it may be inserted.</summary>
        internal static string Check(string text, int caret, int selectionLength, string input, bool negativeAllowed, int maximumDigits)
        {
            // Judged against the text as it will be once the selection is replaced by the input.
            string remaining = text.Remove(caret, selectionLength);
            foreach (char c in input)
            {
                string message = null;
                // The minus rules in order: forbidden by range, already present, then not at
                // position 0.
                if (c == '-')
                {
                    message = !negativeAllowed ? Strings.NegativeNumbersNotValid
                        : remaining.Contains('-') ? Strings.AlreadyContainsMinus
                        : caret != 0 ? Strings.MinusMustBeAtFront
                        : null;
                }
                else if (char.IsDigit(c) && CountDigits(remaining) >= maximumDigits)
                {
                    // The culture's separator, e.g. "." or ",", decides whether the caret is after
                    // the decimal point.
                    string separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                    int decimalIndex = remaining.IndexOf(separator, StringComparison.Ordinal);
                    // The message follows the caret: at the end, after the separator, or otherwise
                    // before it.
                    message = caret >= remaining.Length ? Strings.CannotAddMoreDigitsPastEnd
                        : decimalIndex >= 0 && caret > decimalIndex ? Strings.CannotAddMoreDigitsAfterDecimal
                        : Strings.CannotAddMoreDigitsBeforeDecimal;
                }
                if (message != null)
                {
                    return message;
                }
                // Each accepted character is inserted and the caret moves on, so pasting "--" at 0
                // fails on the second minus.
                remaining = remaining.Insert(caret++, c.ToString());
            }
            return null;
        }

        internal static int CountDigits(string text)
        {
            return text.Count(char.IsDigit);
        }
    }
}
