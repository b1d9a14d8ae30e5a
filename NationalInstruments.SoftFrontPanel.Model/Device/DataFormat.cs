namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum DataFormat
    {
    }
}
