namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Options for how to handle a firmware update when one is available.
    /// </summary>
    public enum FirmwareUpdateAction
    {
        Dismiss,
        Install,
        Disable,
        RemindLater,
    }

    /// <summary>
    /// IsSupported tells whether UI firmware updates apply to the current instrument, so
    /// SearchForUpdate can be skipped when it is false.
    /// </summary>
    internal interface IFirmwareUpdateController
    {
        /// <summary>
        /// Returns true if the current instrument supports firmware updates through the UI.
        /// </summary>
        bool IsSupported { get; }
        
        /// <summary>
        /// Start a search for updates
        /// </summary>
        /// <param name="force">If false, the search may be skipped when the last check was recent.
        ///                     If true, will search for updates regardless.</param>
        void SearchForUpdate(bool force);
    }
}
