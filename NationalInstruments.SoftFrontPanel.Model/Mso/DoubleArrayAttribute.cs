/*
 * Stores samples as an array attribute of doubles and adds the largest and smallest of the current
 * value. Both give NaN for an empty array instead of letting Max or Min throw on an empty
 * sequence.
 */
using System;
using System.Linq;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>Samples in volts (or the units of the channel).</summary>
    public interface IDoubleArrayAttribute : IAttribute
    {
        double[] CurrentValue { get; set; }

        int Length { get; }

        /// <summary>Gets the largest sample; NaN when empty.</summary>
        double MaximumValueInArray { get; }

        double MinimumValueInArray { get; }
    }

    public class DoubleArrayAttribute : ArrayAttribute<double>, IDoubleArrayAttribute
    {
        public DoubleArrayAttribute(Action<IAttribute> changed, params double[] value)
            : base(changed, value)
        {
        }

        /// <summary>
        /// Length is checked first, so an empty array gives NaN.
        /// </summary>
        public double MaximumValueInArray => Length == 0 ? double.NaN : CurrentValue.Max();

        public double MinimumValueInArray => Length == 0 ? double.NaN : CurrentValue.Min();
    }
}
