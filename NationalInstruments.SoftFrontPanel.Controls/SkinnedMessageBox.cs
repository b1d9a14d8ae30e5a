/*
 * A modal message box built in code on SettingsWindow. Every static Show overload ends in one of
 * two full versions: one for standard button sets and one for notifications with their own
 * actions. Each button stores its MessageBoxResult in the box's result field before closing, and
 * the caller reads that field once ShowDialog returns. OnClosing uses the same field to refuse
 * closes without a button when allowClose is false. A static dictionary shared by all boxes
 * remembers answers the user chose not to be asked again, and it lasts for the process.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using Strings = NationalInstruments.SoftFrontPanel.Resources.Strings;

namespace NationalInstruments.SoftFrontPanel.Controls
{
    /// <summary>The program's message box, in the style of its other windows.</summary>
    public sealed class SkinnedMessageBox : SettingsWindow
    {
        // Messages the user chose not to see again in this session, with the answer the user gave to each.
        private static readonly Dictionary<string, MessageBoxResult> SuppressedMessages = new Dictionary<string, MessageBoxResult>();

        /// <summary>
        /// Right-aligned row that AddButton fills in call order.
        /// </summary>
        private readonly StackPanel buttonPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        private readonly bool allowClose;
        /// <summary>
        /// None means no button was chosen yet; OnClosing and Show both test for it.
        /// </summary>
        private MessageBoxResult result = MessageBoxResult.None;

        private SkinnedMessageBox(Window owner, string message, string title, bool allowClose)
            : base(owner)
        {
            this.allowClose = allowClose;
            Title = title ?? string.Empty;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            // Together with wrapping text, long messages grow taller instead of wider.
            MaxWidth = 500;
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12) });
            // Kept so that Show can insert the checkbox at index 1, between the message and the
            // buttons.
            Body = panel;
            panel.Children.Add(buttonPanel);
            Content = panel;
        }

        private StackPanel Body { get; }

        public static MessageBoxResult Show(Window owner, string message, bool allowClose)
        {
            return Show(owner, message, null, MessageBoxButton.OK, allowClose: allowClose);
        }

        public static MessageBoxResult Show(Window owner, string message, string title, bool allowClose)
        {
            return Show(owner, message, title, MessageBoxButton.OK, allowClose: allowClose);
        }

        /// <summary>
        /// Always allows closing without a button.
        /// </summary>
        public static MessageBoxResult Show(Window owner, string message, string title, MessageBoxButton button, bool useTitleCase)
        {
            return Show(owner, message, title, button, null, null, true, useTitleCase);
        }

        /// <summary>Shows a modal message box and returns the button the user chose.</summary>
        /// <param name="okButtonContent">Text of the OK (or Yes) button; null for the default.</param>
        /// <param name="cancelButtonContent">Text of the Cancel (or No) button; null for the default.</param>
        /// <param name="allowClose">Whether the box may be closed without choosing a button.</param>
        /// <param name="useTitleCase">Whether to show the title in title case.</param>
        /// <param name="allowDontDisplayThisAgainCheckbox">Whether to offer not to show this message again.</param>
        public static MessageBoxResult Show(Window owner, string message, string title, MessageBoxButton button = MessageBoxButton.OK,
            string okButtonContent = null, string cancelButtonContent = null, bool allowClose = true, bool useTitleCase = false,
            bool allowDontDisplayThisAgainCheckbox = false)
        {
            // A null title concatenates as empty, so a null and an empty title with the same
            // message share one entry.
            string key = title + "\n" + message;
            // The lookup happens only when the checkbox is offered, so a suppressed message shown
            // later without that flag appears again.
            if (allowDontDisplayThisAgainCheckbox && SuppressedMessages.TryGetValue(key, out MessageBoxResult suppressedResult))
            {
                return suppressedResult;
            }
            if (useTitleCase && title != null)
            {
                // For example, "save changes" becomes "Save Changes".
                title = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(title);
            }
            var box = new SkinnedMessageBox(owner, message, title, allowClose);
            // The first button is the default and the last is the cancel button, so Enter picks
            // the first and Escape the last.
            switch (button)
            {
                case MessageBoxButton.OK:
                    box.AddButton(okButtonContent ?? Strings.OK, MessageBoxResult.OK, true, true);
                    break;
                case MessageBoxButton.OKCancel:
                    box.AddButton(okButtonContent ?? Strings.OK, MessageBoxResult.OK, true, false);
                    box.AddButton(cancelButtonContent ?? Strings.Cancel, MessageBoxResult.Cancel, false, true);
                    break;
                case MessageBoxButton.YesNo:
                    box.AddButton(okButtonContent ?? Strings.Yes, MessageBoxResult.Yes, true, false);
                    box.AddButton(cancelButtonContent ?? Strings.No, MessageBoxResult.No, false, true);
                    break;
                case MessageBoxButton.YesNoCancel:
                    box.AddButton(okButtonContent ?? Strings.Yes, MessageBoxResult.Yes, true, false);
                    // The middle No button always shows the standard text; cancelButtonContent
                    // applies to Cancel.
                    box.AddButton(Strings.No, MessageBoxResult.No, false, false);
                    box.AddButton(cancelButtonContent ?? Strings.Cancel, MessageBoxResult.Cancel, false, true);
                    break;
            }
            CheckBox dontDisplayAgain = null;
            if (allowDontDisplayThisAgainCheckbox)
            {
                dontDisplayAgain = new CheckBox { Content = Strings.DontDisplayThisAgain, Margin = new Thickness(0, 0, 0, 12) };
                box.Body.Children.Insert(1, dontDisplayAgain);
            }
            box.ShowDialog();
            // Reached when the box closed without a button, for example from the title bar, which
            // OnClosing allows only when allowClose is true.
            if (box.result == MessageBoxResult.None)
            {
                // Closed without a button: the answer of the box's cancel button, as the system message box gives.
                box.result = button == MessageBoxButton.OK ? MessageBoxResult.OK : button == MessageBoxButton.YesNo ? MessageBoxResult.No : MessageBoxResult.Cancel;
            }
            if (dontDisplayAgain != null && dontDisplayAgain.IsChecked == true)
            {
                // The stored answer can be the fallback above, and it is returned for this title
                // and message for the rest of the session.
                SuppressedMessages[key] = box.result;
            }
            return box.result;
        }

        /// <summary>Shows a notification with one button per notification action.</summary>
        /// <param name="closeAction">Run when the box closes, whichever way; may be null.</param>
        public static void Show(Window owner, INotification notification, Action closeAction)
        {
            var box = new SkinnedMessageBox(owner, notification.Description, notification.Title, true);
            foreach (NamedAction namedAction in notification.Actions)
            {
                Action action = namedAction.Action;
                // Every action button reports OK. The action runs after the button's own handler
                // has set the result and called Close, and the per-iteration local keeps each
                // lambda on its own action.
                box.AddButton(namedAction.Name, MessageBoxResult.OK, false, false).Click += (sender, e) => action?.Invoke();
            }
            // Without actions a default and cancel OK button is added so the box can be dismissed.
            if (notification.Actions.Count == 0)
            {
                box.AddButton(Strings.OK, MessageBoxResult.OK, true, true);
            }
            box.ShowDialog();
            // Runs after ShowDialog returns, however the box was closed.
            closeAction?.Invoke();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (!allowClose && result == MessageBoxResult.None)
            {
                // Buttons still close the box because AddButton sets result before calling Close.
                e.Cancel = true;
            }
            base.OnClosing(e);
        }

        private System.Windows.Controls.Button AddButton(string content, MessageBoxResult buttonResult, bool isDefault, bool isCancel)
        {
            var button = new System.Windows.Controls.Button
            {
                Content = content,
                IsDefault = isDefault,
                IsCancel = isCancel && allowClose,
                MinWidth = 75,
                Margin = new Thickness(6, 0, 0, 0),
            };
            button.Click += (sender, e) =>
            {
                result = buttonResult;
                Close();
            };
            buttonPanel.Children.Add(button);
            return button;
        }
    }
}
