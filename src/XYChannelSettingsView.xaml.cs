/*
 * Code-behind for the XY channel settings view; its constructor only loads the XAML-defined
 * content.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:UIUserControlTypesShouldNotBeHighlyCoupled")]
    public partial class XYChannelSettingsView
    {
        public XYChannelSettingsView()
        {
            InitializeComponent();
        }
    }
}
