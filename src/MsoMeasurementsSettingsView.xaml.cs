namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for MSOMeasurementsSettingsView.xaml
    /// </summary>
    public sealed partial class MsoMeasurementsSettingsView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the MsoMeasurementsSettingsView class.
        /// </summary>
        public MsoMeasurementsSettingsView()
        {
            // Loads the XAML-defined layout; named elements from the markup are null until this
            // runs.
            InitializeComponent();
        }
    }
}
