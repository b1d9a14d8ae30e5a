namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Hide and Collapse are distinct, as in WPF where a hidden element keeps its layout space and
    /// a collapsed one does not.
    /// </summary>
    public enum UnavailableControlAction {

        /// <summary>
        /// Disable the visual element
        /// </summary>
        Disable,

        /// <summary>
        /// Hide the visual element
        /// </summary>
        Hide,

        /// <summary>
        /// Collapse the visual element
        /// </summary>
        Collapse,

        /// <summary>
        /// Do not hide the visual element or do anything to it.
        /// </summary>
        DoNothing
    }
}
