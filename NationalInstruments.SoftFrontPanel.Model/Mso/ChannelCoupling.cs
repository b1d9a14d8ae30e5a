namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum ChannelCoupling
    {
    }
}
