/*
 * Code-behind for the digital settings panel; InitializeComponent loads its XAML, including
 * digitalSettingsTabControl.
 */
using System.Windows.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    public partial class MsoLogicAnalyzerSettingsView : UserControl
    {
        public MsoLogicAnalyzerSettingsView()
        {
            InitializeComponent();
        }
    }
}
