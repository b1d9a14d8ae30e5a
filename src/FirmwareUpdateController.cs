/*
 * Links a firmware update service to the WPF windows by registering as its update and
 * authentication observer, starting searches, and answering its callbacks with dialogs. A search
 * result may open the information window, and the chosen action goes back to the service as an
 * install request or a notification mode. When an update begins, the device is stopped and a
 * progress window is shown whose closing is cancelled. Progress callbacks update that window, and
 * install or error callbacks hide it after waiting for the device to close. The progress window
 * field is shared between these callbacks, so the begin callback must come before the progress,
 * install and error callbacks.
 */
using System;
using System.Windows;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
	internal sealed class FirmwareUpdateController 
        : IFirmwareUpdateController, IFirmwareUpdateObserver, IAuthenticationObserver
	{
		private readonly IFirmwareUpdate firmwareUpdate;
        private readonly IWindowController windowController;
		private readonly Window ownerWindow;
		private FirmwareUpdateProgressWindow progressWindow;

		public FirmwareUpdateController(IWindowController windowController, IFirmwareUpdate firmwareUpdate, Window window)
		{
			// With a null service the constructor returns early and leaves every field null.
			// IsSupported then reports false and SearchForUpdate does nothing.
			if (firmwareUpdate == null)
			    return;

			this.firmwareUpdate = firmwareUpdate;
		    this.windowController = windowController;
            this.ownerWindow = window;
		    // The other fields are assigned before the controller registers as observer, so
		    // callbacks from the service find them set.
		    this.firmwareUpdate.Observer = this;
		    this.firmwareUpdate.AuthenticationObserver = this;
		}

		public bool IsSupported
		{
			get { return !(firmwareUpdate == null); }
		}

		public void SearchForUpdate(bool force)
		{
		    if (!IsSupported)
		        return;
            firmwareUpdate.SearchForUpdate(force);
		}

		/// <summary>
		/// If nothing is found, a message appears only for a forced search. A found update opens
		/// the dialog only when the search was forced or the update is Critical, so a non-critical
		/// update on an unforced search is skipped silently.
		/// </summary>
		public void OnSearchForUpdate(IFirmwareUpdate firmwareUpdate, IFirmwareUpdateInformation information)
		{
			if (!information.Found)
			{
				if (information.Force)
				{
					string message = Strings.FirmwareUpdateNotAvailable;
					SkinnedMessageBox.Show(ownerWindow, message, true);
				}
				return;
			}

			if (!information.Force && information.Priority != FirmwareUpdatePriority.Critical) 
                return;

		    var window = new FirmwareUpdateInformationWindow(information) {Owner = ownerWindow};
            window.ShowDialog();

			// Dismiss is the window's default, so closing it without a button leads to the early
			// return below.
			FirmwareUpdateAction action = window.FirmwareUpdateAction;

			if (action == FirmwareUpdateAction.Dismiss)
			    return;

			if (action == FirmwareUpdateAction.Install)
			{
			    this.firmwareUpdate.InstallUpdate(information);
			}
			else if (action == FirmwareUpdateAction.Disable)
			{
			    this.firmwareUpdate.NotificationMode = NotificationMode.Disable;
			}
			else if (action == FirmwareUpdateAction.RemindLater)
			{
                this.firmwareUpdate.NotificationMode = NotificationMode.RemindMeLater;
			}
		}

		/// <summary>
		/// Any choice but Cancel returns true to go ahead. Cancel disables notifications and
		/// returns false.
		/// </summary>
		bool IFirmwareUpdateObserver.OnIncompatibleFirmware(IFirmwareUpdate firmwareUpdate, IFirmwareUpdateInformation information)
		{
			string formatString = Strings.IncompatibleFirmwareUpdateMessage;
			string message = string.Format(formatString, information.Version, information.MinimumSupportedOS);
			string title = Strings.IncompatibleFirmwareUpdate;
			string updateButtonContent = Strings.InstallUpdateAnyway;
			string cancelButtonContent = Strings.CancelUpdate;
			var command = SkinnedMessageBox.Show(ownerWindow, message, title, MessageBoxButton.OKCancel, updateButtonContent, cancelButtonContent, false);

			if (command != MessageBoxResult.Cancel)
			    return true;

			this.firmwareUpdate.NotificationMode = NotificationMode.Disable;
			return false;
		}

        void IFirmwareUpdateObserver.OnBeginUpdate(IFirmwareUpdate firmwareUpdate)
		{
            // The device is stopped before the modal progress window appears.
            this.windowController.StopDevice();
            this.ShowProgressWindow();
		}

		void IFirmwareUpdateObserver.OnUpdateProgress(IFirmwareUpdate firmwareUpdate, double percentComplete, string message)
		{
			this.UpdateProgressWindow(percentComplete, message);
		}

		void IFirmwareUpdateObserver.OnInstallUpdate(IFirmwareUpdate firmwareUpdate)
		{
		    // The device is closed and waited on before the progress window is hidden and the
		    // owner window closed.
		    this.windowController.CloseDevice(false, true);
		    this.windowController.WaitForDeviceToClose();
		    this.HideProgressWindow();
		    this.ownerWindow.Close();
        }

		void IFirmwareUpdateObserver.OnUpdateError(IFirmwareUpdate firmwareUpdate, string message)
		{
            // On error the device is only waited on, not closed, and the owner window stays open.
            this.windowController.WaitForDeviceToClose();
		    this.HideProgressWindow();
		}

        void IAuthenticationObserver.OnAuthenticate(IAuthentication authentication, IAuthenticationInformation information)
		{
			// show the password dialog that prompt for authentication credentials and retry authentication after inputs.
			var authenticationController = new AuthenticationController(ownerWindow, information);
			authenticationController.PromptForAuthenticationCredentials();
			// Authentication is retried right after the credentials prompt returns.
			authentication.RetryAuthentication();
		}

        void IAuthenticationObserver.OnAuthenticationCanceled(IAuthentication authentication)
		{
		}

        void IAuthenticationObserver.OnAuthenticationError(IAuthentication authentication, string message)
		{
		}

		/// <summary>
		/// ShowDialog is queued through BeginInvoke on the current dispatcher, so the begin
		/// callback returns instead of blocking on the modal window.
		/// </summary>
		private void ShowProgressWindow()
		{
			progressWindow = new FirmwareUpdateProgressWindow { Owner = ownerWindow };
			// This handler cancels every close attempt until HideProgressWindow detaches it.
			progressWindow.Closing += this.AlwaysCancelDialogClose;

			// show the window on the UI thread
			System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => progressWindow.ShowDialog()), null);
		}

		private void UpdateProgressWindow(double percentComplete, string message)
		{
			this.progressWindow.progressBar.Value = percentComplete;

			// A non-empty message gets the time-remaining label and a space in front of it, so "5
			// min" is shown after the label. An empty message clears the text.
			if(message != string.Empty)	
                message = Strings.TimeRemaining + " " + message;            
			
			this.progressWindow.progressMessage.Text = message;
		}

		private void AlwaysCancelDialogClose(object sender, System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel = true;
		}

		private void HideProgressWindow()
		{
			// If the window is not visible, the cancel handler stays attached and the window is
			// left as it is.
			if (!progressWindow.IsVisible) 
                return;
			
            this.progressWindow.Closing -= this.AlwaysCancelDialogClose;
			// Setting DialogResult closes the modal window. This works only because the cancel
			// handler was removed first; otherwise the close would be cancelled.
			this.progressWindow.DialogResult = true;
		}
    }
}
