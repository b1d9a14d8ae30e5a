/*
 * Links the device's Ethernet configuration model to the Ethernet tab of the network configuration
 * dialog. Status comes in from the model, and user entries go back to it on save.
 * PrepareForPresentationInternal makes this object the model's observer and starts the status
 * timer. The model then calls OnQueryConnectionStatus, which fills the detail list and, as two
 * flags allow, overwrites the entry fields and mode buttons. Edit handlers clear or set those
 * flags and mark whether the dialog has changes; HandleSaveSettingsInternal stops the timer and
 * applies the model, and OnUpdateConfiguration starts it again.
 */
using NationalInstruments.Config.Constants;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// An implementation of the network configuration dialog strategy for configuring device Ethernet settings.
    /// </summary>
    class EthernetNetworkConfigurationStrategy : NetworkConfigurationStrategy, IEthernetConfigurationObserver
    {
        /// <summary>
        /// Passed to the base constructor; OnQueryConnectionStatus writes DetailSources[0] through
        /// DetailSources[4], so changing this count means changing those indices too.
        /// </summary>
        private const int NumberOfDetails = 5;
        /// <summary>
        /// Written into empty address boxes when the tab is selected, so validation runs on an
        /// address rather than on blank text.
        /// </summary>
        private const string DefaultIPv4Address = "0.0.0.0";

        /// <summary>
        /// While true, status queries may overwrite the link speed and the four address entries
        /// with model values. Any entry edit clears it so typed text is kept; presentation, a mode
        /// change and a successful apply set it again.
        /// </summary>
        private bool allowEntryFieldUpdatesFromModel;
        /// <summary>
        /// One-shot flag: set on presentation, used by the first status query to copy the model's
        /// mode into the radio buttons, then cleared so later polls keep the user's mode choice.
        /// </summary>
        private bool allowModeUpdatesFromModel;

        /// <summary>
        /// Constructs a new instance of the <see cref="EthernetNetworkConfigurationStrategy"/> class.
        /// </summary>
        /// <param name="device">The device to configure.</param>
        /// <param name="controller">The controller for the network configuration dialog window.</param>
        internal EthernetNetworkConfigurationStrategy(IDevice device, INetworkConfigurationController controller)
            : base(device.EthernetConfiguration, controller, NumberOfDetails)
        {
        }

        /// <summary>
        /// Gets the tab item that contains the particular network settings this strategy manages.
        /// </summary>
        internal override TabItem TabItem
        {
            get { return Window.ethernetTab; }
        }

        IEthernetConfiguration EthernetConfiguration
        {
            // The base holds the configuration passed from device.EthernetConfiguration in the
            // constructor, so this cast matches it.
            get { return (IEthernetConfiguration)Configuration; }
        }

        void IEthernetConfigurationObserver.OnError(IEthernetConfiguration sender, string message)
        {
            // Errors reported by the model are shown as the dialog's status text; the status timer
            // is not started here.
            Controller.UpdateStatus(message);
        }

        void IEthernetConfigurationObserver.OnUpdateConfiguration(IEthernetConfiguration sender)
        {
            Controller.UpdateStatus(Strings.YourSettingsWereSuccessfullyApplied);
            // After a successful apply, field refresh is allowed again so the entries show the
            // applied values, and the timer stopped during save is started.
            allowEntryFieldUpdatesFromModel = true;
            StartConnectionStatusTimer(false);
        }

        void IEthernetConfigurationObserver.OnQueryConnectionStatus(IEthernetConfiguration sender)
        {
            // Status queries can arrive when there is no window, and there is nothing to update
            // then.
            if (Window == null)
            {
                return;
            }
            
            // Control writes here happen inside the controller's gate; the same controls have edit
            // handlers, registered in InitializeAttributeHandlers, that clear
            // allowEntryFieldUpdatesFromModel and mark changes.
            using (new EventRegistrarGate(Controller))
            {
                var network = sender.CurrentNetwork;
                DetailSources[0].UpdateTitleAndValue(Strings.MacAddress, network.MacAddress.CurrentValue);
                DetailSources[1].UpdateTitleAndValue(Strings.Subnet, network.TcpIPv4Subnet.CurrentValue);
                DetailSources[2].UpdateTitleAndValue(Strings.Gateway, network.TcpIPv4Gateway.CurrentValue);
                DetailSources[3].UpdateTitleAndValue(Strings.DNSServer, network.TcpIPv4DnsServer.CurrentValue);
                DetailSources[4].UpdateTitleAndValue(Strings.LinkSpeed, network.LinkSpeed.CurrentValueAsString);

                // Connected and automatic shows the connected text, connected and manual shows the
                // configured text, and disconnected shows not connected in either mode.
                var configured = EthernetConfiguration.CurrentNetwork.Mode.CurrentValue == EthernetMode.Automatic
                                 ? Strings.ConnectedStatusConnected : Strings.Configured;
                var connected = network.Connected.CurrentValue ? configured : Strings.ConnectedStatusNotConnected;

                // The read-only address display is refreshed on every query, whatever the flags
                // say.
                AttributeUtility.UpdateControlFromModel(Window.ethernetIpAddress, network.TcpIPv4Address);
                Window.ethernetConnectionStatus.Text = connected;

                if (allowEntryFieldUpdatesFromModel)
                {
                    // The link speed list is left alone while its drop-down is open, so the user's
                    // pick is not replaced; it is hidden when unavailable.
                    if (!Window.ethernetLinkSpeedEntry.IsDropDownOpen)
                    {
                        AttributeUtility.UpdateControlFromModel(Window.ethernetLinkSpeedEntry, network.PreferredLinkSpeed,
                            UnavailableControlAction.Hide, network.SupportedLinkSpeeds);
                    }

                    // Address entries are refreshed only while this tab is selected and the device
                    // is connected, so values from a disconnected device don't replace the
                    // entries.
                    if (TabItem.IsSelected && network.Connected.CurrentValue)
                    { 
                        AttributeUtility.UpdateControlFromModel(Window.ethernetIpEntry, network.TcpIPv4Address);
                        AttributeUtility.UpdateControlFromModel(Window.ethernetDnsEntry, network.TcpIPv4DnsServer);
                        AttributeUtility.UpdateControlFromModel(Window.ethernetSubnetEntry, network.TcpIPv4Subnet);
                        AttributeUtility.UpdateControlFromModel(Window.ethernetGatewayEntry, network.TcpIPv4Gateway);
                    }
                }

                if (allowModeUpdatesFromModel)
                {
                    var mode = network.Mode.CurrentValue;
                    Window.ethernetAutomaticButton.IsChecked = (mode == EthernetMode.Automatic);
                    Window.ethernetManualButton.IsChecked = (mode == EthernetMode.Manual);
                    // Runs after the buttons are set so the manual field visibility and the change
                    // flag follow the mode read from the model.
                    UpdateViews();
                    allowModeUpdatesFromModel = false;
                }
            }
        }

        internal override void PrepareForPresentationInternal()
        {
            // The observer is set before the timer starts so the first status query reaches this
            // instance.
            EthernetConfiguration.Observer = this;

            StartConnectionStatusTimer(true);
            
            // Automatic is a default that the first status query replaces with the model's mode,
            // since allowModeUpdatesFromModel is true.
            Window.ethernetAutomaticButton.IsChecked = true;
            allowEntryFieldUpdatesFromModel = true;
            allowModeUpdatesFromModel = true;
            UpdateViews();
            Window.ethernetStatusDetails.Source = DetailSources;

            // Removed again in HandleDialogDismissedInternal.
            Window.EthernetTextBoxValidationChanged += HandleTextBoxValidationChanged;
        }

        internal override void InitializeAttributeHandlers(EventCommandList eventCommandList)
        {
            // Both mode buttons share one handler; each checked event re-enables field refresh and
            // marks changes.
            eventCommandList.Add(RegisterEventCommand.CreateCheckedEventCommand(Window.ethernetAutomaticButton,
                HandleConfigurationModeChanged));
            eventCommandList.Add(RegisterEventCommand.CreateCheckedEventCommand(Window.ethernetManualButton,
                HandleConfigurationModeChanged));
            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(Window.ethernetLinkSpeedEntry,
                HandleEntryFieldEdited));
            eventCommandList.Add(RegisterEventCommand.CreateTextChangedEventCommand(Window.ethernetIpEntry,
                HandleEntryFieldEdited));
            eventCommandList.Add(RegisterEventCommand.CreateTextChangedEventCommand(Window.ethernetSubnetEntry,
                HandleEntryFieldEdited));
            eventCommandList.Add(RegisterEventCommand.CreateTextChangedEventCommand(Window.ethernetGatewayEntry,
                HandleEntryFieldEdited));
            eventCommandList.Add(RegisterEventCommand.CreateTextChangedEventCommand(Window.ethernetDnsEntry,
                HandleEntryFieldEdited));
        }

        internal override void HandleSaveSettingsInternal()
        {
            var ethernetNetwork = EthernetConfiguration.CurrentNetwork;
            // IsChecked is a nullable bool, and Value needs it to be set, as
            // PrepareForPresentationInternal does.
            ethernetNetwork.SelectedMode.CurrentValue = Window.ethernetAutomaticButton.IsChecked.Value
                ? EthernetMode.Automatic
                : EthernetMode.Manual;
            // Blank address boxes are skipped, which leaves the model's selected value unchanged;
            // the link speed is always written.
            UpdateModelFromTextbox(ethernetNetwork.SelectedTcpIPv4Address, Window.ethernetIpEntry);
            UpdateModelFromTextbox(ethernetNetwork.SelectedTcpIPv4Subnet, Window.ethernetSubnetEntry);
            UpdateModelFromTextbox(ethernetNetwork.SelectedTcpIPv4Gateway, Window.ethernetGatewayEntry);
            UpdateModelFromTextbox(ethernetNetwork.SelectedTcpIPv4DnsServer, Window.ethernetDnsEntry);
            AttributeUtility.UpdateModelFromControl(ethernetNetwork.SelectedPreferredLinkSpeed, Window.ethernetLinkSpeedEntry);
            // The timer stops before the apply and is started again only in OnUpdateConfiguration,
            // so if the apply ends in OnError, polling stays stopped.
            StopConnectionStatusTimer();
            EthernetConfiguration.UpdateConfiguration();
        }

        internal override void HandleDialogDismissedInternal()
        {
            // Undoes both links made in PrepareForPresentationInternal.
            EthernetConfiguration.Observer = null;
            Window.EthernetTextBoxValidationChanged -= HandleTextBoxValidationChanged;
        }

        internal override void HandleTabSelected()
        {
            using (new EventRegistrarGate(Controller))
            {
                ReplaceEmptyStringsWithDefaultIP(Window.ethernetIpEntry);
                ReplaceEmptyStringsWithDefaultIP(Window.ethernetSubnetEntry);
                ReplaceEmptyStringsWithDefaultIP(Window.ethernetGatewayEntry);
                ReplaceEmptyStringsWithDefaultIP(Window.ethernetDnsEntry);
            }

            Window.ValidateEthernetTextBoxes();
        }

        protected override void HandleAuthenticationCanceled(IAuthentication authentication)
        {
            // not implememted for ethernet network configuration
        }

        protected override void HandleAuthenticationError(IAuthentication authentication, string message)
        {
            // not implememted for ethernet network configuration
        }

        void ReplaceEmptyStringsWithDefaultIP(TextBox textBox)
        {
            // Only exactly empty text is replaced; whitespace is kept as typed.
            if (textBox.Text == string.Empty)
            {
                textBox.Text = DefaultIPv4Address;
            }
        }

        void UpdateModelFromTextbox(IStringAttribute attribute, TextBox textBox)
        {
            if (textBox.Text != string.Empty)
            {
                AttributeUtility.UpdateModelFromControl(attribute, textBox);
            }
        }

        void UpdateViews()
        {
            // Automatic mode collapses the manual entry fields and manual mode shows them; the
            // change flag is then worked out again.
            if (Window.ethernetAutomaticButton.IsChecked.Value)
            {
                Window.ethernetManualEntryFields.Visibility = Visibility.Collapsed;
            }
            else
            {
                Window.ethernetManualEntryFields.Visibility = Visibility.Visible;
            }

            UpdateHasChangesForManualConfiguration();
        }

        void HandleConfigurationModeChanged(object sender, EventArgs e)
        {
            // A mode switch also collapses the advanced and status sections and always marks
            // changes.
            allowEntryFieldUpdatesFromModel = true;
            Window.ethernetAdvancedSettings.IsExpanded = false;
            Window.ethernetStatusDetails.IsExpanded = false;
            MarkHasChanges();
            UpdateViews();
        }

        void HandleEntryFieldEdited(object sender, EventArgs e)
        {
            // Any edit stops model refresh of the entries. In automatic mode the edit marks
            // changes directly; in manual mode validation decides.
            allowEntryFieldUpdatesFromModel = false;
            UpdateHasChangesForManualConfiguration();
            if (Window.ethernetAutomaticButton.IsChecked.Value)
            {
                MarkHasChanges();
            }
        }

        void HandleTextBoxValidationChanged(object sender, ValidationErrorEventArgs e)
        {
            UpdateHasChangesForManualConfiguration();
        }

        void UpdateHasChangesForManualConfiguration()
        {
            // Acts only in manual mode, and automatic mode leaves the change state as it is. For
            // example, a valid address with a subnet that fails validation leads to
            // MarkDoesNotHaveChanges; once all four boxes pass, MarkHasChanges is called.
            if (Window.ethernetManualButton.IsChecked.Value)
            {
                var hasValidationErrors = Validation.GetHasError(Window.ethernetIpEntry)
                                          || Validation.GetHasError(Window.ethernetSubnetEntry)
                                          || Validation.GetHasError(Window.ethernetGatewayEntry)
                                          || Validation.GetHasError(Window.ethernetDnsEntry);
                if (hasValidationErrors)
                {
                    MarkDoesNotHaveChanges();
                }
                else
                {
                    MarkHasChanges();
                }
            }
        }
    }
}
