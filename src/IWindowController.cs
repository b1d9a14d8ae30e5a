using System.Windows;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Inherits the file import and export helper, so it also tracks the most recent local
    /// directory. With synchronous false, CloseDevice may return before the device is closed;
    /// WaitForDeviceToClose blocks until it is.
    /// </summary>
    internal interface IWindowController : IFileImportExportHelper
    {
        /// <summary>
        /// Starts the device.
        /// </summary>
        void StartDevice();
        
        /// <summary>
        /// Stops the device.
        /// </summary>
        void StopDevice();
        
        /// <summary>
        /// Closes the device.
        /// </summary>
        /// <param name="synchronous">True to wait for acquisition to stop, and then close the device.</param>
        /// <param name="saveConfiguration">True to save configuration before closing. False to restore default configuration before closing.</param>
        void CloseDevice(bool synchronous, bool saveConfiguration = true);

        /// <summary>
        /// Does not return until device has been closed.
        /// </summary>
        void WaitForDeviceToClose();

        /// <summary>
        /// Kills the device.
        /// </summary>
        void AbortDevice();

        /// <summary>
        /// Closes the window.
        /// </summary>
        void CloseWindow();
    }
}
