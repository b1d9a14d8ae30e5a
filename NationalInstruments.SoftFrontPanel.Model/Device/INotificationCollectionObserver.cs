using System.Collections.ObjectModel;

namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface INotificationCollectionObserver
    {
        void OnAddNotification(INotificationCollection collection, INotification notification,
            ReadOnlyCollection<INotification> allNotifications);

        void OnError(INotificationCollection collection, string message);

        void OnUpdateNotifications(INotificationCollection collection, ReadOnlyCollection<INotification> allNotifications);
    }
}
