namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum MsoTimeMode
    {
    }
}
