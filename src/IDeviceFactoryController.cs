using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Every BeginSearch parameter has a default, so a bare call does not force the dialog, shows
    /// an empty message and names no preferred device.
    /// </summary>
    internal interface IDeviceFactoryController
    {
        /// <summary>
        /// Shows the Select Device dialog while searching for devices. The requestor can force the dialog to remain open if needed.
        /// </summary>
        /// <param name="forceSelectionDialog">True if the requestor wants to show the dialog even if a configured device is available.</param>
        /// <param name="selectionDialogMessage">The message to display in the Select Device dialog.</param>
        /// <param name="deviceToConnectTo">The device that should get connected to if available. If this previously configured device is no longer available, other devices will be presented to the user.</param>
        void BeginSearch(bool forceSelectionDialog = false, string selectionDialogMessage = "", IDeviceInformation deviceToConnectTo = null);
    }
}
