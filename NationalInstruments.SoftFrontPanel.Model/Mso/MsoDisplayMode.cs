namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>How waveforms are drawn.</summary>
    public enum MsoDisplayMode
    {
        Line,
        Dots
    }
}
