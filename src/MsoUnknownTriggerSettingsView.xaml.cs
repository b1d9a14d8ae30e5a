/*
 * Code-behind for the settings panel shown for unrecognized trigger types; its one handler opens a
 * hyperlink's target through CommandUtility.StartProcess.
 */
namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    /// <summary>
    /// Interaction logic for MsoUnknownTriggerSettingsView.xaml
    /// </summary>
    public sealed partial class MsoUnknownTriggerSettingsView : UserControl
    {
        public MsoUnknownTriggerSettingsView()
        {
            this.InitializeComponent();
        }

        private void OnHyperlinkClicked(object sender, RoutedEventArgs e)
        {
            Hyperlink link = (Hyperlink)e.Source;
            CommandUtility.StartProcess(link.NavigateUri.ToString());

            // Marking the routed event handled keeps handlers further along the route from
            // processing this click.
            e.Handled = true;
        }
    }
}
