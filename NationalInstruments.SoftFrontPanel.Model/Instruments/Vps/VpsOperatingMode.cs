namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum VpsOperatingMode
    {
    }
}
