using System;
using System.Globalization;
using System.Linq;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The values of the 1-2-5 scales and their display names.</summary>
    internal static class MsoScales
    {
        private static readonly double[] Mantissa = { 1, 2, 5 };

        /// <summary>The value of step <paramref name="index"/> of a 1-2-5 sequence starting at <paramref name="first"/>.</summary>
        internal static double Step(double first, int index) => first * Mantissa[index % 3] * Math.Pow(10, index / 3);

        internal static double Volts(VoltsPerDivision value) => Step(1e-3, (int)value);

        internal static double Seconds(TimePerDivision value) => Step(1e-9, (int)value);

        /// <summary>The supported values of <typeparamref name="T"/> between two values, each named with its units.</summary>
        internal static (T, string)[] Pairs<T>(Func<T, double> value, string units, T first, T last)
            where T : struct, Enum =>
            Enum.GetValues<T>().Where(v => Convert.ToInt32(v) >= Convert.ToInt32(first) && Convert.ToInt32(v) <= Convert.ToInt32(last))
                .Select(v => (v, Format(value(v), units))).ToArray();

        internal static string Format(double value, string units)
        {
            string[] prefixes = { "n", "\u00b5", "m", "", "k" };
            int power = Math.Clamp((int)Math.Floor(Math.Log10(Math.Abs(value)) / 3) + 3, 0, prefixes.Length - 1);
            return (value / Math.Pow(1000, power - 3)).ToString("0.###", CultureInfo.CurrentCulture) + " " + prefixes[power] + units;
        }
    }
}
