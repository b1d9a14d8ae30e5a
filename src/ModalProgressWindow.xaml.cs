namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    using System.ComponentModel;
    using NationalInstruments.SoftFrontPanel.Controls;

    /// <summary>
    /// Interaction logic for ModalProgressWindow.xaml
    /// </summary>
    public partial class ModalProgressWindow : SettingsWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModalProgressWindow"/> class.
        /// </summary>
        /// <param name="title">The windows title.</param>
        /// <param name="message">The progress message.</param>
        public ModalProgressWindow(string title, string message)
            : base(null)
        {
            this.InitializeComponent();

            this.Title = title;
            // ProgressMessage is created by InitializeComponent, so this must follow it.
            this.ProgressMessage.Text = message;
        }

        internal static void AlwaysCancelDialogClose(object sender, CancelEventArgs e)
        {
            // Cancelling every close request keeps the window open for as long as this handler
            // stays attached.
            e.Cancel = true;
        }
    }
}
