/*
 * Code-behind for the trigger settings panel; it only loads the markup whose combo box and content
 * host the trigger feature controller fills.
 */
namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for MsoTriggerSettingsView.xaml
    /// </summary>
    public sealed partial class MsoTriggerSettingsView : UserControl
    {
        public MsoTriggerSettingsView()
        {
            this.InitializeComponent();
        }
    }
}
