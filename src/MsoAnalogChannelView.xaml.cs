using System.Windows.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Interaction logic for MsoAnalogChannelView.xaml
    /// </summary>
    public partial class MsoAnalogChannelView
    {
        /// <summary>
        /// Constructs an instance of the <see cref="MsoAnalogChannelView"/>.
        /// </summary>
        public MsoAnalogChannelView()
        {
            // Loads the XAML markup; named elements from it are null before this call.
            InitializeComponent();
        }
    }
}
