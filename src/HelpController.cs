using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Core;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;
using CommonLogic;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
	/// <summary>
	/// Implementation of the help controller.
	/// Provides control semantics for the help.
	/// </summary>
	internal sealed class HelpController : IHelpController
    {
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="mainWindow">The main window.</param>
        /// <param name="isSimulated">True if runtime is a simulated device</param>
        public HelpController(MainWindow mainWindow, bool isSimulated)
        {
            window = mainWindow;
			// popupContent is built by its field initializer before this body runs, so it is ready
			// to become the popup's child here.
			window.HelpPopup.Child = popupContent;

            // get application directory
            applicationDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // Unless the device is simulated, hide the buy button.
            if (!isSimulated)
            {
                // The Learn More button is only collapsed, not removed, and its click handler is
                // still registered in InitializeEventCommands.
                popupContent.LearnMoreButton.Visibility = Visibility.Collapsed;
            }
        }

		/// <summary>
		/// Gets the main event command list.
		/// </summary>
        public EventCommandList MainEventCommandList { get { return null; } }

		/// <summary>
		/// Initialize all event commands.
		/// </summary>
        public void InitializeEventCommands()
        {
            // Each call appends six commands, and ClearEventCommands is the only way here to drop
            // them again.
            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(popupContent.LearnMoreButton, OnLearnMore));
            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(popupContent.UserGuideButton, OnUserGuide));
            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(popupContent.OnlineTutorialButton, OnTutorial));
            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(popupContent.DoMoreButton, OnDoMore));
            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(popupContent.DeviceSpecificationsButton, OnDeviceSpecifications));
            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(popupContent.OnlineForumsButton, OnForums));
        }

		/// <summary>
		/// Clear all event commands.
		/// </summary>
        public void ClearEventCommands()
        {
            // This removes every command added by InitializeEventCommands, including the one for
            // the Learn More button when it is collapsed.
            eventCommandList.Clear();
        }

		/// <summary>
		/// Shows the help.
		/// </summary>
		/// <param name="justInTime">Whether the help is automatically statup or was requested by the user.</param>
        public void ShowHelp(bool justInTime)
        {
        }

		/// <summary>
		/// Hides the help.
		/// </summary>
        public void HideHelp()
        {
            // Unchecking the toggle along with closing the popup keeps the two in step; closing
            // only the popup would leave the help button checked.
            window.HelpButton.IsChecked = false;
            window.HelpPopup.IsOpen = false;
        }

        /// <summary>
        /// Called when the buy button is pressed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnLearnMore(object sender, RoutedEventArgs e)
        {
            // Every handler runs in the same order: record the label, close the popup, then launch
            // the target, so the popup is already closed when the browser or help file opens.
            SfpAnalytics.Instance.SelectedHelpItem("Learn More");
            HideHelp();
            CommandUtility.StartProcess(Strings.BuyUrl);
        }

        /// <summary>
        /// Called when the user guide button is pressed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnUserGuide(object sender, RoutedEventArgs e)
        {
            // The analytics labels are fixed strings that need not match the button names, and
            // changing one changes what is reported for that item.
            SfpAnalytics.Instance.SelectedHelpItem("VirtualBench Help");

            HideHelp();
            // The help file is expected next to the executable, and its name comes from the
            // resource strings.
            CommandUtility.StartProcess(Path.Combine(applicationDirectory, Strings.HelpFileName));
        }

        /// <summary>
        /// Called when the tutorial button is pressed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnTutorial(object sender, RoutedEventArgs e)
        {
            SfpAnalytics.Instance.SelectedHelpItem("Demo Videos");
            HideHelp();
            CommandUtility.StartProcess(DemoUrl);
        }

        /// <summary>
        /// Called when the do more button is pressed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnDoMore(object sender, RoutedEventArgs e)
        {
            SfpAnalytics.Instance.SelectedHelpItem("Automating VirtualBench");

            HideHelp();
            CommandUtility.StartProcess(AutomationUrl);
        }

        /// <summary>
        /// Called when the device specifications button is pressed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnDeviceSpecifications(object sender, RoutedEventArgs e)
        {
            SfpAnalytics.Instance.SelectedHelpItem("Device Specifications");

            HideHelp();
            CommandUtility.StartProcess(Strings.SpecificationsUrl);
        }

        /// <summary>
        /// Called when the forums button is pressed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnForums(object sender, RoutedEventArgs e)
        {
            SfpAnalytics.Instance.SelectedHelpItem("Discussion Forums");

            HideHelp();
            CommandUtility.StartProcess(CommunityUrl);
        }

		/// <summary>
		/// Gets the main attribute action list.
		/// </summary>
		AttributeActionList IController.MainAttributeActionList { get { return null; } }

		/// <summary>
		/// Initializes all of the valid attribute actions for this controller.
		/// </summary>
        void IController.InitializeComponentsInternal()
        {

        }

		/// <summary>
		/// Initializes all of the valid user-initiated event handlers.
		/// </summary>
		void IController.InitializeHandlers()
        {

        }

        /// <summary>
        /// URLs
        /// </summary>
        private static readonly string DemoUrl = "http://www.vendor.example/virtualbench/learn"; // Demo Videos
        /// <summary>
        /// These links are hard-coded here, while the buy and specifications links come from the
        /// resource strings.
        /// </summary>
        private static readonly string AutomationUrl = "http://www.vendor.example/virtualbench/automate"; // Automating VirtualBench
        private static readonly string CommunityUrl = "http://www.vendor.example/virtualbench/community";

        /// <summary>
        /// The application directory.
        /// </summary>
        private readonly string applicationDirectory;

        /// <summary>
        /// The main window.
        /// </summary>
        private MainWindow window;

        /// <summary>
        /// The help popup content.
        /// </summary>
        private HelpPopupContent popupContent = new HelpPopupContent();

		/// <summary>
		/// The internal event command list.
		/// </summary>
        private EventCommandList eventCommandList = new EventCommandList(true);
    }
}
