using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>
    /// A cursor. Time and track cursors follow the waveform: their voltage is the record's value at their time.
    /// </summary>
    internal sealed class MsoCursor : ITimeCursor, IVoltageCursor, IManualCursor
    {
        private readonly CursorCollection owner;
        private readonly CursorType type;
        private readonly double defaultFraction;
        private readonly EnumAttribute<CursorTerminalName> terminal;
        private readonly EnumAttribute<CursorDomain> domain;
        private readonly EnumArrayAttribute<CursorTerminalName> enabledTerminals;
        private readonly DoubleAttribute time;
        private readonly DoubleAttribute voltage;

        public MsoCursor(CursorCollection owner, CursorType type, double defaultFraction, params CursorTerminalName[] terminals)
        {
            this.owner = owner;
            this.type = type;
            this.defaultFraction = defaultFraction;
            domain = new EnumAttribute<CursorDomain>(owner.Changed, DomainOf(terminals[0]),
                (CursorDomain.Time, "Time"), (CursorDomain.Frequency, "Frequency"), (CursorDomain.Voltage, "Voltage"));
            terminal = new EnumAttribute<CursorTerminalName>(changed =>
            {
                domain.Update(DomainOf(terminal.CurrentValue));
                time.Units = XUnits(domain.CurrentValue);
                owner.Changed?.Invoke(changed);
            }, terminals[0], terminals.Select(t => (t, CursorCollection.DisplayName(t))).ToArray());
            enabledTerminals = new EnumArrayAttribute<CursorTerminalName>(owner.Changed);
            time = new DoubleAttribute(owner.Changed, 0, double.MinValue, double.MaxValue, XUnits(domain.CurrentValue));
            voltage = new DoubleAttribute(owner.Changed, double.NaN, double.MinValue, double.MaxValue, Units("V"));
            TerminalId = new StringAttribute(owner.Changed, string.Empty);
        }

        public IEnumAttribute<CursorTerminalName> Terminal => terminal;

        /// <summary>Gets the axis the cursor measures along: frequency on the FFT, voltage on the XY channel, else time.</summary>
        public IEnumAttribute<CursorDomain> Domain => domain;

        /// <summary>Units of a cursor value, with the prefixes that scale it for display.</summary>
        internal static AttributeUnits Units(string symbol) => new AttributeUnits(symbol,
            MetricPrefix.Pico, MetricPrefix.Nano, MetricPrefix.Micro, MetricPrefix.Milli, MetricPrefix.None, MetricPrefix.Kilo, MetricPrefix.Mega, MetricPrefix.Giga);

        /// <summary>Units of the position along the axis (<see cref="Time"/>): seconds, hertz on the FFT, volts on the XY channel.</summary>
        internal static AttributeUnits XUnits(CursorDomain domain) =>
            Units(domain == CursorDomain.Frequency ? "Hz" : domain == CursorDomain.Voltage ? "V" : "s");

        private static CursorDomain DomainOf(CursorTerminalName name) =>
            name == CursorTerminalName.Math ? CursorDomain.Frequency
            : name == CursorTerminalName.ArbFunctionGenerator ? CursorDomain.Voltage : CursorDomain.Time;

        public IEnumArrayAttribute<CursorTerminalName> EnabledTerminals => enabledTerminals;

        public IDoubleAttribute Voltage => voltage;

        public IDoubleAttribute Time => time;

        public IStringAttribute TerminalId { get; }

        public ReadOnlyCollection<DigitalState> DigitalStates { get; private set; } = new ReadOnlyCollection<DigitalState>(Array.Empty<DigitalState>());

        public bool ShowInThumbnail => type == CursorType.Time || type == CursorType.Track;

        private bool FollowsWaveform => ShowInThumbnail;

        internal bool PlacesOnXYChannel => terminal.SupportedEnumValuePairs.Any(pair => pair.Key == CursorTerminalName.XYChannel1);

        public void UpdateTerminal(CursorTerminalName name)
        {
            terminal.CurrentValue = name;
            Track();
        }

        public void UpdateTime(double seconds)
        {
            time.Update(seconds);
            Track();
        }

        public void UpdateFrequency(double hertz) => UpdateTime(hertz);

        public void UpdateVoltage(double volts)
        {
            if (!FollowsWaveform)
            {
                voltage.Update(volts);
                owner.UpdateDeltas();
            }
        }

        public void UpdateDigitalStates(ReadOnlyCollection<DigitalState> states) => DigitalStates = states;

        /// <summary>Moves the cursor to its default place in the record of its terminal.</summary>
        public void Reset()
        {
            var record = owner.RecordOf(terminal.CurrentValue);
            if (record.Length > 0)
            {
                time.Update(record.TimeOf((int)((record.Length - 1) * defaultFraction)));
                double low = record.Samples.Min(), high = record.Samples.Max();
                voltage.Update(FollowsWaveform ? double.NaN : low + (high - low) * defaultFraction);
            }
            Track();
        }

        /// <summary>
        /// Limits the terminals to <paramref name="enabled"/> and leaves a terminal that is not among them. The XY channel
        /// is not chosen: with it on (XY mode) a cursor that can be placed on it goes there.
        /// </summary>
        internal void Validate(ICollection<CursorTerminalName> enabled)
        {
            var selectable = terminal.SupportedEnumValuePairs.Select(pair => pair.Key)
                .Where(name => name != CursorTerminalName.XYChannel1 && enabled.Contains(name)).ToArray();
            enabledTerminals.Update(selectable);
            if (PlacesOnXYChannel && enabled.Contains(CursorTerminalName.XYChannel1))
            {
                terminal.Update(CursorTerminalName.XYChannel1);
            }
            else if (selectable.Length > 0 && !selectable.Contains(terminal.CurrentValue))
            {
                terminal.Update(selectable[0]);
            }
        }

        /// <summary>Sets the voltage of a following cursor to the value of the waveform at its time.</summary>
        internal void Track()
        {
            if (FollowsWaveform)
            {
                voltage.Update(owner.RecordOf(terminal.CurrentValue).ValueAt(time.CurrentValue));
            }
            owner.UpdateDeltas();
        }
    }

    internal sealed class EnumArrayAttribute<T> : ArrayAttribute<T>, IEnumArrayAttribute<T>
    {
        public EnumArrayAttribute(Action<IAttribute> changed, params T[] value)
            : base(changed, value)
        {
            Access = AttributeAccess.ReadOnly;
        }
    }
}
