/*
 * Main application window that reports each move, resize and window-state change to the shared
 * analytics instance, after the base handling has run. It also holds two event handlers: one
 * clears focus through the grayspace helper, and one consumes keyboard focus events.
 */
using System;
using System.Windows;


using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using WindowState = System.Windows.WindowState;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ApplicationWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            SfpAnalytics.Instance.ChangedMainWindowLocation(new Point(this.Left, this.Top));
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            SfpAnalytics.Instance.ChangedMainWindowSize(sizeInfo.NewSize);
        }

        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            // Reports only whether the window is maximized, so Normal and Minimized both send
            // false.
            SfpAnalytics.Instance.ChangedMainWindowState(WindowState == WindowState.Maximized);
        }

        private void ClearFocus(object sender, EventArgs e)
        {
            GrayspaceHelper.Instance.ClearFocus();
        }

        private void FocusControlOnGotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            // Marking the routed event handled stops it from reaching handlers further along its
            // route.
            e.Handled = true;
        }
    }
}
