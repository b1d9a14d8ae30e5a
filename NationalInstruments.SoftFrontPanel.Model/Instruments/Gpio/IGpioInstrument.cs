namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IGpioInstrument : IInstrument
    {
    }
}
