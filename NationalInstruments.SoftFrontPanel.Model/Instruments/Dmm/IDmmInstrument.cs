namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IDmmInstrument : IInstrument
    {
    }
}
