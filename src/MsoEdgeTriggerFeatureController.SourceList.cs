using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
	internal sealed partial class MsoEdgeTriggerFeatureController
	{
		/// <summary>Fills the source list with the terminals the trigger supports and selects the current one.</summary>
		private void UpdateEdgeSourceComboBox()
		{
			settingsView.EdgeSourceComboBox.DisplayMemberPath = "Name";
			settingsView.EdgeSourceComboBox.SelectedValuePath = "Value";
			// Every terminal is shown with the same Strings.Analog label, whatever its value. The
			// paths are set before the list fills.
			AttributeUtility.UpdateControlFromModel(settingsView.EdgeSourceComboBox, currentTrigger.Terminal, triggerTerminals, terminal => Strings.Analog);
		}
	}
}
