namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A signal drawn by the logic analyzer: a digital channel or a software bus.</summary>
    public partial interface IMsoDigitalSignal
    {
        /// <summary>
        /// Gets whether the signal is a digital channel or a software bus.
        /// </summary>
        IEnumAttribute<MsoDigitalSignalType> Type { get; }

        /// <summary>Gets the place of the signal in the graph, from the top.</summary>
        IIntegerAttribute DisplayPosition { get; }

        /// <summary>Gets whether the user enabled the signal; it stays while the logic analyzer is off.</summary>
        IBooleanAttribute EnabledHistory { get; }
    }
}
