/*
 * Receives the outcomes of wireless configuration calls: an error, a scan, a reread of settings or
 * of connection state, a forgotten key, or applied settings.
 */
using System.Collections.ObjectModel;

namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IWirelessConfigurationObserver
    {
        void OnError(IWirelessConfiguration wirelessConfiguration, string message);

        /// <summary>
        /// Each scan delivers new network objects with name, signal quality, channel and security
        /// set.
        /// </summary>
        void OnQueryAvailableNetworks(IWirelessConfiguration wirelessConfiguration, ReadOnlyCollection<IWirelessNetwork> availableNetworks);

        void OnQueryConfiguration(IWirelessConfiguration wirelessConfiguration);

        void OnQueryConnectionStatus(IWirelessConfiguration wirelessConfiguration);

        void OnRemoveSavedSecuritySettings(IWirelessConfiguration wirelessConfiguration);

        void OnUpdateConfiguration(IWirelessConfiguration wirelessConfiguration);
    }
}
