// Stand-in for the calibration data a connected NI VirtualBench keeps: dates and temperatures of its last calibration.
using System;

// Stand-in for the calibration data an NI VirtualBench keeps; a simulated device keeps none.
namespace NationalInstruments.VirtualBench
{
    public sealed partial class VirtualBenchDevice
    {
        public DateTime? LastCalibration { get; set; }

        public int CalibrationIntervalMonths { get; set; } = 12;

        /// <summary>Gets or sets the internal temperature at the last calibration, in degrees Celsius.</summary>
        public double CalibrationTemperature { get; set; }

        /// <summary>Gets or sets the internal temperature now, in degrees Celsius.</summary>
        public double Temperature { get; set; }
    }
}
