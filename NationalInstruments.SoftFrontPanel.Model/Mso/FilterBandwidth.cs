namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The bandwidth-limit filter of an analog input.</summary>
    public enum FilterBandwidth
    {
        Full,
        TwentyMegahertz
    }
}
