/*
 * Code-behind for the bus list settings view; its constructor builds the XAML content whose
 * BusesListBox, DetailPresenter and collectionViewSource resource the list controller drives.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.SoftFrontPanel.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Interaction logic for MsoSoftwareBusListSettingsView.xaml
    /// </summary>
    public partial class MsoSoftwareBusListSettingsView : UserControl
    {
        public MsoSoftwareBusListSettingsView()
        {
            InitializeComponent();
        }
    }
}
