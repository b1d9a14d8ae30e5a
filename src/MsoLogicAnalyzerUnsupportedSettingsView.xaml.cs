/*
 * Code-behind for a single-message panel; InitializeComponent loads the XAML defining
 * MessageTextBlock, whose text the unsupported-settings controller sets.
 */
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Interaction logic for MsoLogicAnalyzerUnsupportedSettingsView.xaml
    /// </summary>
    public partial class MsoLogicAnalyzerUnsupportedSettingsView : UserControl
    {
        public MsoLogicAnalyzerUnsupportedSettingsView()
        {
            InitializeComponent();
        }
    }
}
