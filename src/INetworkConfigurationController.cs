using NationalInstruments.SoftFrontPanel.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal interface INetworkConfigurationController: IEventRegistrar
    {
        /// <summary>
        /// Exposes the window it drives, so status text and the Apply button state are shown there.
        /// </summary>
        NetworkConfigurationWindow Window { get; }

        /// <summary>
        /// Enables or disables the Apply button as appropiate
        /// </summary>
        void UpdateApplyButton();

        /// <summary>
        /// Updates the current failover status in the window.
        /// </summary>
        /// <param name="status">The status message to display</param>
        void UpdateStatus(string status);
    }
}
