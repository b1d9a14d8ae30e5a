/*
 * Mirrors the device's Ethernet state into attributes and applies the user's edits back to it.
 * ReadState refreshes the current values (Mode, TcpIPv4*, LinkSpeed, PreferredLinkSpeed,
 * Connected) from the hardware, while the Selected* attributes hold the settings to apply.
 * UpdateConfiguration checks manual settings with AddressingError, writes them through the
 * authentication helper and re-reads the state. Errors and results go to the observer. The class
 * serves as its own IEthernetNetwork and exposes the same attributes under read-only interface
 * types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using NationalInstruments.Config.Constants;
using NationalInstruments.VirtualBench;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The Ethernet interface of the device.</summary>
    internal sealed class EthernetConfiguration : IEthernetConfiguration, IEthernetNetwork
    {
        /// <summary>
        /// Mode choices shared by Mode and SelectedMode.
        /// </summary>
        private static readonly (EthernetMode, string)[] Modes = { (EthernetMode.Automatic, "Automatic (DHCP)"), (EthernetMode.Manual, "Manual") };
        private readonly VirtualBenchDevice hardware;
        private readonly Authentication authentication;

        public EthernetConfiguration(VirtualBenchDevice hardware)
        {
            this.hardware = hardware;
            // The helper gets this instance and the message shown when credentials are needed;
            // UpdateConfiguration runs its hardware write through it, and RetryAuthentication
            // calls its Retry.
            authentication = new Authentication(hardware, this, "Changing the network settings needs the device's credentials.");
            // Speed choices are Automatic followed by each speed the hardware reports, labelled in
            // Mbps from the enum's numeric value; the same list backs all three speed attributes.
            var speeds = new[] { EthernetLinkSpeed.Automatic }.Concat(hardware.SupportedLinkSpeeds.Select(speed => (EthernetLinkSpeed)speed))
                .Select(speed => (speed, speed == EthernetLinkSpeed.Automatic ? "Automatic" : $"{(int)speed} Mbps")).ToArray();
            SupportedLinkSpeeds = speeds.Select(speed => speed.Item1).ToList();
            LinkSpeed = new EnumAttribute<EthernetLinkSpeed>(null, EthernetLinkSpeed.Automatic, speeds);
            PreferredLinkSpeed = new EnumAttribute<EthernetLinkSpeed>(null, EthernetLinkSpeed.Automatic, speeds);
            SelectedPreferredLinkSpeed = new EnumAttribute<EthernetLinkSpeed>(null, EthernetLinkSpeed.Automatic, speeds);
            // Property initializers have already run, so MacAddress exists here.
            MacAddress.Update(hardware.MacAddress(1));
            // ReadState must come first, because the selected mode and preferred speed are seeded
            // from the values it reads, so editing starts from the device's settings.
            ReadState();
            SelectedMode.Update(Mode.CurrentValue);
            SelectedPreferredLinkSpeed.Update(PreferredLinkSpeed.CurrentValue);
        }

        /// <summary>
        /// Valid only when the hardware reports a network.
        /// </summary>
        public bool IsValid => hardware.HasNetwork;

        public IEthernetConfigurationObserver Observer { get; set; }

        public IAuthenticationObserver AuthenticationObserver
        {
            get => authentication.Observer;
            set => authentication.Observer = value;
        }

        public IEthernetNetwork CurrentNetwork => this;

        public StringAttribute MacAddress { get; } = new StringAttribute(null, string.Empty);

        public BooleanAttribute Connected { get; } = new BooleanAttribute(null, false);

        public EnumAttribute<EthernetMode> Mode { get; } = new EnumAttribute<EthernetMode>(null, EthernetMode.Automatic, Modes);

        public StringAttribute TcpIPv4Address { get; } = new StringAttribute(null, string.Empty);

        public StringAttribute TcpIPv4Subnet { get; } = new StringAttribute(null, string.Empty);

        public StringAttribute TcpIPv4Gateway { get; } = new StringAttribute(null, string.Empty);

        public StringAttribute TcpIPv4DnsServer { get; } = new StringAttribute(null, string.Empty);

        public EnumAttribute<EthernetLinkSpeed> LinkSpeed { get; }

        public EnumAttribute<EthernetLinkSpeed> PreferredLinkSpeed { get; }

        public IEnumerable<EthernetLinkSpeed> SupportedLinkSpeeds { get; }

        public EnumAttribute<EthernetMode> SelectedMode { get; } = new EnumAttribute<EthernetMode>(null, EthernetMode.Automatic, Modes);

        public StringAttribute SelectedTcpIPv4Address { get; } = new StringAttribute(null, string.Empty);

        public StringAttribute SelectedTcpIPv4Subnet { get; } = new StringAttribute(null, string.Empty);

        public StringAttribute SelectedTcpIPv4Gateway { get; } = new StringAttribute(null, string.Empty);

        public StringAttribute SelectedTcpIPv4DnsServer { get; } = new StringAttribute(null, string.Empty);

        public EnumAttribute<EthernetLinkSpeed> SelectedPreferredLinkSpeed { get; }

        /// <summary>
        /// The explicit members return the same attribute objects under their read-only interface
        /// types.
        /// </summary>
        IStringAttribute IEthernetNetwork.MacAddress => MacAddress;
        IBooleanAttribute IEthernetNetwork.Connected => Connected;
        IEnumAttribute<EthernetMode> IEthernetNetwork.Mode => Mode;
        IStringAttribute IEthernetNetwork.TcpIPv4Address => TcpIPv4Address;
        IStringAttribute IEthernetNetwork.TcpIPv4Subnet => TcpIPv4Subnet;
        IStringAttribute IEthernetNetwork.TcpIPv4Gateway => TcpIPv4Gateway;
        IStringAttribute IEthernetNetwork.TcpIPv4DnsServer => TcpIPv4DnsServer;
        IEnumAttribute<EthernetLinkSpeed> IEthernetNetwork.LinkSpeed => LinkSpeed;
        IEnumAttribute<EthernetLinkSpeed> IEthernetNetwork.PreferredLinkSpeed => PreferredLinkSpeed;
        IEnumAttribute<EthernetMode> IEthernetNetwork.SelectedMode => SelectedMode;
        IStringAttribute IEthernetNetwork.SelectedTcpIPv4Address => SelectedTcpIPv4Address;
        IStringAttribute IEthernetNetwork.SelectedTcpIPv4Subnet => SelectedTcpIPv4Subnet;
        IStringAttribute IEthernetNetwork.SelectedTcpIPv4Gateway => SelectedTcpIPv4Gateway;
        IStringAttribute IEthernetNetwork.SelectedTcpIPv4DnsServer => SelectedTcpIPv4DnsServer;
        IEnumAttribute<EthernetLinkSpeed> IEthernetNetwork.SelectedPreferredLinkSpeed => SelectedPreferredLinkSpeed;

        public void RetryAuthentication() => authentication.Retry();

        /// <summary>
        /// Re-reads the hardware first so the observer sees fresh values.
        /// </summary>
        public void QueryConnectionStatus()
        {
            ReadState();
            Observer?.OnQueryConnectionStatus(this);
        }

        public void UpdateConfiguration()
        {
            var addressing = new NetworkAddressing
            {
                Automatic = SelectedMode.CurrentValue == EthernetMode.Automatic,
                Address = SelectedTcpIPv4Address.CurrentValue,
                Subnet = SelectedTcpIPv4Subnet.CurrentValue,
                Gateway = SelectedTcpIPv4Gateway.CurrentValue,
                DnsServer = SelectedTcpIPv4DnsServer.CurrentValue
            };
            // In automatic mode the typed addresses are not checked.
            string error = addressing.Automatic ? null : AddressingError(addressing);
            if (error != null)
            {
                // Invalid settings never reach the hardware; the observer gets the message
                // instead.
                Observer?.OnError(this, error);
                return;
            }
            authentication.Run(() =>
            {
                // The preferred speed is sent as its numeric enum value; the state is then re-read
                // so the current attributes show what the device applied.
                hardware.ConfigureEthernet(addressing, (int)SelectedPreferredLinkSpeed.CurrentValue);
                ReadState();
                Observer?.OnUpdateConfiguration(this);
            });
        }

        /// <summary>Checks manual IPv4 settings: a host address in its subnet, a contiguous mask, a gateway in the subnet (or 0.0.0.0).</summary>
        internal static string AddressingError(NetworkAddressing addressing)
        {
            // All four must be dotted IPv4 addresses; the DNS server is checked only for its form.
            if (!TryParse(addressing.Address, out uint address) || !TryParse(addressing.Subnet, out uint mask)
                || !TryParse(addressing.Gateway, out uint gateway) || !TryParse(addressing.DnsServer, out _))
            {
                return "Enter IPv4 addresses in the form 192.0.2.10.";
            }
            if (mask == 0 || (~mask & (~mask + 1)) != 0)
            {
                return $"{addressing.Subnet} is not a valid subnet mask.";
            }
            uint host = address & ~mask;
            if (host == 0 || host == ~mask)
            {
                return $"{addressing.Address} is not a host address of subnet {addressing.Subnet}.";
            }
            if (gateway != 0 && ((gateway & mask) != (address & mask) || gateway == address))
            {
                return $"The gateway {addressing.Gateway} is not another address of the device's subnet.";
            }
            return null;
        }

        private static bool TryParse(string text, out uint value)
        {
            value = 0;
            // Four dotted parts are required because IPAddress.TryParse also accepts shortened
            // forms such as 10.1; IPv6 addresses are rejected.
            if (text == null || text.Split('.').Length != 4 || !IPAddress.TryParse(text, out var address) || address.AddressFamily != AddressFamily.InterNetwork)
            {
                return false;
            }
            value = BitConverter.ToUInt32(address.GetAddressBytes().Reverse().ToArray());
            return true;
        }

        private void ReadState()
        {
            var state = hardware.EthernetState();
            // The mode comes from the device's Ethernet settings, while the addresses come from
            // its reported state.
            Mode.Update(hardware.Ethernet.Automatic ? EthernetMode.Automatic : EthernetMode.Manual);
            TcpIPv4Address.Update(state.Address);
            TcpIPv4Subnet.Update(state.Subnet);
            TcpIPv4Gateway.Update(state.Gateway);
            TcpIPv4DnsServer.Update(state.DnsServer);
            // Connected means the reported address parses as IPv4 and is not 0.0.0.0.
            Connected.Update(TryParse(state.Address, out uint address) && address != 0);
            LinkSpeed.Update((EthernetLinkSpeed)hardware.EthernetLinkSpeed);
            PreferredLinkSpeed.Update((EthernetLinkSpeed)hardware.PreferredLinkSpeed);
        }
    }
}
