namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>How decoded bus values are written.</summary>
    public enum DataDisplayFormatType
    {
        Hexadecimal,
        Decimal,
        Binary
    }
}
