namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum UIAccentColor
    {
    }
}
