using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
	/// <summary>
	/// The help popup content.
	/// </summary>
	public partial class HelpPopupContent : UserControl
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public HelpPopupContent()
		{
			// This must run before any named button is used, since HelpController touches
			// LearnMoreButton in its own constructor.
			InitializeComponent();
		}
	}
}
