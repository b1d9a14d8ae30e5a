using NationalInstruments.SoftFrontPanel.Controls;
using System.Windows.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Represents the UI for the general purpose input and output (GPIO) instrument.
    /// </summary>
    public partial class GpioInstrumentView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GpioInstrumentView"/> class.
        /// </summary>
        public GpioInstrumentView()
        {
            // Loads the XAML markup, so named elements are only usable after this call.
            InitializeComponent();
        }
    }
}
