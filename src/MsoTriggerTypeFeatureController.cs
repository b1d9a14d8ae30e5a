/*
 * Abstract base for trigger-type controllers, which expose their main view, settings view and
 * trigger type, plus shared wiring for a trigger delay picker.
 */
using System.Windows;
using NationalInstruments.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Controls.Numerics;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
	internal abstract class MsoTriggerTypeFeatureController : FeatureController<IMsoInstrument>
	{
		public MsoTriggerTypeFeatureController(InstrumentController<IMsoInstrument> instrumentController)
			: base(instrumentController)
		{}

		internal abstract FrameworkElement SettingsView { get; }

		internal abstract FrameworkElement MainView { get; }

		internal abstract TriggerType TriggerType { get; }

		/// <summary>
		/// Binds the picker to DelayIndicatorRelativeToWindowCenter. When the picker is not null,
		/// it also copies the MinimumValueChange step from DelayIndicator. On each value change it
		/// schedules a delayed hardware update, which reads picker.Value only when it runs.
		/// </summary>
		protected void CollectTriggerDelayAttributesAndEventsList(
			AttributeActionList attributeActions,
			EventCommandList eventCommands,
			DigitControl picker)
		{
			attributeActions
				.Add(
					Instrument.Trigger.DelayIndicatorRelativeToWindowCenter,
					() => AttributeUtility.UpdateControlFromModel(picker, Instrument.Trigger.DelayIndicatorRelativeToWindowCenter));

			if (picker != null)
			{
				attributeActions
					.Add(
						Instrument.Trigger.DelayIndicator,
						() => picker.MinimumValueChange = Instrument.Trigger.DelayIndicator.MinimumValueChange);
			}

			eventCommands
				.Add(
					RegisterEventCommand.CreateValueChangedEventCommand(
						picker,
						(sender, e) =>
						{
							((MsoInstrumentController) InstrumentController).ScheduleHardwareUpdateAfterDelay(
								() => Instrument.Trigger.UpdateDelayIndicatorRelativeToWindowCenter(picker.Value));
						}));
		}
	}
}
