namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The window applied to the record before its spectrum is computed.</summary>
    public enum FftWindowType
    {
        Rectangular,
        Hanning,
        Hamming,
        BlackmanHarris,
        FlatTop
    }
}
