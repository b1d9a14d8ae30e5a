namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The analog channels of the oscilloscope and its math and reference channels.</summary>
    public enum AnalogChannelName
    {
        Channel1,
        Channel2,
        Channel3,
        Channel4,
        MathChannel1,
        MathChannel2,
        Reference1,
        Reference2,
        Reference3,
        Reference4,

        /// <summary>The math channel.</summary>
        Math = MathChannel1,

        /// <summary>The FFT channel, shown in the math colour.</summary>
        Fft = MathChannel2
    }
}
