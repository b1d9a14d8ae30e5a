/*
 * Returns the delegate stored on the last entry of a notification's Actions list, so the
 * notification passed in must have at least one action.
 */
using System;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal static class ModelUtility
    {
        internal static Action GetRemoveNotificationAction(INotification notification)
        {
            var notificationAction = notification.Actions[notification.Actions.Count - 1];
            var removeNotification = notificationAction.Action;
            return removeNotification;
        }
    }
}
