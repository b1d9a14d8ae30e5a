using System.Collections.ObjectModel;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A group of digital channels.</summary>
    public partial interface IMsoBus
    {
        IStringAttribute Name { get; }

        IStringAttribute NameAlias { get; }

        IBooleanAttribute Enabled { get; }

        /// <summary>Gets the lines of the bus, the least significant first.</summary>
        ReadOnlyCollection<IMsoDigitalChannel> DigitalChannels { get; }

        /// <summary>Gets whether the lines are for advanced use only (not offered to software buses).</summary>
        bool Advanced { get; }
    }
}
