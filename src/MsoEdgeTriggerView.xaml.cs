/*
 * Code-behind for an edge trigger view whose content is defined in XAML.
 */
using System.Windows.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
	public sealed partial class MsoEdgeTriggerView : UserControl
	{
		public MsoEdgeTriggerView()
		{
			InitializeComponent();
		}
	}
}
