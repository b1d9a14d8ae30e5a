namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum GpioLineState
    {
    }
}
