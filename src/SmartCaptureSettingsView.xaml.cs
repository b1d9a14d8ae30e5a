using System.Windows.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Interaction logic for SmartCaptureSettingsView.xaml
    /// </summary>
    public partial class SmartCaptureSettingsView : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SmartCaptureSettingsView()
        {
            // Must run before any named child is read. The controller reads them right after
            // constructing this view.
            InitializeComponent();
        }
    }
}
