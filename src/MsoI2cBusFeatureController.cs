/*
 * Binds the settings view of an I2C software bus to its model in both directions. When the clock
 * terminal, data terminal or address display format changes on the bus model, the matching combo
 * box is updated. When the user changes one of those boxes, the new value is written back to the
 * model through the instrument. The base class gets the view and its name and data-format controls
 * through the overrides, and registers the attribute and event lists built here. Clock and data
 * changes also redraw the bus lines on the graph; address format changes do not.
 */
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed class MsoI2cBusFeatureController : MsoSoftwareBusFeatureController
    {
        /// <summary>
        /// One view instance lives as long as the controller. BusView and every control override
        /// hand out parts of this same object, so the handlers registered below act on the controls
        /// that are actually shown.
        /// </summary>
        readonly MsoI2cBusSettingsView i2cSettingsView = new MsoI2cBusSettingsView();

        #region Construction

        public MsoI2cBusFeatureController(InstrumentController<IMsoInstrument> instrumentController, II2cBus bus,
                                          ISoftwareBusController busGraphController)
            : base(instrumentController, bus, busGraphController)
        {
        }

        #endregion Construction

        #region SoftwareBusFeatureController overrides

        public override FrameworkElement BusView => i2cSettingsView;

        protected override TextBox BusNameTextBox => i2cSettingsView.NameTextBox;

        protected override ComboBox DataDisplayComboBox => i2cSettingsView.DataFormatComboBox;

        #endregion SoftwareBusFeatureController overrides
        #region SoftwareBusController overrides

        /// <summary>
        /// Builds two lists. Model-to-view actions are keyed by bus attribute, and
        /// selection-changed handlers carry user edits from view to model. Unavailable attributes
        /// hide their combo box rather than disabling it.
        /// </summary>
        protected override void CollectBusSpecificAttributesAndEventsLists(out AttributeActionList attributeActionList,
                                                                           out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);

            // Changing the clock or data terminal changes which lines make up the bus. So after
            // the combo box is refreshed, the graph controller redraws this bus's lines.
            attributeActionList.Add(I2cBus.Clock.Terminal, () =>
            {
                AttributeUtility.UpdateControlFromModel(i2cSettingsView.ClockComboBox,
                    I2cBus.Clock.Terminal, UnavailableControlAction.Hide);
                BusGraphController.UpdateSoftwareBusLines(I2cBus);
            });
            attributeActionList.Add(I2cBus.Data.Terminal, () =>
            {
                AttributeUtility.UpdateControlFromModel(i2cSettingsView.DataComboBox,
                    I2cBus.Data.Terminal, UnavailableControlAction.Hide);
                BusGraphController.UpdateSoftwareBusLines(I2cBus);
            });
            // The address format affects only how values are shown, not which lines form the bus,
            // so no graph redraw follows.
            attributeActionList.Add(I2cBus.AddressDisplayFormat, () =>
            {
                AttributeUtility.UpdateControlFromModel(i2cSettingsView.AddressFormatComboBox,
                    I2cBus.AddressDisplayFormat, UnavailableControlAction.Hide);
            });

            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(
                i2cSettingsView.ClockComboBox, OnClockSourceChanged));
            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(
                i2cSettingsView.DataComboBox, OnDataSourceChanged));
            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(
                i2cSettingsView.AddressFormatComboBox, OnAddressDisplayFormatChanged));
        }

        #endregion SoftwareBusController overrides

        /// <summary>
        /// The cast relies on Bus being the II2cBus passed to the constructor. Any other bus type
        /// would throw InvalidCastException here.
        /// </summary>
        II2cBus I2cBus => (II2cBus)Bus;

        #region Event Handlers

        /// <summary>
        /// Each handler reads the sender as the combo box it was registered on. It wraps the model
        /// write in UpdateHardwareWithAction so the instrument applies it, then records
        /// logic-analyzer use for analytics.
        /// </summary>
        private void OnClockSourceChanged(object sender, RoutedEventArgs e)
        {
            var clockComboBox = (ComboBox)sender;
            Instrument.UpdateHardwareWithAction(
                () => AttributeUtility.UpdateModelFromControl(I2cBus.Clock, clockComboBox));

            SfpAnalytics.Instance.UsedLogicAnalyzer();
        }

        private void OnDataSourceChanged(object sender, RoutedEventArgs e)
        {
            var dataComboBox = (ComboBox)sender;
            Instrument.UpdateHardwareWithAction(
                () => AttributeUtility.UpdateModelFromControl(I2cBus.Data, dataComboBox));

            SfpAnalytics.Instance.UsedLogicAnalyzer();
        }

        private void OnAddressDisplayFormatChanged(object sender, RoutedEventArgs e)
        {
            var addressDisplayFormatComboBox = (ComboBox)sender;
            Instrument.UpdateHardwareWithAction(
                () => AttributeUtility.UpdateModelFromControl(I2cBus.AddressDisplayFormat,
                                                               addressDisplayFormatComboBox));

            SfpAnalytics.Instance.UsedLogicAnalyzer();
        }

        #endregion Event Handlers
    }
}
