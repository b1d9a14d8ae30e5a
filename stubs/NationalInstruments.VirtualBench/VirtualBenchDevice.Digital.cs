// Stand-in for the logic analyzer of an NI VirtualBench: 34 digital lines, lines 0-7 wired to the GPIO lines,
// the others to the function generator output, each read as 1 above the threshold.
using System;

namespace NationalInstruments.VirtualBench
{
    public sealed partial class VirtualBenchDevice
    {
        /// <summary>The sample rate of the digital lines without decimation.</summary>
        public const double DigitalBaseSampleRate = 1e9;

        private const int DigitalLineCount = 34;
        private double digitalThreshold = 1.4;
        private double digitalSampleRate = 100e6;
        private int digitalRecordLength = 10000;

        /// <summary>Gets or sets the FGen output at a time (until wired to the FGen part of the device).</summary>
        internal Func<double, double> FGenVoltageSource { get; set; }

        /// <summary>Gets or sets the time of the first digital sample, in seconds from the trigger.</summary>
        public double DigitalRecordStart { get; set; }

        /// <summary>Sets the digital acquisition; returns the sample rate used (the base rate divided by a whole number).</summary>
        public double ConfigureDigital(double threshold, double sampleRate, int recordLength)
        {
            digitalThreshold = threshold;
            digitalSampleRate = DigitalBaseSampleRate / Math.Max(1, Math.Round(DigitalBaseSampleRate / sampleRate));
            digitalRecordLength = recordLength;
            return digitalSampleRate;
        }

        /// <summary>Reads a record of the digital lines; bit n of a sample is line n.</summary>
        public ulong[] ReadDigitalSamples()
        {
            ulong gpio = 0;
            for (int line = 0; line < GpioLineCount; line++)
            {
                gpio |= GpioLineLevel(line) ? 1UL << line : 0;
            }
            ulong upperLines = ((1UL << DigitalLineCount) - 1) & ~((1UL << GpioLineCount) - 1);
            var samples = new ulong[digitalRecordLength];
            for (int i = 0; i < samples.Length; i++)
            {
                double voltage = FGenVoltageSource?.Invoke(DigitalRecordStart + i / digitalSampleRate) ?? 0;
                samples[i] = gpio | (voltage > digitalThreshold ? upperLines : 0);
            }
            return samples;
        }
    }
}
