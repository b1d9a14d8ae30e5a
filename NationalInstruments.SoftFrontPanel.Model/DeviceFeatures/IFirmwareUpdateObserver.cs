namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IFirmwareUpdateObserver
    {
        void OnSearchForUpdate(IFirmwareUpdate firmwareUpdate, IFirmwareUpdateInformation information);

        /// <summary>The update needs a newer version of this program; true installs it anyway.</summary>
        bool OnIncompatibleFirmware(IFirmwareUpdate firmwareUpdate, IFirmwareUpdateInformation information);

        void OnBeginUpdate(IFirmwareUpdate firmwareUpdate);

        /// <param name="message">The time remaining, or empty.</param>
        void OnUpdateProgress(IFirmwareUpdate firmwareUpdate, double percentComplete, string message);

        /// <summary>The update is installed; the device restarts with it.</summary>
        void OnInstallUpdate(IFirmwareUpdate firmwareUpdate);

        void OnUpdateError(IFirmwareUpdate firmwareUpdate, string message);
    }
}
