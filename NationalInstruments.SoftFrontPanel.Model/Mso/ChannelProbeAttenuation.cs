namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum ChannelProbeAttenuation
    {
    }
}
