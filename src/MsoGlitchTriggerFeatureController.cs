/*
 * Controls the glitch trigger UI for an instrument. It takes the instrument's first trigger as a
 * glitch source, wraps each of its digital glitch groups in observable objects and binds them to
 * the settings view. The settings attribute list links the trigger delay control, and each
 * channel's NameAlias and Enabled attributes, to property-change notifications. A routed command
 * flips a channel's Enabled value through the instrument. The main view is a fixed text label and
 * the main lists are empty.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NationalInstruments.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
	/// <summary>
	/// Controller implementation for glitch triggers.
	/// </summary>
	sealed class MsoGlitchTriggerFeatureController : MsoTriggerTypeFeatureController
	{
		public MsoGlitchTriggerFeatureController(InstrumentController<IMsoInstrument> controller) : base(controller)
		{
			// Throws if Triggers is empty (because of First) or if the first trigger is not a
			// glitch source (because of the cast).
			this.currentTrigger = (IGlitchTriggerChannelSource) Instrument.Trigger.Triggers.First();
		}

		internal override FrameworkElement SettingsView
		{
			get { return this.settingsView; }
		}

		internal override FrameworkElement MainView
		{
			get { return this.mainViewTextBlock; }
		}

		internal override TriggerType TriggerType
		{
			get { return TriggerType.Glitch; }
		}

		public override ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
		{
			return null; // No advanced settings on glitch triggers.
		}

		public override void InitializeComponentsInternal()
		{
			foreach (var glitchGroup in this.currentTrigger.DigitalGlitch)
			{
				this.glitchGroups.Add(new ObservableDigitalGlitchGroup(glitchGroup));
			}

			this.settingsView.digitalPortsItemsControl.ItemsSource = this.glitchGroups;
			// The binding sits on the settings view, so the routed toggle command is handled for
			// elements inside that view, and CommandCanAlwaysExecute keeps it enabled.
			this.settingsView.CommandBindings.Add(new CommandBinding(MsoCommands.EnableDisableGlitchTriggerChannel,
				EnableDisableGlitchTriggerChannelExecuted, MsoCommands.CommandCanAlwaysExecute));

			// Initialize the unmapped trigger parameters
			AttributeUtility.InitializeControlFromModel(this.settingsView.TriggerDelayControl, Instrument.Trigger.DelayIndicator);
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

			CollectTriggerDelayAttributesAndEventsList(attributeActionList, eventCommandList, this.settingsView.TriggerDelayControl);

			// Reads glitchGroups, so no channel actions are registered unless
			// InitializeComponentsInternal has already filled the collection.
			foreach (var lineData in this.glitchGroups)
			{
				foreach (var channelData in lineData.DigitalGlitchChannels)
				{
					var observableDigitalGlitchChannel = channelData;
					var channel = observableDigitalGlitchChannel.GetModelObject();
					// Channels without a model object get no notifications registered.
					if (channel != null)
					{
						attributeActionList.Add(channel.SourceChannel.NameAlias, () =>
							observableDigitalGlitchChannel.NotifyPropertyChanged(o => o.NameAlias));
						attributeActionList.Add(channel.Enabled, () =>
							observableDigitalGlitchChannel.NotifyPropertyChanged(o => o.Enabled));
					}
				}
			}
		}

		private void EnableDisableGlitchTriggerChannelExecuted(object target, ExecutedRoutedEventArgs e)
		{
			// The command parameter must be an ObservableDigitalGlitchChannel, or the cast throws.
			var channelData = (ObservableDigitalGlitchChannel) e.Parameter;
			var channel = channelData.GetModelObject();

			// The value is read inside the action, so the action flips whatever Enabled holds at
			// the moment it runs.
			Instrument.UpdateHardwareWithAction(() => channel.Enabled.CurrentValue = !channel.Enabled.CurrentValue, false);
		}

		private readonly MsoGlitchTriggerSettingsView settingsView = new MsoGlitchTriggerSettingsView();
		private readonly IGlitchTriggerChannelSource currentTrigger;
		private readonly ObservableCollection<ObservableDigitalGlitchGroup> glitchGroups = new ObservableCollection<ObservableDigitalGlitchGroup>();
		private TextBlock mainViewTextBlock = new TextBlock
		{
			Text = Strings.Glitch
		};
	}
}
