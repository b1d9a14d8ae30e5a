namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum DigitalPatternState
    {
    }
}
