namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The level that selects an SPI device; None frames words by the idle time of the clock.</summary>
    public enum ChipSelectPolarity
    {
        ActiveLow,
        ActiveHigh,
        None
    }
}
