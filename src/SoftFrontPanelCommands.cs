/*
 * Holds routed commands for the program's windows, plus a CanExecute handler that enables whatever
 * command it is attached to.
 */
using System.Windows.Input;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>Commands of the program's windows.</summary>
    internal static class SoftFrontPanelCommands
    {
        /// <summary>
        /// The name and the text are both the identifier string.
        /// </summary>
        public static readonly RoutedUICommand RemoveDeviceConfiguration = new RoutedUICommand(
            "RemoveDeviceConfiguration", "RemoveDeviceConfiguration", typeof(SoftFrontPanelCommands));

        public static void CommandCanAlwaysExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            // Marking the event handled stops it routing on to other CanExecute handlers.
            e.Handled = true;
        }
    }
}
