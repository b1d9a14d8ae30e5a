/*
 * Opens at most one settings window per area. A left click or ShowSettings creates the window
 * around SettingsView, and later calls only activate it. The window field is the only state. The
 * window's Closed handler clears it and detaches the view, so every way of closing (by the user,
 * by CloseWindow, or on entering remote monitor mode) ends in the same cleanup and raises
 * AdvancedSettingsClosed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NationalInstruments.SoftFrontPanel.Controls
{
    /// <summary>
    /// A summary area of an instrument panel; clicking it opens its advanced settings view in a window.
    /// </summary>
    public class SettingsAreaControl : ContentControl
    {
        private SettingsWindow settingsWindow;

        public event EventHandler AdvancedSettingsOpened;

        public event EventHandler AdvancedSettingsClosed;

        /// <summary>The view shown in the advanced settings window.</summary>
        public FrameworkElement SettingsView { get; set; }

        public string SettingsTitle { get; set; }

        /// <summary>Name under which opening the settings is recorded.</summary>
        public string NameForAnalytics { get; set; }

        /// <summary>Whether the settings window closes when the instrument enters remote monitor mode.</summary>
        public bool CloseOnEnterMonitorMode { get; set; }

        public bool SettingsAreOpen
        {
            get { return settingsWindow != null; }
        }

        public void ShowSettings()
        {
            // Without a view there is nothing to show, so neither a window nor an event is
            // created.
            if (SettingsView == null)
            {
                return;
            }
            if (settingsWindow != null)
            {
                settingsWindow.Activate();
                return;
            }
            settingsWindow = new SettingsWindow(this.GetParentWindow())
            {
                Title = SettingsTitle ?? string.Empty,
                Content = SettingsView,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
            };
            settingsWindow.Closed += OnSettingsWindowClosed;
            settingsWindow.Show();
            // Raised only when a new window opens, not when an existing one is reactivated.
            AdvancedSettingsOpened?.Invoke(this, EventArgs.Empty);
        }

        public void CloseWindow()
        {
            settingsWindow?.Close();
        }

        /// <summary>Closes the advanced settings views of this area.</summary>
        public void CloseSettingsViews()
        {
            CloseWindow();
        }

        public void SetWindowSize(double height, double width)
        {
            if (settingsWindow != null)
            {
                // Manual stops the window from sizing itself to its content, so the given size
                // holds. The parameters come in height-then-width order.
                settingsWindow.SizeToContent = SizeToContent.Manual;
                settingsWindow.Height = height;
                settingsWindow.Width = width;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (IsEnabled && !e.Handled)
            {
                // Marking the event handled keeps ancestors from reacting to the same click.
                // Clicks already handled by a child, or made on a disabled area, open nothing.
                e.Handled = true;
                ShowSettings();
            }
        }

        internal void OnMonitorModeEntered()
        {
            if (CloseOnEnterMonitorMode)
            {
                CloseWindow();
            }
        }

        private void OnSettingsWindowClosed(object sender, EventArgs e)
        {
            settingsWindow.Closed -= OnSettingsWindowClosed;
            // Removing the content frees SettingsView from this window. An element can have only
            // one parent, and the next ShowSettings puts the view in a new window.
            settingsWindow.Content = null;
            settingsWindow = null;
            AdvancedSettingsClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
