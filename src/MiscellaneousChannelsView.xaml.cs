namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for MiscellaneousChannelsView.xaml
    /// </summary>
    public partial class MiscellaneousChannelsView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MiscellaneousChannelsView"/> class.
        /// </summary>
        public MiscellaneousChannelsView()
        {
            // Loads the layout defined in the XAML file; controls declared there do not exist
            // until this runs.
            this.InitializeComponent();
        }
    }
}
