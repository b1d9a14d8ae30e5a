/*
 * Builds the four cursor pairs of the MSO (time, voltage, track, manual) and keeps their derived
 * values current. CursorCollection owns one CursorGroup per CursorType, and each group creates two
 * MsoCursor objects given the collection, so every attribute reports changes through the
 * collection's Changed callback. ValidateCursorTerminals marks each group available or not, falls
 * back to the manual pair if the active one is lost, and re-tracks every cursor. UpdateDeltas
 * recomputes each pair's ΔX, ΔY and 1/ΔX from the cursors' current values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A pair of cursors with the differences between them.</summary>
    internal sealed class CursorGroup : ITimeCursorGroup, IVoltageCursorGroup, IManualCursorGroup
    {
        private readonly DoubleAttribute deltaX;
        private readonly DoubleAttribute deltaY;
        private readonly DoubleAttribute inverseDeltaX;
        private readonly BooleanAttribute available;

        public CursorGroup(CursorCollection owner, CursorType type, params CursorTerminalName[] terminals)
        {
            // The two cursors get the same type and terminal list and differ only in the value
            // 0.25 or 0.75 passed to MsoCursor.
            First = new MsoCursor(owner, type, 0.25, terminals);
            Second = new MsoCursor(owner, type, 0.75, terminals);
            Cursors = new ICursor[] { First, Second };
            // Read-only for clients; only Validate changes it, through Update.
            available = new BooleanAttribute(owner.Changed, true) { Access = AttributeAccess.ReadOnly };
            // Starts in the first cursor's time units; UpdateDeltas copies them again on every
            // call so they follow that cursor.
            deltaX = new DoubleAttribute(owner.Changed, 0, double.MinValue, double.MaxValue, First.Time.Units);
            // Always in volts, and NaN until UpdateDeltas first runs.
            deltaY = new DoubleAttribute(owner.Changed, double.NaN, double.MinValue, double.MaxValue, MsoCursor.Units("V"));
            inverseDeltaX = new DoubleAttribute(owner.Changed, double.NaN, double.MinValue, double.MaxValue, InverseUnits(First.Domain.CurrentValue));
        }

        public MsoCursor First { get; }

        public MsoCursor Second { get; }

        public IBooleanAttribute Available => available;

        public IList<ICursor> Cursors { get; }

        public ITimeCursor TimeCursor1 => First;

        public ITimeCursor TimeCursor2 => Second;

        public IVoltageCursor VoltageCursor1 => First;

        public IVoltageCursor VoltageCursor2 => Second;

        public IManualCursor ManualCursor1 => First;

        public IManualCursor ManualCursor2 => Second;

        public IDoubleAttribute DeltaX => deltaX;

        public IDoubleAttribute DeltaY => deltaY;

        public IDoubleAttribute InverseDeltaX => inverseDeltaX;

        /// <summary>
        /// 8 lines per port and 2 for the clocks, matching the DIO ranges that DisplayName gives
        /// these terminals.
        /// </summary>
        public IDictionary<CursorTerminalName, int> NumberOfLinesInPortForCursorTerminalName { get; } = new Dictionary<CursorTerminalName, int>
        {
            { CursorTerminalName.PortZero, 8 },
            { CursorTerminalName.PortOne, 8 },
            { CursorTerminalName.PortTwo, 8 },
            { CursorTerminalName.PortThree, 8 },
            { CursorTerminalName.LogicAnalyzerClocks, 2 }
        };

        /// <summary>Units of 1/ΔX: hertz for times, seconds for frequencies.</summary>
        private static AttributeUnits InverseUnits(CursorDomain domain) =>
            MsoCursor.Units(domain == CursorDomain.Frequency ? "s" : domain == CursorDomain.Voltage ? "/V" : "Hz");

        /// <summary>In XY mode (the XY channel on) only the cursors that can be placed on the XY channel are offered.</summary>
        internal void Validate(ICollection<CursorTerminalName> enabled)
        {
            // With XYChannel1 enabled the group stays available only if its first cursor can go on
            // the XY channel; otherwise it is always available.
            available.Update(!enabled.Contains(CursorTerminalName.XYChannel1) || First.PlacesOnXYChannel);
            First.Validate(enabled);
            Second.Validate(enabled);
        }

        internal void UpdateDeltas()
        {
            // Units are refreshed before the values so that they match the first cursor's current
            // domain: a frequency cursor gives 1/ΔX in s and a voltage cursor in /V.
            deltaX.Units = First.Time.Units;
            inverseDeltaX.Units = InverseUnits(First.Domain.CurrentValue);
            double dx = Second.Time.CurrentValue - First.Time.CurrentValue;
            double dy = Second.Voltage.CurrentValue - First.Voltage.CurrentValue;
            deltaX.Update(dx);
            // ΔY is hidden when either cursor has no voltage (NaN).
            deltaY.Available = !double.IsNaN(dy);
            deltaY.Update(dy);
            // Coinciding cursors make 1/ΔX unavailable and NaN rather than infinite; a ΔX of 2 ms
            // gives 500.
            inverseDeltaX.Available = dx != 0;
            inverseDeltaX.Update(dx != 0 ? 1 / dx : double.NaN);
        }
    }

    /// <summary>The cursors of the MSO. Their values are computed from the records <see cref="RecordOf"/> gives.</summary>
    internal sealed class CursorCollection : ICursorCollection
    {
        /// <summary>
        /// Analog terminals are the enum values 0–3 and the references follow, which the range
        /// patterns in DisplayName rely on.
        /// </summary>
        private static readonly CursorTerminalName[] Analog = { CursorTerminalName.Analog0, CursorTerminalName.Analog1, CursorTerminalName.Analog2, CursorTerminalName.Analog3 };
        private static readonly CursorTerminalName[] References = { CursorTerminalName.Reference0, CursorTerminalName.Reference1, CursorTerminalName.Reference2, CursorTerminalName.Reference3 };

        /// <summary>The digital terminals of a time cursor: the ports of the logic analyzer and the software buses.</summary>
        internal static readonly CursorTerminalName[] Digital =
        {
            CursorTerminalName.PortZero, CursorTerminalName.PortOne, CursorTerminalName.PortTwo, CursorTerminalName.PortThree,
            CursorTerminalName.LogicAnalyzerClocks, CursorTerminalName.SoftwareBus
        };

        private readonly Func<CursorTerminalName, AnalysisRecord> records;
        private readonly Func<IEnumerable<CursorTerminalName>> enabledTerminals;
        private readonly Dictionary<CursorType, CursorGroup> groups;

        /// <param name="records">Gives the acquired record of a terminal (null when there is none).</param>
        /// <param name="enabledTerminals">Gives the terminals whose channels are enabled.</param>
        public CursorCollection(Action<IAttribute> changed, Func<CursorTerminalName, AnalysisRecord> records, Func<IEnumerable<CursorTerminalName>> enabledTerminals)
        {
            // Must be set before the groups are built, because CursorGroup passes owner.Changed to
            // every attribute it creates.
            Changed = changed;
            this.records = records;
            this.enabledTerminals = enabledTerminals;
            // Lazy sequence that each ToArray below enumerates anew, and Append returns a new
            // sequence. Voltage uses this list, Track adds FFT, and Manual adds FFT and XY, with
            // no list changing another.
            var analogMath = Analog.Concat(References).Append(CursorTerminalName.AnalogMath);
            groups = new Dictionary<CursorType, CursorGroup>
            {
                { CursorType.Time, new CursorGroup(this, CursorType.Time, Analog.Concat(Digital).ToArray()) },
                { CursorType.Voltage, new CursorGroup(this, CursorType.Voltage, analogMath.ToArray()) },
                { CursorType.Track, new CursorGroup(this, CursorType.Track, analogMath.Append(CursorTerminalName.MathFft).ToArray()) },
                { CursorType.Manual, new CursorGroup(this, CursorType.Manual, analogMath.Append(CursorTerminalName.MathFft).Append(CursorTerminalName.XYChannel1).ToArray()) }
            };
            Enabled = new BooleanAttribute(changed, false);
            ActiveCursorType = new EnumAttribute<CursorType>(changed, CursorType.Time,
                (CursorType.Time, "Time"), (CursorType.Voltage, "Voltage"), (CursorType.Track, "Track"), (CursorType.Manual, "Manual"));
        }

        internal Action<IAttribute> Changed { get; }

        public BooleanAttribute Enabled { get; }

        public EnumAttribute<CursorType> ActiveCursorType { get; }

        IBooleanAttribute ICursorCollection.Enabled => Enabled;

        IEnumAttribute<CursorType> ICursorCollection.ActiveCursorType => ActiveCursorType;

        public ICursorGroup ActiveCursorGroup => groups[ActiveCursorType.CurrentValue];

        public IEnumerable<KeyValuePair<CursorType, ICursorGroup>> CursorGroupForCursorType =>
            groups.Select(pair => new KeyValuePair<CursorType, ICursorGroup>(pair.Key, pair.Value));

        public ITimeCursorGroup TimeCursorGroup => groups[CursorType.Time];

        public IVoltageCursorGroup VoltageCursorGroup => groups[CursorType.Voltage];

        public IManualCursorGroup TrackCursorGroup => groups[CursorType.Track];

        public IManualCursorGroup ManualCursorGroup => groups[CursorType.Manual];

        public ICursorGroup CursorGroupForType(CursorType type) => groups[type];

        internal static string DisplayName(CursorTerminalName terminal) => terminal switch
        {
            >= CursorTerminalName.Analog0 and <= CursorTerminalName.Analog3 => "Channel " + (terminal - CursorTerminalName.Analog0 + 1),
            >= CursorTerminalName.Reference0 and <= CursorTerminalName.Reference3 => "Reference " + (terminal - CursorTerminalName.Reference0 + 1),
            CursorTerminalName.AnalogMath => "Math",
            CursorTerminalName.MathFft => "FFT",
            CursorTerminalName.SoftwareBus => "Bus",
            >= CursorTerminalName.PortZero and <= CursorTerminalName.PortThree => $"DIO{(terminal - CursorTerminalName.PortZero) * 8 + 7}-DIO{(terminal - CursorTerminalName.PortZero) * 8}",
            CursorTerminalName.LogicAnalyzerClocks => "DIO33-DIO32",
            _ => terminal.ToString()
        };

        /// <summary>
        /// A terminal with no record gets AnalysisRecord.Empty, so callers never receive null.
        /// </summary>
        internal AnalysisRecord RecordOf(CursorTerminalName terminal) => records(terminal) ?? AnalysisRecord.Empty;

        public void ValidateCursorTerminals()
        {
            // Evaluated once into a set, so every group checks the same snapshot with fast
            // Contains.
            var enabled = enabledTerminals().ToHashSet();
            foreach (var group in groups.Values)
            {
                group.Validate(enabled);
            }
            // If validation made the active pair unavailable, switch to Manual, the only group
            // whose terminal list includes XYChannel1.
            if (!ActiveCursorGroup.Available.CurrentValue)
            {
                ActiveCursorType.CurrentValue = CursorType.Manual;
            }
            Refresh();
        }

        /// <summary>Recomputes the cursor values from the current records (after each acquisition).</summary>
        internal void Refresh()
        {
            // Both cursors of each group re-track from the current records; ΔX, ΔY and 1/ΔX change
            // only when UpdateDeltas runs.
            foreach (var group in groups.Values)
            {
                group.First.Track();
                group.Second.Track();
            }
        }

        internal void UpdateDeltas()
        {
            foreach (var group in groups.Values)
            {
                group.UpdateDeltas();
            }
        }
    }
}
