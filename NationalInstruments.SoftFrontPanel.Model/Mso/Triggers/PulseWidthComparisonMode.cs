namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum PulseWidthComparisonMode
    {
    }
}
