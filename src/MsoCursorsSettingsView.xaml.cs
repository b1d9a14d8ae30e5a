// File Path: Source/Gui/Win/MsoCursorsSettingsView.xaml.cs

using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Controls.Numerics;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using NumericUpDown = NationalInstruments.SoftFrontPanel.Controls.NumericUpDown;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    [SuppressMessage(category: "Microsoft.Maintainability", checkId: "CA1506:AvoidExcessiveClassCoupling", Justification = "Assembly level class is highly coupled.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Assembly level class is highly coupled.")]
    public sealed partial class MsoCursorsSettingsView
    {
        #region Public Constructors
        /// <summary>
        /// Creates the code-behind half of the cursors settings view; this partial class is
        /// completed by the part generated from its XAML markup.
        /// </summary>
        public MsoCursorsSettingsView()
        {
            // InitializeComponent loads the markup and creates the named controls, so it must run
            // before any code touches those controls.
            this.InitializeComponent();
        }
        #endregion
    } // End of Class
} // End of Namespace
