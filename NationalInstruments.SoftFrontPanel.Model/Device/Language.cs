namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum Language
    {
    }
}
