/*
 * Holds the attributes of one wireless network or of the device's wireless interface, each built
 * with a null change callback and a fixed list of labelled choices or a numeric range. The
 * explicit interface members return the same attribute instances typed as their interfaces, so
 * readers through IWirelessNetwork and holders of the class work on one shared state. A private
 * factory builds the mode attribute, so the two mode properties get equal but separate instances.
 */
using System;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A wireless network in range, or the settings and state of the device's wireless interface.</summary>
    internal sealed class WirelessNetwork : IWirelessNetwork
    {
        public StringAttribute Name { get; } = new StringAttribute(null, string.Empty);
        /// <summary>
        /// Signal quality is a whole percentage from 0 to 100 and starts at 0.
        /// </summary>
        public IntegerAttribute SignalQuality { get; } = new IntegerAttribute(null, 0, 0, 100, new AttributeUnits("%"));
        /// <summary>
        /// SelectedMode and Mode each get their own instance from Modes(); sharing one object would
        /// make a change of either show in both.
        /// </summary>
        public EnumAttribute<WirelessMode> SelectedMode { get; } = Modes();
        public EnumAttribute<WirelessMode> Mode { get; } = Modes();
        /// <summary>
        /// The channel is limited to 1 through 11 and starts at 1; nothing in this class ties the
        /// range to CountryCode.
        /// </summary>
        public IntegerAttribute Channel { get; } = new IntegerAttribute(null, 1, 1, 11);
        public EnumAttribute<WirelessSecurity> SecurityType { get; } = new EnumAttribute<WirelessSecurity>(null, WirelessSecurity.None,
            (WirelessSecurity.None, "None"), (WirelessSecurity.Wpa2Personal, "WPA2 Personal"), (WirelessSecurity.Wpa2Enterprise, "WPA2 Enterprise"));
        /// <summary>
        /// The country choices come from every member of the enum, each labelled with its own
        /// member name (UnitedKingdom shows as "UnitedKingdom"), so a member added to
        /// WirelessCountryCode is offered without changing this line.
        /// </summary>
        public EnumAttribute<WirelessCountryCode> CountryCode { get; } = new EnumAttribute<WirelessCountryCode>(null, WirelessCountryCode.Unspecified,
            Array.ConvertAll(Enum.GetValues<WirelessCountryCode>(), code => (code, code.ToString())));
        public BooleanAttribute AreSecuritySettingsSaved { get; } = new BooleanAttribute(null, false);
        public StringAttribute SecurityIdentity { get; } = new StringAttribute(null, string.Empty);
        public StringAttribute SecurityKey { get; } = new StringAttribute(null, string.Empty);
        public EnumAttribute<WirelessEapType> EapType { get; } = new EnumAttribute<WirelessEapType>(null, WirelessEapType.Peap,
            (WirelessEapType.Peap, "PEAP"), (WirelessEapType.Ttls, "TTLS"), (WirelessEapType.Tls, "TLS"));
        public BooleanAttribute SkipServerCertificateValidation { get; } = new BooleanAttribute(null, false);
        public StringAttribute EapTlsCertificate { get; } = new StringAttribute(null, string.Empty);
        /// <summary>
        /// The Connected label holds a {0} placeholder that nothing in this class fills; whoever
        /// formats the label supplies the value.
        /// </summary>
        public EnumAttribute<WirelessConnectionStatus> ConnectionStatus { get; } = new EnumAttribute<WirelessConnectionStatus>(null, WirelessConnectionStatus.NotConnected,
            (WirelessConnectionStatus.NotConnected, "Not connected"), (WirelessConnectionStatus.Connected, "Connected to {0}"));
        public StringAttribute ConnectedNetwork { get; } = new StringAttribute(null, string.Empty);
        public StringAttribute MacAddress { get; } = new StringAttribute(null, string.Empty);
        public StringAttribute TcpIPv4Address { get; } = new StringAttribute(null, string.Empty);
        public StringAttribute TcpIPv4Subnet { get; } = new StringAttribute(null, string.Empty);
        public StringAttribute TcpIPv4Gateway { get; } = new StringAttribute(null, string.Empty);
        public StringAttribute TcpIPv4DnsServer { get; } = new StringAttribute(null, string.Empty);

        /// <summary>
        /// Each explicit member returns the concrete attribute above, not a copy, so changes made
        /// through the interface reach the same object.
        /// </summary>
        IStringAttribute IWirelessNetwork.Name => Name;
        IIntegerAttribute IWirelessNetwork.SignalQuality => SignalQuality;
        IEnumAttribute<WirelessMode> IWirelessNetwork.SelectedMode => SelectedMode;
        IEnumAttribute<WirelessMode> IWirelessNetwork.Mode => Mode;
        IIntegerAttribute IWirelessNetwork.Channel => Channel;
        IEnumAttribute<WirelessSecurity> IWirelessNetwork.SecurityType => SecurityType;
        IEnumAttribute<WirelessCountryCode> IWirelessNetwork.CountryCode => CountryCode;
        IBooleanAttribute IWirelessNetwork.AreSecuritySettingsSaved => AreSecuritySettingsSaved;
        IStringAttribute IWirelessNetwork.SecurityIdentity => SecurityIdentity;
        IStringAttribute IWirelessNetwork.SecurityKey => SecurityKey;
        IEnumAttribute<WirelessEapType> IWirelessNetwork.EapType => EapType;
        IBooleanAttribute IWirelessNetwork.SkipServerCertificateValidation => SkipServerCertificateValidation;
        IStringAttribute IWirelessNetwork.EapTlsCertificate => EapTlsCertificate;
        IEnumAttribute<WirelessConnectionStatus> IWirelessNetwork.ConnectionStatus => ConnectionStatus;
        IStringAttribute IWirelessNetwork.ConnectedNetwork => ConnectedNetwork;
        IStringAttribute IWirelessNetwork.MacAddress => MacAddress;
        IStringAttribute IWirelessNetwork.TcpIPv4Address => TcpIPv4Address;
        IStringAttribute IWirelessNetwork.TcpIPv4Subnet => TcpIPv4Subnet;
        IStringAttribute IWirelessNetwork.TcpIPv4Gateway => TcpIPv4Gateway;
        IStringAttribute IWirelessNetwork.TcpIPv4DnsServer => TcpIPv4DnsServer;

        /// <summary>
        /// Builds a new attribute on each call, starting at Disable, with labels for the three
        /// modes.
        /// </summary>
        private static EnumAttribute<WirelessMode> Modes() => new EnumAttribute<WirelessMode>(null, WirelessMode.Disable,
            (WirelessMode.Disable, "Disabled"), (WirelessMode.Client, "Connect to network"), (WirelessMode.Host, "Create network"));
    }
}
