namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum DigitalState
    {
    }
}
