/*
 * Connects the shared notification collection to the main window's notifications button and popup.
 * The constructor registers this instance as the collection's observer and wires the popup. Each
 * add or update callback stores the latest read-only list and rebuilds three per-type collections
 * that are bound to the popup's item controls. A notification announced as Model also shows a
 * banner in the summary container, and clicking the banner opens the full popup; one announced as
 * Dialog opens a message box instead. Close clears the observer registration.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    public class NotificationsController : INotificationCollectionObserver
    {
        private const int NotificationsPopupWidth = 300;
        private ToggleButton button;
        /// <summary>
        /// Latest list handed over by the collection callbacks. It is null until the first
        /// callback, and UpdateUI treats null the same as an empty list.
        /// </summary>
        private IList<INotification> notifications;
        private Popup popup;
        private NotificationsPopupContent popupContent;
        /// <summary>
        /// The errors, messages and warnings collections are created once and then cleared and
        /// refilled in place, so the ItemsSource bindings set in SetItemsSources keep pointing at
        /// the same instances.
        /// </summary>
        private ObservableCollection<INotification> errors = new ObservableCollection<INotification>();
        private ObservableCollection<INotification> messages = new ObservableCollection<INotification>();
        private ObservableCollection<INotification> warnings = new ObservableCollection<INotification>();
        /// <summary>
        /// Banner currently shown in the summary container. It becomes null once the banner is
        /// clicked, and a newer banner removes the one it references before being added.
        /// </summary>
        private NewNotificationPopup newNotificationPopup;
        private MainWindow window;

        public NotificationsController(MainWindow mainWindow)
        {
            window = mainWindow;
            // Registers this instance with the shared collection; Close sets the observer back to
            // null.
            NotificationCollection.Instance.Observer = this;
            button = mainWindow.NotificationsButton;
            popupContent = new NotificationsPopupContent();
            popupContent.ActionButtonClick += this.OnPopupContentActionButtonClick;
            popup = mainWindow.NotificationsPopup;
            popup.Child = popupContent;
            popup.Width = NotificationsPopupWidth;
            // The Opened and Closed handlers keep the toggle button's checked state in step with
            // the popup.
            popup.Opened += this.OnPopupOpened;
            popup.Closed += this.OnPopupClosed;
        }

        public void OnAddNotification(INotificationCollection collection, INotification notification, ReadOnlyCollection<INotification> allNotifications)
        {
            notifications = allNotifications;
            UpdateUI();
            // Notifications with any other AnnouncementType only refresh the lists.
            if (notification.AnnouncementType == NotificationAnnouncementType.Model)
            {
                ShowNewNotificationPopup(notification);
            }
            else if (notification.AnnouncementType == NotificationAnnouncementType.Dialog)
            {
                // Only NewVirtualInstrument dialogs get a remove action passed to the message box;
                // every other dialog gets null.
                Action removeActionAction = notification.Identifier == NotificationIdentifier.NewVirtualInstrument ? ModelUtility.GetRemoveNotificationAction(notification) : null;
                SkinnedMessageBox.Show(window, notification, removeActionAction);
            }
        }

        /// <summary>
        /// Errors reported by the collection are ignored here.
        /// </summary>
        public void OnError(INotificationCollection collection, string message)
        {
        }

        public void OnUpdateNotifications(INotificationCollection collection, ReadOnlyCollection<INotification> allNotifications)
        {
            notifications = allNotifications;
            UpdateUI();
        }

        public void OnShowMessage(string title, string message, bool allowClose)
        {
            SkinnedMessageBox.Show(window, message, title, allowClose);
        }

        public void Close()
        {
            // If we're being disposed, just remove ourselves as the observer.
            NotificationCollection.Instance.Observer = null;
        }

        internal void ToggleNotificationCenter()
        {
            popup.IsOpen = !popup.IsOpen;
        }

        /// <summary>
        /// Precondition: notifications is non-null, which UpdateUI checks before calling. A
        /// notification whose type is not Error, Warning or Message lands in no list and does not
        /// show in the popup.
        /// </summary>
        private void CreateNotificationLists()
        {
            warnings.Clear();
            errors.Clear();
            messages.Clear();
            foreach (INotification notification in notifications)
            {
                if (notification.NotificationType == NotificationType.Error)
                {
                    errors.Add(notification);
                }
                else if (notification.NotificationType == NotificationType.Warning)
                {
                    warnings.Add(notification);
                }
                else if (notification.NotificationType == NotificationType.Message)
                {
                    messages.Add(notification);
                }
            }
        }

        private void OnPopupClosed(object sender, EventArgs e)
        {
            window.NotificationsButton.IsChecked = false;
            window.NotificationsButton.IsHitTestVisible = true;
        }

        private void OnPopupOpened(object sender, EventArgs e)
        {
            window.NotificationsButton.IsChecked = true;
            // While the popup is open the button takes no clicks. OnPopupClosed restores hit
            // testing and unchecks the button.
            window.NotificationsButton.IsHitTestVisible = false;
        }

        private void OnHitTargetClick(object sender, RoutedEventArgs e)
        {
            // Hides the banner and clears the field, then opens the full notifications popup.
            newNotificationPopup.Visibility = Visibility.Collapsed;
            newNotificationPopup = null;
            popup.IsOpen = true;
        }

        private void OnPopupContentActionButtonClick(object sender, RoutedEventArgs e)
        {
            // If we had only one notification, then there isn't any more so close the popup.
            if (notifications.Count == 1)
            {
                popup.IsOpen = false;
            }
        }

        private void SetItemsSources()
        {
            popupContent.MessagesItemsControl.ItemsSource = messages;
            popupContent.ErrorsItemsControl.ItemsSource = errors;
            popupContent.WarningsItemsControl.ItemsSource = warnings;
        }

        private void SetUIVisibilities()
        {
            // The button is shown here because UpdateUI only reaches this method with a non-empty
            // list.
            button.Visibility = Visibility.Visible;
            // Each section collapses when its list is empty. For example, 2 errors and 0 warnings
            // or messages leave only the errors panel visible.
            popupContent.MessagesStackPanel.Visibility = messages.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            popupContent.ErrorsStackPanel.Visibility = errors.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            popupContent.WarningsStackPanel.Visibility = warnings.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        private void ShowNewNotificationPopup(INotification notification)
        {
            // Removes the previous banner so only the newest one sits in the container.
            if (newNotificationPopup != null)
            {
                window.SummaryContainer.Children.Remove(newNotificationPopup);
            }
            newNotificationPopup = new NewNotificationPopup(notification.Title, notification.Description);
            newNotificationPopup.HitTarget.Click += this.OnHitTargetClick;
            // Spans 4 columns and 2 rows, and uses z-index 100 so the banner draws above siblings
            // that have a lower z-index.
            Grid.SetColumnSpan(newNotificationPopup, 4);
            Grid.SetRowSpan(newNotificationPopup, 2);
            Panel.SetZIndex(newNotificationPopup, 100);
            window.SummaryContainer.Children.Add(newNotificationPopup);
        }

        private void UpdateUI()
        {
            // An empty or null list only hides the button. The three lists and the popup content
            // keep their previous contents.
            if (notifications == null || notifications.Count == 0)
            {
                button.Visibility = Visibility.Collapsed;
            }
            else
            {
                CreateNotificationLists();
                SetItemsSources();
                SetUIVisibilities();
            }
        }
    }
}
