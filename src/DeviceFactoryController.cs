/*
 * Drives the startup flow that finds a device and opens a window for it. BeginSearch builds a
 * fresh mode selector and device selector, wires their controls to handlers through an
 * EventCommandList, registers this object as the DeviceFactory singleton's observer and starts a
 * search; the factory then calls back through the IDeviceFactoryObserver members. The first
 * OnChangeAvailableDevices callback after each BeginSearch decides between showing a dialog and
 * auto-connecting, while later callbacks only refresh the list. A connection runs
 * CommunicateWithDevice, then OnCommunicateWithDevice, then CreateDevice, then OnCreateDevice,
 * which hands the device to a new WindowController and closes both selector windows. Power suspend
 * and resume are passed on to that window controller.
 */
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed class DeviceFactoryController : IDeviceFactoryController,
            IDeviceFactoryObserver, IPowerManagementObserver
    {
        /// <summary>
        /// The volume check runs once here, and the result is read later through
        /// IDeviceFactoryObserver.ApplicationIsOnDevice.
        /// </summary>
        public DeviceFactoryController(DriveInfo applicationVolume, PreferencesWindowController preferencesWindowController)
        {
            this.applicationIsOnDevice = this.IsApplicationOnDevice(applicationVolume);
            this.preferencesWindowController = preferencesWindowController;
        }

        /// <inheritdoc/>
        bool IDeviceFactoryObserver.ApplicationIsOnDevice => this.applicationIsOnDevice;

        #region IDeviceFactoryController Members

        /// <summary>
        /// Each call replaces both selector fields with new windows. OnError calls Close before it
        /// restarts a search, and Close ends the old search and closes the old windows.
        /// </summary>
        public void BeginSearch(bool forceSelectionDialog = false, string selectionDialogMessage = "",
                IDeviceInformation deviceToConnectTo = null)
        {
            this.deviceForAutoConnect = deviceToConnectTo;
            // firstCall lets only the next OnChangeAvailableDevices callback choose between the
            // dialog and auto-connect.
            this.firstCall = true;
            this.forceSelectionDialog = forceSelectionDialog;

            this.modeSelector = new ModeSelector();
            this.modeSelector.UseInDemoModeButton.IsEnabled = true;
            this.modeSelector.SearchForHardwareButton.IsEnabled = true;

            this.deviceSelector = new DeviceSelector();
            // An index of -1 clears any selection, so the first list update has no selection to
            // restore.
            this.deviceSelector.AvailableDevices.SelectedIndex = -1;
            // The selector starts with its input controls shown. A non-empty message, such as an
            // error passed in by OnError, appears in both message areas.
            this.UpdateDeviceSelectorControls(true, selectionDialogMessage);

            this.eventCommandList = new EventCommandList(true);
            // Handlers are registered only after both windows exist, because each command takes
            // controls from them.
            this.InitializeAttributeHandlers(this.eventCommandList);

            // The observer is set before the search starts so that callbacks raised by the search
            // reach this object.
            DeviceFactory.Instance.Observer = this;
            DeviceFactory.Instance.BeginSearch();
        }

        /// <summary>
        /// The search is stopped and this object is detached as observer before the command list is
        /// cleared. The list must still exist from BeginSearch, because it is dereferenced here.
        /// </summary>
        public void EndSearch()
        {
            DeviceFactory.Instance.EndSearch();
            DeviceFactory.Instance.Observer = null;
            this.eventCommandList.Clear();
            this.eventCommandList = null;
        }

        #endregion

        #region IDeviceFactoryObserver Members

        void IDeviceFactoryObserver.OnChangeAvailableDevices(IDeviceFactory deviceFactory,
                ReadOnlyCollection<IDeviceInformation> availableDevices)
        {
            // Close sets the selector to null, so list updates that arrive after that are ignored.
            if (this.deviceSelector == null)
            {
                return;
            }

            // Refresh is enabled again here because OnRefresh disables it until the new list
            // arrives.
            this.deviceSelector.RefreshButton.IsEnabled = true;

            // Simulated devices are kept apart for demo mode. The first one becomes the device
            // OnDemoMode connects to, or null if there is none.
            this.simulatedDeviceInformationList.Clear();
            foreach (IDeviceInformation deviceInformation in availableDevices.Where(
                    deviceInformation => deviceInformation.IsSimulated))
            {
                this.simulatedDeviceInformationList.Add(deviceInformation);
            }
            this.simulatedDeviceInformation = this.simulatedDeviceInformationList.FirstOrDefault();

            // Save off the selected device so we can restore the selection when the list box
            // is updated.
            IDeviceInformation selectedDevice = (IDeviceInformation)this.deviceSelector.AvailableDevices.SelectedItem;

            // Only physical devices are shown in the list, through the collection view source
            // declared in the selector's resources.
            CollectionViewSource collectionViewSource = this.deviceSelector.Resources["collectionViewSource"]
                    as CollectionViewSource;
            var physicalDevices = availableDevices.Where(
                    deviceInformation => !deviceInformation.IsSimulated);
            collectionViewSource.Source = physicalDevices;

            // Select is enabled only when at least one physical device is listed.
            this.deviceSelector.SelectButton.IsEnabled = physicalDevices.Any();

            if (selectedDevice != null)
            {
                // Search through the list looking at the serial numbers - once one is found update
                // the selected device.
                foreach (IDeviceInformation tempDevice in this.deviceSelector.AvailableDevices.ItemsSource)
                {
                    // Entries are matched by serial number because the refreshed list holds new
                    // info objects. For example, if serial X was selected and the new list
                    // contains X again, that new entry becomes selected.
                    if (tempDevice.SerialNumber == selectedDevice.SerialNumber)
                    {
                        this.deviceSelector.AvailableDevices.SelectedItem = tempDevice;
                        break;
                    }
                }
            }

            // Later updates, such as the ones after Refresh, stop here.
            if (!this.firstCall)
            {
                return;
            }

            // We only need to take action the first time we hear from the device factory.
            this.firstCall = false;

            // If we opened a device before (e.g. after changing the theme) we need to close this window after finding
            // the device(s)
            if (this.windowController != null)
            {
                this.windowController.CloseWindow();
                // Clearing the field keeps power events from being passed to the closed window.
                this.windowController = null;
            }

            // A forced dialog, requested by OnError, skips auto-connect once.
            if (this.forceSelectionDialog)
            {
                this.deviceSelector.Show();
                this.forceSelectionDialog = false;
                return;
            }

            // When TryAutoConnect returns false, the user picks a device from the selector.
            if (!this.TryAutoConnect(availableDevices))
            {
                this.deviceSelector.Show();
            }
        }

        void IDeviceFactoryObserver.OnCommunicateWithDevice(IDeviceFactory deviceFactory,
                IDeviceInformation information, object userData)
        {
            // This is the second step of a connection: after the factory has communicated with the
            // device, the device object is created.
            this.CreateDevice(information);
        }

        void IDeviceFactoryObserver.OnCreateDevice(IDeviceFactory deviceFactory, IDevice device, object userData)
        {
            // This is the final step. The new device gets its own window controller, and this
            // controller then ends the search, closes both selectors and clears the wait cursor
            // set earlier.
            this.windowController = new WindowController(device, this.preferencesWindowController, this);
            this.Close();
            Mouse.OverrideCursor = null;
        }

        void IDeviceFactoryObserver.OnRemoveDevice(IDeviceFactory deviceFactory, IDeviceInformation information,
                object userData)
        {
            // A removal is started by the selector's remove button, which set the wait cursor, so
            // this only restores the cursor.
            Mouse.OverrideCursor = null;
        }

        void IDeviceFactoryObserver.OnError(IDeviceFactory deviceFactory, string message, object userData)
        {
            // If the selector is not visible (for example, after an auto-connect or demo mode
            // failure), everything is torn down and the search restarts with the selector forced
            // open and the error as its message. Otherwise the message is shown in the open
            // selector, and its controls are enabled again.
            if (this.deviceSelector.Visibility != Visibility.Visible)
            {
                this.Close();
                this.BeginSearch(forceSelectionDialog: true, selectionDialogMessage: message);
            }
            else
            {
                this.UpdateDeviceSelectorControls(true, message);
            }
            Mouse.OverrideCursor = null;
        }
        #endregion

        #region IPowerManagementObserver Members

        void IPowerManagementObserver.OnSuspend()
        {
            // The event is passed on only when a device window exists and implements the
            // interface.
            var observer = this.windowController as IPowerManagementObserver;
            if (observer != null)
            {
                observer.OnSuspend();
            }
        }

        void IPowerManagementObserver.OnResume()
        {
            var observer = this.windowController as IPowerManagementObserver;
            if (observer != null)
            {
                observer.OnResume();
            }
        }

        #endregion IPowerManagementObserver Members

        private bool IsApplicationOnDevice(DriveInfo applicationVolume)
        {
            // Only a CD-ROM drive type counts, and a null volume gives false.
            return applicationVolume != null && applicationVolume.DriveType == DriveType.CDRom;
        }

        /// <summary>
        /// Returns true when it has started a connection or shown the mode selector, and false when
        /// the caller should show the device selector. A device passed to BeginSearch takes
        /// priority over App.StartupDevice. Each is used once and then cleared, and false is
        /// returned if it is not in the list. Otherwise the USB count decides: 0 shows the mode
        /// selector, 1 connects to that device, and 2 or more returns false.
        /// </summary>
        private bool TryAutoConnect(ReadOnlyCollection<IDeviceInformation> availableDevices)
        {
            IDeviceInformation deviceInformation = null;

            if (this.deviceForAutoConnect != null || App.StartupDevice != null)
            {
                if (this.deviceForAutoConnect != null)
                {
                    // The device is matched by serial number, but the stored info object is passed
                    // on rather than the list entry.
                    if (availableDevices.Any(deviceInfo => deviceInfo.SerialNumber == this.deviceForAutoConnect.SerialNumber))
                    {
                        deviceInformation = this.deviceForAutoConnect;
                    }
                    this.deviceForAutoConnect = null;
                }
                else if (App.StartupDevice != null)
                {
                    // StartupDevice is compared with the device name, unlike the serial number
                    // match above.
                    deviceInformation = availableDevices.FirstOrDefault(
                            deviceInformation1 => deviceInformation1.Name == App.StartupDevice);
                    App.ClearStartupDevice();
                }

                if (deviceInformation == null)
                {
                    return false;
                }

                this.CommunicateWithDevice(deviceInformation);
                return true;
            }

            // For example, with one USB device and two network devices the count is 1, so the USB
            // device is connected without a dialog.
            int usbDeviceCount = availableDevices.Count(deviceInformation1 => deviceInformation1.IsUsb);
            if (usbDeviceCount == 0)
            {
                this.modeSelector.Show();
                return true;
            }

            if (usbDeviceCount == 1)
            {
                IDeviceInformation usbDeviceInfo = availableDevices.FirstOrDefault(
                        deviceInformation1 => deviceInformation1.IsUsb);
                if (usbDeviceInfo != null)
                {
                    this.CommunicateWithDevice(usbDeviceInfo);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// All handlers are held in the one list so that EndSearch can clear them together. The
        /// device selector gets both a Closed handler that shuts the application down and a close
        /// override that is routed to OnClickCancel.
        /// </summary>
        private void InitializeAttributeHandlers(EventCommandList eventCommandList)
        {
            eventCommandList.Add(RegisterEventCommand.CreateClosedEventCommand(
                    this.modeSelector, this.OnCloseWindow));
            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(
                    this.modeSelector.SearchForHardwareButton, this.OnSearchForHardware));
            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(
                    this.modeSelector.UseInDemoModeButton, this.OnDemoMode));
            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(
                    this.modeSelector.CloseButton, this.OnClickClose));

            eventCommandList.Add(RegisterEventCommand.CreateClosedEventCommand(
                    this.deviceSelector, this.OnCloseWindow));
            eventCommandList.Add(RegisterEventCommand.CreateKeyDownEventCommand(
                    this.deviceSelector.DeviceName, this.OnDeviceNameKeyDown));
            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(
                    this.deviceSelector.ManualAddButton, this.OnAdd));
            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(
                    this.deviceSelector.RefreshButton, this.OnRefresh));
            eventCommandList.Add(RegisterEventCommandInternal.CreateDeviceSelectedEventCommand(
                    this.deviceSelector, this.OnDeviceSelected));
            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(
                    this.deviceSelector.CancelButton, this.OnClickCancel));
            eventCommandList.Add(RegisterEventCommand.CreateOnCloseOverrideCommand(
                    this.deviceSelector, this.OnClickCancel));
        }

        private void OnCloseWindow(object sender, EventArgs e)
        {
            // The selectors are closed and the search is ended before the application shuts down.
            this.Close();
            Application.Current.Shutdown();
        }

        private void OnSearchForHardware(object sender, RoutedEventArgs e)
        {
            this.modeSelector.Hide();
            this.deviceSelector.Show();
        }

        /// <summary>
        /// Demo mode connects to the first simulated device from the latest list.
        /// </summary>
        private void OnDemoMode(object sender, RoutedEventArgs e)
        {
            this.modeSelector.IsEnabled = false; // disable the modeSelector window until the device is initialized
                                                 // or a failure occurs
            this.CommunicateWithDevice(this.simulatedDeviceInformation);
        }

        /// <summary>
        /// Returns from the device selector to the mode selector while the search keeps running.
        /// </summary>
        private void OnClickCancel(object sender, EventArgs e)
        {
            this.modeSelector.Show();
            this.deviceSelector.Hide();
            Mouse.OverrideCursor = null;
        }

        private void OnClickClose(object sender, RoutedEventArgs e)
        {
            this.Close();
            ApplicationWindow.ShutdownApp();
        }

        /// <summary>
        /// Raised by the selector on a double-click or the Select button. Nothing happens when no
        /// item is selected. Otherwise the input controls are hidden and the progress area shows
        /// the loading message while connecting.
        /// </summary>
        private void OnDeviceSelected(object sender, EventArgs e)
        {
            IDeviceInformation deviceInformation = (IDeviceInformation)this.deviceSelector.AvailableDevices.SelectedItem;
            if (deviceInformation == null)
            {
                return;
            }

            this.UpdateDeviceSelectorControls(false, Resources.Strings.LoadingDevice);
            this.CommunicateWithDevice(deviceInformation);
        }

        private void OnDeviceNameKeyDown(object sender, KeyEventArgs e)
        {
            // Check if the user hit the return or escape key.
            if (e.Key.Equals(Key.Return))
            {
                // Return adds the typed device. Both Return and Escape then clear focus and mark
                // the key as handled, and other keys pass through.
                this.AddNetworkDevice();
            }
            else if (!e.Key.Equals(Key.Escape))
            {
                return;
            }

            GrayspaceHelper.Instance.ClearFocus();
            e.Handled = true;
        }

        private void OnAdd(object sender, RoutedEventArgs e)
        {
            this.AddNetworkDevice();
        }

        private void AddNetworkDevice()
        {
            // The input controls are hidden behind the searching message, and the add request is
            // queued on the current dispatcher instead of being called inline, under a wait
            // cursor.
            this.UpdateDeviceSelectorControls(false, Resources.Strings.SearchingForDevice);

            // It is enough the check the device name text to see whether the user
            // manually edited the device name.
            if (this.deviceSelector.DeviceName.Text != null)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                {
                    DeviceFactory.Instance.AddNetworkDevice(this.deviceSelector.DeviceName.Text, true, null);
                }));
            }
        }

        private void OnRefresh(object sender, RoutedEventArgs e)
        {
            // Refresh is disabled until the next list update enables it again, and the search is
            // restarted from scratch.
            this.deviceSelector.RefreshButton.IsEnabled = false;
            this.deviceSelector.SearchingMessage.Text = string.Empty;
            DeviceFactory.Instance.EndSearch();
            DeviceFactory.Instance.BeginSearch();
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are compiled only in DEBUG
        /// builds. Each simulated device is listed as "ProductType (Name)", for example "P (D)",
        /// and the combo box is shown only when there are two or more devices.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void UpdateSimulatedDevicesView()
        {
            ComboBox simulatedDevicesComboBox = this.modeSelector.SimulatedDevicesComboBox;

            simulatedDevicesComboBox.Items.Clear();

            foreach (IDeviceInformation deviceInformation in this.simulatedDeviceInformationList)
            {
                simulatedDevicesComboBox.Items.Add(new ComboBoxItem
                {
                    Content = string.Format("{0} ({1})", deviceInformation.ProductType, deviceInformation.Name)
                });
            }

            simulatedDevicesComboBox.SelectedIndex = 0;
            simulatedDevicesComboBox.Visibility = this.simulatedDeviceInformationList.Count > 1 ?
                    Visibility.Visible : Visibility.Collapsed;
        }

        private void Close()
        {
            // The search is ended and the registered handlers are cleared first, and only then are
            // the windows closed.
            this.EndSearch();
            this.CloseModeSelector();
            this.CloseDeviceSelector();
        }

        private void CloseModeSelector()
        {
            if (this.modeSelector != null)
            {
                this.modeSelector.Close();
                this.modeSelector = null;
            }
        }

        private void CloseDeviceSelector()
        {
            // A null deviceSelector is what OnChangeAvailableDevices checks in order to ignore
            // late updates.
            if (this.deviceSelector != null)
            {
                this.deviceSelector.Close();
                this.deviceSelector = null;
            }
        }

        /// <summary>
        /// Enables or disables controls that may access the Device Factory. When the demo mode button is pressed,
        /// we wait for a device information notification from the device factory. If the user presses the connect
        /// button, we attempt to connect to the selected device, but it wont exit the application until it receives
        /// the notification. Note: Just disabling the windows won't work to disable these controls. (This function
        /// fixes CAR# 285612)
        /// </summary>
        private void UpdateDeviceSelectorControls(bool enabled, string message = "")
        {
            // Enabled shows the input controls and hides the progress area, and disabled does the
            // reverse. Hidden rather than Collapsed keeps each control's space in the layout.
            Visibility enabledStateVisibility = enabled ? Visibility.Visible : Visibility.Hidden;
            Visibility disabledStateVisibility = enabled ? Visibility.Hidden : Visibility.Visible;

            this.deviceSelector.RefreshButton.Visibility = enabledStateVisibility;
            this.deviceSelector.AvailableDevices.Visibility = enabledStateVisibility;
            this.deviceSelector.DeviceName.Visibility = enabledStateVisibility;
            this.deviceSelector.ManualAddButton.Visibility = enabledStateVisibility;
            this.deviceSelector.SelectButton.Visibility = enabledStateVisibility;
            this.deviceSelector.AddNetworkTextBlock.Visibility = enabledStateVisibility;
            this.deviceSelector.SelectDeviceTextBlock.Visibility = enabledStateVisibility;
            this.deviceSelector.PersistentMessage.Visibility = enabledStateVisibility;
            this.deviceSelector.CancelButton.Visibility = enabledStateVisibility;

            // The window's close button follows the same state as the input controls.
            this.deviceSelector.CloseButtonVisibility = enabledStateVisibility;
            this.deviceSelector.ShowProgressArea.Visibility = disabledStateVisibility;

            // The same message goes to both text areas, so it can be seen whichever area is shown.
            this.deviceSelector.SearchingMessage.Text = message;
            this.deviceSelector.PersistentMessage.Text = message;
        }

        private void CommunicateWithDevice(IDeviceInformation deviceInformation)
        {
            // This is the first step of a connection: OnCommunicateWithDevice later calls
            // CreateDevice. The wait cursor stays until OnCreateDevice, OnError or Cancel clears
            // it.
            Mouse.OverrideCursor = Cursors.Wait;

            Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
            {
                DeviceFactory.Instance.CommunicateWithDevice(deviceInformation);
            }));
        }

        private void CreateDevice(IDeviceInformation deviceInformation)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            // Background priority lets pending input and rendering work on the dispatcher run
            // before the device is created.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                DeviceFactory.Instance.CreateDevice(deviceInformation);
            }));
        }

        /// <summary>
        /// Set once at construction.
        /// </summary>
        private readonly bool applicationIsOnDevice;
        private readonly PreferencesWindowController preferencesWindowController;

        /// <summary>
        /// True from BeginSearch until the first list update has been handled.
        /// </summary>
        private bool firstCall;

        private ModeSelector modeSelector;
        private DeviceSelector deviceSelector;

        /// <summary>
        /// Refilled on every list update, and holds only simulated entries.
        /// </summary>
        private IList<IDeviceInformation> simulatedDeviceInformationList = new List<IDeviceInformation>();
        private IDeviceInformation simulatedDeviceInformation;
        private EventCommandList eventCommandList;

        /// <summary>
        /// Set by BeginSearch and cleared once the forced dialog has been shown.
        /// </summary>
        private bool forceSelectionDialog;
        /// <summary>
        /// Set when a device is created and used for power events, and cleared when a later search
        /// closes that window.
        /// </summary>
        private IWindowController windowController;
        /// <summary>
        /// Used by the next auto-connect attempt only, and then cleared.
        /// </summary>
        private IDeviceInformation deviceForAutoConnect;
    }
}
