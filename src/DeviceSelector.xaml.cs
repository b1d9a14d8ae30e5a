/*
 * Code-behind for the device selection window. A double-click or the Select button raises
 * DeviceSelected, which DeviceFactoryController handles by connecting to the selected entry, and
 * each remove button asks the DeviceFactory singleton to remove the device held in its Tag.
 */
using System;
using System.Windows.Controls;

using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using Button = System.Windows.Controls.Button;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Interaction logic for DeviceSelector.xaml
    /// </summary>
    public partial class DeviceSelector : SettingsWindow
    {
        public DeviceSelector() : base(null)
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Raised with empty arguments, so listeners read the selection from the list themselves.
        /// </summary>
        internal event EventHandler DeviceSelected;

        private void OnClickRemoveDevice(object sender, System.Windows.RoutedEventArgs e)
        {
            // The wait cursor set here is cleared by the controller's OnRemoveDevice. Each remove
            // button must carry its IDeviceInformation in Tag, because Tag is cast here.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            Button button = (Button)sender;
            IDeviceInformation deviceInfo = (IDeviceInformation)button.Tag;
            DeviceFactory.Instance.RemoveDevice(deviceInfo);
        }

        private void OnMouseDoubleClick(object sender,
                System.Windows.Input.MouseButtonEventArgs mouseButtonEventArgs)
        {
            this.NotifyDeviceSelected();
        }

        private void OnSelectButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.NotifyDeviceSelected();
        }

        private void NotifyDeviceSelected()
        {
            // Nothing happens when no listener has subscribed.
            if (this.DeviceSelected != null)
            {
                this.DeviceSelected(this, EventArgs.Empty);
            }
        }
    }
}
