using System;
using System.Windows;
using System.Windows.Interop;

namespace NationalInstruments.SoftFrontPanel.Controls
{
    /// <summary>
    /// Base of the program's dialogs and settings windows. When <see cref="CloseOverride"/> has handlers,
    /// a close request from the user (title bar button, Alt+F4) goes to them instead of closing the window;
    /// <see cref="Window.Close"/> called by the program always closes it.
    /// </summary>
    public class SettingsWindow : Window
    {
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_CLOSE = 0xF060;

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

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle)?.AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SYSCOMMAND && (wParam.ToInt64() & 0xFFF0) == SC_CLOSE && CloseOverride != null)
            {
                // The handlers decide (they may ask the user first, then close the window).
                handled = true;
                Dispatcher.BeginInvoke(new Action(() => CloseOverride?.Invoke(this, EventArgs.Empty)));
            }
            return IntPtr.Zero;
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
