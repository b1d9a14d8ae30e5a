/*
 * Converts doubles to and from text with an SI prefix from pico to giga, stepping by powers of
 * 1000 and using the current culture's number format.
 */
using System;
using System.Globalization;

namespace NationalInstruments.SoftFrontPanel.Controls.Numerics.Common
{
    /// <summary>Formats and parses numbers with SI prefixes (k, M, m, µ, ...).</summary>
    internal static class EngineeringFormat
    {
        private const string Prefixes = "pnµm kMG";
        private const int UnitIndex = 4;

        internal static string Format(double value, int digits)
        {
            int exponent = value == 0 || double.IsNaN(value) || double.IsInfinity(value)
                ? 0 : (int)Math.Floor(Math.Log10(Math.Abs(value)) / 3);
            // The exponent is clamped to -4..3, the range of the prefix table, so larger or
            // smaller values keep the giga or pico prefix.
            exponent = Math.Max(-UnitIndex, Math.Min(Prefixes.Length - 1 - UnitIndex, exponent));
            double scaled = value / Math.Pow(1000, exponent);
            int integerDigits = Math.Max(1, (int)Math.Floor(Math.Log10(Math.Max(1, Math.Abs(scaled)))) + 1);
            // The decimals fill the rest of the requested digits. For 0.0025 with 3 digits:
            // exponent -1, scaled 2.5, one integer digit, "F2", giving "2.50 m".
            string number = scaled.ToString("F" + Math.Max(0, digits - integerDigits), CultureInfo.CurrentCulture);
            char prefix = Prefixes[exponent + UnitIndex];
            return prefix == ' ' ? number + " " : number + " " + prefix;
        }

        /// <summary>The value of one step of the last digit that <see cref="Format"/> shows.</summary>
        internal static double LastDigitStep(double value, int digits)
        {
            int magnitude = value == 0 ? 0 : (int)Math.Floor(Math.Log10(Math.Abs(value)));
            // For 12340 with 4 digits the magnitude is 4, so the step is 10, which is the 0.01 k
            // of "12.34 k".
            return Math.Pow(10, magnitude - digits + 1);
        }

        internal static bool TryParse(string text, out double value)
        {
            text = text.Trim();
            double multiplier = 1;
            int index = text.Length > 0 ? Prefixes.IndexOf(text[text.Length - 1]) : -1;
            // A trailing prefix letter scales the rest of the text, so "4.7k" parses as 4700. The
            // space slot is excluded, and text with no prefix keeps a multiplier of 1.
            if (index >= 0 && index != UnitIndex)
            {
                multiplier = Math.Pow(1000, index - UnitIndex);
                text = text.Substring(0, text.Length - 1);
            }
            bool parsed = double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
            value *= multiplier;
            return parsed;
        }
    }
}
