/*
 * Base class for controllers that edit one software bus. It keeps the bus name text box and the
 * data display combo box in step with the bus's NameAlias and DataDisplayFormat, and writes user
 * edits back through Instrument.UpdateHardwareWithAction. Subclasses supply the view, the two
 * controls and their own lists, which the settings collection appends after the shared entries.
 * The main lists stay empty.
 */
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolTip = System.Windows.Controls.ToolTip;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
	internal abstract class MsoSoftwareBusFeatureController : FeatureController<IMsoInstrument>
	{
		#region Properties
		public abstract FrameworkElement BusView { get; }

		protected ISoftwareBus Bus { get; private set; }

		protected ISoftwareBusController BusGraphController { get; private set; }

		protected abstract TextBox BusNameTextBox { get; }

		protected abstract ComboBox DataDisplayComboBox { get; }

		#endregion

		#region Methods

		protected abstract void CollectBusSpecificAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList);

		#endregion Methods
		#region "Constructor"

		public MsoSoftwareBusFeatureController(InstrumentController<IMsoInstrument> instrumentController, ISoftwareBus bus, ISoftwareBusController busGraphController)
			: base(instrumentController)
		{
			Bus = bus;
			BusGraphController = busGraphController;

		}

		#endregion "Constructor"

		public override ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
		{
			return null;
		}

		public override void InitializeComponentsInternal()
		{
		}

		protected override void CollectMainAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
		{
			attributeActionList = new AttributeActionList();
			eventCommandList = new EventCommandList(false);
		}

		protected override void CollectSettingsAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
		{
			attributeActionList = new AttributeActionList();
			eventCommandList = new EventCommandList(false);

			attributeActionList.Add(Bus.NameAlias, delegate
			{
				AttributeUtility.UpdateControlFromModel(BusNameTextBox, Bus.NameAlias, null, UnavailableControlAction.DoNothing);
			});

			attributeActionList.Add(Bus.DataDisplayFormat, delegate
			{
				AttributeUtility.UpdateControlFromModel(DataDisplayComboBox, Bus.DataDisplayFormat);
			});

			eventCommandList.Add(RegisterEventCommand.CreateLostFocusEventCommand(BusNameTextBox, OnNameTextBoxLostFocus));
			eventCommandList.Add(RegisterEventCommand.CreateKeyDownEventCommand(BusNameTextBox, OnNameTextBoxKeyDown));
			eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(DataDisplayComboBox, OnDataDisplayFormatChanged));

			AttributeActionList busSpecificActions;
			EventCommandList busSpecificEvents;
			CollectBusSpecificAttributesAndEventsLists(out busSpecificActions, out busSpecificEvents);
			attributeActionList.Add(busSpecificActions);
			eventCommandList.Add(busSpecificEvents);
		}

		/// <summary>
		/// Enter commits the name and clears keyboard focus; other keys are ignored here.
		/// </summary>
		private void OnNameTextBoxKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				Keyboard.ClearFocus();
				var textBox = ((TextBox)sender);
				OnBusNameAliasChanged(textBox);
			}
		}

		private void OnNameTextBoxLostFocus(object sender, RoutedEventArgs routedEventArgs)
		{
			var textBox = ((TextBox)sender);
			OnBusNameAliasChanged(textBox);
		}

		/// <summary>
		/// Writes the alias and records logic analyzer use only when the text differs from the
		/// current alias, so committing unchanged text does nothing.
		/// </summary>
		private void OnBusNameAliasChanged(TextBox textBox)
		{
			if (textBox.Text != Bus.NameAlias.CurrentValue)
			{
				Instrument.UpdateHardwareWithAction(() => AttributeUtility.UpdateModelFromControl(Bus.NameAlias, textBox), false);
				SfpAnalytics.Instance.UsedLogicAnalyzer();
			}
		}

		/// <summary>
		/// Unlike the name, every selection change writes the format and records use, without
		/// comparing it to the current value.
		/// </summary>
		private void OnDataDisplayFormatChanged(object sender, SelectionChangedEventArgs selectionChangedEventArgs)
		{
			var comboBox = ((ComboBox)sender);
			Instrument.UpdateHardwareWithAction(() => AttributeUtility.UpdateModelFromControl(Bus.DataDisplayFormat, comboBox), false);
			SfpAnalytics.Instance.UsedLogicAnalyzer();
		}
	}
}
