/*
 * Told the outcome of Ethernet calls: an error message, applied settings, or a refreshed
 * connection status.
 */
namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IEthernetConfigurationObserver
    {
        void OnError(IEthernetConfiguration sender, string message);

        void OnUpdateConfiguration(IEthernetConfiguration sender);

        void OnQueryConnectionStatus(IEthernetConfiguration sender);
    }
}
