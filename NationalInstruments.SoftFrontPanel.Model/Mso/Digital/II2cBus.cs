namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface II2cBus
    {
    }
}
