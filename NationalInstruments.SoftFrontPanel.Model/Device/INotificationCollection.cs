namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface INotificationCollection
    {
        INotificationCollectionObserver Observer { get; set; }
    }
}
