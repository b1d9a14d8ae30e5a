/*
 * Modal progress window with no logic of its own; the update controller sets its progress bar and
 * message and controls when it may close.
 */
namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    using NationalInstruments.SoftFrontPanel.Controls;

    /// <summary>
    /// Interaction logic for FirmwareUpdateProgressWindow.xaml
    /// </summary>
    public sealed partial class FirmwareUpdateProgressWindow : SettingsWindow
    {
        public FirmwareUpdateProgressWindow() 
            : base(null)
        {
            this.InitializeComponent();
        }
    }
}
