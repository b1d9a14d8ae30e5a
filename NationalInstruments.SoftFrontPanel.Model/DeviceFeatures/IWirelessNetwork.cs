namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A wireless network: one in range, or the device's own settings and state.</summary>
    public partial interface IWirelessNetwork
    {
        IStringAttribute Name { get; }

        IIntegerAttribute SignalQuality { get; }

        IEnumAttribute<WirelessMode> SelectedMode { get; }

        /// <summary>Gets the mode the device uses now.</summary>
        IEnumAttribute<WirelessMode> Mode { get; }

        IIntegerAttribute Channel { get; }

        IEnumAttribute<WirelessSecurity> SecurityType { get; }

        IEnumAttribute<WirelessCountryCode> CountryCode { get; }

        IBooleanAttribute AreSecuritySettingsSaved { get; }

        IStringAttribute SecurityIdentity { get; }

        IStringAttribute SecurityKey { get; }

        IEnumAttribute<WirelessEapType> EapType { get; }

        IBooleanAttribute SkipServerCertificateValidation { get; }

        /// <summary>Gets the ID of the client certificate of EAP-TLS.</summary>
        IStringAttribute EapTlsCertificate { get; }

        IEnumAttribute<WirelessConnectionStatus> ConnectionStatus { get; }

        IStringAttribute ConnectedNetwork { get; }

        IStringAttribute MacAddress { get; }

        IStringAttribute TcpIPv4Address { get; }

        IStringAttribute TcpIPv4Subnet { get; }

        IStringAttribute TcpIPv4Gateway { get; }

        IStringAttribute TcpIPv4DnsServer { get; }
    }
}
