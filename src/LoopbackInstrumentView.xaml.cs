/*
 * Plain user control whose constructor loads its content; the loopback controller reads its
 * LoopbackValue box.
 */
using NationalInstruments.Controls;
using System.Windows.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Interaction logic for LoopbackInstrumentView.xaml
    /// </summary>
    public partial class LoopbackInstrumentView : UserControl
    {
        public LoopbackInstrumentView()
        {
            InitializeComponent();
        }
    }
}
