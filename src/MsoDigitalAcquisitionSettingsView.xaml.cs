// File Path: Source/Gui/Win/MsoDigitalAcquisitionSettingsView.xaml.cs

using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Controls.Numerics;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using NumericUpDown = NationalInstruments.SoftFrontPanel.Controls.NumericUpDown;

// This is the code-behind class

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    public partial class MsoDigitalAcquisitionSettingsView
    {
        #region Public Constructors

        /// <summary>
        /// Creates the code-behind half of the digital acquisition settings view, whose controls
        /// the acquisition feature controller binds to the model.
        /// </summary>
        public MsoDigitalAcquisitionSettingsView()
        {
            // Builds the markup-defined controls; the controller's bindings reach them only after
            // this call.
            this.InitializeComponent();
        }

        #endregion Public Constructors
    } // End of Class
} // End of Namespace
