/*
 * Code-behind for the glitch trigger settings view; its layout lives in XAML.
 */
using System.Windows.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
	public partial class MsoGlitchTriggerSettingsView : UserControl
	{
		public MsoGlitchTriggerSettingsView()
		{
			InitializeComponent();
		}
	}
}
