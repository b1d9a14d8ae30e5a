namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IMsoInstrument : IInstrument
    {
    }
}
