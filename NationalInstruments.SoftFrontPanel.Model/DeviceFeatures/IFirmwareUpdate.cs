namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>Finds firmware updates for the device in the update folder and installs them.</summary>
    public partial interface IFirmwareUpdate : IAuthentication
    {
        IFirmwareUpdateObserver Observer { get; set; }

        NotificationMode NotificationMode { get; set; }

        /// <param name="force">False skips the search while notices are off or postponed.</param>
        void SearchForUpdate(bool force);

        void InstallUpdate(IFirmwareUpdateInformation information);
    }
}
