/*
 * Holds the digital side of the MSO: the constructor builds one channel per line and groups them
 * into five ports, and the signal list starts as those channels in line order. Software buses are
 * added on top of that list, named with the first free number, enabled and decoded at once against
 * the last record. Each signal's EnabledHistory keeps the user's choice, while ApplyHistory and
 * UpdateEnabled derive the actual Enabled attributes of the signals, the ports and the analyzer
 * from it. OnAcquired stores a record, feeds every channel and redecodes every bus, and Renumber
 * rewrites DisplayPosition after any change of order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>
    /// The logic analyzer: 34 lines in ports, the software buses decoded from them, and the display order of all
    /// signals. A signal is enabled when the user enabled it (its history) and the logic analyzer is on.
    /// </summary>
    internal sealed partial class LogicAnalyzer : ILogicAnalyzer
    {
        public const int LineCount = 34;
        /// <summary>
        /// Also bounds the numbers tried when naming a bus and the entries LoadBuses reads.
        /// </summary>
        private const int MaximumSoftwareBuses = 8;
        /// <summary>
        /// The first, largest rate is also the upper limit of ActualSampleRate.
        /// </summary>
        private static readonly double[] SampleRates = { 1e9, 500e6, 250e6, 100e6, 50e6, 10e6, 1e6 };
        private static readonly long[] BufferSizes = { 1000, 10000, 100000, 1000000 };

        private readonly Action clearPersistence;
        /// <summary>
        /// Buses in the order they were added; display order lives only in signals.
        /// </summary>
        private readonly List<SoftwareBus> softwareBuses = new List<SoftwareBus>();
        private readonly List<IMsoDigitalSignal> signals;
        /// <summary>
        /// Starts empty, so a bus added before any acquisition decodes an empty record.
        /// </summary>
        private ulong[] lastSamples = Array.Empty<ulong>();

        public LogicAnalyzer(Action<IAttribute> changed, Action clearPersistence)
        {
            Changed = changed;
            this.clearPersistence = clearPersistence;
            Channels = Enumerable.Range(0, LineCount).Select(line => new MsoDigitalChannel(changed, line)).ToList().AsReadOnly();
            HardwareBuses = Enumerable.Range(0, 5).Select(port => (IMsoBus)new MsoHardwareBus(changed,
                $"DIO{Math.Min(port * 8 + 7, LineCount - 1)}-DIO{port * 8}", Channels.Skip(port * 8).Take(8), port == 4)).ToList().AsReadOnly();
            // The initial order puts DIO0 at the top.
            signals = Channels.ToList<IMsoDigitalSignal>();
            IndexForDigitalChannelName = Channels.ToDictionary(channel => channel.DigitalChannelName, channel => channel.Line);
            Enabled = new BooleanAttribute(changed, false);
            SupportedMenuItems = new EnumAttribute<DigitalMenuItem>(changed, DigitalMenuItem.DigitalData,
                (DigitalMenuItem.DigitalData, "Channels"), (DigitalMenuItem.SoftwareBus, "Buses"), (DigitalMenuItem.DigitalAcquisition, "Acquisition"));
            SampleRate = new ListAttribute<double>(changed, 100e6, SampleRates.Select(rate => (rate, FormatRate(rate))));
            // "N0" adds group separators in the current culture, e.g. 10000 as "10,000".
            MaximumBufferSize = new ListAttribute<long>(changed, 10000, BufferSizes.Select(size => (size, size.ToString("N0"))));
            Threshold = new DoubleAttribute(changed, 1.4, 0, 5, new AttributeUnits("V", MetricPrefix.Milli, MetricPrefix.None));
            ActualSampleRate = new DoubleAttribute(changed, 100e6, 0, SampleRates[0], new AttributeUnits("S/s", MetricPrefix.Kilo, MetricPrefix.Mega, MetricPrefix.Giga))
            {
                Access = AttributeAccess.ReadOnly
            };
            DecimationFactor = new IntegerAttribute(changed, 1, 1, long.MaxValue) { Access = AttributeAccess.ReadOnly };
            AreBusesExhausted = new BooleanAttribute(changed, false) { Access = AttributeAccess.ReadOnly };
        }

        public Action<IAttribute> Changed { get; }

        public ReadOnlyCollection<MsoDigitalChannel> Channels { get; }

        public ReadOnlyCollection<IMsoBus> HardwareBuses { get; }

        /// <summary>
        /// Builds a new copy on each get, in the order of adding, not of display.
        /// </summary>
        public ReadOnlyCollection<ISoftwareBus> SoftwareBuses => softwareBuses.ToList<ISoftwareBus>().AsReadOnly();

        /// <summary>
        /// Wraps the live list, so later reorders show through.
        /// </summary>
        public ReadOnlyCollection<IMsoDigitalSignal> DigitalSignals => signals.AsReadOnly();

        public IReadOnlyDictionary<DigitalChannelName, int> IndexForDigitalChannelName { get; }

        public BooleanAttribute Enabled { get; }

        public EnumAttribute<DigitalMenuItem> SupportedMenuItems { get; }

        public ListAttribute<double> SampleRate { get; }

        public ListAttribute<long> MaximumBufferSize { get; }

        public DoubleAttribute Threshold { get; }

        public DoubleAttribute ActualSampleRate { get; }

        public IntegerAttribute DecimationFactor { get; }

        public BooleanAttribute AreBusesExhausted { get; }

        public ILogicAnalyzerObserver Observer { get; set; }

        /// <summary>Gets or sets the time of the first sample of the record, in seconds from the trigger.</summary>
        public double FirstSampleTime { get; set; }

        /// <summary>Gets the record last taken (bit n of a sample = line n).</summary>
        internal ulong[] Samples => lastSamples;

        IBooleanAttribute ILogicAnalyzer.Enabled => Enabled;

        IEnumAttribute<DigitalMenuItem> ILogicAnalyzer.SupportedMenuItems => SupportedMenuItems;

        IEnumAttribute<double> ILogicAnalyzer.SampleRate => SampleRate;

        IEnumAttribute<long> ILogicAnalyzer.MaximumBufferSize => MaximumBufferSize;

        IDoubleAttribute ILogicAnalyzer.Threshold => Threshold;

        IDoubleAttribute ILogicAnalyzer.ActualSampleRate => ActualSampleRate;

        IIntegerAttribute ILogicAnalyzer.DecimationFactor => DecimationFactor;

        IBooleanAttribute ILogicAnalyzer.AreBusesExhausted => AreBusesExhausted;

        public void AddSoftwareBus(BusType busType)
        {
            if (AreBusesExhausted.CurrentValue)
            {
                return;
            }
            string prefix = busType switch { BusType.Spi => "SPI", BusType.I2c => "I2C", _ => "Parallel" };
            // Picks the lowest free number, e.g. with "SPI 1" and "SPI 3" present a new SPI bus
            // gets "SPI 2"; fewer than eight buses exist here, so one of the eight numbers is
            // free.
            int number = Enumerable.Range(1, MaximumSoftwareBuses).First(n => softwareBuses.All(b => b.Name.CurrentValue != $"{prefix} {n}"));
            SoftwareBus bus = busType switch
            {
                BusType.Spi => new SpiBus(this, $"{prefix} {number}"),
                BusType.I2c => new I2cBus(this, $"{prefix} {number}"),
                _ => new ParallelBus(this, $"{prefix} {number}")
            };
            softwareBuses.Add(bus);
            // A new bus goes to the top of the graph.
            signals.Insert(0, bus);
            Renumber();
            // Enabling applies every signal's history, so this also turns the analyzer on.
            SetSignalEnabled(bus, true);
            // Decodes the current record now, so the bus shows data before the next acquisition.
            bus.Decode(lastSamples);
            AreBusesExhausted.Update(softwareBuses.Count >= MaximumSoftwareBuses);
            Observer?.OnAddSoftwareBus(this, bus);
        }

        public void RemoveSoftwareBus(ISoftwareBus bus)
        {
            // A bus not in the list is ignored.
            if (softwareBuses.Remove((SoftwareBus)bus))
            {
                signals.Remove(bus);
                Renumber();
                // Turns the analyzer off if the removed bus was the last enabled signal.
                UpdateEnabled();
                AreBusesExhausted.Update(false);
                Observer?.OnRemoveSoftwareBus(this, bus);
            }
        }

        /// <summary>Gets the software buses as configuration entries, the top one first.</summary>
        internal JsonArray SaveBuses() => new JsonArray(signals.OfType<SoftwareBus>().Select(bus => (JsonNode)bus.Save()).ToArray());

        /// <summary>Replaces the software buses by those of a configuration, added as the user adds them (the bottom one first).</summary>
        internal void LoadBuses(JsonArray buses)
        {
            // Iterates over a copy, because RemoveSoftwareBus changes the list.
            softwareBuses.ToList().ForEach(RemoveSoftwareBus);
            // Each add inserts at the top, so adding in reverse restores the saved order: saved
            // [A, B, C] adds C, then B, then A, leaving A on top; entries beyond eight are
            // dropped.
            foreach (var entry in buses.OfType<JsonObject>().Reverse().Take(MaximumSoftwareBuses))
            {
                AddSoftwareBus(entry["Type"].Deserialize<BusType>(Device.JsonOptions));
                // The bus just added is the last one in softwareBuses.
                softwareBuses[^1].Load(entry);
            }
        }

        public void SetSignalEnabled(IMsoDigitalSignal signal, bool enabled)
        {
            ((BooleanAttribute)signal.EnabledHistory).Update(enabled);
            // Disabling while the analyzer is off only changes the history.
            if (enabled || Enabled.CurrentValue)
            {
                ApplyHistory();
            }
        }

        public void ToggleAll()
        {
            if (Enabled.CurrentValue)
            {
                // Clears only the actual state; EnabledHistory stays, so the next toggle restores
                // the same signals.
                signals.ForEach(signal => EnabledOf(signal).Update(false));
                UpdateEnabled();
                return;
            }
            if (!signals.Any(signal => signal.EnabledHistory.CurrentValue))
            {
                // With no history at all, DIO0 to DIO7 become the default signals.
                Channels.Take(8).ToList().ForEach(channel => channel.EnabledHistory.Update(true));
            }
            ApplyHistory();
        }

        public void ToggleSoftwareBusExpansion(ISoftwareBus bus) => bus.Expanded.CurrentValue = !bus.Expanded.CurrentValue;

        public bool TryReorderSignals(ReadOnlyCollection<IMsoDigitalSignal> signalsInOrder)
        {
            // Listed signals that exist come first, then the rest in their current order; unknown
            // ones are ignored, e.g. [A, B, C] with [C, A] gives [C, A, B].
            var order = signalsInOrder.Where(signals.Contains).Concat(signals.Except(signalsInOrder)).ToList();
            if (order.SequenceEqual(signals))
            {
                return false;
            }
            signals.Clear();
            signals.AddRange(order);
            Renumber();
            return true;
        }

        public void MoveSignalToTop(IMsoDigitalSignal signal)
        {
            // An unknown signal leaves the order as it is.
            if (signals.Remove(signal))
            {
                signals.Insert(0, signal);
                Renumber();
            }
        }

        public void ClearPersistence() => clearPersistence?.Invoke();

        /// <summary>
        /// Ticks become seconds from the trigger, then samples after the first one, e.g. 2 µs with
        /// a first sample at -1 µs and 100 MS/s gives (2e-6 + 1e-6) * 1e8 = 300; fractions and
        /// negatives pass through.
        /// </summary>
        public double SampleIndexForTicks(double ticks) => (ticks / Timing.TicksPerSecond - FirstSampleTime) * ActualSampleRate.CurrentValue;

        /// <summary>Takes a new record (bit n of a sample = line n): the channels' data and the decoded buses.</summary>
        public void OnAcquired(ulong[] samples)
        {
            // Stored before decoding, so Redecode and buses added later use this record.
            lastSamples = samples;
            foreach (var channel in Channels)
            {
                channel.SetData(samples);
                // Measurements use the sample period 1 / ActualSampleRate and the record's start
                // time.
                channel.Measurements.Update(channel.Data.CurrentValue, channel.Timestamps.CurrentValue, 1 / ActualSampleRate.CurrentValue, FirstSampleTime);
            }
            Redecode();
        }

        /// <summary>Decodes the last record again, e.g. after the bus settings changed.</summary>
        public void Redecode() => softwareBuses.ForEach(bus => bus.Decode(lastSamples));

        /// <summary>
        /// Any signal that is not an MsoDigitalChannel is treated as a SoftwareBus.
        /// </summary>
        private static BooleanAttribute EnabledOf(IMsoDigitalSignal signal) =>
            signal is MsoDigitalChannel channel ? channel.Enabled : ((SoftwareBus)signal).Enabled;

        private void ApplyHistory()
        {
            // Copies each signal's history into its actual Enabled state.
            signals.ForEach(signal => EnabledOf(signal).Update(signal.EnabledHistory.CurrentValue));
            UpdateEnabled();
        }

        /// <summary>Turns the logic analyzer and the ports on exactly when a signal is on (also after a configuration is loaded).</summary>
        internal void UpdateEnabled()
        {
            // Only channels turn a port on; a software bus alone turns on just the analyzer.
            Enabled.Update(signals.Any(signal => EnabledOf(signal).CurrentValue));
            foreach (MsoHardwareBus port in HardwareBuses)
            {
                port.Enabled.Update(port.DigitalChannels.Any(channel => channel.Enabled.CurrentValue));
            }
        }

        private void Renumber()
        {
            // DisplayPosition is the index in signals, 0 at the top.
            for (int i = 0; i < signals.Count; i++)
            {
                ((IntegerAttribute)signals[i].DisplayPosition).Update(i);
            }
        }

        /// <summary>
        /// The listed rates give "1 GS/s", "500 MS/s" down to "1 MS/s"; the kS/s branch serves
        /// rates below 1e6.
        /// </summary>
        private static string FormatRate(double rate) =>
            rate >= 1e9 ? $"{rate / 1e9:G4} GS/s" : rate >= 1e6 ? $"{rate / 1e6:G4} MS/s" : $"{rate / 1e3:G4} kS/s";
    }
}
