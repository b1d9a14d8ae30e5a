namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface ILoopbackChannel : IChannel
    {
        /// <summary>Gets the value written to the device, as read back from it.</summary>
        IDoubleAttribute Data { get; }
    }
}
