namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The attenuation of the probe; the value is the factor.</summary>
    public enum ChannelProbeAttenuation
    {
        X1 = 1,
        X10 = 10
    }
}
