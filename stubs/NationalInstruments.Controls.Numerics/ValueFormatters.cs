// Stand-in for NI Measurement Studio's value formatters.
using System;
using System.Globalization;

namespace NationalInstruments.Controls
{
    /// <summary>Turns values into display text.</summary>
    public abstract class ValueFormatter
    {
        /// <summary>Returns the display text of <paramref name="value"/>.</summary>
        public abstract string Format(double value);
    }

    /// <summary>Formats with a .NET numeric format string.</summary>
    public class GeneralValueFormatter : ValueFormatter
    {
        /// <summary>Creates the formatter.</summary>
        public GeneralValueFormatter(string format)
        {
            FormatString = format;
        }

        /// <summary>The format string (e.g. "F3" or "0.00 V").</summary>
        public string FormatString { get; private set; }

        /// <inheritdoc/>
        public override string Format(double value)
        {
            return value.ToString(FormatString, CultureInfo.CurrentCulture);
        }
    }

    /// <summary>Formats in engineering notation with an SI prefix (e.g. 1.5k, 20m).</summary>
    public class MagnitudeValueFormatter : ValueFormatter
    {
        private const string Prefixes = "fpnµm kMGT";

        /// <inheritdoc/>
        public override string Format(double value)
        {
            if (value == 0 || double.IsNaN(value) || double.IsInfinity(value))
            {
                return value.ToString(CultureInfo.CurrentCulture);
            }

            int exponent = (int)Math.Floor(Math.Log10(Math.Abs(value)) / 3);
            exponent = Math.Max(-5, Math.Min(4, exponent));
            double mantissa = value / Math.Pow(1000, exponent);
            string prefix = exponent == 0 ? string.Empty : Prefixes[exponent + 5].ToString();
            return mantissa.ToString("G4", CultureInfo.CurrentCulture) + prefix;
        }
    }
}
