using System;
using System.Collections.ObjectModel;

namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum NotificationType
    {
        Error,
        Warning,
        Message
    }

    /// <summary>How a new notification is announced: in the main window, or as a dialog.</summary>
    public enum NotificationAnnouncementType
    {
        Model,
        Dialog
    }

    public enum NotificationIdentifier
    {
        None,
        NewVirtualInstrument
    }

    /// <summary>An action the user can choose, with its name.</summary>
    public sealed class NamedAction
    {
        public NamedAction(string name, Action action)
        {
            Name = name;
            Action = action;
        }

        public string Name { get; }

        public Action Action { get; }
    }

    public partial interface INotification
    {
        NotificationType NotificationType { get; }

        NotificationAnnouncementType AnnouncementType { get; }

        NotificationIdentifier Identifier { get; }

        string Title { get; }

        string Description { get; }

        /// <summary>Gets the actions offered; the last one removes the notification.</summary>
        ReadOnlyCollection<NamedAction> Actions { get; }
    }
}
