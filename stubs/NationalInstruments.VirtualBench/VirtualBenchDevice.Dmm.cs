// Stand-in for the digital multimeter of an NI VirtualBench and its driver. Its inputs are wired on the bench:
// DC voltage across the +6V output, DC current in series with its load resistor; AC voltage across the function
// generator output, AC current through its 1 kOhm load; resistance and continuity across the +6V load resistor;
// the diode test across a small-signal silicon diode.
using System;

namespace NationalInstruments.VirtualBench
{
    /// <summary>What the multimeter measures.</summary>
    public enum DmmFunction
    {
        DCVoltage,
        ACVoltage,
        DCCurrent,
        ACCurrent,
        Resistance,
        Diode,
        Continuity
    }

    public sealed partial class VirtualBenchDevice
    {
        private const double FGenLoadOhms = 1000;
        private const double DiodeTestCurrent = 1e-3;
        private const double DiodeSaturationCurrent = 2.52e-9;
        private const double DiodeIdealityThermalVoltage = 1.752 * 0.02585;

        public DmmFunction DmmFunction { get; set; }

        /// <summary>Gets or sets the input resistance in ohms of the voltage input.</summary>
        public double DmmInputResistance { get; set; } = 10e6;

        /// <summary>Takes a reading of the configured function, in volts, amperes or ohms.</summary>
        public double DmmRead()
        {
            var supply = PowerSupplyChannels[0];
            return DmmFunction switch
            {
                DmmFunction.DCVoltage => supply.OutputVoltage,
                DmmFunction.ACVoltage => FGenAcRms(),
                DmmFunction.DCCurrent => supply.OutputCurrent,
                DmmFunction.ACCurrent => FGenAcRms() / FGenLoadOhms,
                DmmFunction.Diode => DiodeIdealityThermalVoltage * Math.Log(DiodeTestCurrent / DiodeSaturationCurrent + 1),
                _ => supply.LoadOhms
            };
        }

        /// <summary>The RMS of the function generator output less its mean, over one period.</summary>
        private double FGenAcRms()
        {
            bool arbitrary = FGen.Function == FGenFunction.Arbitrary;
            int count = arbitrary ? FGen.ArbitrarySamples.Length : 1000;
            double period = arbitrary ? count / FGen.ArbitrarySampleRate : 1 / FGen.Frequency;
            if (count == 0)
            {
                return 0;
            }
            double sum = 0, sumOfSquares = 0;
            for (int i = 0; i < count; i++)
            {
                double v = FGenOutputVoltage((i + 0.5) * period / count);
                sum += v;
                sumOfSquares += v * v;
            }
            double mean = sum / count;
            return Math.Sqrt(Math.Max(0, sumOfSquares / count - mean * mean));
        }
    }
}
