/*
 * Re-raises the channel name text boxes' lost-focus and key-down events as view-level events, so a
 * controller can handle every name box through one subscription; the private handlers are attached
 * outside this code-behind.
 */
using NationalInstruments.Controls;
using NationalInstruments.Controls.Graphs;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    public sealed partial class MsoDigitalSettingsView
    {
        #region Public Constructors
        public MsoDigitalSettingsView()
        {
            InitializeComponent();
        }
        #endregion

        public event RoutedEventHandler NameTextBoxLostFocus;
        public event RoutedEventHandler NameTextBoxKeyDown;

        private void OnNameTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // With no subscribers the event is dropped. The sender is passed through unchanged, so
            // subscribers receive the TextBox itself.
            if (NameTextBoxLostFocus != null)
                NameTextBoxLostFocus(sender, e);
        }

        private void OnNameTextBoxKeyDown(object sender, RoutedEventArgs e)
        {
            if (NameTextBoxKeyDown != null)
            {
                NameTextBoxKeyDown(sender, e);
            }
        }
    }
}
