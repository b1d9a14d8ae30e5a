namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IVpsInstrument : IInstrument
    {
    }
}
