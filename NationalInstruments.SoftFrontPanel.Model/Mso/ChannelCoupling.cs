namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum ChannelCoupling
    {
        DC,

        /// <summary>The mean of the signal is removed.</summary>
        AC
    }
}
