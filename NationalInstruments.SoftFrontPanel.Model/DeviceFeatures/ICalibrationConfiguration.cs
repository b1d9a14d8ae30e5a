namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>Reads the calibration of the device.</summary>
    public partial interface ICalibrationConfiguration
    {
        /// <summary>Gets whether the device keeps calibration information.</summary>
        bool IsValid { get; }

        ICalibrationConfigurationObserver Observer { get; set; }

        /// <summary>Reads the calibration; the observer is told the result.</summary>
        void QueryConfiguration();
    }
}
