namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IFGenInstrument : IInstrument
    {
    }
}
