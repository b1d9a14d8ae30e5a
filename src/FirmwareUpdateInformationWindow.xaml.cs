/*
 * Modal dialog that shows an update's current and new versions and its RTF description. It stores
 * the button the user pressed in FirmwareUpdateAction, which the caller reads after ShowDialog
 * returns. Each button handler sets the action before DialogResult, because setting DialogResult
 * closes the window.
 */
namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    using NationalInstruments.SoftFrontPanel.Controls;
    using NationalInstruments.SoftFrontPanel.Model;
    using NationalInstruments.SoftFrontPanel.Resources;
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Documents;

    /// <summary>
    /// Interaction logic for FirmwareUpdateInformationWindow.xaml
    /// </summary>
    public sealed partial class FirmwareUpdateInformationWindow : SettingsWindow
    {
        public FirmwareUpdateInformationWindow(IFirmwareUpdateInformation information) 
            : base(null)
        {
            this.InitializeComponent();
            this.CurrentVersion.Text = string.Format(Strings.FirmwareUpdateCurrentVersion, information.CurrentVersion);
            // An empty or null version leaves the text blank instead of formatting an empty value.
            this.Version.Text = string.IsNullOrEmpty(information.Version) ? string.Empty : string.Format(Strings.FirmwareUpdateVersion, information.Version);

            // The description bytes are loaded as RTF into the rich text box's current selection.
            var stream = new MemoryStream(information.DescriptionAsBytes);
            this.Description.Selection.Load(stream, DataFormats.Rtf);
            // Hyperlinks inside the RTF raise RequestNavigate, which is routed to
            // OnHyperlinkClicked to open the link in an external process.
            this.Description.AddHandler(Hyperlink.RequestNavigateEvent, new RoutedEventHandler(this.OnHyperlinkClicked));

            // Set as the default so that closing the window any other way reports Dismiss.
            this.FirmwareUpdateAction = FirmwareUpdateAction.Dismiss;
            
            // Critical updates cannot be disabled, only installed or postponed.
            this.DisableButton.IsEnabled = !(information.Priority == FirmwareUpdatePriority.Critical);
        }

        public FirmwareUpdateAction FirmwareUpdateAction { get; private set; }

        private void OnDisableButtonClicked(object sender, RoutedEventArgs e)
        {
            this.FirmwareUpdateAction = FirmwareUpdateAction.Disable;
            this.DialogResult = false;
        }

        private void OnRemindLaterButtonClicked(object sender, RoutedEventArgs e)
        {
            this.FirmwareUpdateAction = FirmwareUpdateAction.RemindLater;
            this.DialogResult = false;
        }

        private void OnInstallButtonClicked(object sender, RoutedEventArgs e)
        {
            this.FirmwareUpdateAction = FirmwareUpdateAction.Install;
            this.DialogResult = true;
        }

        private void OnHyperlinkClicked(object sender, RoutedEventArgs e)
        {
            var link = (Hyperlink) e.Source;
            CommandUtility.StartProcess(link.NavigateUri.ToString());
            // Marking the event handled stops further routing of the navigation request.
            e.Handled = true;
        }
    }
}
