namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum DataDisplayFormatType
    {
    }
}
