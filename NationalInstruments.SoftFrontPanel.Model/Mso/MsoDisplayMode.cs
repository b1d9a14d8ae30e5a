namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum MsoDisplayMode
    {
    }
}
