namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IFGenChannel
    {
    }
}
