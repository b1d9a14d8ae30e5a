/*
 * Shows the analog FFT channel's current window type in the settings view's combo box, passing
 * AttributeUtility the list of windows and a lookup from window name to group.
 */
namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal partial class CompositeMathChannelFeatureController
    {
        internal sealed partial class MsoAnalogFftChannelFeatureController
        {
            private void UpdateFftWindowType()
            {
                var fftParameters = this.channel.FftParameters;
                AttributeUtility.UpdateControlFromModel(this.settingsView.FftWindowTypeComboBox, fftParameters.WindowType, this.fftWindows, fftParameters.GetGroupFromWindowName);
            }
        }
    }
}
