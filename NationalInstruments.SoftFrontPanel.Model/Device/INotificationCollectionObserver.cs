/*
 * Callbacks from NotificationCollection; each gets a fresh copy of all notifications, after an
 * addition, after a removal, or when this observer is set.
 */
using System.Collections.ObjectModel;

namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface INotificationCollectionObserver
    {
        void OnAddNotification(INotificationCollection collection, INotification notification,
            ReadOnlyCollection<INotification> allNotifications);

        void OnUpdateNotifications(INotificationCollection collection, ReadOnlyCollection<INotification> allNotifications);
    }
}
