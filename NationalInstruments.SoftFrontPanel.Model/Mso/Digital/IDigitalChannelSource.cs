namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The line a bus signal is read from.</summary>
    public partial interface IDigitalChannelSource
    {
        IEnumAttribute<DigitalChannelName> Terminal { get; }
    }
}
