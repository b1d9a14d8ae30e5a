/*
 * Numeric attributes that keep a valid range. A value the user sets passes through Coerce, which
 * clamps it into Minimum to Maximum, while the owner can still write any value with Update.
 * SetRange moves the bounds and pulls the current value inside them. DoubleAttribute also builds
 * display text: Prefix picks a metric prefix from the units, and FormattedValue scales the value
 * by it and pads it to about NumberOfDigits significant digits.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Numerics;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A numeric attribute with a valid range; values set are clamped into it, NaN is refused.</summary>
    public abstract class NumericAttribute<T> : ValueAttribute<T>
        where T : struct, INumber<T>
    {
        protected NumericAttribute(Action<IAttribute> changed, T value, T minimum, T maximum, AttributeUnits units)
            : base(changed, value)
        {
            Minimum = minimum;
            Maximum = maximum;
            Units = units ?? AttributeUnits.Empty;
        }

        public T Minimum { get; private set; }

        public T Maximum { get; private set; }

        public AttributeUnits Units { get; internal set; }

        /// <summary>Changes the valid range and clamps the current value into it.</summary>
        public void SetRange(T minimum, T maximum)
        {
            // The old range is compared before it is overwritten. Either branch below sends one
            // change notification, because Update already raises OnChanged itself.
            bool rangeChanged = Minimum != minimum || Maximum != maximum;
            Minimum = minimum;
            Maximum = maximum;
            var value = CurrentValue;
            if (Coerce(ref value) && value != CurrentValue)
            {
                Update(value);
            }
            else if (rangeChanged)
            {
                OnChanged();
            }
        }

        protected override bool Coerce(ref T value)
        {
            // This can only be true for floating types. A long is never NaN, so an integer value
            // is always clamped and accepted.
            if (T.IsNaN(value))
            {
                return false;
            }
            value = T.Clamp(value, Minimum, Maximum);
            return true;
        }
    }

    public class IntegerAttribute : NumericAttribute<long>, IIntegerAttribute
    {
        public IntegerAttribute(Action<IAttribute> changed, long value, long minimum, long maximum, AttributeUnits units = null)
            : base(changed, value, minimum, maximum, units)
        {
        }
    }

    public class DoubleAttribute : NumericAttribute<double>, IDoubleAttribute
    {
        private bool uncertain;

        public DoubleAttribute(Action<IAttribute> changed, double value, double minimum, double maximum,
            AttributeUnits units = null, string formatString = "G", int numberOfDigits = 4)
            : base(changed, value, minimum, maximum, units)
        {
            FormatString = formatString;
            NumberOfDigits = numberOfDigits;
        }

        public string FormatString { get; }

        public int NumberOfDigits { get; }

        public bool CurrentValueIsUncertain
        {
            get => uncertain;
            set => Set(ref uncertain, value);
        }

        public string FormattedValue
        {
            get
            {
                // Example: 0.0123 with Milli and None accepted uses Milli, so 0.0123 / 10^-3 gives
                // scaled = 12.3.
                double scaled = CurrentValue / Math.Pow(10, (int)Prefix);
                // For 12.3 this is floor(log10 12.3) + 1 = 2 integer digits. Zero, infinity and
                // NaN count as 1, and a fraction like 0.5 also gets 1 through Math.Max.
                int integerDigits = scaled == 0 || !double.IsFinite(scaled) ? 1 : Math.Max(1, (int)Math.Floor(Math.Log10(Math.Abs(scaled))) + 1);
                // With NumberOfDigits 4 and 2 integer digits the format is F2, giving "12.30". A
                // value with 4 or more integer digits gets F0.
                return scaled.ToString("F" + Math.Max(0, NumberOfDigits - integerDigits), CultureInfo.CurrentCulture);
            }
        }

        public string FormattedUnits => AttributeUnits.Symbol(Prefix) + Units.Units;

        public string FormattedValueWithUnits => FormattedValue + " " + FormattedUnits;

        /// <summary>The largest prefix the units accept that is not above the value (else the smallest).</summary>
        private MetricPrefix Prefix
        {
            get
            {
                // Unspecified (int.MinValue) is dropped, and the ascending order makes
                // LastOrDefault find the largest prefix that fits.
                var prefixes = Units.SupportedEntryPrefixes.Where(p => p != MetricPrefix.Unspecified).OrderBy(p => (int)p).ToList();
                double magnitude = Math.Abs(CurrentValue);
                if (prefixes.Count == 0 || magnitude == 0 || !double.IsFinite(magnitude))
                {
                    return MetricPrefix.None;
                }
                // Example: with None and Kilo, 2500 gives Kilo. 0.5 is below every prefix, so it
                // falls back to the first one, None.
                return prefixes.LastOrDefault(p => magnitude >= Math.Pow(10, (int)p), prefixes[0]);
            }
        }
    }
}
