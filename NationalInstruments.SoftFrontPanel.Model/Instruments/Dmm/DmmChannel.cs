/*
 * Models the DMM's single measurement as one Function record per measurement type, each holding
 * its requested and actual range, its reading and its null reference. The measurement type selects
 * the current Function; MeasurementValue and NullReferenceValue are wrappers that always read that
 * current record, and the records report their changes as changes of those wrappers. Configure
 * writes the type and input impedance to the device and clears the stored reading and null offset
 * when the type changed. ShowReading(double) then picks the actual range, keeps the in-range raw
 * value in lastReading and recomputes the shown value. UpdateNullOffset uses that stored reading
 * as the reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.VirtualBench;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The DMM's measurement: its type, the ranges of each type, the reading, null offset and continuity.</summary>
    internal sealed class DmmChannel : Channel, IDmmChannel
    {
        /// <summary>Below this resistance the continuity measurement finds the inputs connected.</summary>
        internal const double ContinuityThresholdOhms = 50;

        /// <summary>
        /// Full scale in volts, amps or ohms, with a display label, for each fixed range; the auto
        /// choices have no entry, so only fixed ranges may be looked up here.
        /// </summary>
        private static readonly Dictionary<DmmRange, (double FullScale, string Name)> FixedRanges = new Dictionary<DmmRange, (double, string)>
        {
            [DmmRange.Range100mV] = (0.1, "100 mV"),
            [DmmRange.Range1V] = (1, "1 V"),
            [DmmRange.Range5V] = (5, "5 V"),
            [DmmRange.Range10V] = (10, "10 V"),
            [DmmRange.Range100V] = (100, "100 V"),
            [DmmRange.Range265V] = (265, "265 V"),
            [DmmRange.Range300V] = (300, "300 V"),
            [DmmRange.Range10mA] = (0.01, "10 mA"),
            [DmmRange.Range100mA] = (0.1, "100 mA"),
            [DmmRange.Range1A] = (1, "1 A"),
            [DmmRange.Range10A] = (10, "10 A"),
            [DmmRange.Range100Ohm] = (100, "100 \u03a9"),
            [DmmRange.Range1kOhm] = (1e3, "1 k\u03a9"),
            [DmmRange.Range10kOhm] = (1e4, "10 k\u03a9"),
            [DmmRange.Range100kOhm] = (1e5, "100 k\u03a9"),
            [DmmRange.Range1MOhm] = (1e6, "1 M\u03a9"),
            [DmmRange.Range10MOhm] = (1e7, "10 M\u03a9"),
            [DmmRange.Range100MOhm] = (1e8, "100 M\u03a9")
        };

        /// <summary>
        /// Filled once by Add in the constructor, one entry for each of the seven measurement
        /// types; Current and the range properties index it.
        /// </summary>
        private readonly Dictionary<DmmMeasurementType, Function> functions = new Dictionary<DmmMeasurementType, Function>();
        private readonly EnumAttribute<DmmMeasurementType> measurementType;
        private readonly SelectedDoubleAttribute measurementValue;
        private readonly SelectedDoubleAttribute nullReferenceValue;
        private readonly Action<IAttribute> changed;
        /// <summary>
        /// The measurement type last written to the device; Configure compares it with the selected
        /// type to detect a change.
        /// </summary>
        private DmmMeasurementType configuredType;
        /// <summary>
        /// The last raw reading that fit its range, NaN before any reading, after a type change or
        /// when over range; null offset cannot turn on while it is NaN.
        /// </summary>
        private double lastReading = double.NaN;

        public DmmChannel(Action<IAttribute> changed)
            : base(changed, "DMM")
        {
            this.changed = changed;
            // The lambdas look up Current on every access, so after a type change both wrappers
            // show the new type's attributes without being rebuilt.
            measurementValue = new SelectedDoubleAttribute(() => Current.Value);
            nullReferenceValue = new SelectedDoubleAttribute(() => Current.Reference);
            // Any change of a Function's Value or Reference is reported as a change of the
            // matching wrapper, so listeners watch one attribute whatever the type.
            Action<IAttribute> valueChanged = _ => changed(measurementValue);
            Action<IAttribute> referenceChanged = _ => changed(nullReferenceValue);
            const string Auto = "Auto";
            // The requested range starts at the first supported choice, here Auto; the fixed
            // ranges are listed in ascending full scale, which ShowReading's auto pick depends on.
            Add(DmmMeasurementType.DCVoltage, "DC Voltage", "V", PinoutType.DmmDcVoltage, new[] { (DmmRange.Auto, Auto) },
                DmmRange.Range100mV, DmmRange.Range1V, DmmRange.Range10V, DmmRange.Range100V, DmmRange.Range300V);
            Add(DmmMeasurementType.ACVoltage, "AC Voltage", "V", PinoutType.DmmAcVoltage, new[] { (DmmRange.Auto, Auto) },
                DmmRange.Range100mV, DmmRange.Range1V, DmmRange.Range10V, DmmRange.Range100V, DmmRange.Range265V);
            // Current types start at AutoLowCurrent, which auto-ranges only up to 1 A; the 10 A
            // range is still offered as an explicit choice.
            Add(DmmMeasurementType.DCCurrent, "DC Current", "A", PinoutType.DmmCurrentMilliAmp, new[] { (DmmRange.AutoLowCurrent, "Auto (Low DC Current)") },
                DmmRange.Range10mA, DmmRange.Range100mA, DmmRange.Range1A, DmmRange.Range10A);
            Add(DmmMeasurementType.ACCurrent, "AC Current", "A", PinoutType.DmmCurrentMilliAmp, new[] { (DmmRange.AutoLowCurrent, "Auto (Low AC Current)") },
                DmmRange.Range10mA, DmmRange.Range100mA, DmmRange.Range1A, DmmRange.Range10A);
            Add(DmmMeasurementType.Resistance, "Resistance", "\u03a9", PinoutType.DmmTwoWireResistance, new[] { (DmmRange.Auto, Auto) },
                DmmRange.Range100Ohm, DmmRange.Range1kOhm, DmmRange.Range10kOhm, DmmRange.Range100kOhm, DmmRange.Range1MOhm,
                DmmRange.Range10MOhm, DmmRange.Range100MOhm);
            // Diode and continuity have no auto choice, so their requested and actual ranges both
            // start at the single fixed range (5 V and 1 kΩ).
            Add(DmmMeasurementType.Diode, "Diode", "V", PinoutType.DmmDiode, Array.Empty<(DmmRange, string)>(), DmmRange.Range5V);
            Add(DmmMeasurementType.Continuity, "Continuity", "\u03a9", PinoutType.DmmTwoWireResistance, Array.Empty<(DmmRange, string)>(), DmmRange.Range1kOhm);

            // The type choices are taken from the Functions just added, so every added type is
            // offered; the selected type starts at DC voltage.
            measurementType = new EnumAttribute<DmmMeasurementType>(changed, DmmMeasurementType.DCVoltage,
                functions.Values.Select(f => (f.Type, f.Name)).ToArray());
            NullOffset = new EnumAttribute<DmmNullOffset>(changed, DmmNullOffset.Off, (DmmNullOffset.Off, "Off"), (DmmNullOffset.On, "On"));
            InputImpedance = new EnumAttribute<DmmInputImpedance>(changed, DmmInputImpedance.TenMegaohms,
                (DmmInputImpedance.TenMegaohms, "10 M\u03a9"), (DmmInputImpedance.TenGigaohms, "> 10 G\u03a9"));
            // Distinct removes repeated pinouts (both current types share one, resistance and
            // continuity share another); DmmCurrentAmp is appended because no Function has it but
            // the 10 A range uses it.
            ConnectionDiagram = new EnumAttribute<PinoutType>(changed, PinoutType.DmmDcVoltage,
                functions.Values.Select(f => f.Diagram).Append(PinoutType.DmmCurrentAmp).Distinct().Select(p => (p, p.ToString())).ToArray())
                { Access = AttributeAccess.ReadOnly };
            ConnectionIsContinuous = new BooleanAttribute(changed, false) { Access = AttributeAccess.ReadOnly };
            // Starts true because no reading has arrived yet.
            WaitingForNewMeasurement = new BooleanAttribute(changed, true) { Access = AttributeAccess.ReadOnly };
            // Matching the initial type means the first Configure does not count it as a change.
            configuredType = measurementType.CurrentValue;
            // Marks only DC voltage's ranges available and sets the starting pinout and impedance
            // availability.
            ShowAvailable();

            void Add(DmmMeasurementType type, string name, string units, PinoutType diagram, (DmmRange, string)[] autos, params DmmRange[] ranges)
            {
                // Auto choices come first, then the fixed ranges; for DC current this gives
                // AutoLowCurrent, 10 mA, 100 mA, 1 A, 10 A, so supported[0] is the default. A
                // range missing from FixedRanges makes the indexer throw here.
                var supported = autos.Concat(ranges.Select(r => (r, FixedRanges[r].Name))).ToArray();
                // Ohms scale up (k, M); volts and amps scale down (µ, m).
                var prefixes = units == "\u03a9"
                    ? new[] { MetricPrefix.None, MetricPrefix.Kilo, MetricPrefix.Mega }
                    : new[] { MetricPrefix.Micro, MetricPrefix.Milli, MetricPrefix.None };
                // Actual offers only the fixed ranges and starts at the smallest; Value starts at
                // NaN and Reference at 0, both read-only and unavailable until a reading or null
                // offset makes them visible.
                functions[type] = new Function
                {
                    Type = type,
                    Name = name,
                    Diagram = diagram,
                    Ranges = ranges,
                    Requested = new EnumAttribute<DmmRange>(changed, supported[0].Item1, supported),
                    Actual = new EnumAttribute<DmmRange>(changed, ranges[0], ranges.Select(r => (r, FixedRanges[r].Name)).ToArray())
                        { Access = AttributeAccess.ReadOnly },
                    Value = new DoubleAttribute(valueChanged, double.NaN, double.NegativeInfinity, double.PositiveInfinity,
                        new AttributeUnits(units, prefixes), "G6", 5) { Access = AttributeAccess.ReadOnly, Available = false },
                    Reference = new DoubleAttribute(referenceChanged, 0, double.NegativeInfinity, double.PositiveInfinity,
                        new AttributeUnits(units, prefixes), "G6", 5) { Access = AttributeAccess.ReadOnly, Available = false }
                };
            }
        }

        /// <summary>
        /// The attributes of one measurement type, kept per type so switching types keeps each
        /// type's own ranges.
        /// </summary>
        private sealed class Function
        {
            public DmmMeasurementType Type;
            public string Name;
            public PinoutType Diagram;
            /// <summary>
            /// Fixed ranges in ascending full scale; ShowReading takes the first one that holds the
            /// reading and falls back to the last.
            /// </summary>
            public DmmRange[] Ranges;
            public EnumAttribute<DmmRange> Requested;
            public EnumAttribute<DmmRange> Actual;
            public DoubleAttribute Value;
            public DoubleAttribute Reference;
        }

        /// <summary>
        /// Evaluated on each use, so it follows the selected type at once when measurementType
        /// changes.
        /// </summary>
        private Function Current => functions[measurementType.CurrentValue];

        public EnumAttribute<DmmMeasurementType> MeasurementType => measurementType;

        public EnumAttribute<DmmNullOffset> NullOffset { get; }

        public EnumAttribute<DmmInputImpedance> InputImpedance { get; }

        public EnumAttribute<PinoutType> ConnectionDiagram { get; }

        public BooleanAttribute ConnectionIsContinuous { get; }

        public BooleanAttribute WaitingForNewMeasurement { get; }

        public IDoubleAttribute MeasurementValue => measurementValue;

        public IDoubleAttribute NullReferenceValue => nullReferenceValue;

        IEnumAttribute<DmmMeasurementType> IDmmChannel.MeasurementType => measurementType;

        IEnumAttribute<DmmNullOffset> IDmmChannel.NullOffset => NullOffset;

        IEnumAttribute<DmmInputImpedance> IDmmChannel.InputImpedance => InputImpedance;

        IEnumAttribute<PinoutType> IDmmChannel.ConnectionDiagram => ConnectionDiagram;

        IBooleanAttribute IDmmChannel.ConnectionIsContinuous => ConnectionIsContinuous;

        IBooleanAttribute IDmmChannel.WaitingForNewMeasurement => WaitingForNewMeasurement;

        public IEnumAttribute<DmmRange> RequestedDCVoltageRange => Requested(DmmMeasurementType.DCVoltage);

        public IEnumAttribute<DmmRange> RequestedACVoltageRange => Requested(DmmMeasurementType.ACVoltage);

        public IEnumAttribute<DmmRange> RequestedDCCurrentRange => Requested(DmmMeasurementType.DCCurrent);

        public IEnumAttribute<DmmRange> RequestedACCurrentRange => Requested(DmmMeasurementType.ACCurrent);

        public IEnumAttribute<DmmRange> RequestedResistanceRange => Requested(DmmMeasurementType.Resistance);

        public IEnumAttribute<DmmRange> RequestedDiodeRange => Requested(DmmMeasurementType.Diode);

        public IEnumAttribute<DmmRange> RequestedContinuityRange => Requested(DmmMeasurementType.Continuity);

        public IEnumAttribute<DmmRange> ActualDCVoltageRange => functions[DmmMeasurementType.DCVoltage].Actual;

        public IEnumAttribute<DmmRange> ActualACVoltageRange => functions[DmmMeasurementType.ACVoltage].Actual;

        public IEnumAttribute<DmmRange> ActualDCCurrentRange => functions[DmmMeasurementType.DCCurrent].Actual;

        public IEnumAttribute<DmmRange> ActualACCurrentRange => functions[DmmMeasurementType.ACCurrent].Actual;

        public IEnumAttribute<DmmRange> ActualResistanceRange => functions[DmmMeasurementType.Resistance].Actual;

        public IEnumAttribute<DmmRange> ActualDiodeRange => functions[DmmMeasurementType.Diode].Actual;

        public IEnumAttribute<DmmRange> ActualContinuityRange => functions[DmmMeasurementType.Continuity].Actual;

        /// <summary>
        /// Also used by DmmInstrument to register the requested range of each type as a setting.
        /// </summary>
        internal EnumAttribute<DmmRange> Requested(DmmMeasurementType type) => functions[type].Requested;

        public void UpdateRequestedDCVoltageRange(DmmRange range) => Requested(DmmMeasurementType.DCVoltage).CurrentValue = range;

        public void UpdateRequestedACVoltageRange(DmmRange range) => Requested(DmmMeasurementType.ACVoltage).CurrentValue = range;

        public void UpdateRequestedDCCurrentRange(DmmRange range) => Requested(DmmMeasurementType.DCCurrent).CurrentValue = range;

        public void UpdateRequestedACCurrentRange(DmmRange range) => Requested(DmmMeasurementType.ACCurrent).CurrentValue = range;

        public void UpdateRequestedResistanceRange(DmmRange range) => Requested(DmmMeasurementType.Resistance).CurrentValue = range;

        public void UpdateRequestedDiodeRange(DmmRange range) => Requested(DmmMeasurementType.Diode).CurrentValue = range;

        public void UpdateNullOffset(DmmNullOffset nullOffset)
        {
            // On only takes effect with a reading to store; with lastReading NaN (no reading yet,
            // over range or just after a type change) the result stays Off.
            bool on = nullOffset == DmmNullOffset.On && !double.IsNaN(lastReading);
            if (on)
            {
                // The reference is stored on the current type's Function; for example, a stored
                // 0.012 V with a later reading of 0.015 V shows 0.003 V.
                Current.Reference.Update(lastReading);
            }
            NullOffset.Update(on ? DmmNullOffset.On : DmmNullOffset.Off);
            if (nullOffset != NullOffset.CurrentValue)
            {
                changed(NullOffset); // refused (no valid reading): the view that asked for it follows the model
            }
            // Recomputes the shown value with the new null offset state.
            ShowReading();
        }

        /// <summary>Writes the settings to the device; a new measurement type turns null offset off.</summary>
        internal void Configure(VirtualBenchDevice hardware)
        {
            // On a type change the old reading and null reference are in other units, so the
            // reading is cleared and null offset turned off.
            if (configuredType != measurementType.CurrentValue)
            {
                configuredType = measurementType.CurrentValue;
                lastReading = double.NaN;
                NullOffset.Update(DmmNullOffset.Off);
            }
            ShowAvailable();
            // Stays true until ShowReading receives the first reading under the new settings.
            WaitingForNewMeasurement.Update(true);
            // The cast maps by underlying number, so DmmMeasurementType's member order must match
            // DmmFunction's.
            hardware.DmmFunction = (DmmFunction)measurementType.CurrentValue;
            // 10e9 is 10 GΩ and 10e6 is 10 MΩ.
            hardware.DmmInputResistance = InputImpedance.CurrentValue == DmmInputImpedance.TenGigaohms ? 10e9 : 10e6;
        }

        /// <summary>
        /// Shows a reading of the device: auto range picks the smallest range that holds it; past the full scale of
        /// the range the value is NaN (over range).
        /// </summary>
        internal void ShowReading(double reading)
        {
            var f = Current;
            var requested = f.Requested.CurrentValue;
            // AutoLowCurrent leaves out the 10 A range; for DC current the candidates become 10
            // mA, 100 mA and 1 A.
            var ranges = requested == DmmRange.AutoLowCurrent ? f.Ranges.Where(r => r != DmmRange.Range10A).ToArray() : f.Ranges;
            // Auto picks the smallest range holding the magnitude, else the largest; 0.05 A skips
            // 10 mA (0.01) and picks 100 mA (0.1), while 2 A under AutoLowCurrent falls back to 1
            // A. A NaN reading fails every comparison and also lands on the largest range.
            var actual = requested == DmmRange.Auto || requested == DmmRange.AutoLowCurrent
                ? ranges.FirstOrDefault(r => Math.Abs(reading) <= FixedRanges[r].FullScale, ranges[^1])
                : requested;
            f.Actual.Update(actual);
            // A reading past the chosen range's full scale is stored as NaN; 2 A on the 1 A range
            // gives NaN, as does a NaN reading.
            lastReading = Math.Abs(reading) <= FixedRanges[actual].FullScale ? reading : double.NaN;
            // The first reading makes the value visible.
            f.Value.Available = true;
            ShowReading();
            // Continuous only in continuity mode below 50 Ω; 12 Ω gives true, while an over-range
            // NaN compares false and counts as open.
            ConnectionIsContinuous.Update(f.Type == DmmMeasurementType.Continuity && lastReading < ContinuityThresholdOhms);
            // The pinout follows the actual range, so auto landing on 10 A or a requested 10 A
            // shows the amp pinout.
            ConnectionDiagram.Update(actual == DmmRange.Range10A ? PinoutType.DmmCurrentAmp : f.Diagram);
            WaitingForNewMeasurement.Update(false);
            // Tells listeners of the new reading after the range, value, continuity and pinout are
            // all updated.
            changed(measurementValue);
        }

        /// <summary>
        /// With null offset on, the shown value is the stored reading minus the reference; a NaN
        /// reading stays NaN.
        /// </summary>
        private void ShowReading()
        {
            bool on = NullOffset.CurrentValue == DmmNullOffset.On;
            // The reference is visible only while null offset is on.
            Current.Reference.Available = on;
            Current.Value.Update(on ? lastReading - Current.Reference.CurrentValue : lastReading);
        }

        private void ShowAvailable()
        {
            // The other types' ranges go first: the user interface hides the range box for an unavailable one.
            foreach (var f in functions.Values.OrderBy(f => f.Type == measurementType.CurrentValue))
            {
                // Only the selected type's requested and actual ranges are available; all the
                // others are hidden.
                bool current = f.Type == measurementType.CurrentValue;
                f.Requested.Available = current;
                f.Actual.Available = current;
            }
            // Input impedance applies only to DC voltage.
            InputImpedance.Available = measurementType.CurrentValue == DmmMeasurementType.DCVoltage;
            // Before any reading, the pinout follows the requested range: a requested 10 A shows
            // the amp pinout.
            ConnectionDiagram.Update(Current.Requested.CurrentValue == DmmRange.Range10A ? PinoutType.DmmCurrentAmp : Current.Diagram);
            // In continuity mode the last result is left as it is; any other type clears it.
            if (measurementType.CurrentValue != DmmMeasurementType.Continuity)
            {
                ConnectionIsContinuous.Update(false);
            }
        }
    }
}
