/*
 * Holds one record of a channel: its samples, stride, sample mode, start and spacing. It also
 * keeps the index window of samples between two visible times and, in digital phosphor mode, an
 * intensity image of the samples. Update writes all the values, rebuilds or clears the image and
 * then calls UpdateWindow. UpdateWindow reads only the stored Start, Delta, stride and sample
 * count, so it can also be called alone when just the visible times change.
 */
using System;
using System.Linq;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The waveform attributes of a channel.</summary>
    internal sealed class MsoWaveform : IAnalogWaveform
    {
        internal MsoWaveform(Action<IAttribute> changed)
        {
            Samples = new DoubleArrayAttribute(changed);
            SampleStride = new EnumAttribute<SampleStride>(changed, Model.SampleStride.Decimation,
                (Model.SampleStride.Decimation, "Sample"), (Model.SampleStride.Mean, "Mean"), (Model.SampleStride.PeakDetect, "Peak detect"));
            SampleMode = new EnumAttribute<MsoSampleMode>(changed, MsoSampleMode.SignalSample, AcquisitionSettings.SampleModes);
            Start = new DoubleAttribute(changed, 0, double.MinValue, double.MaxValue);
            Delta = new DoubleAttribute(changed, 1, 0, double.MaxValue);
            VisibleSamplesStartIndex = new IntegerAttribute(changed, 0, 0, long.MaxValue);
            // An end index of -1 with a start of 0 means an empty window until the first update.
            VisibleSamplesEndIndex = new IntegerAttribute(changed, -1, -1, long.MaxValue);
        }

        public DoubleArrayAttribute Samples { get; }

        public EnumAttribute<SampleStride> SampleStride { get; }

        public EnumAttribute<MsoSampleMode> SampleMode { get; }

        public DoubleAttribute Start { get; }

        public DoubleAttribute Delta { get; }

        public IntegerAttribute VisibleSamplesStartIndex { get; }

        public IntegerAttribute VisibleSamplesEndIndex { get; }

        /// <summary>Gets the digital phosphor image of the record: hits per cell of a grid of
        /// <see cref="IntensityColumns"/> times by <see cref="IntensityRows"/> levels (the record's span), scaled to 255;
        /// null unless the sample mode is digital phosphor.</summary>
        public byte[] Intensity { get; private set; }

        internal const int IntensityColumns = 500;

        internal const int IntensityRows = 256;

        IDoubleArrayAttribute IAnalogWaveform.Samples => Samples;

        IEnumAttribute<SampleStride> IAnalogWaveform.SampleStride => SampleStride;

        IEnumAttribute<MsoSampleMode> IAnalogWaveform.SampleMode => SampleMode;

        IDoubleAttribute IAnalogWaveform.Start => Start;

        IDoubleAttribute IAnalogWaveform.Delta => Delta;

        IIntegerAttribute IAnalogWaveform.VisibleSamplesStartIndex => VisibleSamplesStartIndex;

        IIntegerAttribute IAnalogWaveform.VisibleSamplesEndIndex => VisibleSamplesEndIndex;

        /// <summary>Writes new samples, in ticks from the trigger, visible between two times.</summary>
        internal void Update(double[] samples, SampleStride stride, MsoSampleMode mode, double start, double delta,
            double visibleStart, double visibleEnd)
        {
            Samples.Update(samples);
            SampleStride.Update(stride);
            SampleMode.Update(mode);
            Start.Update(start);
            Delta.Update(delta);
            // The image is recomputed from each new record; any other mode drops it.
            Intensity = mode == MsoSampleMode.DigitalPhosphor ? IntensityOf(samples) : null;
            UpdateWindow(visibleStart, visibleEnd);
        }

        private static byte[] IntensityOf(double[] samples)
        {
            // A row-major grid indexed as row × 500 + column, with row 0 holding the lowest
            // values.
            var hits = new int[IntensityColumns * IntensityRows];
            if (samples.Length == 0)
            {
                // An empty record gives an all-zero image; Min and Max would throw on an empty
                // array.
                return new byte[hits.Length];
            }
            // The epsilon floor keeps a flat record from dividing by zero; all of its samples then
            // land in row 0.
            double minimum = samples.Min(), span = Math.Max(samples.Max() - minimum, double.Epsilon);
            for (int i = 0; i < samples.Length; i++)
            {
                // Spreads the samples evenly over the 500 columns, and the long product avoids int
                // overflow on long records. With 1000 samples, sample 999 goes to column 499.
                int column = (int)((long)i * IntensityColumns / samples.Length);
                // The maximum sample maps to exactly 256, so it is capped into the top row, 255.
                int row = (int)Math.Min(IntensityRows - 1, (samples[i] - minimum) / span * IntensityRows);
                hits[row * IntensityColumns + column]++;
            }
            int most = hits.Max();
            // Every cell is scaled against the fullest one, which becomes 255. At least one cell
            // is non-zero here, so most is never zero; integer division rounds down.
            return hits.Select(count => (byte)(count * 255 / most)).ToArray();
        }

        /// <summary>Updates the indices of the samples between two times in ticks.</summary>
        internal void UpdateWindow(double visibleStart, double visibleEnd)
        {
            // The number of points in the record: the sample count divided by the stride's numeric
            // value.
            long count = Samples.Length / (int)SampleStride.CurrentValue;
            // Finds the indices of the visible times relative to the record start, rounded
            // outwards. With Start 0, Delta 10 and visible times 25 to 55, first is 2 and last is
            // 6.
            long first = (long)Math.Clamp(Math.Floor((visibleStart - Start.CurrentValue) / Delta.CurrentValue), 0, count);
            long last = (long)Math.Clamp(Math.Ceiling((visibleEnd - Start.CurrentValue) / Delta.CurrentValue), -1, count - 1);
            // Keeps start ≤ end. A window wholly after the record gives first = count and last =
            // count - 1, so start becomes count - 1. A window wholly before it gives last = -1 and
            // start 0, an empty window.
            VisibleSamplesStartIndex.Update(Math.Min(first, Math.Max(last, 0)));
            VisibleSamplesEndIndex.Update(last);
        }
    }
}
