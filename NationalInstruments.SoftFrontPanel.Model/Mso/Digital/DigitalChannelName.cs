namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum DigitalChannelName
    {
    }
}
