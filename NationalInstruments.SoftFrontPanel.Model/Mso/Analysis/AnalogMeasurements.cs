/*
 * Computes the measurements of one analog channel from each acquired record and publishes them as
 * attributes. AnalogMeasurements creates fifteen time and amplitude measurements, computes a
 * WaveformMeasurements result once per record, and passes it to each MsoMeasurement. Each
 * measurement then reads its own value from that result and rebuilds its graph indicators. After
 * each pass a read-only counter is raised so that listeners can tell a new computation happened
 * even when no value changed. A value that is not finite makes its measurement unavailable and
 * removes its indicators.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The measurements of one analog channel, recomputed from each record it acquires.</summary>
    internal sealed class AnalogMeasurements : IAnalogMeasurements
    {
        /// <summary>
        /// Prefixes from nano to mega that the unit attributes may use when the value is shown.
        /// </summary>
        private static readonly MetricPrefix[] Prefixes = { MetricPrefix.Nano, MetricPrefix.Micro, MetricPrefix.Milli, MetricPrefix.None, MetricPrefix.Kilo, MetricPrefix.Mega };

        private readonly IntegerAttribute updated;

        public AnalogMeasurements(Action<IAttribute> changed)
        {
            // Starts at 0 and goes up by one on every Update; it is read-only to users.
            updated = new IntegerAttribute(changed, 0, 0, long.MaxValue) { Access = AttributeAccess.ReadOnly };
            var volts = new AttributeUnits("V", Prefixes);
            var seconds = new AttributeUnits("s", Prefixes);
            // Fifteen measurements; this array order is the order AllMeasurements lists them in.
            Measurements = new[]
            {
                new MsoMeasurement(changed, MsoMeasurementType.Frequency, "Frequency", "Freq", "Time", new AttributeUnits("Hz", Prefixes)),
                new MsoMeasurement(changed, MsoMeasurementType.Period, "Period", "Period", "Time", seconds),
                new MsoMeasurement(changed, MsoMeasurementType.RiseTime, "Rise Time", "Rise", "Time", seconds),
                new MsoMeasurement(changed, MsoMeasurementType.FallTime, "Fall Time", "Fall", "Time", seconds),
                new MsoMeasurement(changed, MsoMeasurementType.PositiveWidth, "Positive Width", "+Width", "Time", seconds),
                new MsoMeasurement(changed, MsoMeasurementType.NegativeWidth, "Negative Width", "-Width", "Time", seconds),
                new MsoMeasurement(changed, MsoMeasurementType.DutyCycle, "Duty Cycle", "Duty", "Time", new AttributeUnits("%")),
                new MsoMeasurement(changed, MsoMeasurementType.Amplitude, "Amplitude", "Ampl", "Amplitude", volts),
                new MsoMeasurement(changed, MsoMeasurementType.PeakToPeak, "Peak to Peak", "Pk-Pk", "Amplitude", volts),
                new MsoMeasurement(changed, MsoMeasurementType.High, "High", "High", "Amplitude", volts),
                new MsoMeasurement(changed, MsoMeasurementType.Low, "Low", "Low", "Amplitude", volts),
                new MsoMeasurement(changed, MsoMeasurementType.Maximum, "Maximum", "Max", "Amplitude", volts),
                new MsoMeasurement(changed, MsoMeasurementType.Minimum, "Minimum", "Min", "Amplitude", volts),
                new MsoMeasurement(changed, MsoMeasurementType.Mean, "Mean", "Mean", "Amplitude", volts),
                new MsoMeasurement(changed, MsoMeasurementType.Rms, "RMS", "RMS", "Amplitude", volts)
            };
            AllMeasurements = new ReadOnlyCollection<IMsoMeasurement>(Measurements);
        }

        public MsoMeasurement[] Measurements { get; }

        public ReadOnlyCollection<IMsoMeasurement> AllMeasurements { get; }

        public IIntegerAttribute MeasurementsUpdated => updated;

        /// <summary>
        /// Looks the measurement up by type with First, which throws InvalidOperationException for
        /// a type that is not among the fifteen.
        /// </summary>
        public MsoMeasurement this[MsoMeasurementType type] => Measurements.First(measurement => measurement.Type == type);

        /// <summary>Computes every measurement from <paramref name="record"/> (null: nothing acquired).</summary>
        public void Update(AnalysisRecord record)
        {
            // A null or empty record leaves results null, so every measurement becomes NaN and
            // unavailable, and none is left showing a value from an earlier record.
            var results = record == null || record.Length == 0 ? null : new WaveformMeasurements(record);
            foreach (var measurement in Measurements)
            {
                measurement.Update(results);
            }
            updated.Update(updated.CurrentValue + 1);
        }
    }

    /// <summary>One measurement; <see cref="Measurement"/> is unavailable when it cannot be computed.</summary>
    internal sealed class MsoMeasurement : IMsoMeasurement, IMsoMeasurementIndicators
    {
        private readonly DoubleAttribute value;
        private readonly BooleanAttribute favorite;
        private readonly BooleanAttribute showIndicators;
        private readonly IntegerAttribute availableIndicators;
        private IMsoMeasurementIndicator[] indicators = Array.Empty<IMsoMeasurementIndicator>();

        public MsoMeasurement(Action<IAttribute> changed, MsoMeasurementType type, string name, string shortName, string groupName, AttributeUnits units)
        {
            Type = type;
            Name = ReadOnly(new StringAttribute(changed, name));
            ShortName = ReadOnly(new StringAttribute(changed, shortName));
            GroupName = ReadOnly(new StringAttribute(changed, groupName));
            // Built from the enum member's name, so RiseTime gives "RiseTimeMeasurementIcon".
            TooltipIconName = ReadOnly(new StringAttribute(changed, type + "MeasurementIcon"));
            // Starts as NaN and unavailable until the first Update supplies a finite value.
            value = ReadOnly(new DoubleAttribute(changed, double.NaN, double.MinValue, double.MaxValue, units));
            value.Available = false;
            favorite = new BooleanAttribute(changed, false);
            showIndicators = new BooleanAttribute(changed, false);
            availableIndicators = ReadOnly(new IntegerAttribute(changed, 0, 0, int.MaxValue));
        }

        public MsoMeasurementType Type { get; }

        public IStringAttribute Name { get; }

        public IStringAttribute ShortName { get; }

        public IStringAttribute GroupName { get; }

        public IStringAttribute TooltipIconName { get; }

        public IDoubleAttribute Measurement => value;

        public IBooleanAttribute Favorite => favorite;

        public IMsoMeasurementIndicators MeasurementIndicators => this;

        public IBooleanAttribute ShowIndicators => showIndicators;

        public IIntegerAttribute AvailableIndicators => availableIndicators;

        public IMsoMeasurementIndicator GetIndicator(int index) => indicators[index];

        public void UpdateIsFavorite(bool isFavorite) => favorite.Update(isFavorite);

        public void UpdateShowIndicators(bool show) => showIndicators.Update(show);

        internal void Update(WaveformMeasurements results)
        {
            // NaN and both infinities all count as unavailable, and they also clear the
            // indicators.
            double result = results == null ? double.NaN : results[Type];
            value.Available = double.IsFinite(result);
            value.Update(result);
            // ToArray builds the list once, so GetIndicator indexes a fixed array until the next
            // Update; an index at or above AvailableIndicators throws IndexOutOfRangeException.
            indicators = value.Available ? Indicators(results, result).ToArray() : Array.Empty<IMsoMeasurementIndicator>();
            availableIndicators.Update(indicators.Length);
        }

        private IEnumerable<IMsoMeasurementIndicator> Indicators(WaveformMeasurements results, double result)
        {
            switch (Type)
            {
                // Amplitude and peak-to-peak both draw two lines, at the record's high and low
                // levels.
                case MsoMeasurementType.Amplitude:
                case MsoMeasurementType.PeakToPeak:
                    yield return new MsoMeasurementHorizontalLineIndicator(results.High);
                    yield return new MsoMeasurementHorizontalLineIndicator(results.Low);
                    break;
                // Level measurements draw one line at their own value. Time measurements fall
                // through the switch and get no indicators.
                case MsoMeasurementType.High:
                case MsoMeasurementType.Low:
                case MsoMeasurementType.Maximum:
                case MsoMeasurementType.Minimum:
                case MsoMeasurementType.Mean:
                case MsoMeasurementType.Rms:
                    yield return new MsoMeasurementHorizontalLineIndicator(result);
                    break;
            }
        }

        /// <summary>
        /// Sets the access and returns the same instance, so a read-only attribute can be created
        /// and assigned in one expression.
        /// </summary>
        private static T ReadOnly<T>(T attribute)
            where T : AttributeBase
        {
            attribute.Access = AttributeAccess.ReadOnly;
            return attribute;
        }
    }
}
