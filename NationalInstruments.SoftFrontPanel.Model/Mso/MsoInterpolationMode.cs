namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>How the displayed waveform is filled in when the record has fewer samples than needed.</summary>
    public enum MsoInterpolationMode
    {
        None,

        /// <summary>Sin(x)/x interpolation.</summary>
        Sinc
    }
}
