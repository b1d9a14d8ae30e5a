// Stand-in for NI Measurement Studio's numeric controls (value kept within its range, ValueChanged raised).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using NationalInstruments.Controls.Numerics;

namespace NationalInstruments.Controls.Primitives
{
    /// <summary>A control that edits a value of <typeparamref name="TValue"/> within a range.</summary>
    public abstract class NumericControl<TValue, TDelta> : Control
    {
        /// <summary>Identifies <see cref="Value"/>.</summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(TValue), typeof(NumericControl<TValue, TDelta>),
            new FrameworkPropertyMetadata(default(TValue), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        /// <summary>Identifies <see cref="Range"/>.</summary>
        public static readonly DependencyProperty RangeProperty = DependencyProperty.Register(
            "Range", typeof(Range<TValue>), typeof(NumericControl<TValue, TDelta>),
            new PropertyMetadata(null, OnRangeChanged));

        private PropertyChangeSource changeSource = PropertyChangeSource.FromManualProgrammaticChange;

        /// <summary>Raised when <see cref="Value"/> changes.</summary>
        public event EventHandler<ValueChangedEventArgs<TValue>> ValueChanged;

        /// <summary>The value, kept within <see cref="Range"/>.</summary>
        public TValue Value
        {
            get { return (TValue)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>The allowed values; null allows all.</summary>
        public Range<TValue> Range
        {
            get { return (Range<TValue>)GetValue(RangeProperty); }
            set { SetValue(RangeProperty, value); }
        }

        /// <summary>Sets <see cref="Value"/> as the user's entry, keeping any binding.</summary>
        protected void SetValueFromUser(TValue value)
        {
            changeSource = PropertyChangeSource.User;
            try
            {
                SetCurrentValue(ValueProperty, value);
            }
            finally
            {
                changeSource = PropertyChangeSource.FromManualProgrammaticChange;
            }
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            return ValueCoercion.Clamp((TValue)value, ((NumericControl<TValue, TDelta>)d).Range);
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (NumericControl<TValue, TDelta>)d;
            control.ValueChanged?.Invoke(control, new ValueChangedEventArgs<TValue>(
                (TValue)e.OldValue, (TValue)e.NewValue, control.changeSource));
        }
    }
}

namespace NationalInstruments.Controls.Numerics
{
    /// <summary>Keeps values within ranges.</summary>
    internal static class ValueCoercion
    {
        internal static T Clamp<T>(T value, Range<T> range)
        {
            if (range == null)
            {
                return value;
            }

            var comparer = Comparer<T>.Default;
            return comparer.Compare(value, range.Minimum) < 0 ? range.Minimum
                : comparer.Compare(value, range.Maximum) > 0 ? range.Maximum
                : value;
        }
    }
}

namespace NationalInstruments.Controls
{
    /// <summary>A text box that edits a number: typed text is taken on Enter or when focus leaves.</summary>
    public class NumericTextBox<T> : Primitives.NumericControl<T, T>
        where T : INumberBase<T>
    {
        private ValueFormatter valueFormatter;

        public NumericTextBox()
        {
            Focusable = false;
            AddVisualChild(TextBox);
            TextBox.KeyDown += (sender, e) => { if (e.Key == Key.Enter) CommitText(); };
            TextBox.LostFocus += (sender, e) => CommitText();
            ValueChanged += (sender, e) => ShowValue();
            ShowValue();
        }

        /// <summary>Formats the value for display.</summary>
        public ValueFormatter ValueFormatter
        {
            get { return valueFormatter; }
            set { valueFormatter = value; ShowValue(); }
        }

        /// <summary>The text box that shows and takes the value.</summary>
        protected TextBox TextBox { get; } = new TextBox();

        /// <summary>
        /// This stub shows only a bare TextBox as its one visual child, so it has no increment or
        /// decrement spin buttons and never steps the value by an interval, unlike Measurement
        /// Studio's numeric text boxes, which show spin buttons by default.
        /// </summary>
        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => TextBox;

        protected override Size MeasureOverride(Size constraint)
        {
            TextBox.Measure(constraint);
            return TextBox.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            TextBox.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        private string FormatValue()
        {
            return ValueFormatter != null ? ValueFormatter.Format(double.CreateChecked(Value)) : Value.ToString(null, CultureInfo.CurrentCulture);
        }

        private void ShowValue()
        {
            TextBox.Text = FormatValue();
        }

        private void CommitText()
        {
            T parsed;
            if (TextBox.Text != FormatValue()
                && T.TryParse(TextBox.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out parsed))
            {
                SetValueFromUser(parsed);
            }
            ShowValue();
        }
    }

    /// <summary>A text box that edits a double.</summary>
    public class NumericTextBoxDouble : NumericTextBox<double>
    {
    }

    /// <summary>A text box that edits a 64-bit integer.</summary>
    public class NumericTextBoxInt64 : NumericTextBox<long>
    {
    }
}
