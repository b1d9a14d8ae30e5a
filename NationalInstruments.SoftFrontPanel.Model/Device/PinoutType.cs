namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum PinoutType
    {
    }
}
