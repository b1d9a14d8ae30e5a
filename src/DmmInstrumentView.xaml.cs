/*
 * Code-behind for a WPF user control whose content and layout come entirely from its XAML markup;
 * the class adds no state or behavior beyond loading that markup.
 */
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using NationalInstruments.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Core;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.ProductSupport;
using NationalInstruments.SoftFrontPanel.Resources;
using System.Windows;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Interaction logic for DmmInstrumentView.xaml
    /// </summary>
    public partial class DmmInstrumentView : UserControl
    {
        #region Constructors (1)

        //==========================================================================================
        /// <summary>
        /// Initializes a new instance of the <see cref="DmmInstrumentView"/> class.
        /// </summary>
        public DmmInstrumentView()
        {
            // This method is generated from the XAML markup and builds the control's element tree,
            // so named elements from the markup exist only after it returns.
            InitializeComponent();
        }

        //==========================================================================================
        #endregion Constructors
    }
}
