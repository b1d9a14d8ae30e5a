namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Settings visibility is driven from outside; this interface offers no way to read it.
    /// </summary>
    internal interface ISmartCaptureController
    {
        /// <summary>
        /// The SmartCaptureController should perform the steps necessary to hide its settings.
        /// </summary>
        void HideSettings();

        /// <summary>
        /// The SmartCaptureController should perform the steps necessary to show its settings.
        /// </summary>
        void ShowSettings();
    }
}
