/*
 * Keeps the logic analyzer's acquisition settings (sample rate, maximum buffer size and threshold)
 * in step between the instrument model and a settings view this controller owns. The settings
 * collection pairs each model attribute with an action that refreshes its control, and pairs each
 * control with a handler that writes back to that same attribute. Each handler casts its sender,
 * writes the control's value into the model inside UpdateHardwareWithAction, then records logic
 * analyzer use. The main collection returns empty lists, so this feature binds nothing outside its
 * settings view.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed class MsoDigitalAcquisitionFeatureController : MsoLogicAnalyzerSettingsFeatureController
    {
        /// <summary>
        /// Created once per controller; SettingsView returns this same instance, and every binding
        /// below refers to its controls.
        /// </summary>
        private readonly MsoDigitalAcquisitionSettingsView digitalAcquisitionSettingsView = new MsoDigitalAcquisitionSettingsView();

        public MsoDigitalAcquisitionFeatureController(InstrumentController<IMsoInstrument> controller)
            : base(controller)
        {

        }

        public override System.Windows.FrameworkElement SettingsView
        {
            get { return digitalAcquisitionSettingsView; }
        }

        /// <summary>
        /// Returns null rather than an empty collection, so this feature supplies no advanced menu
        /// items.
        /// </summary>
        public override ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
        {
            return null;
        }

        public override void InitializeComponentsInternal()
        {
        }

        /// <summary>
        /// Both lists are empty because this feature's controls live only in its settings view.
        /// </summary>
        protected override void CollectMainAttributesAndEventsLists(out AttributeActionList attributeActionList, out Controls.EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new Controls.EventCommandList(false);
        }

        protected override void CollectSettingsAttributesAndEventsLists(out AttributeActionList attributeActionList, out Controls.EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new Controls.EventCommandList(false);

            // Each entry refreshes one control from its attribute; the combo boxes and the digit
            // picker each map to exactly one attribute.
            attributeActionList.Add(Instrument.LogicAnalyzer.SampleRate, () => AttributeUtility.UpdateControlFromModel(digitalAcquisitionSettingsView.DigitalSampleRateComboBox, Instrument.LogicAnalyzer.SampleRate));
            attributeActionList.Add(Instrument.LogicAnalyzer.MaximumBufferSize, () => AttributeUtility.UpdateControlFromModel(digitalAcquisitionSettingsView.DigitalBufferSizeComboBox, Instrument.LogicAnalyzer.MaximumBufferSize));
            attributeActionList.Add(Instrument.LogicAnalyzer.Threshold, () => AttributeUtility.UpdateControlFromModel(digitalAcquisitionSettingsView.DigitalThresholdDigitPicker, Instrument.LogicAnalyzer.Threshold));

            // Each control is registered with the handler that writes to the same attribute its
            // update action above reads, so the model-to-control and control-to-model paths stay
            // paired.
            eventCommandList.Add(Controls.RegisterEventCommand.CreateSelectionChangedEventCommand(digitalAcquisitionSettingsView.DigitalSampleRateComboBox, OnSampleRateSelectionChanged));
            eventCommandList.Add(Controls.RegisterEventCommand.CreateValueChangedEventCommand(digitalAcquisitionSettingsView.DigitalThresholdDigitPicker, OnThresholdChanged));
            eventCommandList.Add(Controls.RegisterEventCommand.CreateSelectionChangedEventCommand(digitalAcquisitionSettingsView.DigitalBufferSizeComboBox, OnBufferSizeSelectionChanged));
        }

        private void OnThresholdChanged(object sender, EventArgs e)
        {
            // The cast holds because this handler is registered only on the threshold digit
            // picker.
            Controls.DigitPicker control = (Controls.DigitPicker)sender;
            // The three flags match those used by the sample rate and buffer size handlers.
            Instrument.UpdateHardwareWithAction(() => AttributeUtility.UpdateModelFromControl(Instrument.LogicAnalyzer.Threshold, control), false, true, false);
            // Recorded after the update call, on every threshold change.
            SfpAnalytics.Instance.UsedLogicAnalyzer();
        }

        private void OnBufferSizeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            Instrument.UpdateHardwareWithAction(() => AttributeUtility.UpdateModelFromControl(Instrument.LogicAnalyzer.MaximumBufferSize, comboBox), false, true, false);
            SfpAnalytics.Instance.UsedLogicAnalyzer();
        }

        private void OnSampleRateSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            Instrument.UpdateHardwareWithAction(() => AttributeUtility.UpdateModelFromControl(Instrument.LogicAnalyzer.SampleRate, comboBox), false, true, false);
            SfpAnalytics.Instance.UsedLogicAnalyzer();
        }
    }
}
