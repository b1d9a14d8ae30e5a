/*
 * User control whose constructor loads its content; the settings controller fills its channel list
 * box and its advanced settings content control.
 */
using System.Windows;
using System.Windows.Controls;
 

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Interaction logic for MiscellaneousChannelsSettingsView.xaml
    /// </summary>
    public partial class MiscellaneousChannelsSettingsView : UserControl
    {
        public MiscellaneousChannelsSettingsView()
        {
            InitializeComponent();
        }
    }
}
