using System.Windows;
using System.Windows.Documents;
using NationalInstruments.SoftFrontPanel.Controls;
using System.Reflection;
using System.Linq;
using NationalInstruments.SoftFrontPanel.Model;
using System;
using NationalInstruments.SoftFrontPanel.Resources;
using System.IO;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    public partial class AboutWindow : SettingsWindow
    {
        public AboutWindow() : base(null)
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Encapsulates the data required to populate the About Window.
    /// </summary>
    internal sealed class AboutWindowController : ICalibrationConfigurationObserver
    {
        /// <summary>
        /// Null when the device has no calibration configuration; ShowDialog checks for that before
        /// each use.
        /// </summary>
        private readonly ICalibrationConfiguration calibrationConfiguration;
        private readonly IDeviceInformation deviceInformation;
        private readonly Window ownerWindow;
        /// <summary>
        /// Holds the window only while ShowDialog runs and is cleared once the modal window closes;
        /// the observer callback writes into it.
        /// </summary>
        private AboutWindow aboutWindow;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="device">
        /// The device where information will be obtained.
        /// </param>
        /// <param name="window">
        /// The owner window.
        /// </param>
        public AboutWindowController(IDevice device, Window window)
        {
            calibrationConfiguration = device.CalibrationConfiguration;
            deviceInformation = device.Information;
            ownerWindow = window;
        }

        /// <summary>
        /// Fills every field before showing the window, and starts the calibration query before the
        /// modal loop begins.
        /// </summary>
        public void ShowDialog()
        {
            aboutWindow = new AboutWindow();
            aboutWindow.Owner = ownerWindow;

            Assembly assembly = Assembly.GetExecutingAssembly();
            // First throws if the assembly carries no AssemblyTitleAttribute.
            string softwareName = ((AssemblyTitleAttribute)assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false).First()).Title;
            string softwareVersion = VersionUtility.GetAssemblyVersionPretty();
            string copyright = String.Format("Copyright © 2014-{0} Contoso Corporation. {1}", "2017", Strings.CopyrightAllRightsReserved);

            aboutWindow.title.Text = String.Format("{0} {1}", softwareName, softwareVersion);
            aboutWindow.copyright.Text = copyright;
            aboutWindow.name.Text = deviceInformation.Name;
            aboutWindow.model.Text = deviceInformation.ProductType;
            aboutWindow.serialNumber.Text = deviceInformation.SerialNumber;
            aboutWindow.firmwareVersion.Text = deviceInformation.FirmwareVersion;

            // A null configuration gives false, so all four calibration rows read not supported
            // and no query is made.
            bool supportsCalibration = (calibrationConfiguration != null) && calibrationConfiguration.IsValid;
            string calibrationInProgressText = supportsCalibration ? Strings.RetrievingInformation : Strings.NotSupported;
            aboutWindow.lastCalibration.Text = calibrationInProgressText;
            aboutWindow.nextCalibration.Text = calibrationInProgressText;
            aboutWindow.calibratedTemperature.Text = calibrationInProgressText;
            aboutWindow.currentTemperature.Text = calibrationInProgressText;
            // Captured before this controller replaces it, so the earlier observer can be
            // reinstated after the dialog.
            ICalibrationConfigurationObserver previousObserver = (calibrationConfiguration != null) ? calibrationConfiguration.Observer : null;
            if (supportsCalibration)
            {
                calibrationConfiguration.Observer = this;
                calibrationConfiguration.QueryConfiguration();
            }

            InitializeLink(aboutWindow.EulaLink, aboutWindow.EulaLinkTextBlock, Strings.EulaFileName);
            InitializeLink(aboutWindow.LicenseFolderLink, aboutWindow.LicenseLinkTextBlock, "Licensing");

            // Returns only after the user closes the window, so the code below runs after
            // dismissal.
            aboutWindow.ShowDialog();
            aboutWindow = null;

            // Restore observers.
            if (calibrationConfiguration != null)
            {
                // Also runs when calibration was not supported; previousObserver was read from the
                // same object, so nothing changes then.
                calibrationConfiguration.Observer = previousObserver;
            }
        }

        /// <summary>
        /// An error leaves the four calibration fields showing the text set in ShowDialog.
        /// </summary>
        void ICalibrationConfigurationObserver.OnError(ICalibrationConfiguration calibrationConfiguration, string message)
        {
        }

        /// <summary>
        /// Replaces the placeholders with the four strings from the query result.
        /// </summary>
        void ICalibrationConfigurationObserver.OnQueryConfiguration(ICalibrationConfiguration calibrationConfiguration, ICalibrationInformation calibrationInformation)
        {
            aboutWindow.lastCalibration.Text = calibrationInformation.LastCalibration;
            aboutWindow.nextCalibration.Text = calibrationInformation.NextCalibration;
            aboutWindow.calibratedTemperature.Text = calibrationInformation.CalibratedTemperature;
            aboutWindow.currentTemperature.Text = calibrationInformation.CurrentTemperature;
        }

        /// <summary>
        /// Resolves fileOrDirectoryName against the folder holding the executing assembly, so
        /// Licensing becomes that folder plus Licensing. An existing file or folder gets a URI and
        /// a handler that starts a process with it. Otherwise the surrounding text block is
        /// collapsed so the link is not shown.
        /// </summary>
        private void InitializeLink(Hyperlink hyperlink, System.Windows.Controls.TextBlock textBlock, string fileOrDirectoryName)
        {
            string directoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string fullPath = Path.Combine(directoryName, fileOrDirectoryName);
            if (Directory.Exists(fullPath) || File.Exists(fullPath))
            {
                hyperlink.NavigateUri = new Uri(fullPath);
                hyperlink.RequestNavigate += (sender, e) => CommandUtility.StartProcess(e.Uri.ToString());
            }
            else
            {
                textBlock.Visibility = Visibility.Collapsed;
            }
        }

        private void OnDeviceNameChanged(object sender, EventArgs e)
        {
            aboutWindow.name.Text = deviceInformation.Name;
        }
    }
}
