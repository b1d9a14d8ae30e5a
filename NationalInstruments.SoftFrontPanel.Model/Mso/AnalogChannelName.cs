namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum AnalogChannelName
    {
    }
}
