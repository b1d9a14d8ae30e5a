/*
 * Describes the Ethernet port in pairs: the mode, TcpIPv4 values and preferred link speed each
 * have a Selected counterpart to edit, which IEthernetConfiguration.UpdateConfiguration checks and
 * writes.
 */
using System.Collections.Generic;
using NationalInstruments.Config.Constants;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The Ethernet interface: what the device uses now and, as Selected*, the settings to apply.</summary>
    public interface IEthernetNetwork
    {
        IStringAttribute MacAddress { get; }

        IBooleanAttribute Connected { get; }

        IEnumAttribute<EthernetMode> Mode { get; }

        IStringAttribute TcpIPv4Address { get; }

        IStringAttribute TcpIPv4Subnet { get; }

        IStringAttribute TcpIPv4Gateway { get; }

        IStringAttribute TcpIPv4DnsServer { get; }

        /// <summary>Gets the speed of the link now.</summary>
        IEnumAttribute<EthernetLinkSpeed> LinkSpeed { get; }

        /// <summary>
        /// The speed the device is set to prefer, Automatic to negotiate, as opposed to LinkSpeed,
        /// the speed the link runs at.
        /// </summary>
        IEnumAttribute<EthernetLinkSpeed> PreferredLinkSpeed { get; }

        /// <summary>
        /// The speeds this port offers as its preferred link speed.
        /// </summary>
        IEnumerable<EthernetLinkSpeed> SupportedLinkSpeeds { get; }

        IEnumAttribute<EthernetMode> SelectedMode { get; }

        IStringAttribute SelectedTcpIPv4Address { get; }

        IStringAttribute SelectedTcpIPv4Subnet { get; }

        IStringAttribute SelectedTcpIPv4Gateway { get; }

        IStringAttribute SelectedTcpIPv4DnsServer { get; }

        IEnumAttribute<EthernetLinkSpeed> SelectedPreferredLinkSpeed { get; }
    }
}
