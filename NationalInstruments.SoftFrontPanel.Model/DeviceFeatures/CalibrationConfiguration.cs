/*
 * Reads calibration data from the device once per QueryConfiguration call and keeps it as display
 * strings formatted in the current culture. Callers should read the four strings after
 * OnQueryConfiguration, which passes this object as both the configuration and the information;
 * before the first successful query they are null.
 */
using System.Globalization;
using NationalInstruments.VirtualBench;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>Reads the external calibration of the device; the next one is due one interval after the last.</summary>
    internal sealed class CalibrationConfiguration : ICalibrationConfiguration, ICalibrationInformation
    {
        private readonly VirtualBenchDevice hardware;

        public CalibrationConfiguration(VirtualBenchDevice hardware)
        {
            this.hardware = hardware;
        }

        public bool IsValid => hardware.LastCalibration.HasValue;

        public ICalibrationConfigurationObserver Observer { get; set; }

        public string LastCalibration { get; private set; }

        public string NextCalibration { get; private set; }

        public string CalibratedTemperature { get; private set; }

        public string CurrentTemperature { get; private set; }

        public void QueryConfiguration()
        {
            // With no last calibration date nothing is read, and strings from an earlier query
            // stay as they were.
            if (!IsValid)
            {
                Observer?.OnError(this, "The device keeps no calibration information.");
                return;
            }
            var last = hardware.LastCalibration.Value;
            LastCalibration = last.ToString("d", CultureInfo.CurrentCulture);
            // The next date is the last one moved on by the interval, e.g. a 12-month interval
            // gives the same day one year later; AddMonths uses the month's last day when that day
            // does not exist.
            NextCalibration = last.AddMonths(hardware.CalibrationIntervalMonths).ToString("d", CultureInfo.CurrentCulture);
            CalibratedTemperature = Celsius(hardware.CalibrationTemperature);
            CurrentTemperature = Celsius(hardware.Temperature);
            Observer?.OnQueryConfiguration(this, this);
        }

        /// <summary>
        /// One decimal place with the culture's separator: 23.46 becomes "23.5 °C".
        /// </summary>
        private static string Celsius(double value) => value.ToString("F1", CultureInfo.CurrentCulture) + " \u00b0C";
    }
}
