/*
 * A preferences window that binds to itself: setting DataContext before InitializeComponent lets
 * XAML bindings resolve the registered NewName string property on this instance, while the base
 * constructor receives null.
 */
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.SoftFrontPanel.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Interaction logic for PreferencesWindow.xaml
    /// </summary>
    public sealed partial class PreferencesWindow : SettingsWindow
    {
        public static readonly DependencyProperty NewNameProperty = DependencyProperty.Register("NewName", typeof(string), typeof(PreferencesWindow), new PropertyMetadata(""));

        public PreferencesWindow() : base(null)
        {
            DataContext = this;
            InitializeComponent();
        }
    }
}
