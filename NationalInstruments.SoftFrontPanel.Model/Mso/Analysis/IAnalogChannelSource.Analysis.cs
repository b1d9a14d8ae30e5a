namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The analog channel a math, FFT or XY channel takes its data from.</summary>
    public partial interface IAnalogChannelSource
    {
        IEnumAttribute<AnalogChannelName> Terminal { get; }

        /// <summary>Gets the channel <see cref="Terminal"/> names.</summary>
        IMsoAnalogChannel Channel { get; }
    }
}
