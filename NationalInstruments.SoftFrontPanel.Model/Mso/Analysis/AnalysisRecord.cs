using System;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("VirtualBench.Tests")]

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>An acquired record: samples at a fixed interval, the first taken at <see cref="StartTime"/> (s from the trigger).</summary>
    internal sealed record AnalysisRecord(double[] Samples, double SampleInterval, double StartTime = 0)
    {
        public static readonly AnalysisRecord Empty = new AnalysisRecord(Array.Empty<double>(), 1);

        public int Length => Samples.Length;

        public double TimeOf(int index) => StartTime + index * SampleInterval;

        /// <summary>Gets the value at <paramref name="time"/>, linearly interpolated; NaN outside the record.</summary>
        public double ValueAt(double time)
        {
            double position = (time - StartTime) / SampleInterval;
            if (Length == 0 || double.IsNaN(position) || position < 0 || position > Length - 1)
            {
                return double.NaN;
            }
            int index = Math.Min((int)position, Length - 2);
            if (index < 0)
            {
                return Samples[0];
            }
            double fraction = position - index;
            return Samples[index] + (Samples[index + 1] - Samples[index]) * fraction;
        }
    }
}
