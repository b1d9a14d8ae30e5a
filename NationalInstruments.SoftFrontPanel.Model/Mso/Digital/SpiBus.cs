using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using NationalInstruments.SoftFrontPanel.SoftwareBuses;

namespace NationalInstruments.SoftFrontPanel.Model
{
    internal sealed class SpiBus : SoftwareBus, ISpiBus
    {
        public SpiBus(LogicAnalyzer owner, string name)
            : base(owner, BusType.Spi, name)
        {
            var changed = owner.Changed;
            Clock = new DigitalChannelSource(changed, 0);
            Data = new DigitalChannelSource(changed, 1);
            ChipSelect = new DigitalChannelSource(changed, 2);
            BitOrder = new EnumAttribute<BitOrder>(changed, Model.BitOrder.MostSignificantBitFirst,
                (Model.BitOrder.MostSignificantBitFirst, "MSB first"), (Model.BitOrder.LeastSignificantBitFirst, "LSB first"));
            ChipSelectPolarity = new EnumAttribute<ChipSelectPolarity>(changed, Model.ChipSelectPolarity.ActiveLow,
                (Model.ChipSelectPolarity.ActiveLow, "Active low"), (Model.ChipSelectPolarity.ActiveHigh, "Active high"), (Model.ChipSelectPolarity.None, "None"));
            ClockEdge = new EnumAttribute<TriggerEdge>(changed, TriggerEdge.Rising, (TriggerEdge.Rising, "Rising"), (TriggerEdge.Falling, "Falling"));
            // Range(4, 29) offers word sizes 4 through 32 bits, with 8 as the default.
            WordSizeInBits = new ListAttribute<long>(changed, 8, Enumerable.Range(4, 29).Select(n => ((long)n, n.ToString())));
            // The range runs from 1 ns to 1 s with a default of 1 µs. The idle time starts hidden
            // because the default polarity, active low, uses chip select.
            ChipSelectIdleTime = new DoubleAttribute(changed, 1e-6, 1e-9, 1, new AttributeUnits("s", MetricPrefix.Nano, MetricPrefix.Micro, MetricPrefix.Milli, MetricPrefix.None))
            {
                Available = false
            };
        }

        public DigitalChannelSource Clock { get; }

        public DigitalChannelSource Data { get; }

        public DigitalChannelSource ChipSelect { get; }

        public EnumAttribute<BitOrder> BitOrder { get; }

        public EnumAttribute<ChipSelectPolarity> ChipSelectPolarity { get; }

        public EnumAttribute<TriggerEdge> ClockEdge { get; }

        public ListAttribute<long> WordSizeInBits { get; }

        public DoubleAttribute ChipSelectIdleTime { get; }

        public ISpiBusObserver Observer { get; set; }

        IDigitalChannelSource ISpiBus.Clock => Clock;

        IDigitalChannelSource ISpiBus.Data => Data;

        IDigitalChannelSource ISpiBus.ChipSelect => ChipSelect;

        IEnumAttribute<BitOrder> ISpiBus.BitOrder => BitOrder;

        IEnumAttribute<ChipSelectPolarity> ISpiBus.ChipSelectPolarity => ChipSelectPolarity;

        IEnumAttribute<TriggerEdge> ISpiBus.ClockEdge => ClockEdge;

        IEnumAttribute<long> ISpiBus.WordSizeInBits => WordSizeInBits;

        IDoubleAttribute ISpiBus.ChipSelectIdleTime => ChipSelectIdleTime;

        private bool HasChipSelect => ChipSelectPolarity.CurrentValue != Model.ChipSelectPolarity.None;

        /// <summary>
        /// The order sets the bits of DigitalSamples: clock is bit 0, data bit 1 and chip select
        /// bit 2 when it is used.
        /// </summary>
        public override IReadOnlyList<int> Lines =>
            HasChipSelect ? new[] { Clock.Line, Data.Line, ChipSelect.Line } : new[] { Clock.Line, Data.Line };

        /// <summary>
        /// The sources persist through their Terminal attributes. The word size is stored under
        /// "WordSize", not the property name.
        /// </summary>
        protected override IEnumerable<KeyValuePair<string, IAttribute>> Settings => base.Settings.Concat(new Dictionary<string, IAttribute>
        {
            ["Clock"] = Clock.Terminal, ["Data"] = Data.Terminal, ["ChipSelect"] = ChipSelect.Terminal, ["BitOrder"] = BitOrder,
            ["ChipSelectPolarity"] = ChipSelectPolarity, ["ClockEdge"] = ClockEdge, ["WordSize"] = WordSizeInBits,
            ["ChipSelectIdleTime"] = ChipSelectIdleTime
        });

        internal override void Load(JsonObject entry)
        {
            base.Load(entry);
            // Loading sets the polarity without this hook, so availability and the observer are
            // brought up to date afterwards.
            OnUpdateChipSelectPolarity();
        }

        public void OnUpdateChipSelectPolarity()
        {
            ChipSelect.Terminal.Available = HasChipSelect;
            ChipSelectIdleTime.Available = !HasChipSelect;
            Observer?.OnDigitalChannelsChanged(this);
        }

        protected override IEnumerable<(long Index, string Text)> DecodeWords(ulong[] samples)
        {
            // The width is read once, so the decoder and the formatting agree on it.
            int bits = (int)WordSizeInBits.CurrentValue;
            var settings = new SpiDecoder
            {
                ClockLine = Clock.Line,
                DataLine = Data.Line,
                ChipSelectLine = HasChipSelect ? ChipSelect.Line : -1,
                ChipSelectActiveHigh = ChipSelectPolarity.CurrentValue == Model.ChipSelectPolarity.ActiveHigh,
                SampleOnRisingEdge = ClockEdge.CurrentValue == TriggerEdge.Rising,
                MostSignificantBitFirst = BitOrder.CurrentValue == Model.BitOrder.MostSignificantBitFirst,
                WordSize = bits,
                IdleSamples = ChipSelectIdleTime.CurrentValue * Owner.ActualSampleRate.CurrentValue
            };
            // The result is lazy; Decode in the base class runs it once.
            return settings.Decode(samples).Select(word => (word.Index, Format(word.Value, bits, DataDisplayFormat.CurrentValue)));
        }
    }
}
