namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    partial class WindowController
    {
        /// <summary>
        /// Gives each file command the strategy of its dialog: configurations from and to the device or the
        /// computer, data export and screenshot export.
        /// </summary>
        private void InitializeFileDialogStrategies()
        {
            // The device-storage strategies need the hardware storage and the URI builder; the
            // computer strategies use standard file dialogs. Only data and screenshot export stop
            // instruments before the dialog and restart them on cancel.
            fileDialogStrategyForCommand[importConfigurationFromDeviceCommand] =
                FileDialogStrategy.CreateStrategyForConfigurationImportFromDevice(device.HardwareStorage, UriFromPathAndLocation);
            fileDialogStrategyForCommand[importConfigurationFromComputerCommand] = FileDialogStrategy.CreateStrategyForConfigurationImportFromComputer();
            fileDialogStrategyForCommand[exportConfigurationToDeviceCommand] =
                FileDialogStrategy.CreateStrategyForConfigurationExportToDevice(device.HardwareStorage, UriFromPathAndLocation);
            fileDialogStrategyForCommand[exportConfigurationToComputerCommand] = FileDialogStrategy.CreateStrategyForConfigurationExportToComputer();
            fileDialogStrategyForCommand[exportDataCommand] = FileDialogStrategy.CreateStrategyForCsvExport();
            fileDialogStrategyForCommand[exportScreenshotCommand] = FileDialogStrategy.CreateStrategyForPngWithDataExport();
        }
    }
}
