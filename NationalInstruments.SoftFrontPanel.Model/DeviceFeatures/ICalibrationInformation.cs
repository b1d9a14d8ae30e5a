namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The calibration of the device, as text to show.</summary>
    public partial interface ICalibrationInformation
    {
        string LastCalibration { get; }

        string NextCalibration { get; }

        string CalibratedTemperature { get; }

        string CurrentTemperature { get; }
    }
}
