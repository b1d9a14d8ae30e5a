/*
 * Measures an analog record from its extremes and from the times it crosses set levels. The
 * constructor takes High and Low, then stores the interpolated times of the upward and downward
 * crossings of the midpoint. Period, mean, RMS, widths and duty cycle are derived from those two
 * lists on each read, while rise and fall times rescan the samples at the 10 % and 90 % levels.
 * FindEdges logs a crossing only once the signal passes fully through a hysteresis band, and
 * Crossing interpolates its time between samples.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The measurements of an analog waveform.</summary>
    internal enum MsoMeasurementType
    {
        Frequency,
        Period,
        Amplitude,
        PeakToPeak,
        Maximum,
        Minimum,
        High,
        Low,
        Mean,
        Rms,
        RiseTime,
        FallTime,
        PositiveWidth,
        NegativeWidth,
        DutyCycle
    }

    /// <summary>
    /// Measures a record. High and low are the extremes; edges cross the middle level with a hysteresis of 10 %
    /// of the amplitude; rise and fall times go from 10 % to 90 %. A measurement that needs edges the record
    /// does not hold is NaN. Mean and RMS use whole periods when the record holds two rising edges.
    /// </summary>
    internal sealed partial class WaveformMeasurements
    {
        private readonly AnalysisRecord record;
        private readonly List<double> rising = new List<double>();
        private readonly List<double> falling = new List<double>();

        public WaveformMeasurements(AnalysisRecord record)
        {
            this.record = record;
            // An empty record leaves both edge lists empty and High and Low NaN, so every derived
            // measurement comes out NaN.
            if (record.Length == 0)
            {
                High = Low = double.NaN;
                return;
            }
            High = record.Samples.Max();
            Low = record.Samples.Min();
            FindEdges(Level(0.5), rising, falling);
        }

        public double High { get; }

        public double Low { get; }

        public double Amplitude => High - Low;

        /// <summary>
        /// Mean spacing of the rising edges: edges at 1, 3 and 5 ms give (5 − 1) / 2 = 2 ms. With
        /// fewer than two edges this is NaN, and so is Frequency.
        /// </summary>
        public double Period => rising.Count < 2 ? double.NaN : (rising[^1] - rising[0]) / (rising.Count - 1);

        public double Frequency => 1 / Period;

        public double this[MsoMeasurementType type] => type switch
        {
            MsoMeasurementType.Frequency => Frequency,
            MsoMeasurementType.Period => Period,
            MsoMeasurementType.Amplitude or MsoMeasurementType.PeakToPeak => Amplitude,
            MsoMeasurementType.Maximum or MsoMeasurementType.High => High,
            MsoMeasurementType.Minimum or MsoMeasurementType.Low => Low,
            MsoMeasurementType.Mean => Average(x => x),
            MsoMeasurementType.Rms => Math.Sqrt(Average(x => x * x)),
            MsoMeasurementType.RiseTime => TransitionTime(true),
            MsoMeasurementType.FallTime => TransitionTime(false),
            MsoMeasurementType.PositiveWidth => Width(rising, falling),
            MsoMeasurementType.NegativeWidth => Width(falling, rising),
            MsoMeasurementType.DutyCycle => Width(rising, falling) / Period * 100,
            _ => double.NaN
        };

        /// <summary>
        /// With Low at −1 V and High at 3 V, a fraction of 0.1 gives −0.6 V.
        /// </summary>
        private double Level(double fraction) => Low + (High - Low) * fraction;

        private double Average(Func<double, double> function)
        {
            if (record.Length == 0)
            {
                return double.NaN;
            }
            var samples = record.Samples.AsEnumerable();
            // With two rising edges, only samples from the first edge up to the last are kept: at
            // 1 µs per sample from time 0, edges at 2.3 and 12.7 µs keep samples 3 through 11.
            if (rising.Count >= 2)
            {
                int first = (int)Math.Ceiling((rising[0] - record.StartTime) / record.SampleInterval);
                int last = (int)Math.Floor((rising[^1] - record.StartTime) / record.SampleInterval);
                samples = samples.Skip(first).Take(last - first);
            }
            // DefaultIfEmpty stops Average from throwing when no sample lies between the edges;
            // the result is then NaN.
            return samples.Select(function).DefaultIfEmpty(double.NaN).Average();
        }

        /// <summary>Width from an edge of one list to the next edge of the other.</summary>
        private static double Width(List<double> from, List<double> to)
        {
            // The width is taken from the earliest from-edge that has a later to-edge; to-edges
            // before it are ignored.
            foreach (double start in from)
            {
                double end = to.FirstOrDefault(time => time > start, double.NaN);
                if (!double.IsNaN(end))
                {
                    return end - start;
                }
            }
            return double.NaN;
        }

        private double TransitionTime(bool rise)
        {
            var lowCrossings = new List<double>();
            var highCrossings = new List<double>();
            var lowFalling = new List<double>();
            var highFalling = new List<double>();
            // A tighter 5 % band is used here. A rise runs from the first upward 10 % crossing to
            // the next upward 90 % crossing, and a fall from a downward 90 % crossing to the next
            // downward 10 % one.
            FindEdges(Level(0.1), lowCrossings, lowFalling, 0.05);
            FindEdges(Level(0.9), highCrossings, highFalling, 0.05);
            return rise ? Width(lowCrossings, highCrossings) : Width(highFalling, lowFalling);
        }

        /// <summary>Finds the interpolated times at which the record crosses <paramref name="level"/> up and down.</summary>
        private void FindEdges(double level, List<double> up, List<double> down, double hysteresisFraction = 0.1)
        {
            double hysteresis = Amplitude * hysteresisFraction;
            // Written as !(x > 0) so that a NaN amplitude, as well as a flat record, returns with
            // no edges.
            if (!(hysteresis > 0))
            {
                return;
            }
            var samples = record.Samples;
            // State 0 means not yet known, 1 above the band and −1 below it. An edge is logged
            // only on a switch from the opposite known state, so the sample that first sets the
            // state never counts.
            int state = 0;
            for (int i = 0; i < samples.Length; i++)
            {
                if (samples[i] >= level + hysteresis / 2 && state != 1)
                {
                    if (state == -1)
                    {
                        up.Add(Crossing(level, i, true));
                    }
                    state = 1;
                }
                else if (samples[i] <= level - hysteresis / 2 && state != -1)
                {
                    if (state == 1)
                    {
                        down.Add(Crossing(level, i, false));
                    }
                    state = -1;
                }
            }
        }

        /// <summary>The time, before sample <paramref name="index"/>, at which the record last crossed the level.</summary>
        private double Crossing(double level, int index, bool rise)
        {
            var samples = record.Samples;
            int i = index;
            // Walks back over samples already past the level, so the time is where the signal
            // crossed the level, not where it left the band.
            while (i > 0 && (rise ? samples[i - 1] >= level : samples[i - 1] <= level))
            {
                i--;
            }
            // The record is past the level from its first sample, so that sample's time is used.
            if (i == 0)
            {
                return record.TimeOf(0);
            }
            // Linear interpolation: samples of 0 and 1 around a level of 0.5 give half a sample
            // interval after sample i − 1.
            double fraction = (level - samples[i - 1]) / (samples[i] - samples[i - 1]);
            return record.TimeOf(i - 1) + fraction * record.SampleInterval;
        }
    }
}
