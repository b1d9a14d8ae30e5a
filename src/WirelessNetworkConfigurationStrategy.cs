/*
 * Drives the wireless tab of a device configuration window by keeping WPF controls and a wireless
 * configuration model in step in both directions. Preparing the tab registers this object as the
 * model's observer and issues a configuration query; the model's callbacks then refresh the
 * controls through UpdateControlsFromModel. User edits write model attributes, refresh the
 * controls and mark the settings as changed, and saving writes the focused text box to the model
 * before applying the configuration. A DispatcherTimer re-queries the visible networks every five
 * seconds while Client mode is selected. A map from text controls to their string attributes is
 * rebuilt on each refresh and cleared when the dialog is dismissed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using NationalInstruments.Config.Certificates;
using NationalInstruments.SoftFrontPanel.Certificates;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Receives wireless and authentication callbacks from the model through the two observer
    /// interfaces, and tab lifecycle and save calls through the overrides of the base strategy.
    /// </summary>
    internal class WirelessNetworkConfigurationStrategy : NetworkConfigurationStrategy, IWirelessConfigurationObserver, IAuthenticationObserver
    {
        /// <summary>
        /// Passed to the base constructor as the number of status detail rows;
        /// UpdateConnectionStatus writes DetailSources[0] to DetailSources[3], so this must stay at
        /// least 4.
        /// </summary>
        private const int NumberOfDetails = 4;
        /// <summary>
        /// Created in PrepareForPresentationInternal, replaced on each certificates button click
        /// and set to null on dismissal. UpdateControlsFromModel reads its Certificates whenever
        /// the mode is not Disable, so it must exist before any such refresh.
        /// </summary>
        private CertificateManagementWindow certificatesDialog;
        /// <summary>
        /// One-shot flag: it is raised at the end of preparation, and the next refresh copies the
        /// selected mode into the three mode radio buttons and lowers it. Later refreshes leave
        /// those buttons alone.
        /// </summary>
        private bool allowModeUpdatesFromModel;
        private readonly DispatcherTimer queryAvailableNetworksTimer = new DispatcherTimer();
        /// <summary>
        /// Maps the network name, security identity and security key controls to the current
        /// network's string attributes. Lost-focus and save handlers look up the attribute to write
        /// through this map.
        /// </summary>
        private readonly IDictionary<FrameworkElement, IStringAttribute> stringAttributeForTextElement = new Dictionary<FrameworkElement, IStringAttribute>();
        /// <summary>
        /// Gates OnQueryConnectionStatus. It is set back to true after a successful update and
        /// after an authentication cancel or error.
        /// </summary>
        private bool allowConnectionStatusUpdate = true;

        /// <summary>
        /// The base receives the device's wireless configuration as Configuration. The timer is set
        /// up here but only started by UpdateAvailableNetworksTimer.
        /// </summary>
        internal WirelessNetworkConfigurationStrategy(IDevice device, INetworkConfigurationController controller) : base(device.WirelessConfiguration, controller, NumberOfDetails)
        {
            queryAvailableNetworksTimer.Interval = TimeSpan.FromSeconds(5);
            queryAvailableNetworksTimer.Tick += HandleQueryNetworksTimerTick;
        }

        internal override TabItem TabItem
        {
            get { return Window.wirelessTab; }
        }

        /// <summary>
        /// Casts the base's Configuration back to the wireless interface; it holds whatever the
        /// constructor passed in.
        /// </summary>
        private IWirelessConfiguration WirelessConfiguration
        {
            get { return (IWirelessConfiguration)Configuration; }
        }

        void IWirelessConfigurationObserver.OnError(IWirelessConfiguration wirelessConfiguration, string message)
        {
            Controller.UpdateStatus(message);
        }

        /// <summary>
        /// Rebuilds the network list source from a scan result, then selects the entry that matches
        /// the current network.
        /// </summary>
        void IWirelessConfigurationObserver.OnQueryAvailableNetworks(IWirelessConfiguration wirelessConfiguration, System.Collections.ObjectModel.ReadOnlyCollection<IWirelessNetwork> availableNetworks)
        {
            using (new EventRegistrarGate(Controller))
            {
                CollectionViewSource collectionViewSource = Window.Resources["collectionViewSource"] as CollectionViewSource;

                // A separate collection is built so the current network can be appended without
                // changing the read-only scan result.
                var viewSourceWithSavedNetworks = new System.Collections.ObjectModel.Collection<IWirelessNetwork>();
                viewSourceWithSavedNetworks.AddRange(availableNetworks);
                IWirelessNetwork currentNetwork = WirelessConfiguration.CurrentNetwork;

                // The name stays empty when the current network has no Name attribute, so the
                // append step below is skipped.
                string networkName = string.Empty;
                if (currentNetwork.Name != null)
                {
                    networkName = currentNetwork.Name.CurrentValue;
                }

                int index = availableNetworks.FindIndex(network => network.Name.CurrentValue == networkName);

                // Example: the current network is named "Lab" and the scan does not list it. Its
                // signal quality is set to the attribute's minimum and it is appended, so "Lab"
                // stays in the list and can still be selected.
                if (!string.IsNullOrEmpty(networkName) && index == -1)
                {
                    currentNetwork.SignalQuality.CurrentValue = currentNetwork.SignalQuality.Minimum;
                    viewSourceWithSavedNetworks.Add(currentNetwork);
                }

                collectionViewSource.Source = viewSourceWithSavedNetworks;
                // Runs after the new source is assigned, so the selection search sees the rebuilt
                // list.
                UpdateSelectedNetwork();
            }
        }

        void IWirelessConfigurationObserver.OnQueryConfiguration(IWirelessConfiguration wirelessConfiguration)
        {
            UpdateControlsFromModel();
            // The controls now show what the device reported, so this state counts as unchanged.
            MarkDoesNotHaveChanges();
        }

        void IWirelessConfigurationObserver.OnQueryConnectionStatus(IWirelessConfiguration wirelessConfiguration)
        {
            if (allowConnectionStatusUpdate)
            {
                UpdateConnectionStatus();
            }
        }

        void IWirelessConfigurationObserver.OnRemoveSavedSecuritySettings(IWirelessConfiguration wirelessConfiguration)
        {
            UpdateControlsFromModel();
        }

        void IWirelessConfigurationObserver.OnUpdateConfiguration(IWirelessConfiguration wirelessConfiguration)
        {
            Controller.UpdateStatus(NationalInstruments.SoftFrontPanel.Resources.Strings.YourSettingsWereSuccessfullyApplied);
            allowConnectionStatusUpdate = true;
            // Connection-status polling is restarted here; HandleSaveSettingsInternal stopped it
            // before applying.
            StartConnectionStatusTimer(true);
        }

        /// <summary>
        /// The observer is set first so that callbacks from QueryConfiguration reach this object.
        /// The certificates dialog is created before any refresh that reads its certificate list.
        /// </summary>
        internal override void PrepareForPresentationInternal()
        {
            WirelessConfiguration.Observer = this;
            WirelessConfiguration.UpdatePermissions();
            certificatesDialog = new CertificateManagementWindow(WirelessConfiguration.DeviceUri);

            WirelessConfiguration.QueryConfiguration();
            UpdateConnectionStatus();

            // Binds the status detail rows that UpdateConnectionStatus fills.
            Window.wirelessStatusDetails.Source = DetailSources;
            allowModeUpdatesFromModel = true;
        }

        /// <summary>
        /// Tears down what preparation set up: the control map, the observer link, the certificates
        /// dialog and the network polling timer.
        /// </summary>
        internal override void HandleDialogDismissedInternal()
        {
            stringAttributeForTextElement.Clear();
            WirelessConfiguration.Observer = null;
            certificatesDialog = null;
            queryAvailableNetworksTimer.Stop();
        }

        /// <summary>
        /// Each text element gets key down, key up and lost focus handlers. The three mode buttons
        /// share OnChangeWirelessMode, which reads the mode from each button's Tag.
        /// </summary>
        internal override void InitializeAttributeHandlers(EventCommandList eventCommandList)
        {
            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(Window.availableWirelessNetworks, OnSelectNetwork));
            eventCommandList.Add(RegisterEventCommand.CreateKeyDownEventCommand(Window.wirelessNetworkName, OnTextElementKeyUpOrDown));
            eventCommandList.Add(RegisterEventCommand.CreateKeyUpEventCommand(Window.wirelessNetworkName, OnTextElementKeyUpOrDown));
            eventCommandList.Add(RegisterEventCommand.CreateLostFocusEventCommand(Window.wirelessNetworkName, OnTextElementLostFocus));
            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(Window.wirelessChannelSelection, OnChangeChannel));
            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(Window.wirelessSecurityType, OnChangeSecurityType));
            eventCommandList.Add(RegisterEventCommand.CreateKeyDownEventCommand(Window.wirelessSecurityIdentity, OnTextElementKeyUpOrDown));
            eventCommandList.Add(RegisterEventCommand.CreateKeyUpEventCommand(Window.wirelessSecurityIdentity, OnTextElementKeyUpOrDown));
            eventCommandList.Add(RegisterEventCommand.CreateLostFocusEventCommand(Window.wirelessSecurityIdentity, OnTextElementLostFocus));
            eventCommandList.Add(RegisterEventCommand.CreateKeyDownEventCommand(Window.wirelessSecurityKey, OnTextElementKeyUpOrDown));
            eventCommandList.Add(RegisterEventCommand.CreateKeyUpEventCommand(Window.wirelessSecurityKey, OnTextElementKeyUpOrDown));
            eventCommandList.Add(RegisterEventCommand.CreateLostFocusEventCommand(Window.wirelessSecurityKey, OnTextElementLostFocus));
            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(Window.wirelessEapType, OnChangeEapType));
            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(Window.wirelessCountryCode, OnChangeCountry));
            eventCommandList.Add(RegisterEventCommand.CreateClickCheckBoxEventCommand(Window.skipServerWirelessCertificateValidation, OnChangeSkipServerCertificateValidation));
            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(Window.wirelessEapTlsCertificate, OnChangeEapTlsCertificate));

            // Wireless Buttons
            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(Window.wirelessCertificatesButton, OnCertificatesButtonClicked));
            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(Window.removeWirelessNetwork, OnRemoveNetworkButtonClicked));

            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(Window.disableWirelessNetworkButton, OnChangeWirelessMode));
            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(Window.connectToWirelessNetworkButton, OnChangeWirelessMode));
            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(Window.createWirelessNetworkButton, OnChangeWirelessMode));
        }

        internal override void HandleSaveSettingsInternal()
        {
            // The focused text box may not have lost focus yet, so its text has not reached the
            // model; it is written through the map before applying.
            FrameworkElement frameworkElement = Keyboard.FocusedElement as FrameworkElement;
            if (frameworkElement != null && stringAttributeForTextElement.ContainsKey(frameworkElement))
            {
                IStringAttribute nodeNameAttribute = stringAttributeForTextElement[frameworkElement];
                UpdateModelFromControl(nodeNameAttribute, frameworkElement);
            }
            // Status polling is stopped while the configuration is applied; the
            // OnUpdateConfiguration callback starts it again.
            StopConnectionStatusTimer();
            WirelessConfiguration.UpdateConfiguration();
        }

        internal override void HandleTabSelected() { }

        protected override void HandleAuthenticationCanceled(IAuthentication authentication)
        {
            allowConnectionStatusUpdate = true;
        }

        protected override void HandleAuthenticationError(IAuthentication authentication, string message)
        {
            allowConnectionStatusUpdate = true;
        }

        private void HandleQueryNetworksTimerTick(object sender, EventArgs e)
        {
            // The results come back through OnQueryAvailableNetworks.
            WirelessConfiguration.QueryAvailableNetworks();
        }

        /// <summary>
        /// Runs only when the mode is not Disable, the list has a source and no non-broadcasting
        /// SSID is set. Only CollectionContainer entries of the list are searched for the network.
        /// </summary>
        private void UpdateSelectedNetwork()
        {
            if (WirelessConfiguration.CurrentNetwork.SelectedMode.CurrentValue != WirelessMode.Disable
                && Window.availableWirelessNetworks.ItemsSource != null && !WirelessConfiguration.NonBroadcastingSsid.CurrentValue)
            {
                foreach(object wirelessNetwork in Window.availableWirelessNetworks.ItemsSource)
                {
                    CollectionContainer networkCollection = wirelessNetwork as CollectionContainer;
                    if (networkCollection != null)
                    {
                        if (networkCollection.Collection != null)
                        {
                            foreach (IWirelessNetwork network in networkCollection.Collection)
                            {
                                // Matches by name, so the first entry whose name equals the
                                // current network's name is selected and the method returns
                                // without calling SelectNetwork itself.
                                if (network.Name.CurrentValue == WirelessConfiguration.CurrentNetwork.Name.CurrentValue)
                                {
                                    Window.availableWirelessNetworks.SelectedItem = network;
                                    return;
                                }
                            }
                        }
                    }
                }

                // If no match is found and nothing is selected, the first entry is chosen and then
                // passed to SelectNetwork.
                if (Window.availableWirelessNetworks.SelectedItem == null)
                {
                    Window.availableWirelessNetworks.SelectedIndex = 0;
                }
                SelectNetwork(Window.availableWirelessNetworks.SelectedItem);
            }
        }

        /// <summary>
        /// A wireless network entry connects to that network and clears the non-broadcasting flag.
        /// Any other selection, including null, sets the non-broadcasting flag. Both paths refresh
        /// the controls and mark changes.
        /// </summary>
        private void SelectNetwork(object selection)
        {
            if (selection is IWirelessNetwork)
            {
                IWirelessNetwork network = (IWirelessNetwork)selection;
                WirelessConfiguration.ConnectToExistingNetwork(network);
                WirelessConfiguration.SetConnectToNonBroadcastingSsid(false);
            }
            else
            {
                WirelessConfiguration.SetConnectToNonBroadcastingSsid(true);
            }

            UpdateControlsFromModel();
            MarkHasChanges();
        }

        /// <summary>
        /// Every section starts collapsed, and each mode branch shows only what applies to it. All
        /// eleven visibilities are written at the end, so a section no branch turns on is hidden.
        /// </summary>
        private void UpdateControlsFromModel()
        {
            using (new EventRegistrarGate(Controller))
            {
                IWirelessNetwork network = WirelessConfiguration.CurrentNetwork;
                Visibility channelVisibility = Visibility.Collapsed;
                Visibility connectVisibility = Visibility.Collapsed;
                Visibility securityIdentityVisibility = Visibility.Collapsed;
                Visibility securityKeyVisibility = Visibility.Collapsed;
                Visibility eapTypeVisibility = Visibility.Collapsed;
                Visibility certificatesVisibility = Visibility.Collapsed;
                Visibility skipServerCertificateValidationVisibility = Visibility.Collapsed;
                Visibility networkNameVisibility = Visibility.Collapsed;
                Visibility securityTypeVisibility = Visibility.Collapsed;
                Visibility savedSecuritySettingsVisibility = Visibility.Collapsed;
                Visibility eapTlsCertificateVisibility = Visibility.Collapsed;

                // Security attributes are recalculated before their availability is used below to
                // decide which sections are visible.
                WirelessConfiguration.UpdateSecurityAttributes();

                IEnumAttribute<WirelessMode> selectedMode = WirelessConfiguration.CurrentNetwork.SelectedMode;
                // Rebuilt on every refresh because CurrentNetwork can change after SelectNetwork,
                // so the map always points at the current network's attributes.
                stringAttributeForTextElement.Clear();
                stringAttributeForTextElement[Window.wirelessNetworkName] = WirelessConfiguration.CurrentNetwork.Name;
                stringAttributeForTextElement[Window.wirelessSecurityIdentity] = WirelessConfiguration.CurrentNetwork.SecurityIdentity;
                stringAttributeForTextElement[Window.wirelessSecurityKey] = WirelessConfiguration.CurrentNetwork.SecurityKey;
                if (allowModeUpdatesFromModel)
                {
                    allowModeUpdatesFromModel = false;
                    Window.createWirelessNetworkButton.UpdateControlFromModel(selectedMode, WirelessMode.Host);
                    Window.connectToWirelessNetworkButton.UpdateControlFromModel(selectedMode, WirelessMode.Client);
                    Window.disableWirelessNetworkButton.UpdateControlFromModel(selectedMode, WirelessMode.Disable);
                }

                // Host mode shows channel, network name and security type.
                if (selectedMode.CurrentValue == WirelessMode.Host)
                {
                    channelVisibility = Visibility.Visible;
                    networkNameVisibility = Visibility.Visible;
                    securityTypeVisibility = Visibility.Visible;
                    Window.wirelessNetworkName.UpdateControlFromModel(network.Name);
                    Window.wirelessChannelSelection.UpdateControlFromModel(network.Channel);
                    Window.wirelessSecurityType.UpdateControlFromModel(network.SecurityType);
                }
                else if (selectedMode.CurrentValue == WirelessMode.Client)
                {
                    connectVisibility = Visibility.Visible;
                    certificatesVisibility = Visibility.Visible;
                    UpdateCountryCodeFromModel(Window.wirelessCountryCode, network.CountryCode);
                    if (WirelessConfiguration.NonBroadcastingSsid.CurrentValue)
                    {
                        networkNameVisibility = Visibility.Visible;
                        securityTypeVisibility = Visibility.Visible;
                        Window.wirelessSecurityType.UpdateControlFromModel(network.SecurityType);
                        Window.wirelessNetworkName.UpdateControlFromModel(network.Name);
                    }

                    // With saved security settings the saved section is shown; the security type
                    // selector is also hidden unless the saved security is None.
                    if (WirelessConfiguration.CurrentNetwork.AreSecuritySettingsSaved.CurrentValue)
                    {
                        if (WirelessConfiguration.CurrentNetwork.SecurityType.CurrentValue != WirelessSecurity.None)
                        {
                            savedSecuritySettingsVisibility = Visibility.Visible;
                            securityTypeVisibility = Visibility.Collapsed;
                        }
                        else
                        {
                            savedSecuritySettingsVisibility = Visibility.Visible;
                        }
                    }
                }

                // Any mode other than Disable shows the identity, key, EAP type, server validation
                // and EAP-TLS certificate sections according to each attribute's availability.
                if (selectedMode.CurrentValue != WirelessMode.Disable)
                {
                    securityIdentityVisibility = VisibilityFromAvailability(network.SecurityIdentity);
                    securityKeyVisibility = VisibilityFromAvailability(network.SecurityKey);
                    eapTypeVisibility = VisibilityFromAvailability(network.EapType);
                    Window.wirelessEapType.UpdateControlFromModel(network.EapType);
                    skipServerCertificateValidationVisibility = VisibilityFromAvailability(network.SkipServerCertificateValidation);
                    Window.skipServerWirelessCertificateValidation.UpdateControlFromModel(network.SkipServerCertificateValidation);
                    Window.wirelessSecurityIdentity.UpdateControlFromModel(WirelessConfiguration.CurrentNetwork.SecurityIdentity);
                    Window.wirelessSecurityKey.UpdateControlFromModel(WirelessConfiguration.CurrentNetwork.SecurityKey);
                    eapTlsCertificateVisibility = VisibilityFromAvailability(network.EapTlsCertificate);
                    UpdateEapTlsCertificateFromModelAndCertificateList(Window.wirelessEapTlsCertificate, WirelessConfiguration.CurrentNetwork.EapTlsCertificate, certificatesDialog.Certificates);
                }

                Window.channelSection.Visibility = channelVisibility;
                Window.wirelessConnectSection.Visibility = connectVisibility;
                Window.securityIdentitySection.Visibility = securityIdentityVisibility;
                Window.securityKeySection.Visibility = securityKeyVisibility;
                Window.eapTypeSection.Visibility = eapTypeVisibility;
                Window.certificatesSection.Visibility = certificatesVisibility;
                Window.skipServerCertificateValidationSection.Visibility = skipServerCertificateValidationVisibility;
                Window.networkNameSection.Visibility = networkNameVisibility;
                Window.securityTypeSection.Visibility = securityTypeVisibility;
                Window.savedNetworkSection.Visibility = savedSecuritySettingsVisibility;
                Window.eapTlsCertificateSection.Visibility = eapTlsCertificateVisibility;
            }

            // Runs after the gated block: it starts or stops network polling to match the mode and
            // restarts connection-status polling.
            UpdateAvailableNetworksTimer(WirelessConfiguration);
            StartConnectionStatusTimer(true);
        }

        /// <summary>
        /// Entering Client mode queries the networks at once and then starts the timer, so the list
        /// does not wait five seconds for its first fill. Any other mode stops the timer.
        /// </summary>
        private void UpdateAvailableNetworksTimer(IWirelessConfiguration wirelessConfiguration)
        {
            if (wirelessConfiguration.CurrentNetwork.SelectedMode.CurrentValue == WirelessMode.Client)
            {
                if (!queryAvailableNetworksTimer.IsEnabled)
                {
                    wirelessConfiguration.QueryAvailableNetworks();
                    queryAvailableNetworksTimer.Start();
                }
            }
            else if (queryAvailableNetworksTimer.IsEnabled)
            {
                queryAvailableNetworksTimer.Stop();
            }
        }

        /// <summary>
        /// Rebuilds the items from the attribute's supported pairs and leaves out Unspecified. The
        /// current value is matched by its display string, and the matching item is selected.
        /// </summary>
        private void UpdateCountryCodeFromModel(ComboBox comboBox, IEnumAttribute<WirelessCountryCode> countryCode)
        {
            comboBox.Items.Clear();
            foreach (KeyValuePair<WirelessCountryCode, string> nationalInstrumentsType in countryCode.SupportedEnumValuePairs)
            {
                if (nationalInstrumentsType.Key != WirelessCountryCode.Unspecified)
                {
                    ComboBoxItem comboBoxItem = new ComboBoxItem { Content = nationalInstrumentsType.Value, Tag = nationalInstrumentsType.Key };
                    comboBox.Items.Add(comboBoxItem);
                    if (countryCode.CurrentValueAsString == nationalInstrumentsType.Value)
                    {
                        comboBox.SelectedIndex = comboBox.Items.Count - 1;
                    }
                }
            }
        }

        /// <summary>
        /// Returns early when the attribute is missing or unavailable, leaving the combo box as it
        /// was. Otherwise it lists only client certificates that have a private key, labels each
        /// with its subject common name and selects the one whose ID equals the model value.
        /// </summary>
        private void UpdateEapTlsCertificateFromModelAndCertificateList(ComboBox comboBox, IStringAttribute eapTlsCertificate, System.Collections.ObjectModel.Collection<LocalizedCertificate> certificateList)
        {
            if (eapTlsCertificate == null || !eapTlsCertificate.Available)
            {
                return;
            }

            comboBox.Items.Clear();
            foreach (LocalizedCertificate localizedCertificate in certificateList)
            {
                if (localizedCertificate.CertificateInfo.Type == CertificateType.ClientCertificateWithPrivateKey)
                {
                    ComboBoxItem comboBoxItem = new ComboBoxItem { Content = localizedCertificate.CertificateInfo.Subject.CommonName, Tag = localizedCertificate };
                    comboBox.Items.Add(comboBoxItem);
                    if (eapTlsCertificate.CurrentValue == localizedCertificate.CertificateInfo.ID)
                    {
                        comboBox.SelectedIndex = comboBox.Items.Count - 1;
                    }
                }
            }

            // Example: the model holds an ID that matches none of the three listed certificates.
            // The first one is selected and its ID is written to the model. With an empty list the
            // model is left unchanged.
            if (comboBox.SelectedIndex == -1 && comboBox.Items.Count > 0)
            {
                comboBox.SelectedIndex = 0;
                eapTlsCertificate.CurrentValue = ((LocalizedCertificate)((ComboBoxItem)comboBox.SelectedItem).Tag).CertificateInfo.ID;
            }
        }

        /// <summary>
        /// The IP address is always shown. A disabled network hides the detail rows; otherwise the
        /// status text and the MAC address, subnet, gateway and DNS server rows are filled. This
        /// reads the Mode attribute, not the SelectedMode that the edit handlers set.
        /// </summary>
        private void UpdateConnectionStatus()
        {
            Window.wirelessIpAddress.Text = WirelessConfiguration.CurrentNetwork.TcpIPv4Address.CurrentValue;
            if (WirelessConfiguration.CurrentNetwork.Mode.CurrentValue == WirelessMode.Disable)
            {
                Window.wirelessConnectionStatus.Text = NationalInstruments.SoftFrontPanel.Resources.Strings.WirelessDisabled;
                Window.wirelessStatusDetails.Visibility = Visibility.Collapsed;
            }
            else
            {
                IEnumAttribute<WirelessConnectionStatus> connectionStatus = WirelessConfiguration.CurrentNetwork.ConnectionStatus;
                if (connectionStatus.CurrentValue == WirelessConnectionStatus.Connected && WirelessConfiguration.CurrentNetwork.Mode.CurrentValue == WirelessMode.Host)
                {
                    // A connected host shows the broadcasting message with the connected network
                    // name.
                    Window.wirelessConnectionStatus.Text = string.Format(Strings.BroadcastingNetwork, WirelessConfiguration.CurrentNetwork.ConnectedNetwork.CurrentValue);
                }
                else
                {
                    // In every other case, the status value's own string is used as the format,
                    // with the connected network name as its argument.
                    Window.wirelessConnectionStatus.Text = string.Format(connectionStatus.CurrentValueAsString, WirelessConfiguration.CurrentNetwork.ConnectedNetwork.CurrentValue);
                }

                Window.wirelessStatusDetails.Visibility = Visibility.Visible;
                DetailSources[0].UpdateTitleAndValue(Strings.MacAddress, WirelessConfiguration.CurrentNetwork.MacAddress.CurrentValue);
                DetailSources[1].UpdateTitleAndValue(Strings.Subnet, WirelessConfiguration.CurrentNetwork.TcpIPv4Subnet.CurrentValue);
                DetailSources[2].UpdateTitleAndValue(Strings.Gateway, WirelessConfiguration.CurrentNetwork.TcpIPv4Gateway.CurrentValue);
                DetailSources[3].UpdateTitleAndValue(Strings.DNSServer, WirelessConfiguration.CurrentNetwork.TcpIPv4DnsServer.CurrentValue);
            }
        }

        /// <summary>
        /// A new modal dialog owned by the window is opened on each click. The controls are
        /// refreshed afterwards so the EAP-TLS list reflects any certificate changes.
        /// </summary>
        private void OnCertificatesButtonClicked(object sender, RoutedEventArgs routedEventArgs)
        {
            certificatesDialog = new CertificateManagementWindow(WirelessConfiguration.DeviceUri);
            certificatesDialog.Owner = Window;
            certificatesDialog.ShowDialog();
            UpdateControlsFromModel();
        }        

        private void OnRemoveNetworkButtonClicked(object sender, RoutedEventArgs routedEventArgs)
        {
            WirelessConfiguration.RefreshAndRemoveSavedNetwork(WirelessConfiguration.CurrentNetwork);
        }

        /// <summary>
        /// Each mode button's Tag holds its WirelessMode. The separator is hidden for Disable, and
        /// the detail rows are collapsed before the controls are refreshed.
        /// </summary>
        private void OnChangeWirelessMode(object sender, RoutedEventArgs e)
        {
            RadioButton ratioButton = (RadioButton)sender;
            WirelessMode mode = (WirelessMode)ratioButton.Tag;
            WirelessConfiguration.CurrentNetwork.SelectedMode.CurrentValue = mode;
            WirelessConfiguration.UpdateSecurityAttributes();
            Window.wirelessStatusDetailsHorizontalSeparator.Visibility = mode == WirelessMode.Disable ? Visibility.Collapsed : Visibility.Visible;
            Window.wirelessStatusDetails.IsExpanded = false;
            UpdateControlsFromModel();
            MarkHasChanges();
        }

        private void OnSelectNetwork(object sender, SelectionChangedEventArgs e)
        {
            Selector selector = (Selector)sender;
            SelectNetwork(selector.SelectedItem);
        }

        /// <summary>
        /// Any key except Enter marks the settings as changed.
        /// </summary>
        private void OnTextElementKeyUpOrDown(object sender, KeyEventArgs e)
        {
            MarkHasChangesOnKeyEvent(e);
        }

        private void OnTextElementLostFocus(object sender, RoutedEventArgs e)
        {
            // Finds the attribute through the map filled by UpdateControlsFromModel, so the sender
            // must be one of the three mapped controls.
            UpdateModelOnLostFocus(stringAttributeForTextElement[(FrameworkElement)sender], sender, e);
        }

        private void OnChangeChannel(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            ComboBoxItem comboBoxItem = (ComboBoxItem)comboBox.SelectedItem;
            // The Tag is unboxed as long, so the channel items must store their channel as a long.
            long channel = (long)comboBoxItem.Tag;
            WirelessConfiguration.CurrentNetwork.Channel.CurrentValue = channel;
            UpdateControlsFromModel();
            MarkHasChanges();
        }

        private void OnChangeSecurityType(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            ComboBoxItem comboBoxItem = (ComboBoxItem)comboBox.SelectedItem;
            // The selection can be null, for example while the items are being rebuilt, and then
            // nothing is written.
            if (comboBoxItem != null)
            {
                WirelessSecurity security = (WirelessSecurity)comboBoxItem.Tag;
                WirelessConfiguration.CurrentNetwork.SecurityType.CurrentValue = security;
                UpdateControlsFromModel();
                MarkHasChanges();
            }
        }

        private void OnChangeEapType(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            ComboBoxItem comboBoxItem = (ComboBoxItem)comboBox.SelectedItem;
            WirelessEapType eapType = (WirelessEapType)comboBoxItem.Tag;
            WirelessConfiguration.CurrentNetwork.EapType.CurrentValue = eapType;
            UpdateControlsFromModel();
            MarkHasChanges();
        }

        private void OnChangeEapTlsCertificate(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            ComboBoxItem comboBoxItem = (ComboBoxItem)comboBox.SelectedItem;
            LocalizedCertificate localizedCertificate = (LocalizedCertificate)comboBoxItem.Tag;
            // Stores only the certificate ID and marks the change; the controls are not refreshed.
            WirelessConfiguration.CurrentNetwork.EapTlsCertificate.CurrentValue = localizedCertificate.CertificateInfo.ID;
            MarkHasChanges();
        }

        private void OnChangeSkipServerCertificateValidation(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            bool isChecked = (bool)(checkBox.IsChecked.Value);
            WirelessConfiguration.CurrentNetwork.SkipServerCertificateValidation.CurrentValue = isChecked;
            UpdateControlsFromModel();
            MarkHasChanges();
        }

        private void OnChangeCountry(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            ComboBoxItem comboBoxItem = (ComboBoxItem)comboBox.SelectedItem;
            WirelessCountryCode countryCode = (WirelessCountryCode)comboBoxItem.Tag;
            WirelessConfiguration.CurrentNetwork.CountryCode.CurrentValue = countryCode;
            // After the country is set, the model's UpdateCountryCode is called; the controls are
            // not refreshed here.
            WirelessConfiguration.UpdateCountryCode();
            MarkHasChanges();
        }

        private void UpdateModelOnLostFocus(IStringAttribute attribute, object sender, RoutedEventArgs e)
        {
            UpdateModelFromControl(attribute, sender);
        }

        /// <summary>
        /// Only TextBox and PasswordBox controls write to the model, but the controls are refreshed
        /// whatever the type.
        /// </summary>
        private void UpdateModelFromControl(IStringAttribute attribute, object control)
        {
            if (control is TextBox)
            {
                TextBox textBox = (TextBox)control;
                AttributeUtility.UpdateModelFromControl(attribute, textBox);
            }
            else if (control is PasswordBox)
            {
                PasswordBox passwordBox = (PasswordBox)control;
                AttributeUtility.UpdateModelFromControl(attribute, passwordBox);
            }
            UpdateControlsFromModel();
        }

        private void MarkHasChangesOnKeyEvent(KeyEventArgs eventArgs)
        {
            if (eventArgs.Key != Key.Enter)
            {
                MarkHasChanges();
            }
        }
    }
}
