namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The order in which the bits of an SPI word arrive.</summary>
    public enum BitOrder
    {
        MostSignificantBitFirst,
        LeastSignificantBitFirst
    }
}
