namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface ILoopbackInstrument : IInstrument
    {
    }
}
