namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface INotificationCollection
    {
    }
}
