/*
 * Connects the edge trigger's model (source terminal, edge, analog level, hysteresis and delay) to
 * a compact main view and a settings view. The constructor takes the instrument's first trigger
 * and wraps it in an observable source, which becomes the main view's DataContext.
 * InitializeComponentsInternal fills the combo boxes and pickers. The main list only raises
 * notifications on the wrapper and sets the text on the view's level handle. The settings list
 * maps attribute changes to controls and control events to model writes. Most of those writes go
 * through Instrument.UpdateHardwareWithAction, while the level uses a delayed scheduled update.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Controls.Numerics;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
	/// <summary>
	/// This class is responsible for hooking up events and bindings for feature specific UI.  
	/// </summary>
	internal sealed partial class MsoEdgeTriggerFeatureController : MsoTriggerTypeFeatureController
	{
		public MsoInstrumentView View { get; private set; }

		/// <summary>
		/// Only the four channel terminals have entries; no other TriggerTerminalName value is
		/// present.
		/// </summary>
		internal static readonly Dictionary<TriggerTerminalName, string> ChannelColorKeyForTerminalName =
			new Dictionary<TriggerTerminalName, string>
			{
				{ TriggerTerminalName.Ch1, "Ch1" },
				{ TriggerTerminalName.Ch2, "Ch2" },
				{ TriggerTerminalName.Ch3, "Ch3" },
				{ TriggerTerminalName.Ch4, "Ch4" }
			};

		public MsoEdgeTriggerFeatureController(InstrumentController<IMsoInstrument> controller, MsoInstrumentView view)
			: base(controller)
		{
			View = view;
			// First() throws if Triggers is empty, and the cast throws if that trigger is not an
			// IEdgeTriggerChannelSource. The readonly field binds the controller to this one
			// trigger object for its lifetime.
			currentTrigger = (IEdgeTriggerChannelSource)Instrument.Trigger.Triggers.First();
			observableTriggerChannelSource = new ObservableEdgeTriggerChannelSource(currentTrigger);
		}

		internal override FrameworkElement SettingsView { get { return settingsView; } }

		internal override FrameworkElement MainView { get { return mainView; } }

		internal override TriggerType TriggerType { get { return TriggerType.Edge; } }

		public override ReadOnlyCollection<System.Windows.Controls.Control> CollectAdvancedSettingsMenuItems()
		{
			// Returns null rather than an empty collection, since edge triggers add no advanced
			// menu items.
			return null;
		}

		/// <summary>
		/// Overrides for the bindings that aren't able to be automatically established
		/// using the <see cref="IAttribute"/> interfaces and the DataContext mechanism.
		/// </summary>
		public override void InitializeComponentsInternal()
		{
			// The main view binds through the wrapper, so the NotifyPropertyChanged calls in the
			// update methods refresh it.
			mainView.DataContext = observableTriggerChannelSource;
			UpdateEdgeSourceComboBox();

			// The items are the model's key and value pairs, and SelectedValue is the enum key,
			// which is what OnEdgeSelectionChanged casts back.
			settingsView.EdgeComboBox.ItemsSource = this.currentTrigger.Edge.SupportedEnumValuePairs;
			settingsView.EdgeComboBox.SelectedValue = currentTrigger.Edge.CurrentValue;
			settingsView.TriggerHysteresisListPicker.LoadItems(this.currentTrigger.EdgeHysteresis);

			// Initialized from DelayIndicator, while later updates come from
			// DelayIndicatorRelativeToWindowCenter through the base class helper.
			AttributeUtility.InitializeControlFromModel(settingsView.TriggerDelayControl, Instrument.Trigger.DelayIndicator);
		}

		#region Helpers

		protected override void CollectMainAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
		{
			attributeActionList = new AttributeActionList();
			eventCommandList = new EventCommandList(false);

			// Does nothing but collect a list of attribute bindings.
			attributeActionList.Add(this.currentTrigger.Terminal, UpdateMainTriggerSourceDisplay);
			attributeActionList.Add(this.currentTrigger.AnalogTriggerLevel, UpdateMainTriggerLevelDisplay);
			attributeActionList.Add(this.currentTrigger.Edge, UpdateMainTriggerEdgeDisplay);
		}

		protected override void CollectSettingsAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
		{
			attributeActionList = new AttributeActionList();
			eventCommandList = new EventCommandList(false);

			// A level change updates the text box, resets the allowed range from the attribute's
			// minimum and maximum, and collapses the container when the attribute is not drawable.
			attributeActionList.Add(
				currentTrigger.AnalogTriggerLevel,
				() =>
				{
					AttributeUtility.UpdateControlFromModel((NumericTextBox<double>)settingsView.TriggerLevelControl, this.currentTrigger.AnalogTriggerLevel);
					this.settingsView.TriggerLevelRange =
						Range.Create(this.currentTrigger.AnalogTriggerLevel.Minimum, this.currentTrigger.AnalogTriggerLevel.Maximum);
					this.settingsView.TriggerLevelContainer.Visibility = AttributeUtility.IsAttributeDrawable(this.currentTrigger.AnalogTriggerLevel)
						? Visibility.Visible
						: Visibility.Collapsed;
				});

			// A terminal change rebuilds the source combo box with the same method that
			// InitializeComponentsInternal uses.
			attributeActionList.Add(this.currentTrigger.Terminal, UpdateEdgeSourceComboBox);

			attributeActionList.Add(
				currentTrigger.Edge,
				() => settingsView.EdgeComboBox.SelectedValue = this.currentTrigger.Edge.CurrentValue);

			eventCommandList.Add(
				RegisterEventCommand.CreateValueChangedEventCommand((NationalInstruments.Controls.Primitives.NumericControl<double, double>)settingsView.TriggerLevelControl, OnTriggerLevelChanged));

			// The delay picker wiring is shared with the other trigger types through the base
			// class.
			CollectTriggerDelayAttributesAndEventsList(attributeActionList, eventCommandList, settingsView.TriggerDelayControl);

			attributeActionList.Add(
				this.currentTrigger.EdgeHysteresis,
				() => settingsView.TriggerHysteresisListPicker.UpdateSelectedValue(this.currentTrigger.EdgeHysteresis, Visibility.Collapsed));

			// Hysteresis uses the internal registration variant, which passes typed
			// ValueChangedEventArgs carrying the new value.
			eventCommandList.Add(
				RegisterEventCommandInternal.CreateValueChangedEventCommand<TriggerHysteresis>(settingsView.TriggerHysteresisListPicker,
					OnTriggerHysteresisChanged));

			eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(settingsView.EdgeComboBox, OnEdgeSelectionChanged));
			eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(settingsView.EdgeSourceComboBox, OnEdgeSourceSelectionChanged));
		}

		private void OnEdgeSourceSelectionChanged(object sender, SelectionChangedEventArgs selectionChangedEventArgs)
		{
			// The selection is captured before the lambda, so the hardware action writes the value
			// chosen at the time of the event. If nothing is selected, the unboxing cast throws.
			var newSource = (TriggerTerminalName)settingsView.EdgeSourceComboBox.SelectedValue;
			Instrument.UpdateHardwareWithAction(() => currentTrigger.Terminal.CurrentValue = newSource);
		}

		private void OnEdgeSelectionChanged(object sender, SelectionChangedEventArgs selectionChangedEventArgs)
		{
			var newEdge = (TriggerEdge)settingsView.EdgeComboBox.SelectedValue;
			Instrument.UpdateHardwareWithAction(() => this.currentTrigger.Edge.CurrentValue = newEdge);
		}

		private void OnTriggerLevelChanged(object sender, EventArgs e)
		{
			// The level is not written right away. The scheduled action reads the text box only
			// when it runs, so the latest typed value is the one applied. The cast throws if the
			// controller is not an MsoInstrumentController.
			var instrumentController = (MsoInstrumentController) InstrumentController;
			instrumentController.ScheduleHardwareUpdateAfterDelay(
				() =>
				{
					AttributeUtility.UpdateModelFromControl(
						currentTrigger.AnalogTriggerLevel,
						(NumericTextBox<double>)settingsView.TriggerLevelControl);
				});
		}

		private void OnTriggerHysteresisChanged(object sender, ValueChangedEventArgs<TriggerHysteresis> e)
		{
			// Takes the value from the event args rather than reading it back from the picker.
			TriggerHysteresis newHysteresis = e.NewValue;
			Instrument.UpdateHardwareWithAction(() => this.currentTrigger.EdgeHysteresis.CurrentValue = newHysteresis);
		}

		#endregion

		#region Attribute update methods

		private void UpdateMainTriggerSourceDisplay()
		{
			// Shows the channel's alias rather than the terminal enum, then notifies
			// ChannelColorKey so the main view's color follows the new source.
			var sourceName = currentTrigger.Channel.NameAlias.CurrentValue;
			mainView.ChannelSourceNameIndicator.Text = sourceName;

			observableTriggerChannelSource.NotifyPropertyChanged(() => observableTriggerChannelSource.ChannelColorKey);
		}

		private void UpdateMainTriggerLevelDisplay()
		{
			// When the level is unavailable, the handle keeps its old text, but the wrapper's
			// level string is still notified.
			if (currentTrigger.AnalogTriggerLevel.Available)
			{
				View.TriggerLevelHandle.ValueText = currentTrigger.AnalogTriggerLevel.FormattedValueWithUnits;
			}

			observableTriggerChannelSource.NotifyPropertyChanged(() => observableTriggerChannelSource.LevelStringWithUnits);
		}

		private void UpdateMainTriggerEdgeDisplay()
		{
			observableTriggerChannelSource.NotifyPropertyChanged(() => observableTriggerChannelSource.Edge);
		}

		#endregion

		readonly ObservableEdgeTriggerChannelSource observableTriggerChannelSource;
		readonly IEdgeTriggerChannelSource currentTrigger;
		readonly ObservableCollection<GroupedEnum<TriggerTerminalName>> triggerTerminals = new ObservableCollection<GroupedEnum<TriggerTerminalName>>();
		/// <summary>
		/// Both views are created with the controller and exposed through MainView and
		/// SettingsView.
		/// </summary>
		readonly MsoEdgeTriggerView mainView = new MsoEdgeTriggerView();
		readonly MsoEdgeTriggerSettingsView settingsView = new MsoEdgeTriggerSettingsView();
	}
}
