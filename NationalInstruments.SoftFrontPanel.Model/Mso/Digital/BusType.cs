namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The protocol of a software bus.</summary>
    public enum BusType
    {
        Spi,
        I2c,
        I2C = I2c,
        Parallel
    }
}
