/*
 * Choice lists for the wireless interface: operating mode, security type, EAP method used with
 * enterprise security, and connection state.
 */
namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum WirelessMode
    {
        Disable,
        Client,
        Host
    }

    public enum WirelessSecurity
    {
        None,
        Wpa2Personal,
        Wpa2Enterprise
    }

    /// <summary>The EAP method of WPA2 Enterprise.</summary>
    public enum WirelessEapType
    {
        Peap,
        Ttls,
        Tls
    }

    public enum WirelessConnectionStatus
    {
        NotConnected,
        Connected
    }
}
