using System.Collections.ObjectModel;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>Metric prefix; the value of each is its power of ten.</summary>
    public enum MetricPrefix
    {
        Unspecified = int.MinValue,
        Pico = -12,
        Nano = -9,
        Micro = -6,
        Milli = -3,
        None = 0,
        Kilo = 3,
        Mega = 6,
        Giga = 9
    }

    /// <summary>The units of a numeric attribute and the metric prefixes they accept.</summary>
    public sealed class AttributeUnits
    {
        public static readonly AttributeUnits Empty = new AttributeUnits(string.Empty);

        public AttributeUnits(string units, params MetricPrefix[] supportedEntryPrefixes)
        {
            Units = units;
            SupportedEntryPrefixes = new ReadOnlyCollection<MetricPrefix>(supportedEntryPrefixes);
        }

        /// <summary>Gets the unit symbol, e.g. "V".</summary>
        public string Units { get; }

        public ReadOnlyCollection<MetricPrefix> SupportedEntryPrefixes { get; }

        public override string ToString() => Units;

        internal static string Symbol(MetricPrefix prefix) => prefix switch
        {
            MetricPrefix.Pico => "p",
            MetricPrefix.Nano => "n",
            MetricPrefix.Micro => "\u00b5",
            MetricPrefix.Milli => "m",
            MetricPrefix.Kilo => "k",
            MetricPrefix.Mega => "M",
            MetricPrefix.Giga => "G",
            _ => string.Empty
        };
    }
}
