/*
 * Holds the settings that every software bus shares, each an attribute reporting through the
 * owner's Changed callback, and turns acquired samples into display data. Decode packs each sample
 * into the bus's own bits with Gather. Then, only while Enabled is true, it asks the subclass's
 * DecodeWords for (sample index, text) pairs and stores the texts and indexes as two parallel
 * arrays. GetInterceptString later finds the word in effect at a time by searching those indexes.
 * Save and Load pass the Settings map to the Instrument helpers, so a subclass persists more keys
 * by extending Settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>Base of the software buses: the settings they share and the decoding of the acquired samples.</summary>
    internal abstract class SoftwareBus : ISoftwareBus
    {
        protected SoftwareBus(LogicAnalyzer owner, BusType busType, string name)
        {
            Owner = owner;
            // Every attribute below shares this one callback, so any change reports to the owner.
            var changed = owner.Changed;
            BusType = busType;
            // Name cannot be edited; NameAlias starts equal to it and is the copy the user edits
            // and Settings persists.
            Name = new StringAttribute(changed, name) { Access = AttributeAccess.ReadOnly };
            NameAlias = new StringAttribute(changed, name);
            Enabled = new BooleanAttribute(changed, true);
            EnabledHistory = new BooleanAttribute(changed, true);
            Expanded = new BooleanAttribute(changed, false);
            Type = new EnumAttribute<MsoDigitalSignalType>(changed, MsoDigitalSignalType.SoftwareBus,
                (MsoDigitalSignalType.SoftwareBus, "Software bus")) { Access = AttributeAccess.ReadOnly };
            DisplayPosition = new IntegerAttribute(changed, 0, 0, int.MaxValue);
            DataDisplayFormat = NewFormatAttribute(changed);
            DigitalSamples = new DigitalSampleArrayAttribute(changed) { Access = AttributeAccess.ReadOnly };
            DecodedData = new StringArrayAttribute(changed) { Access = AttributeAccess.ReadOnly };
            DecodedTimestampIndices = new IntegerArrayAttribute(changed) { Access = AttributeAccess.ReadOnly };
        }

        protected LogicAnalyzer Owner { get; }

        public BusType BusType { get; }

        public IStringAttribute Name { get; }

        public IStringAttribute NameAlias { get; }

        public BooleanAttribute Enabled { get; }

        public BooleanAttribute EnabledHistory { get; }

        public IBooleanAttribute Expanded { get; }

        public IEnumAttribute<MsoDigitalSignalType> Type { get; }

        public IntegerAttribute DisplayPosition { get; }

        public IEnumAttribute<DataDisplayFormatType> DataDisplayFormat { get; }

        public DigitalSampleArrayAttribute DigitalSamples { get; }

        public StringArrayAttribute DecodedData { get; }

        public IntegerArrayAttribute DecodedTimestampIndices { get; }

        IBooleanAttribute IMsoBus.Enabled => Enabled;

        IBooleanAttribute IMsoDigitalSignal.EnabledHistory => EnabledHistory;

        IIntegerAttribute IMsoDigitalSignal.DisplayPosition => DisplayPosition;

        IDigitalSampleArrayAttribute ISoftwareBus.DigitalSamples => DigitalSamples;

        IStringArrayAttribute ISoftwareBus.DecodedData => DecodedData;

        IIntegerArrayAttribute ISoftwareBus.DecodedTimestampIndices => DecodedTimestampIndices;

        public bool Advanced => false;

        /// <summary>Gets the device lines of the bus, the least significant first.</summary>
        public abstract IReadOnlyList<int> Lines { get; }

        /// <summary>
        /// Each line is used as an index into the owner's channels, and a new list is built on
        /// every call.
        /// </summary>
        public ReadOnlyCollection<IMsoDigitalChannel> DigitalChannels =>
            Lines.Select(line => (IMsoDigitalChannel)Owner.Channels[line]).ToList().AsReadOnly();

        /// <summary>Gets the user's settings of the bus by their configuration keys.</summary>
        protected virtual IEnumerable<KeyValuePair<string, IAttribute>> Settings => new Dictionary<string, IAttribute>
        {
            ["NameAlias"] = NameAlias, ["Enabled"] = Enabled, ["EnabledHistory"] = EnabledHistory, ["Expanded"] = Expanded,
            ["DataDisplayFormat"] = DataDisplayFormat
        };

        /// <summary>Gets the bus as a configuration entry: its type and settings.</summary>
        internal virtual JsonObject Save()
        {
            var entry = Instrument.SaveAttributes(Settings);
            // "Type" is written next to the settings, not among them, so Load does not apply it as
            // a setting.
            entry["Type"] = BusType.ToString();
            return entry;
        }

        /// <summary>Sets the settings of a configuration entry as the user would.</summary>
        internal virtual void Load(JsonObject entry) => Instrument.LoadAttributes(Settings, entry);

        /// <summary>
        /// Builds the channel list afresh and checks membership in it.
        /// </summary>
        public bool HasSource(IMsoDigitalChannel channel) => DigitalChannels.Contains(channel);

        public string GetInterceptString(double timeInCommonTBTicks)
        {
            double sample = Owner.SampleIndexForTicks(timeInCommonTBTicks);
            // The search runs from the end for the last word starting at or before the sample;
            // with indexes [0, 40, 90] and sample 55.3 it finds index 1.
            int index = Array.FindLastIndex(DecodedTimestampIndices.CurrentValue, start => start <= sample);
            // A time before the first word gives an empty string; the texts and indexes are
            // written together in Decode, so the found index is valid for both.
            return index < 0 ? string.Empty : DecodedData.CurrentValue[index];
        }

        /// <summary>Decodes <paramref name="samples"/> (bit n = device line n); nothing while the bus is off.</summary>
        public void Decode(ulong[] samples)
        {
            var lines = Lines;
            // DigitalSamples is refreshed even while the bus is disabled; only the decoded words
            // depend on Enabled.
            DigitalSamples.Update(samples.Select(sample => Gather(sample, lines)).ToArray());
            // ToList runs the lazy decoder once, so both arrays come from a single pass.
            var words = Enabled.CurrentValue ? DecodeWords(samples).ToList() : new List<(long Index, string Text)>();
            DecodedData.Update(words.Select(word => word.Text).ToArray());
            DecodedTimestampIndices.Update(words.Select(word => word.Index).ToArray());
        }

        protected abstract IEnumerable<(long Index, string Text)> DecodeWords(ulong[] samples);

        protected static ulong Gather(ulong sample, IReadOnlyList<int> lines)
        {
            ulong value = 0;
            for (int bit = 0; bit < lines.Count; bit++)
            {
                // Bit n of the result is device bit lines[n]; with lines [3, 1], sample 0b1000
                // gives 1 and sample 0b1010 gives 3.
                value |= ((sample >> lines[bit]) & 1) << bit;
            }
            return value;
        }

        /// <summary>
        /// Offers three formats and defaults to hexadecimal.
        /// </summary>
        protected static EnumAttribute<DataDisplayFormatType> NewFormatAttribute(Action<IAttribute> changed) =>
            new EnumAttribute<DataDisplayFormatType>(changed, DataDisplayFormatType.Hexadecimal,
                (DataDisplayFormatType.Hexadecimal, "Hexadecimal"), (DataDisplayFormatType.Decimal, "Decimal"), (DataDisplayFormatType.Binary, "Binary"));

        /// <summary>
        /// Hexadecimal pads to one digit per started nibble, so 10 bits and value 5 give "0x005".
        /// Binary pads to the bit count, so 4 bits and value 5 give "0101". Decimal is not padded.
        /// </summary>
        protected static string Format(ulong value, int bits, DataDisplayFormatType format) => format switch
        {
            DataDisplayFormatType.Decimal => value.ToString(CultureInfo.InvariantCulture),
            DataDisplayFormatType.Binary => Convert.ToString((long)value, 2).PadLeft(bits, '0'),
            _ => "0x" + value.ToString("X" + ((bits + 3) / 4), CultureInfo.InvariantCulture)
        };
    }
}
