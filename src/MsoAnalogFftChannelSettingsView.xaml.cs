using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Settings user control for FFT analog channels of our mixed-signal oscilloscope
    /// (MSO) instrument.
    /// </summary>
    public sealed partial class MsoAnalogFftChannelSettingsView
    {
        /// <summary>
        /// Constructs an instance of the <see cref="MsoAnalogFftChannelSettingsView"/>.
        /// </summary>
        public MsoAnalogFftChannelSettingsView()
        {
            // Builds the controls from the XAML markup, so any code using named controls must run
            // after this call.
            InitializeComponent();
        }
    }
}
