namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A choice of analog channel as the source of something (e.g. the axes of an XY channel).</summary>
    public partial interface IAnalogChannelSource
    {
        IEnumAttribute<AnalogChannelName> Terminal { get; }

        /// <summary>Gets the channel <see cref="Terminal"/> names.</summary>
        IMsoAnalogChannel Channel { get; }
    }
}
