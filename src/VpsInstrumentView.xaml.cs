/*
 * Code-behind for the Vps panel view. Its constructor only loads the XAML layout, which holds the
 * three channel controls and the enable/disable button the controller uses.
 */
using System.Windows.Controls;
using System.Windows.Threading;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    //------------------------------------------------------------------------------
    //
    // VpsInstrumentView
    //
    //------------------------------------------------------------------------------
    public partial class VpsInstrumentView : UserControl
    {
        public VpsInstrumentView()
        {
            InitializeComponent();
        }
    }
}
