using System;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The wireless interface: scan, choose or host a network, its security and country.</summary>
    public partial interface IWirelessConfiguration : INetworkConfiguration
    {
        IWirelessConfigurationObserver Observer { get; set; }

        /// <summary>Gets the address of the device, for its certificate store.</summary>
        Uri DeviceUri { get; }

        /// <summary>Gets the settings to apply and the state of the device.</summary>
        IWirelessNetwork CurrentNetwork { get; }

        /// <summary>Gets whether the network to join is named by hand (it does not broadcast its name).</summary>
        IBooleanAttribute NonBroadcastingSsid { get; }

        /// <summary>Sets the channels the country allows.</summary>
        void UpdatePermissions();

        void UpdateCountryCode();

        /// <summary>Makes the security fields available that the mode, security type and EAP type use.</summary>
        void UpdateSecurityAttributes();

        void QueryConfiguration();

        void QueryAvailableNetworks();

        void ConnectToExistingNetwork(IWirelessNetwork network);

        void SetConnectToNonBroadcastingSsid(bool nonBroadcasting);

        /// <summary>Makes the device forget the saved key of <paramref name="network"/>.</summary>
        void RefreshAndRemoveSavedNetwork(IWirelessNetwork network);

        /// <summary>Checks the settings and writes them to the device; invalid ones are refused with OnError.</summary>
        void UpdateConfiguration();
    }
}
