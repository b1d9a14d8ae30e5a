/*
 * Keeps one WirelessNetwork, current, as the model of the wireless interface: ReadSettings fills
 * its selectable settings from the device and ReadState its live connection, both at construction
 * and after each applied change. The user edits current through its attributes; UpdateCountryCode
 * and UpdateSecurityAttributes narrow what can be chosen, and UpdateConfiguration checks the edit,
 * builds a WirelessSettings and applies it through the Authentication job. A scan returns separate
 * network objects, and ConnectToExistingNetwork copies a chosen one into current. Each operation
 * ends by telling Observer, if one is set.
 */
using System;
using System.Linq;
using NationalInstruments.VirtualBench;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The wireless interface of the device.</summary>
    internal sealed class WirelessConfiguration : IWirelessConfiguration
    {
        private readonly VirtualBenchDevice hardware;
        private readonly Authentication authentication;
        /// <summary>
        /// The single object handed out as CurrentNetwork; every method edits it in place.
        /// </summary>
        private readonly WirelessNetwork current = new WirelessNetwork();

        public WirelessConfiguration(VirtualBenchDevice hardware)
        {
            this.hardware = hardware;
            authentication = new Authentication(hardware, this, "Changing the network settings needs the device's credentials.");
            // The MAC address is read once here; ReadSettings and ReadState never touch it.
            current.MacAddress.Update(hardware.MacAddress(2));
            // Both reads run here so CurrentNetwork is filled before any observer can be attached.
            ReadSettings();
            ReadState();
        }

        public bool IsValid => hardware.HasNetwork;

        public IWirelessConfigurationObserver Observer { get; set; }

        public IAuthenticationObserver AuthenticationObserver
        {
            get => authentication.Observer;
            set => authentication.Observer = value;
        }

        /// <summary>
        /// The address comes from the Ethernet state, not the wireless one, with the http scheme.
        /// </summary>
        public Uri DeviceUri => new UriBuilder("http", hardware.EthernetState().Address).Uri;

        public IWirelessNetwork CurrentNetwork => current;

        public BooleanAttribute NonBroadcastingSsid { get; } = new BooleanAttribute(null, false);

        IBooleanAttribute IWirelessConfiguration.NonBroadcastingSsid => NonBroadcastingSsid;

        public void RetryAuthentication() => authentication.Retry();

        /// <summary>
        /// Permissions depend only on the country here, so this is the same as UpdateCountryCode.
        /// </summary>
        public void UpdatePermissions() => UpdateCountryCode();

        public void UpdateCountryCode()
        {
            var country = current.CountryCode.CurrentValue;
            // Channels start at 1; the top is 14 for Japan, 11 for the United States, Canada or an
            // unspecified country, 13 otherwise. E.g. an unknown country read as Unspecified
            // allows channels 1 to 11.
            current.Channel.SetRange(1, country == WirelessCountryCode.Japan ? 14
                : country is WirelessCountryCode.UnitedStates or WirelessCountryCode.Canada or WirelessCountryCode.Unspecified ? 11 : 13);
        }

        public void UpdateSecurityAttributes()
        {
            // With wireless disabled no security field applies, whatever type is stored. Example:
            // Wpa2Enterprise with EAP-TLS makes the key unavailable and the identity, EAP type,
            // validation switch and certificate available; Wpa2Personal makes only the key
            // available.
            var security = current.SelectedMode.CurrentValue == WirelessMode.Disable ? WirelessSecurity.None : current.SecurityType.CurrentValue;
            bool enterprise = security == WirelessSecurity.Wpa2Enterprise;
            bool tls = enterprise && current.EapType.CurrentValue == WirelessEapType.Tls;
            current.SecurityKey.Available = security == WirelessSecurity.Wpa2Personal || (enterprise && !tls);
            current.SecurityIdentity.Available = enterprise;
            current.EapType.Available = enterprise;
            current.SkipServerCertificateValidation.Available = enterprise;
            current.EapTlsCertificate.Available = tls;
        }

        public void QueryConfiguration()
        {
            ReadSettings();
            Observer?.OnQueryConfiguration(this);
        }

        public void QueryAvailableNetworks()
        {
            // Drops the access point equal to the device's current connection, but only while the
            // device's mode is "Host"; in any other mode every point in range is listed.
            // Enum.Parse throws on a security string that is not a WirelessSecurity name.
            var networks = VirtualBenchDevice.AccessPointsInRange.Where(point => point != hardware.WirelessConnection() || hardware.Wireless.Mode != "Host")
                .Select(point =>
                {
                    var network = new WirelessNetwork();
                    network.Name.Update(point.Ssid);
                    network.SignalQuality.Update(point.SignalQuality);
                    network.Channel.Update(point.Channel);
                    network.SecurityType.Update(Enum.Parse<WirelessSecurity>(point.Security));
                    return (IWirelessNetwork)network;
                }).ToList().AsReadOnly();
            Observer?.OnQueryAvailableNetworks(this, networks);
        }

        public void ConnectToExistingNetwork(IWirelessNetwork network)
        {
            // Copies only name, security and channel; mode, key and country in current stay as
            // they were, and nothing reaches the device until UpdateConfiguration.
            current.Name.Update(network.Name.CurrentValue);
            current.SecurityType.Update(network.SecurityType.CurrentValue);
            current.Channel.Update(network.Channel.CurrentValue);
            // Records whether the device already holds a key for this network, which lets
            // UpdateConfiguration accept an empty key.
            current.AreSecuritySettingsSaved.Update(hardware.SavedWirelessKeys.ContainsKey(network.Name.CurrentValue));
        }

        public void SetConnectToNonBroadcastingSsid(bool nonBroadcasting) => NonBroadcastingSsid.Update(nonBroadcasting);

        public void RefreshAndRemoveSavedNetwork(IWirelessNetwork network)
        {
            // Removes the given network's key, then recomputes the flag for current, which may
            // name another network and so keep its flag.
            hardware.SavedWirelessKeys.Remove(network.Name.CurrentValue);
            current.AreSecuritySettingsSaved.Update(hardware.SavedWirelessKeys.ContainsKey(current.Name.CurrentValue));
            Observer?.OnRemoveSavedSecuritySettings(this);
        }

        public void QueryConnectionStatus()
        {
            ReadState();
            Observer?.OnQueryConnectionStatus(this);
        }

        /// <summary>
        /// The checks run in order and only the first failure is reported; e.g. in Host mode with
        /// name "lab" and a Wpa2Personal key "abc", the name passes and the 3-character key fails
        /// the 8-to-63 rule. Nothing is sent when a check fails.
        /// </summary>
        public void UpdateConfiguration()
        {
            var mode = current.SelectedMode.CurrentValue;
            var security = current.SecurityType.CurrentValue;
            // A saved key counts only in Client mode, so Host mode always needs a typed
            // passphrase.
            bool keySaved = current.AreSecuritySettingsSaved.CurrentValue && mode == WirelessMode.Client;
            // Availability is recomputed first, so the checks see flags that match the current
            // mode, security and EAP type.
            UpdateSecurityAttributes();
            string error =
                mode != WirelessMode.Disable && (current.Name.CurrentValue.Length is < 1 or > 32) ? "A network name has 1 to 32 characters."
                : mode != WirelessMode.Disable && current.SecurityKey.Available && !keySaved && security == WirelessSecurity.Wpa2Personal
                    && current.SecurityKey.CurrentValue.Length is < 8 or > 63 ? "A WPA2 passphrase has 8 to 63 characters."
                : mode == WirelessMode.Client && current.SecurityIdentity.Available && current.SecurityIdentity.CurrentValue.Length == 0 ? "Enter the identity."
                : mode == WirelessMode.Client && current.EapTlsCertificate.Available && current.EapTlsCertificate.CurrentValue.Length == 0 ? "Choose a client certificate."
                : mode == WirelessMode.Host && security == WirelessSecurity.Wpa2Enterprise ? "A created network cannot use WPA2 Enterprise."
                : null;
            if (error != null)
            {
                Observer?.OnError(this, error);
                return;
            }
            // Built before the job is handed over, so the job applies these values even if current
            // is edited meanwhile. With a saved key and an empty key field, the stored key is
            // sent.
            var settings = new WirelessSettings
            {
                Mode = mode.ToString(),
                Ssid = current.Name.CurrentValue,
                Security = security.ToString(),
                Key = keySaved && current.SecurityKey.CurrentValue.Length == 0 ? hardware.SavedWirelessKeys[current.Name.CurrentValue] : current.SecurityKey.CurrentValue,
                Identity = current.SecurityIdentity.CurrentValue,
                Channel = (int)current.Channel.CurrentValue,
                CountryCode = current.CountryCode.CurrentValue.ToString()
            };
            // After the device is configured, settings and state are reread so current shows what
            // the device now holds, with the key field cleared again.
            authentication.Run(() =>
            {
                hardware.ConfigureWireless(settings);
                ReadSettings();
                ReadState();
                Observer?.OnUpdateConfiguration(this);
            });
        }

        private void ReadSettings()
        {
            var settings = hardware.Wireless;
            // Enum.Parse throws if the device reports a mode or security name outside the enums;
            // an unknown country instead falls back to Unspecified.
            current.SelectedMode.Update(Enum.Parse<WirelessMode>(settings.Mode));
            current.Name.Update(settings.Ssid);
            current.SecurityType.Update(Enum.Parse<WirelessSecurity>(settings.Security));
            current.SecurityIdentity.Update(settings.Identity);
            // The key is never read back; an empty field with AreSecuritySettingsSaved set means
            // the saved key is reused.
            current.SecurityKey.Update(string.Empty);
            current.CountryCode.Update(Enum.TryParse<WirelessCountryCode>(settings.CountryCode, out var country) ? country : WirelessCountryCode.Unspecified);
            // Sets the channel range from the country just read, before the channel itself is
            // written.
            UpdateCountryCode();
            current.Channel.Update(settings.Channel);
            current.AreSecuritySettingsSaved.Update(hardware.SavedWirelessKeys.ContainsKey(settings.Ssid));
            // Runs last, since it uses the mode, security and EAP type already in current.
            UpdateSecurityAttributes();
        }

        private void ReadState()
        {
            var connection = hardware.WirelessConnection();
            var state = hardware.WirelessState();
            // Mode is what the device uses now; ReadSettings sets SelectedMode from the same
            // setting.
            current.Mode.Update(Enum.Parse<WirelessMode>(hardware.Wireless.Mode));
            // Connected exactly when the device reports a connection; with none, ConnectedNetwork
            // becomes empty.
            current.ConnectionStatus.Update(connection != null ? WirelessConnectionStatus.Connected : WirelessConnectionStatus.NotConnected);
            current.ConnectedNetwork.Update(connection?.Ssid ?? string.Empty);
            current.TcpIPv4Address.Update(state.Address);
            current.TcpIPv4Subnet.Update(state.Subnet);
            current.TcpIPv4Gateway.Update(state.Gateway);
            current.TcpIPv4DnsServer.Update(state.DnsServer);
        }
    }
}
