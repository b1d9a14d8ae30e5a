/*
 * Binds an XY channel's X and Y sources to two combo boxes in a settings view, and shows or hides
 * the hosting content control from the channel's Enabled attribute. The main lists pair
 * model-to-UI actions in an AttributeActionList with UI-to-model selection commands in an
 * EventCommandList. A combo box change goes through UpdateModelFromControl, which picks
 * UpdateXSource or UpdateYSource inside Instrument.UpdateHardwareWithAction. The settings lists
 * are empty.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Gui.Shared;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed class XYChannelFeatureController : FeatureController<IMsoInstrument>
    {
        private readonly IMsoXYChannel channel;
        private readonly ContentControl settingsContentControl;
        /// <summary>
        /// Created by the field initializer, so the view already exists when the constructor places
        /// it in the content control.
        /// </summary>
        private readonly XYChannelSettingsView settingsView = new XYChannelSettingsView();

        internal XYChannelFeatureController(InstrumentController<IMsoInstrument> controller, IMsoXYChannel channel, ContentControl settingsContentControl)
            : base(controller)
        {
            settingsContentControl.Content = this.settingsView;
            this.channel = channel;
            this.settingsContentControl = settingsContentControl;
        }

        public override void InitializeComponentsInternal()
        {
        }

        /// <summary>
        /// No advanced-settings items are supplied, and the result is null rather than an empty
        /// collection.
        /// </summary>
        public override ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
        {
            return null;
        }

        protected override void CollectMainAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);

            // Keyed on each source's Terminal attribute, so a terminal change refreshes the
            // matching combo box from its source.
            attributeActionList.Add(this.channel.XSource.Terminal, () =>
                AttributeUtility.UpdateControlFromModel(this.settingsView.XSourceComboBox, this.channel.XSource));

            attributeActionList.Add(this.channel.YSource.Terminal, () =>
                AttributeUtility.UpdateControlFromModel(this.settingsView.YSourceComboBox, this.channel.YSource));

            // Selection changes flow back the other way, from combo box to model, through
            // UpdateModelFromControl.
            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(this.settingsView.XSourceComboBox, (s, e) =>
                UpdateModelFromControl(this.channel.XSource, this.settingsView.XSourceComboBox)));

            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(this.settingsView.YSourceComboBox, (s, e) =>
                UpdateModelFromControl(this.channel.YSource, this.settingsView.YSourceComboBox)));

            attributeActionList.Add(this.channel.Enabled, () =>
                {
                    // Collapsed, unlike Hidden, also removes the settings area from layout while
                    // the channel is disabled.
                    this.settingsContentControl.Visibility = this.channel.Enabled.CurrentValue
                                                                 ? Visibility.Visible
                                                                 : Visibility.Collapsed;
                });
        }

        /// <summary>
        /// Out parameters must be assigned, so empty but non-null lists are returned.
        /// </summary>
        protected override void CollectSettingsAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);
        }

        private void UpdateModelFromControl(IAnalogChannelSource source, ComboBox comboBox)
        {
            this.Instrument.UpdateHardwareWithAction(() =>
                AttributeUtility.UpdateModelFromControl(source, comboBox, analogChannelName =>
                {
                    // The source is compared by reference, and any source other than XSource is
                    // treated as the Y source.
                    if (source == this.channel.XSource)
                    {
                        this.channel.UpdateXSource(analogChannelName);
                    }
                    else
                    {
                        this.channel.UpdateYSource(analogChannelName);
                    }
                }), true, true, false);
        }
    }
}
