namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum FilterBandwidth
    {
    }
}
