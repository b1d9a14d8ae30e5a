/*
 * Fills the trigger settings view's terminal list from the current trigger's terminal attribute
 * and keeps the force-trigger button enabled only while forcing makes sense. A click on that
 * button, hooked up through RegisterForceTrigger, sends a forced trigger to the hardware. The
 * terminal part reads currentTrigger, while the force-trigger part reads Instrument.Trigger.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed partial class MsoPulseWidthTriggerFeatureController
    {
        /// <summary>Shows the terminals the trigger supports and selects the current one.</summary>
        private void UpdateTerminalControl()
        {
            var control = settingsView.TerminalControl;
            // Items are key/value pairs: the list shows each pair's Value, while SelectedValue is
            // matched against Key, so CurrentValue must be a key of SupportedEnumValuePairs for a
            // row to be selected.
            control.DisplayMemberPath = "Value";
            control.SelectedValuePath = "Key";
            // ItemsSource is set before SelectedValue so that the selection can find its item.
            control.ItemsSource = currentTrigger.Terminal.SupportedEnumValuePairs;
            control.SelectedValue = currentTrigger.Terminal.CurrentValue;
            // Hidden rather than Collapsed, so the control keeps its layout space when the
            // attribute is not drawable.
            control.Visibility = AttributeUtility.IsAttributeDrawable(currentTrigger.Terminal) ? Visibility.Visible : Visibility.Hidden;
            control.IsEnabled = AttributeUtility.IsAttributeControllable(currentTrigger.Terminal);
        }

        /// <summary>A trigger can be forced while the trigger is controllable and has not triggered yet.</summary>
        private void UpdateForceTrigger(MsoPulseWidthTriggerSettingsView view)
        {
            var trigger = Instrument.Trigger;
            view.ForceTrigger.IsEnabled = AttributeUtility.IsAttributeControllable(trigger.TriggerState)
                && AttributeUtility.IsAttributeControllable(trigger.Mode)
                && trigger.TriggerState.CurrentValue != TriggerState.Triggered;
        }

        private static IRegisterEventCommand RegisterForceTrigger(MsoPulseWidthTriggerSettingsView view, RoutedEventHandler handler)
        {
            // ForceTrigger must be a ButtonBase, since the click command is built on it.
            return RegisterEventCommand.CreateClickEventCommand((ButtonBase)view.ForceTrigger, handler);
        }

        private void OnForceTriggerRequested(object sender, RoutedEventArgs e)
        {
            Instrument.UpdateHardwareWithAction(() => Instrument.Trigger.ForceTrigger(), true, true);
        }
    }
}
