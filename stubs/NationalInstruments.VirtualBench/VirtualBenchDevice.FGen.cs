// Stand-in for the function generator of an NI VirtualBench and its driver: keeps the settings it is sent and
// computes the output voltage from them.
using System;
using System.Threading.Tasks;

namespace NationalInstruments.VirtualBench
{
    /// <summary>The waveform functions of the function generator.</summary>
    public enum FGenFunction
    {
        Sine,
        Square,
        Triangle,
        DC,
        Arbitrary
    }

    /// <summary>The settings of the function generator output.</summary>
    public sealed class FGenSettings
    {
        public bool Enabled { get; set; }

        public FGenFunction Function { get; set; }

        public double Frequency { get; set; } = 1000;

        /// <summary>Gets or sets the peak-to-peak amplitude in volts.</summary>
        public double Amplitude { get; set; } = 1;

        public double Offset { get; set; }

        /// <summary>Gets or sets the part of each period (0 to 1) a square wave is high.</summary>
        public double DutyCycle { get; set; } = 0.5;

        /// <summary>Gets or sets the part of each period (0 to 1) a triangle wave rises.</summary>
        public double Symmetry { get; set; } = 0.5;

        public bool FilterEnabled { get; set; }

        /// <summary>Gets or sets the samples of the arbitrary waveform, output as sample * gain + offset.</summary>
        public double[] ArbitrarySamples { get; set; } = Array.Empty<double>();

        public double ArbitrarySampleRate { get; set; } = 1e6;

        public double ArbitraryGain { get; set; } = 1;

        public double ArbitraryOffset { get; set; }
    }

    public sealed partial class VirtualBenchDevice
    {
        /// <summary>The largest voltage magnitude the function generator outputs.</summary>
        public const double FGenVoltageLimit = 12;

        public FGenSettings FGen { get; } = new FGenSettings();

        /// <summary>Gets whether a self-calibration runs; the output is off meanwhile.</summary>
        public bool FGenCalibrating { get; private set; }

        /// <summary>Calibrates the function generator; the task ends when it is done.</summary>
        public async Task SelfCalibrateFGenAsync()
        {
            FGenCalibrating = true;
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(1)).ConfigureAwait(false);
            }
            finally
            {
                FGenCalibrating = false;
            }
        }

        /// <summary>The voltage at the function generator output at a time; 0 V while the output is off.</summary>
        public double FGenOutputVoltage(double timeInSeconds)
        {
            var s = FGen;
            if (!s.Enabled || FGenCalibrating)
            {
                return 0;
            }
            double phase = s.Frequency * timeInSeconds;
            phase -= Math.Floor(phase);
            double unit = s.Function switch
            {
                FGenFunction.Sine => Math.Sin(2 * Math.PI * phase),
                FGenFunction.Square => phase < s.DutyCycle ? 1 : -1,
                FGenFunction.Triangle => phase < s.Symmetry
                    ? -1 + 2 * phase / s.Symmetry
                    : 1 - 2 * (phase - s.Symmetry) / (1 - s.Symmetry),
                _ => 0
            };
            double volts = s.Offset + unit * s.Amplitude / 2;
            if (s.Function == FGenFunction.Arbitrary)
            {
                var samples = s.ArbitrarySamples;
                if (samples.Length == 0)
                {
                    return 0;
                }
                long index = (long)Math.Floor(timeInSeconds * s.ArbitrarySampleRate) % samples.Length;
                volts = samples[index < 0 ? index + samples.Length : index] * s.ArbitraryGain + s.ArbitraryOffset;
            }
            return Math.Clamp(volts, -FGenVoltageLimit, FGenVoltageLimit);
        }
    }
}
