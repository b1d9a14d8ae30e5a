// Stand-in for the network interfaces of a connected NI VirtualBench: ethernet and wireless settings on loopback addresses.
using System.Collections.Generic;
using System.Linq;
using System.Net;

// Stand-in for the network interfaces of a connected NI VirtualBench. There is no real network: automatic
// addresses, hosted wireless networks and the networks in range all lie on this computer's loopback network.
namespace NationalInstruments.VirtualBench
{
    /// <summary>The IPv4 settings of an interface; Automatic leases them from this computer's loopback network.</summary>
    public sealed class NetworkAddressing
    {
        public bool Automatic { get; set; } = true;

        public string Address { get; set; } = IPAddress.Any.ToString();

        public string Subnet { get; set; } = IPAddress.Any.ToString();

        public string Gateway { get; set; } = IPAddress.Any.ToString();

        public string DnsServer { get; set; } = IPAddress.Any.ToString();
    }

    /// <summary>Wireless settings: Mode "Disable", "Client" (join Ssid) or "Host" (broadcast Ssid).</summary>
    public sealed class WirelessSettings
    {
        public string Mode { get; set; } = "Disable";

        public string Ssid { get; set; } = string.Empty;

        public string Security { get; set; } = "None";

        /// <summary>Gets or sets the passphrase, or the password of the identity.</summary>
        public string Key { get; set; } = string.Empty;

        public string Identity { get; set; } = string.Empty;

        public int Channel { get; set; } = 1;

        public string CountryCode { get; set; } = string.Empty;
    }

    /// <summary>A wireless network in range: hosted by a device, with the key it accepts.</summary>
    public sealed class WirelessAccessPoint
    {
        public string Ssid { get; set; }

        public string Security { get; set; } = "None";

        public string Key { get; set; } = string.Empty;

        public int Channel { get; set; } = 1;

        public int SignalQuality { get; set; } = 100;
    }

    public sealed partial class VirtualBenchDevice
    {
        /// <summary>The wireless networks in range of every device; a device in host mode adds its own.</summary>
        public static readonly List<WirelessAccessPoint> AccessPointsInRange = new List<WirelessAccessPoint>();

        private WirelessAccessPoint hostedNetwork;

        /// <summary>Gets whether the device has Ethernet and wireless interfaces (the VB-8012 has USB only).</summary>
        public bool HasNetwork => !IsSimulated && ProductType != "VB-8012";

        public NetworkAddressing Ethernet { get; private set; } = new NetworkAddressing();

        /// <summary>Gets or sets the preferred link speed in Mbit/s, 0 to negotiate.</summary>
        public int PreferredLinkSpeed { get; private set; }

        public int[] SupportedLinkSpeeds { get; } = { 10, 100, 1000 };

        public WirelessSettings Wireless { get; private set; } = new WirelessSettings();

        /// <summary>Gets the SSIDs whose keys the device has saved.</summary>
        public Dictionary<string, string> SavedWirelessKeys { get; } = new Dictionary<string, string>();

        public string MacAddress(int interfaceIndex) =>
            string.Join(":", new byte[] { 0x02, 0x00, 0x00, (byte)interfaceIndex }.Concat(Hash(2)).Select(b => b.ToString("X2")));

        public void ConfigureEthernet(NetworkAddressing addressing, int preferredLinkSpeed)
        {
            Ethernet = addressing;
            PreferredLinkSpeed = preferredLinkSpeed;
        }

        /// <summary>Gets the IPv4 address, subnet, gateway and DNS server the Ethernet interface uses now.</summary>
        public NetworkAddressing EthernetState() => Ethernet.Automatic ? Lease(1) : Ethernet;

        public int EthernetLinkSpeed => PreferredLinkSpeed == 0 ? SupportedLinkSpeeds.Max() : PreferredLinkSpeed;

        public void ConfigureWireless(WirelessSettings settings)
        {
            Wireless = settings;
            AccessPointsInRange.Remove(hostedNetwork);
            hostedNetwork = null;
            if (settings.Mode == "Client" && settings.Security != "None")
            {
                SavedWirelessKeys[settings.Ssid] = settings.Key;
            }
            if (settings.Mode == "Host")
            {
                hostedNetwork = new WirelessAccessPoint { Ssid = settings.Ssid, Security = settings.Security, Key = settings.Key, Channel = settings.Channel };
                AccessPointsInRange.Add(hostedNetwork);
            }
        }

        /// <summary>Gets the network the device has joined or hosts, or null.</summary>
        public WirelessAccessPoint WirelessConnection()
        {
            if (Wireless.Mode == "Host")
            {
                return hostedNetwork;
            }
            string key = Wireless.Security == "None" ? string.Empty : SavedWirelessKeys.GetValueOrDefault(Wireless.Ssid, Wireless.Key);
            return Wireless.Mode != "Client" ? null
                : AccessPointsInRange.FirstOrDefault(point => point != hostedNetwork && point.Ssid == Wireless.Ssid && point.Security == Wireless.Security && point.Key == key);
        }

        public NetworkAddressing WirelessState() => WirelessConnection() != null ? Lease(2) : new NetworkAddressing { Automatic = false };

        private NetworkAddressing Lease(int interfaceIndex)
        {
            var address = IPAddress.Loopback.GetAddressBytes();
            address[3] = (byte)(2 + (Hash(1)[0] + interfaceIndex) % 250);
            return new NetworkAddressing
            {
                Address = new IPAddress(address).ToString(),
                Subnet = new IPAddress(new byte[] { 255, 0, 0, 0 }).ToString(),
                Gateway = IPAddress.Loopback.ToString(),
                DnsServer = IPAddress.Loopback.ToString()
            };
        }

        private byte[] Hash(int count) =>
            System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(SerialNumber ?? string.Empty)).Take(count).ToArray();
    }
}
