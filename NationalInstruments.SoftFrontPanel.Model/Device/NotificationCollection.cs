/*
 * Holds the program's notifications in one shared list and tells a single observer of every
 * change. Each notification is created with a Dismiss action that removes it from the shared
 * instance, and each removal sends the observer the remaining list. A newly set observer is sent
 * the current list at once, so it can be set after notifications are added.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The notifications of the program, which the notification center shows.</summary>
    public sealed class NotificationCollection : INotificationCollection
    {
        /// <summary>
        /// Keeps insertion order and allows the same notification twice; Remove takes out only the
        /// first copy.
        /// </summary>
        private readonly List<INotification> notifications = new List<INotification>();
        private INotificationCollectionObserver observer;

        private NotificationCollection()
        {
        }

        /// <summary>
        /// The one shared collection; the private constructor prevents others, and the Dismiss
        /// action of each Notification refers to this instance.
        /// </summary>
        public static NotificationCollection Instance { get; } = new NotificationCollection();

        /// <summary>Gets or sets the observer; a new observer is told of the notifications there are.</summary>
        public INotificationCollectionObserver Observer
        {
            get => observer;
            set
            {
                observer = value;
                // An empty collection sends nothing, so an observer must treat "no call" as "no
                // notifications".
                if (notifications.Count > 0)
                {
                    observer?.OnUpdateNotifications(this, All);
                }
            }
        }

        /// <summary>
        /// A copy, so an observer that keeps it sees no later change, and changing the list inside
        /// a callback does not disturb a loop over it.
        /// </summary>
        internal ReadOnlyCollection<INotification> All => notifications.ToArray().AsReadOnly();

        internal void Add(INotification notification)
        {
            notifications.Add(notification);
            observer?.OnAddNotification(this, notification, All);
        }

        internal void Remove(INotification notification)
        {
            // Only an actual removal notifies; dismissing twice calls the observer once.
            if (notifications.Remove(notification))
            {
                observer?.OnUpdateNotifications(this, All);
            }
        }
    }

    internal sealed class Notification : INotification
    {
        public Notification(NotificationType type, string title, string description)
        {
            NotificationType = type;
            Title = title;
            Description = description;
            // The only action, so it is also the last one, which removes the notification; the
            // lambda captures this instance, so Remove finds it by reference.
            Actions = new[] { new NamedAction("Dismiss", () => NotificationCollection.Instance.Remove(this)) }.AsReadOnly();
        }

        public NotificationType NotificationType { get; }

        public NotificationAnnouncementType AnnouncementType => NotificationAnnouncementType.Model;

        public NotificationIdentifier Identifier => NotificationIdentifier.None;

        public string Title { get; }

        public string Description { get; }

        public ReadOnlyCollection<NamedAction> Actions { get; }
    }
}
