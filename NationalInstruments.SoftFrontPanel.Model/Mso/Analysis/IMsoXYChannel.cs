namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>One analog channel (Y) drawn against another (X).</summary>
    public partial interface IMsoXYChannel : IMsoAnalogChannel
    {
        IAnalogChannelSource XSource { get; }

        IAnalogChannelSource YSource { get; }

        void UpdateXSource(AnalogChannelName name);

        void UpdateYSource(AnalogChannelName name);
    }
}
