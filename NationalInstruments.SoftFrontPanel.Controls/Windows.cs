using System;
using System.ComponentModel;
using System.Windows;

namespace NationalInstruments.SoftFrontPanel.Controls
{
    /// <summary>
    /// Base of the program's dialogs and settings windows. When <see cref="CloseOverride"/> has handlers,
    /// a close request from the user goes to them instead of closing the window.
    /// </summary>
    public class SettingsWindow : Window
    {
        private bool closeAllowed;

        /// <param name="owner">The owner window, or null for none.</param>
        public SettingsWindow(Window owner)
        {
            if (owner != null)
            {
                Owner = owner;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            ShowInTaskbar = owner == null;
        }

        /// <summary>Raised instead of closing when the user asks to close the window.</summary>
        public event EventHandler CloseOverride;

        /// <summary>Gets or sets the visibility of the title bar with its close button.</summary>
        public Visibility CloseButtonVisibility
        {
            get { return WindowStyle == WindowStyle.None ? Visibility.Hidden : Visibility.Visible; }
            set { WindowStyle = value == Visibility.Visible ? WindowStyle.SingleBorderWindow : WindowStyle.None; }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (CloseOverride != null && !closeAllowed)
            {
                // The handlers decide; they may close the window, which is allowed while they run.
                e.Cancel = true;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    closeAllowed = true;
                    try
                    {
                        CloseOverride?.Invoke(this, EventArgs.Empty);
                    }
                    finally
                    {
                        closeAllowed = false;
                    }
                }));
            }
            base.OnClosing(e);
        }
    }

    /// <summary>Base of the program's main window.</summary>
    public class ApplicationWindow : Window
    {
        /// <summary>Ends the program.</summary>
        public static void ShutdownApp()
        {
            Application.Current?.Shutdown();
        }
    }
}
