/*
 * Drives the Vps instrument panel by pairing the view's three channel controls with the
 * instrument's channels by index, so control i shows Instrument.Channels[i]. The constructor finds
 * the master channel, InitializeComponentsInternal builds the control list and fills in the
 * initial state, and CollectAdvancedSettingsMenuItems creates the menu items.
 * CollectMainAttributesAndEventsLists then reads VpsChannelControls and trackingMenuItem, so it
 * needs those two methods to have run first. Its attribute actions refresh the controls when model
 * attributes change, and its event commands write user edits back through
 * Instrument.UpdateHardwareWithAction.
 */
using NationalInstruments.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    //------------------------------------------------------------------------------
    //
    // VpsInstrumentController
    //
    //------------------------------------------------------------------------------
    internal class VpsInstrumentController : InstrumentController<IVpsInstrument>
    {
        #region Private Members

        /// <summary>
        /// The one view this controller fills; the InstrumentView property wraps this same instance
        /// each time it is read.
        /// </summary>
        private readonly VpsInstrumentView view = new VpsInstrumentView();

        private readonly Window mainWindow;

        /// <summary>
        /// Translates the model's operating mode into the compliance mode a channel control
        /// displays; a mode not listed here makes the lookup throw KeyNotFoundException.
        /// </summary>
        static readonly IDictionary<VpsOperatingMode, VpsComplianceMode> ComplianceModeForOperatingMode =
            new Dictionary<VpsOperatingMode, VpsComplianceMode>()
            {
                {VpsOperatingMode.DisabledNoCompliance, VpsComplianceMode.DisabledNoCompliance},
                {VpsOperatingMode.ConstantVoltage, VpsComplianceMode.ConstantVoltage},
                {VpsOperatingMode.ConstantCurrent, VpsComplianceMode.ConstantCurrent},
            };

        /// <summary>
        /// Created only when a master channel exists, so it stays null otherwise.
        /// </summary>
        private MenuItem trackingMenuItem;
        private MenuItem pinoutMenuItem;

        #endregion // Private Members

        #region Construction

        public VpsInstrumentController(IVpsInstrument instrument, Window window)
            : base(instrument)
        {
            // The master is the first channel that has a slave. It is null when no channel has
            // one, which leaves tracking out of the advanced menu.
            this.MasterChannel = (from channel in Instrument.Channels
                                  where channel.SlaveChannel != null
                                  select channel).FirstOrDefault();
            this.mainWindow = window;
        }

        #endregion // Construction

        #region Public Methods

        public override InstrumentView InstrumentView
        {
            get 
            {
                return new InstrumentView(this.view);
            }
        }

        /// <summary>
        /// Gets the visibility state of the maximize button on the UI associated with this controller.  Child controllers should override to
        /// change visibility.
        /// </summary>
        public override Visibility MaximizeButtonVisibility
        {
            get
            {
                return Visibility.Collapsed;
            }
        }
        #endregion // Public Methods

        /// <summary>
        /// Gets the visibility state of the menu containing advanced instrument settings.  Child controllers should override
        /// to change the visibility state for their instruments.
        /// </summary>
        /// <value>The advanced settings visibility.</value>
        public override Visibility AdvancedSettingsMenuVisibility
        {
            get
            {
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Set once in the constructor and may be null.
        /// </summary>
        private IVpsChannel MasterChannel
        {
            get;
            set;
        }

        private IList<VpsChannelControl> VpsChannelControls
        {
            // Null until InitializeComponentsInternal runs.
            get;
            set;
        }

        #region Protected Methods
        public override void InitializeComponentsInternal()
        {
            // The order of this list defines the control-to-channel index mapping, which the
            // setpoint handlers recover with IndexOf.
            this.VpsChannelControls = new List<VpsChannelControl>()
            {
                this.view.Channel01,
                this.view.Channel02,
                this.view.Channel03
            };

            // Pairs only as many controls as there are channels. With two channels, controls 0 and
            // 1 are filled and control 2 is hidden by the loop below.
            int minimumCount = Math.Min(this.VpsChannelControls.Count, Instrument.Channels.Count);
            for (int i = 0; i < minimumCount; ++i)
            {
                IVpsChannel vpsChannel = Instrument.Channels[i];
                string channelText = vpsChannel != null ? vpsChannel.NameAlias.CurrentValue : string.Empty;
                this.VpsChannelControls[i].ChannelName = channelText;
                this.VpsChannelControls[i].OperatingModeVisibility =
                    AttributeUtility.GetControlVisibility(vpsChannel.OperatingMode);
                
                // For a disabled channel, this call overrides the visibility set just above and
                // shows placeholder readings; the readback calls after it also set the units.
                UpdateControlEnabled(this.VpsChannelControls[i], vpsChannel);
                UpdateAmperageReadback(this.VpsChannelControls[i], vpsChannel);
                UpdateOperatingMode(this.VpsChannelControls[i], vpsChannel.OperatingMode);
                UpdateVoltageReadback(this.VpsChannelControls[i], vpsChannel);
            }

            // Hidden, unlike Collapsed, keeps the unused controls' layout space.
            for (int i = minimumCount; i < this.VpsChannelControls.Count; ++i)
            {
                this.VpsChannelControls[i].Visibility = Visibility.Hidden;
            }
        }

        protected override ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
        {
            List<Control> advancedSettingsMenuControls = new List<Control>();
            // Tracking needs a master and slave pair, so the checkable item and its separator are
            // added only when a master was found; the pinout item is always added last.
            if ((this.MasterChannel != null))
            {
                this.trackingMenuItem = new MenuItem()
                {
                    Header = Strings.Tracking,
                    IsCheckable = true,
                };
                advancedSettingsMenuControls.Add(this.trackingMenuItem);
                advancedSettingsMenuControls.Add(new Separator());
            }

            this.pinoutMenuItem = new MenuItem
            {
                Command = WindowController.PinoutCommand,
                CommandParameter = PinoutType.Device,
            };
            advancedSettingsMenuControls.Add(this.pinoutMenuItem);
            // Wrapped as read-only, so callers cannot add or remove items through the returned
            // collection.
            return new ReadOnlyCollection<Control>(advancedSettingsMenuControls);
        }

        protected override void CollectMainAttributesAndEventsLists(
            out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);
            
            #region Attribute Action List

            // Uses the same bound as initialization, so only paired controls get attribute
            // actions.
            int minimumCount = Math.Min(this.VpsChannelControls.Count, Instrument.Channels.Count);
            for (int i = 0; i < minimumCount; ++i)
            {
                // A for loop's variable is shared across iterations, so each lambda captures this
                // copy instead; capturing i directly would make every action use the loop's final
                // value.
                int channelIndex = i;
                IVpsChannel channel = Instrument.Channels[channelIndex];
                attributeActionList.Add(channel.Enabled, 
                    () => { this.UpdateChannelEnabled(this.VpsChannelControls[channelIndex], channel); });
                attributeActionList.Add(channel.AmperageReadbackValue, 
                    () => { UpdateAmperageReadback(this.VpsChannelControls[channelIndex], channel); });
                // Kept in a local so each action refers to its own channel's attribute object.
                IDoubleAttribute amperageSetpoint = channel.AmperageSetpoint;
                attributeActionList.Add(amperageSetpoint, 
                    () => { UpdateAmperageSetpoint(this.VpsChannelControls[channelIndex], amperageSetpoint); });
                IEnumAttribute<VpsOperatingMode> operatingMode = channel.OperatingMode;
                attributeActionList.Add(operatingMode, 
                    () => { UpdateOperatingMode(this.VpsChannelControls[channelIndex], operatingMode); });
                IBooleanAttribute tracking = channel.Tracking;
                // Every channel's tracking attribute routes to the same handler, which acts on the
                // master's slave control and the single tracking menu item.
                attributeActionList.Add(tracking, () => { UpdateTracking(tracking); });
                attributeActionList.Add(channel.VoltageReadbackValue, 
                    () => { UpdateVoltageReadback(this.VpsChannelControls[channelIndex],channel); });
                IDoubleAttribute voltageSetpoint = channel.VoltageSetpoint;
                attributeActionList.Add(voltageSetpoint, 
                    () => { UpdateVoltageSetpoint(this.VpsChannelControls[channelIndex], voltageSetpoint); });
            }
            #endregion

            #region Event Command List

            // Clicking the tracking item runs OnTrackingChanged, and clicking the view's
            // enable/disable button runs OnEnableDisableToggle.
            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(
                this.trackingMenuItem, this.OnTrackingChanged));

            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(
                this.view.EnableDisableButton, this.OnEnableDisableToggle));

            // Setpoint events are hooked on all three controls, including any that were hidden for
            // lack of a channel.
            foreach (VpsChannelControl vpsChannelControl in this.VpsChannelControls)
            {
                eventCommandList.Add(RegisterEventCommand.CreateVoltageValueChangedEventCommand(
                    vpsChannelControl, this.OnVoltageSetpointValueChanged));
                eventCommandList.Add(RegisterEventCommand.CreateAmperageValueChangedEventCommand(
                    vpsChannelControl, this.OnAmperageSetpointValueChanged));
            }
            #endregion
        }

        #endregion

        #region Private Methods
        static void UpdateAmperageSetpoint(VpsChannelControl vpsChannelControl, IDoubleAttribute amperageSetpoint)
        {
            // Only a drawable attribute updates the control. The range gives the control the
            // attribute's minimum and maximum, and the units and current value follow.
            if (AttributeUtility.IsAttributeDrawable(amperageSetpoint))
            {
                vpsChannelControl.AmperageSetpointRange =
                    new Range<double>(amperageSetpoint.Minimum, amperageSetpoint.Maximum);
                vpsChannelControl.AmperageSetpointUnits = amperageSetpoint.Units.ToString();
                vpsChannelControl.AmperageSetpointValue = amperageSetpoint.CurrentValue;
            }
        }

        /// <summary>
        /// Same steps as UpdateAmperageSetpoint, applied to the voltage setpoint fields.
        /// </summary>
        static void UpdateVoltageSetpoint(VpsChannelControl vpsChannelControl, IDoubleAttribute voltageSetpoint)
        {
            if (AttributeUtility.IsAttributeDrawable(voltageSetpoint))
            {
                vpsChannelControl.VoltageSetpointRange =
                    new Range<double>(voltageSetpoint.Minimum, voltageSetpoint.Maximum);
                vpsChannelControl.VoltageSetpointUnits = voltageSetpoint.Units.ToString();
                vpsChannelControl.VoltageSetpointValue = voltageSetpoint.CurrentValue;
            }
        }

        static void UpdateControlEnabled(VpsChannelControl control, IVpsChannel channel)
        {
            // Whether the voltage readback is drawable decides whether both readings are updated
            // here. An enabled channel shows both readbacks using each attribute's format string,
            // while a disabled one hides the operating mode and shows placeholders.
            if (AttributeUtility.IsAttributeDrawable(channel.VoltageReadbackValue))
            {
                if (channel.Enabled.CurrentValue)
                {
                    control.OperatingModeVisibility = AttributeUtility.GetControlVisibility(channel.OperatingMode);
                    control.VoltageReadback =
                            channel.VoltageReadbackValue.CurrentValue.ToString(channel.VoltageReadbackValue.FormatString);
                    control.AmperageReadback =
                            channel.AmperageReadbackValue.CurrentValue.ToString(channel.AmperageReadbackValue.FormatString);
                }
                else
                {
                    control.OperatingModeVisibility = Visibility.Hidden;
                    control.VoltageReadback = NullValueStringForVpsReadings;
                    control.AmperageReadback = NullValueStringForVpsReadings;
                }
            }
        }

        public static string NullValueStringForVpsReadings
        {
            get
            {
                // Built from the current culture's decimal separator, so it reads "-.---" where
                // the separator is a period and "-,---" where it is a comma.
                return "-" + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + "---";
            }
        }

        static void UpdateAmperageReadback(VpsChannelControl control, IVpsChannel channel)
        {
            // Units are refreshed whenever the voltage readback is drawable, but the number is
            // shown only while the channel is enabled; a disabled channel shows the placeholder.
            if (AttributeUtility.IsAttributeDrawable(channel.VoltageReadbackValue))
            {
                control.AmperageReadbackUnits = channel.AmperageReadbackValue.Units.ToString();
                if (channel.Enabled.CurrentValue)
                {
                    control.AmperageReadback =
                            channel.AmperageReadbackValue.CurrentValue.ToString(
                            channel.AmperageReadbackValue.FormatString);
                }
                else
                {
                    control.AmperageReadback = NullValueStringForVpsReadings;
                }
            }
        }

        public static VpsComplianceMode GetComplianceModeForOperatingMode(VpsOperatingMode operatingMode)
        {
            return ComplianceModeForOperatingMode[operatingMode];
        }

        static void UpdateOperatingMode(VpsChannelControl control, IEnumAttribute<VpsOperatingMode> attribute)
        {
            // A null attribute is shown as DisabledNoCompliance instead of being looked up.
            if (attribute == null)
            {
                control.OperatingMode = VpsComplianceMode.DisabledNoCompliance;
            }
            else
            {
                control.OperatingMode = VpsInstrumentController.GetComplianceModeForOperatingMode(attribute.CurrentValue);
            }
        }

        static void UpdateVoltageReadback(VpsChannelControl control, IVpsChannel channel)
        {
            if (AttributeUtility.IsAttributeDrawable(channel.VoltageReadbackValue))
            {
                control.VoltageReadbackUnits = channel.VoltageReadbackValue.Units.ToString();
                if (channel.Enabled.CurrentValue)
                {
                    control.VoltageReadback =
                        channel.VoltageReadbackValue.CurrentValue.ToString(channel.VoltageReadbackValue.FormatString);
                }
                else
                {
                    control.VoltageReadback = NullValueStringForVpsReadings;
                }
            }
        }
        void UpdateChannelEnabled(VpsChannelControl vpsChannelControl, IVpsChannel channel)
        {
            UpdateControlEnabled(vpsChannelControl, channel);
            // Besides the readbacks, the operating-mode display follows the enabled state: a
            // disabled channel is shown as DisabledNoCompliance with its mode hidden.
            if (channel.Enabled.CurrentValue)
            {
                vpsChannelControl.OperatingModeVisibility = AttributeUtility.GetControlVisibility(channel.OperatingMode);
                vpsChannelControl.OperatingMode =
                    VpsInstrumentController.GetComplianceModeForOperatingMode(
                    channel.OperatingMode.CurrentValue);
            }
            else
            {
                vpsChannelControl.OperatingModeVisibility = Visibility.Hidden;
                vpsChannelControl.OperatingMode = VpsComplianceMode.DisabledNoCompliance;
            }

            // The shared button is checked when at least one channel is enabled; for example,
            // channels enabled as false, true, false leave it checked.
            bool enabled = Instrument.Channels.Any((chan) => chan.Enabled.CurrentValue);
            this.view.EnableDisableButton.IsChecked = enabled;
        }

        void OnEnableDisableToggle(object sender, EventArgs e)
        {
            Instrument.UpdateHardwareWithAction(
                () =>
                {
                    // Acts as a toggle over all channels. If any channel is on, all are turned
                    // off, and only when all are off are they all turned on; only that second
                    // branch records Vps usage.
                    if (Instrument.Channels.Any((channel) => channel.Enabled.CurrentValue))
                    {
                        Instrument.DisableAllChannels();
                    }
                    else
                    {
                        SfpAnalytics.Instance.UsedVps();
                        Instrument.EnableAllChannels();
                    }
                },
                false
            );
        }

        void OnVoltageSetpointValueChanged(object sender, ValueChangedEventArgs<double> e)
        {
            SfpAnalytics.Instance.UsedVps();

            // The sender is one of the listed channel controls, and its position in
            // VpsChannelControls picks the channel. Usage is recorded even when the setpoint
            // cannot be written.
            VpsChannelControl control = (VpsChannelControl)sender;
            int controlIndex = this.VpsChannelControls.IndexOf(control);
            IVpsChannel channel = Instrument.Channels[controlIndex];
            if (AttributeUtility.IsAttributeControllable(channel.VoltageSetpoint))
            {
                // The new value is written only when the setpoint is controllable, and the write
                // runs inside the instrument's hardware update action.
                Instrument.UpdateHardwareWithAction(() => channel.VoltageSetpoint.CurrentValue = e.NewValue, false);
            }
        }

        void OnAmperageSetpointValueChanged(object sender, ValueChangedEventArgs<double> e)
        {
            SfpAnalytics.Instance.UsedVps();

            // Same steps as the voltage handler, applied to the amperage setpoint.
            VpsChannelControl control = (VpsChannelControl)sender;
            int controlIndex = this.VpsChannelControls.IndexOf(control);
            IVpsChannel channel = Instrument.Channels[controlIndex];
            if (AttributeUtility.IsAttributeControllable(channel.AmperageSetpoint))
            {
                Instrument.UpdateHardwareWithAction(() => channel.AmperageSetpoint.CurrentValue = e.NewValue, false);
            }
        }

        private void UpdateTracking(IBooleanAttribute tracking)
        {
            // After the menu item is synced from the model, the slave channel's voltage setpoint
            // control is disabled while tracking is on and enabled while it is off.
            AttributeUtility.UpdateControlFromModel(this.trackingMenuItem, tracking);
            int controlIndex = Instrument.Channels.IndexOf(this.MasterChannel.SlaveChannel);
            this.VpsChannelControls[controlIndex].IsVoltageSetpointEnabled = !tracking.CurrentValue;
            // Set after the model sync so the check mark matches the model's tracking value.
            this.trackingMenuItem.IsChecked = tracking.CurrentValue;
        }

        void OnTrackingChanged(object sender, RoutedEventArgs e)
        {
            // prevents further event handling, this is here because otherwise
            // the window recieves this event and makes the trackingMenuItem checked & disabled
            e.Handled = true;

            MenuItem menuItem = (MenuItem)sender;
                        
            // Writes the menu item's IsChecked as read in this handler, and only when the master's
            // tracking attribute is controllable.
            if (AttributeUtility.IsAttributeControllable(this.MasterChannel.Tracking))
            {
                Instrument.UpdateHardwareWithAction(
                    () => this.MasterChannel.Tracking.CurrentValue = menuItem.IsChecked, false);
            }
        }
        #endregion // Private Methods
    }
}
