namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A bus the model decodes from the acquired digital lines.</summary>
    public partial interface ISoftwareBus : IMsoBus, IMsoDigitalSignal
    {
        BusType BusType { get; }

        /// <summary>Gets whether the graph shows the lines of the bus under it.</summary>
        IBooleanAttribute Expanded { get; }

        IEnumAttribute<DataDisplayFormatType> DataDisplayFormat { get; }

        /// <summary>Gets the value of the bus lines at each sample (bit n is line n of the bus).</summary>
        IDigitalSampleArrayAttribute DigitalSamples { get; }

        /// <summary>Gets the decoded values as text.</summary>
        IStringArrayAttribute DecodedData { get; }

        /// <summary>Gets the sample index at which each decoded value starts.</summary>
        IIntegerArrayAttribute DecodedTimestampIndices { get; }

        bool HasSource(IMsoDigitalChannel channel);

        /// <summary>Gets the decoded value at a time given in ticks of the common timebase, or an empty string.</summary>
        string GetInterceptString(double timeInCommonTBTicks);
    }
}
