/*
 * Computes the timing measurements of one digital line from its state transitions. Update turns
 * each state change into a rising or falling edge time and builds a WaveformMeasurements result
 * from the two edge lists. It then passes that result to each of the five time measurements and
 * raises a read-only counter so listeners can tell a new computation happened. Empty input makes
 * every measurement unavailable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The timing measurements of one digital line, recomputed from each record it acquires.</summary>
    internal sealed class DigitalMeasurements : IDigitalMeasurements
    {
        private static readonly MetricPrefix[] Prefixes = { MetricPrefix.Nano, MetricPrefix.Micro, MetricPrefix.Milli, MetricPrefix.None, MetricPrefix.Kilo, MetricPrefix.Mega };

        private readonly IntegerAttribute updated;
        private readonly MsoMeasurement[] measurements;

        public DigitalMeasurements(Action<IAttribute> changed)
        {
            // Starts at 0 and goes up by one on every Update.
            updated = new IntegerAttribute(changed, 0, 0, long.MaxValue) { Access = AttributeAccess.ReadOnly };
            var seconds = new AttributeUnits("s", Prefixes);
            // Only time measurements, because a digital line has no meaningful amplitude.
            measurements = new[]
            {
                new MsoMeasurement(changed, MsoMeasurementType.Frequency, "Frequency", "Freq", "Time", new AttributeUnits("Hz", Prefixes)),
                new MsoMeasurement(changed, MsoMeasurementType.Period, "Period", "Period", "Time", seconds),
                new MsoMeasurement(changed, MsoMeasurementType.PositiveWidth, "Positive Width", "+Width", "Time", seconds),
                new MsoMeasurement(changed, MsoMeasurementType.NegativeWidth, "Negative Width", "-Width", "Time", seconds),
                new MsoMeasurement(changed, MsoMeasurementType.DutyCycle, "Duty Cycle", "Duty", "Time", new AttributeUnits("%"))
            };
            AllMeasurements = new ReadOnlyCollection<IMsoMeasurement>(measurements);
        }

        public ReadOnlyCollection<IMsoMeasurement> AllMeasurements { get; }

        public IIntegerAttribute MeasurementsUpdated => updated;

        /// <summary>
        /// Computes the measurements from the line's states and the sample index where each starts
        /// (no states: nothing acquired).
        /// </summary>
        public void Update(ulong[] states, long[] starts, double sampleInterval, double startTime)
        {
            var rising = new List<double>();
            var falling = new List<double>();
            // Starts at 1 because the first state marks where the record begins, not a change. The
            // starts array must be at least as long as the states array. A state of 1 counts as a
            // rising edge and any other value as falling; for example, startTime -0.001,
            // sampleInterval 1e-6 and starts[i] = 500 give an edge at -0.0005 s.
            for (int i = 1; i < states.Length; i++)
            {
                (states[i] == 1 ? rising : falling).Add(startTime + starts[i] * sampleInterval);
            }
            // No states at all leaves results null, which makes every measurement NaN and
            // unavailable.
            var results = states.Length == 0 ? null : new WaveformMeasurements(rising, falling);
            foreach (var measurement in measurements)
            {
                measurement.Update(results);
            }
            updated.Update(updated.CurrentValue + 1);
        }
    }
}
