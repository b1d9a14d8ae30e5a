namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>One digital line of the logic analyzer.</summary>
    public partial interface IMsoDigitalChannel : IChannel, IMsoDigitalSignal
    {
        DigitalChannelName DigitalChannelName { get; }

        /// <summary>Gets the place of the line in sorted lists.</summary>
        uint SortedListIndex { get; }

        /// <summary>Gets the states (0 or 1) of the line, one per change, the first at sample 0.</summary>
        IDigitalSampleArrayAttribute Data { get; }

        /// <summary>Gets the sample index at which each state of <see cref="Data"/> starts.</summary>
        IIntegerArrayAttribute Timestamps { get; }
    }
}
