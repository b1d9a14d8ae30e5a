namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The number of values per sample in a waveform; the value is that number.</summary>
    public enum SampleStride
    {
        Decimation = 1,
        Mean = 2,

        /// <summary>(value, minimum, maximum) triplets.</summary>
        PeakDetect = 3,
        /// <summary>
        /// This alias has the same value as PeakDetect, so a switch cannot list the two as separate
        /// cases.
        /// </summary>
        Stride3 = PeakDetect
    }
}
