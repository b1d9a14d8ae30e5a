namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The amplitude spectrum of an analog channel.</summary>
    public partial interface IMsoAnalogFftChannel : IMsoAnalogChannel
    {
        IAnalogChannelSource Source { get; }

        IFftParameters FftParameters { get; }
    }

    /// <summary>The window and the displayed frequency span of an FFT channel.</summary>
    public partial interface IFftParameters
    {
        IEnumAttribute<FftWindowType> WindowType { get; }

        IDoubleAttribute CenterFrequency { get; }

        IDoubleAttribute FrequencyPerDivision { get; }

        /// <summary>Gets the name of the group a window is listed under.</summary>
        string GetGroupFromWindowName(FftWindowType windowType);
    }
}
