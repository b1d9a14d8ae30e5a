/*
 * Binds an SPI bus's settings panel to the instrument model in both directions. The base class is
 * handed the view's name box and data-format combo box. The collect method returns two lists:
 * attribute actions that refresh a control from its model attribute, and event commands that write
 * control edits back. Every write-back runs inside Instrument.UpdateHardwareWithAction and then
 * records logic-analyzer use in analytics. Changes to the data, clock and chip-select terminals,
 * and digital-channel notifications, also redraw the bus on the graph controller.
 */
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed class MsoSpiBusFeatureController : MsoSoftwareBusFeatureController, ISpiBusObserver
    {
        /// <summary>
        /// The one settings view this controller owns; it is returned as BusView and every control
        /// lookup below goes through it, so all bindings target this instance.
        /// </summary>
        readonly MsoSpiBusSettingsView spiSettingsView = new MsoSpiBusSettingsView();

        public MsoSpiBusFeatureController(InstrumentController<IMsoInstrument> instrumentController, ISpiBus bus,
            ISoftwareBusController busGraphController)
            : base(instrumentController, bus, busGraphController)
        {
        }

        public override System.Windows.FrameworkElement BusView => spiSettingsView;

        protected override System.Windows.Controls.TextBox BusNameTextBox => spiSettingsView.NameTextBox;

        protected override System.Windows.Controls.ComboBox DataDisplayComboBox => spiSettingsView.DataFormatComboBox;

        /// <summary>
        /// The cast relies on Bus being the ISpiBus that the constructor passed to the base class.
        /// </summary>
        ISpiBus SpiBus => (ISpiBus)Bus;

        /// <summary>
        /// Observer callback for digital channel changes; it refreshes the whole software bus on
        /// the graph rather than only its lines.
        /// </summary>
        public void OnDigitalChannelsChanged(ISpiBus spiBus)
        {
            BusGraphController.UpdateSoftwareBus(spiBus);
        }

        /// <summary>
        /// Both lists are built fresh on each call and handed back through the out parameters,
        /// attribute actions first and then event commands.
        /// </summary>
        protected override void CollectBusSpecificAttributesAndEventsLists(out AttributeActionList attributeActionList,
            out Controls.EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new Controls.EventCommandList(false);

            // The three terminal actions also call UpdateSoftwareBusLines so the graph's line
            // assignment follows the selected data, clock and chip-select terminals; the other
            // settings only refresh their own control.
            attributeActionList.Add(SpiBus.Data.Terminal, delegate
            {
                AttributeUtility.UpdateControlFromModel(spiSettingsView.DataComboBox, SpiBus.Data.Terminal,
                    UnavailableControlAction.Hide);
                BusGraphController.UpdateSoftwareBusLines(SpiBus);
            });
            attributeActionList.Add(SpiBus.Clock.Terminal, delegate
            {
                AttributeUtility.UpdateControlFromModel(spiSettingsView.ClockComboBox, SpiBus.Clock.Terminal,
                    UnavailableControlAction.Hide);
                BusGraphController.UpdateSoftwareBusLines(SpiBus);
            });
            attributeActionList.Add(SpiBus.ChipSelect.Terminal, delegate
            {
                // Chip select uses Disable rather than Hide when unavailable, unlike the other
                // controls, so its row stays visible.
                AttributeUtility.UpdateControlFromModel(spiSettingsView.ChipSelectComboBox, SpiBus.ChipSelect.Terminal,
                    UnavailableControlAction.Disable);
                BusGraphController.UpdateSoftwareBusLines(SpiBus);
            });
            attributeActionList.Add(SpiBus.BitOrder, delegate
            {
                AttributeUtility.UpdateControlFromModel(spiSettingsView.BitOrderComboBox, SpiBus.BitOrder,
                    UnavailableControlAction.Hide);
            });
            attributeActionList.Add(SpiBus.ChipSelectPolarity, delegate
            {
                AttributeUtility.UpdateControlFromModel(spiSettingsView.PolarityComboBox, SpiBus.ChipSelectPolarity,
                    UnavailableControlAction.Hide);
            });
            attributeActionList.Add(SpiBus.ClockEdge, delegate
            {
                AttributeUtility.UpdateControlFromModel(spiSettingsView.ClockEdgeComboBox, SpiBus.ClockEdge,
                    UnavailableControlAction.Hide);
            });
            attributeActionList.Add(SpiBus.WordSizeInBits, delegate
            {
                AttributeUtility.UpdateControlFromModel(spiSettingsView.WordSizeControl, SpiBus.WordSizeInBits,
                    UnavailableControlAction.Hide);
            });
            attributeActionList.Add(SpiBus.ChipSelectIdleTime, delegate
            {
                // One attribute feeds two controls here: the digit picker shows the value and the
                // text block shows the Units field of the same attribute.
                AttributeUtility.UpdateControlFromModel(spiSettingsView.IdleTimeDigitPicker, SpiBus.ChipSelectIdleTime);
                AttributeUtility.UpdateControlFromModel(spiSettingsView.IdleTimeUnitsTextBlock, SpiBus.ChipSelectIdleTime,
                    NumericAttributeField.Units);
            });

            // Every editable control refreshed above gets a handler here; the units text block is
            // display-only and has none.
            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(spiSettingsView.DataComboBox,
                OnDataSourceChanged));
            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(spiSettingsView.ClockComboBox,
                OnClockSourceChanged));
            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(
                spiSettingsView.ChipSelectComboBox, OnChipSelectSourceChanged));
            eventCommandList.Add(RegisterEventCommand.CreateValueChangedEventCommand(
                spiSettingsView.IdleTimeDigitPicker, OnIdleTimeValueChanged));
            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(spiSettingsView.BitOrderComboBox,
                OnBitOrderChanged));
            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(spiSettingsView.PolarityComboBox,
                OnChipSelectChanged));
            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(
                spiSettingsView.ClockEdgeComboBox, OnClockEdgeChanged));
            // The word size control is wired as a selection-changed source, and its handler casts
            // the sender to ComboBox.
            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(
                spiSettingsView.WordSizeControl, OnWordSizeChanged));
        }

        private void OnDataSourceChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // The sender is cast directly, so this handler must only be attached to a ComboBox or
            // the cast throws.
            var dataComboBox = (System.Windows.Controls.ComboBox)sender;
            AttributeUtility.UpdateModelFromControl(SpiBus.Data, dataComboBox);
            // The model write is wrapped in UpdateHardwareWithAction so the change goes through
            // the instrument's hardware update; every handler here passes false.
            Instrument.UpdateHardwareWithAction(() =>
            {
                AttributeUtility.UpdateModelFromControl(SpiBus.Data, dataComboBox);
            }, false);
            // Analytics is recorded after the hardware update, once per change to any SPI setting.
            Model.SfpAnalytics.Instance.UsedLogicAnalyzer();
        }

        private void OnClockSourceChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            var clockComboBox = (System.Windows.Controls.ComboBox)sender;
            Instrument.UpdateHardwareWithAction(() =>
            {
                AttributeUtility.UpdateModelFromControl(SpiBus.Clock, clockComboBox);
            }, false);
            Model.SfpAnalytics.Instance.UsedLogicAnalyzer();
        }

        private void OnChipSelectSourceChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            var chipSelectComboBox = (System.Windows.Controls.ComboBox)sender;
            Instrument.UpdateHardwareWithAction(() =>
            {
                AttributeUtility.UpdateModelFromControl(SpiBus.ChipSelect, chipSelectComboBox);
            }, false);
            Model.SfpAnalytics.Instance.UsedLogicAnalyzer();
        }

        private void OnBitOrderChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs selectionChangedEventArgs)
        {
            var bitOrderComboBox = (System.Windows.Controls.ComboBox)sender;
            Instrument.UpdateHardwareWithAction(() =>
            {
                AttributeUtility.UpdateModelFromControl(SpiBus.BitOrder, bitOrderComboBox);
            }, false);
            Model.SfpAnalytics.Instance.UsedLogicAnalyzer();
        }

        private void OnChipSelectChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs selectionChangedEventArgs)
        {
            var chipSelectPolarity = (System.Windows.Controls.ComboBox)sender;
            Instrument.UpdateHardwareWithAction(() =>
            {
                AttributeUtility.UpdateModelFromControl(SpiBus.ChipSelectPolarity, chipSelectPolarity);
                // Only the polarity handler does an extra step: the bus is notified inside the
                // same action, so the notification happens after the new polarity is in the model
                // and within the same hardware update.
                SpiBus.OnUpdateChipSelectPolarity();
            }, false);
            Model.SfpAnalytics.Instance.UsedLogicAnalyzer();
        }

        private void OnIdleTimeValueChanged(object sender, System.EventArgs e)
        {
            // Idle time comes from a DigitPicker, so this handler is registered as a value-changed
            // command rather than a selection-changed one.
            var digitPicker = (DigitPicker)sender;
            Instrument.UpdateHardwareWithAction(() =>
            {
                AttributeUtility.UpdateModelFromControl(SpiBus.ChipSelectIdleTime, digitPicker);
            }, false);
            Model.SfpAnalytics.Instance.UsedLogicAnalyzer();
        }

        private void OnClockEdgeChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs selectionChangedEventArgs)
        {
            var clockEdgeComboBox = (System.Windows.Controls.ComboBox)sender;
            Instrument.UpdateHardwareWithAction(() =>
            {
                AttributeUtility.UpdateModelFromControl(SpiBus.ClockEdge, clockEdgeComboBox);
            }, false);
            Model.SfpAnalytics.Instance.UsedLogicAnalyzer();
        }

        private void OnWordSizeChanged(object sender, System.EventArgs e)
        {
            // The sender is cast to ComboBox, so WordSizeControl must be a ComboBox at runtime.
            var wordSizeComboBox = (System.Windows.Controls.ComboBox)sender;
            Instrument.UpdateHardwareWithAction(() =>
            {
                AttributeUtility.UpdateModelFromControl(SpiBus.WordSizeInBits, wordSizeComboBox);
            }, false);
            Model.SfpAnalytics.Instance.UsedLogicAnalyzer();
        }
    }
}
