/*
 * Receives the outcome of a calibration query: the calibration as text, or an error message.
 */
namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface ICalibrationConfigurationObserver
    {
        void OnQueryConfiguration(ICalibrationConfiguration calibrationConfiguration, ICalibrationInformation calibrationInformation);

        void OnError(ICalibrationConfiguration calibrationConfiguration, string message);
    }
}
