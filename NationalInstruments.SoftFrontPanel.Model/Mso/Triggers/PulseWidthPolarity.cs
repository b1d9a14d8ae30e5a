namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum PulseWidthPolarity
    {
    }
}
