using System.Windows;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Help event commands are set up and cleared apart from InitializeHandlers, so they can be
    /// added or removed on their own.
    /// </summary>
    internal interface IHelpController : IController
    {
        /// <summary>
        /// Initialize any event commands that are specific to help
        /// </summary>
        void InitializeEventCommands();

        /// <summary>
        /// Clear any event commands that are specific to help
        /// </summary>
        void ClearEventCommands();

        /// <summary>
        /// Show the user interface help
        /// </summary>
        void ShowHelp(bool justInTime);

        /// <summary>
        /// Hide the user interface help, if it is currently shown
        /// </summary>
        void HideHelp();
    }
}
