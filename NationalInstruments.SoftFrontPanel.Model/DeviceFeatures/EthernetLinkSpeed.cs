namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>An Ethernet link speed; the value of each is megabits per second (0: negotiated).</summary>
    public enum EthernetLinkSpeed
    {
        Automatic = 0,
        Speed10Mbps = 10,
        Speed100Mbps = 100,
        Speed1Gbps = 1000
    }
}
