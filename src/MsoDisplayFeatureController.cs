/*
 * Builds the display entries of the advanced settings menu (time mode, persistence duration or
 * disable, clear persistence, clear display) and keeps their check marks and enabled states in
 * step with the instrument's display settings. CollectAdvancedSettingsMenuItems creates the menu
 * items and stores them in fields. It has to run before CollectMainAttributesAndEventsLists, which
 * walks those same items to register click handlers and ties model attribute changes to the update
 * methods. Clicks write to the model and then refresh or push a hardware update. Model changes
 * flow back through UpdatePersistenceFromModel and UpdateTimeModeFromModel to redraw the checks,
 * and several click paths also clear the phosphor state of the view's mixed graph.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Controls.Numerics;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;
using Strings = NationalInstruments.SoftFrontPanel.Resources.Strings;
using VerticalAlignment = NationalInstruments.Controls.VerticalAlignment;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
	/// <summary>
	/// Handles the main/settings UI bindings to the model
	/// </summary>
	internal sealed class MsoDisplayFeatureController : FeatureController<IMsoInstrument>
	{
		public MsoDisplayFeatureController(InstrumentController<IMsoInstrument> controller, MsoInstrumentView view)
			: base(controller)
		{
			View = view;
		}

		public MsoInstrumentView View { get; private set; }

		public override ReadOnlyCollection<System.Windows.Controls.Control> CollectAdvancedSettingsMenuItems()
		{
			List<System.Windows.Controls.Control> advancedSettingsMenuItems = new List<System.Windows.Controls.Control>();

			// Each call replaces the timeModeMenu field with a new submenu.
			timeModeMenu = new MenuItem { Header = Strings.TimeMode };
			advancedSettingsMenuItems.Add(timeModeMenu);

			foreach (var menuItemKvp in Instrument.DisplaySettings.TimeMode.SupportedEnumValuePairs)
			{
				// The Tag holds the enum key, which OnChangeTimeMode and UpdateTimeModeFromModel
				// cast back to MsoTimeMode.
				CustomMenuItem item = new CustomMenuItem { Header = menuItemKvp.Value, Tag = menuItemKvp.Key, IsCheckable = true };
				timeModeMenu.Items.Add(item);
			}

			{
				persistenceMenu = new MenuItem { Header = Strings.Persistence };
				advancedSettingsMenuItems.Add(persistenceMenu);

				// The Disabled entry has no Tag and is not added to persistenceDurationMenuItems,
				// so the loop that casts Tag to PersistenceDuration never sees it.
				disablePersistenceMenuItem = new CustomMenuItem
				{
					Header = Strings.Disabled,
					IsCheckable = true,
				};
				persistenceMenu.Items.Add(disablePersistenceMenuItem);


				var durationModel = Instrument.DisplaySettings.PersistenceDuration;
				foreach (var menuItemKvp in durationModel.SupportedEnumValuePairs)
				{
					CustomMenuItem item = new CustomMenuItem { Header = menuItemKvp.Value, Tag = menuItemKvp.Key, IsCheckable = true };
					persistenceMenu.Items.Add(item);
					// Only these duration items, not the whole submenu, get the duration click
					// handler and are checked by UpdatePersistenceFromModel.
					persistenceDurationMenuItems.Add(item);
				}

				advancedSettingsMenuItems.Add(new Separator());


				clearPersistenceMenuItem = new MenuItem { Header = Strings.ClearPersistence };
				advancedSettingsMenuItems.Add(clearPersistenceMenuItem);

				clearDisplayMenuItem = new MenuItem { Header = Strings.ClearDisplay };
				advancedSettingsMenuItems.Add(clearDisplayMenuItem);

				return new ReadOnlyCollection<System.Windows.Controls.Control>(advancedSettingsMenuItems);
			}
		}

		public override void InitializeComponentsInternal()
		{
		}

		#region Helpers

		protected override void CollectMainAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
		{
			attributeActionList = new AttributeActionList();
			eventCommandList = new EventCommandList(false);

			// PersistenceEnabled is registered twice, so one change both redraws the persistence
			// checks and re-evaluates which display menu items are enabled.
			attributeActionList.Add(Instrument.DisplaySettings.PersistenceEnabled, () => this.UpdatePersistenceFromModel());
			attributeActionList.Add(Instrument.DisplaySettings.PersistenceEnabled, () => this.UpdateDisplayMenu());
			attributeActionList.Add(Instrument.DisplaySettings.PersistenceDuration, () => this.UpdatePersistenceFromModel());
			attributeActionList.Add(Instrument.DisplaySettings.TimeMode, () => this.UpdateTimeModeFromModel());

			foreach (var item in persistenceDurationMenuItems)
			{
				eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(item, OnChangePersistenceDuration));
			}

			// Every time mode entry was added as a CustomMenuItem with an MsoTimeMode Tag, and
			// each one gets the same handler.
			foreach (var item in timeModeMenu.Items)
			{
				eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand((MenuItem)item, OnChangeTimeMode));
			}

			eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(disablePersistenceMenuItem, OnDisablePersistence));
			eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(clearPersistenceMenuItem, OnClearPersistence));
			eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(clearDisplayMenuItem, OnClearDisplay));
		}

		/// <summary>
		/// No settings view controls are bound for this feature, so both lists are empty but not
		/// null.
		/// </summary>
		protected override void CollectSettingsAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
		{
			attributeActionList = new AttributeActionList();
			eventCommandList = new EventCommandList(false);
		}

		#endregion

		#region Attribute update methods

		private void UpdatePersistenceFromModel()
		{
			var persistenceEnabled = Instrument.DisplaySettings.PersistenceEnabled;
			var persistenceDuration = Instrument.DisplaySettings.PersistenceDuration;

			// Disabled is checked exactly when persistence is off.
			disablePersistenceMenuItem.IsChecked = !persistenceEnabled.CurrentValue;

			foreach (var menuItem in persistenceDurationMenuItems)
			{
				var value = (PersistenceDuration)menuItem.Tag;
				// A duration is checked only while persistence is on and its Tag matches the
				// current duration. For example, with persistence off and a duration still stored,
				// only Disabled ends up checked.
				menuItem.IsChecked = persistenceEnabled.CurrentValue && persistenceDuration.CurrentValue == value;
			}
		}

		private void UpdateTimeModeFromModel()
		{
			var value = this.Instrument.DisplaySettings.TimeMode.CurrentValue;

			foreach (CustomMenuItem item in timeModeMenu.Items)
			{
				var modeValue = (MsoTimeMode)item.Tag;
				item.IsChecked = modeValue == value;
			}
		}

		#endregion

		#region Event methods

		private void OnDisablePersistence(
			object sender,
			RoutedEventArgs e)
		{
			// Leaves the stored duration untouched, and picking a duration later turns persistence
			// back on.
			Instrument.DisplaySettings.PersistenceEnabled.CurrentValue = false;
			Instrument.Refresh();
		}

		private void OnChangePersistenceDuration(
			object sender,
			RoutedEventArgs e)
		{
			// The duration is written before persistence is enabled. If either write throws
			// AttributeAccessException, the checks are redrawn from the model, which undoes the
			// toggle that the checkable item made on click.
			try
			{
				var menuItem = (MenuItem)sender;
				var newValue = (PersistenceDuration)menuItem.Tag;

				Instrument.DisplaySettings.PersistenceDuration.CurrentValue = newValue;
				Instrument.DisplaySettings.PersistenceEnabled.CurrentValue = true;
			}
			catch (AttributeAccessException)
			{
				UpdatePersistenceFromModel();
			}

			// The graph clear and the refresh run even after a failed write.
			Phosphor.ClearState(View.MixedGraph);
			Instrument.Refresh();
		}

		private void OnChangeTimeMode(
			object sender,
			RoutedEventArgs e)
		{
			// In Monitor mode the time mode cannot change, so the checks are redrawn to revert the
			// clicked item's toggle.
			if (Instrument.InstrumentMode.CurrentValue == MonitorMode.Monitor)
			{
				UpdateTimeModeFromModel();
				return;
			}

			var menuItem = (MenuItem)sender;
			var newTimeMode = (MsoTimeMode)menuItem.Tag;
			if (newTimeMode != this.Instrument.DisplaySettings.TimeMode.CurrentValue)
			{
				// only update if the value actually was different at the point of the analytic observation (i.e. it was at a user-facing level)
				SfpAnalytics.Instance.ChangedTimeMode(newTimeMode);

				((IInstrument)Instrument).UpdateHardwareWithAction(() => Instrument.UpdateTimeMode(newTimeMode), false);
			}
		}

		/// <summary>
		/// Setting ClearDisplay and clearing the graph's phosphor state both run inside the
		/// hardware-update action, despite the local's name.
		/// </summary>
		private void OnClearDisplay(object sender, RoutedEventArgs e)
		{
			Action timeModeChange = () =>
			{
				Instrument.DisplaySettings.ClearDisplay.CurrentValue = true;
				Phosphor.ClearState(View.MixedGraph);
			};

			Instrument.UpdateHardwareWithAction(timeModeChange, true, true, false);
		}

		private void OnClearPersistence(
			object sender,
			RoutedEventArgs e)
		{
			// Unlike the other handlers, this one clears the phosphor state first and calls no
			// Refresh.
			Phosphor.ClearState(View.MixedGraph);
			Instrument.DisplaySettings.ClearPersistence.CurrentValue = true;
		}


		#endregion

		/// <summary>
		/// Enables each menu item according to the instrument mode, then applies the persistence
		/// rule on top of that.
		/// </summary>
		private void UpdateDisplayMenu()
		{
			AttributeUtility.UpdateControlFromModel(clearDisplayMenuItem, this.Instrument.InstrumentMode);
			AttributeUtility.UpdateControlFromModel(clearPersistenceMenuItem, this.Instrument.InstrumentMode);

			foreach (MenuItem item in persistenceMenu.Items)
				AttributeUtility.UpdateControlFromModel(item, this.Instrument.InstrumentMode);

			foreach (MenuItem item in timeModeMenu.Items)
				AttributeUtility.UpdateControlFromModel(item, this.Instrument.InstrumentMode);

			// Overrides the mode-based state set above, so Clear Persistence can only be clicked
			// while persistence is on.
			clearPersistenceMenuItem.IsEnabled = Instrument.DisplaySettings.PersistenceEnabled.CurrentValue;
		}

		/// <summary>
		/// Filled by CollectAdvancedSettingsMenuItems; the menu fields below stay null until that
		/// method has run.
		/// </summary>
		private readonly IList<MenuItem> persistenceDurationMenuItems = new List<MenuItem>();
		private MenuItem disablePersistenceMenuItem;
		private MenuItem clearPersistenceMenuItem;
		private MenuItem clearDisplayMenuItem;
		private MenuItem persistenceMenu;
		private MenuItem timeModeMenu;
	}
}
