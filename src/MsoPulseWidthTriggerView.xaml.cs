/*
 * Main pulse-width trigger display; its content and bindings come from XAML, with the controller's
 * wrapper as DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
	/// Interaction logic for MsoPulseWidthTriggerView.xaml
	/// </summary>
	public sealed partial class MsoPulseWidthTriggerView : UserControl
	{
		public MsoPulseWidthTriggerView()
		{
			InitializeComponent();
		}
	}
}
