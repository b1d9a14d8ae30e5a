namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum WirelessCountryCode
    {
    }
}
