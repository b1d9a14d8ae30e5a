/*
 * Checks the waveform analysis against values worked out by hand. Synthetic sine and ramp records
 * go through the spectrum, math and XY helpers, the analog measurements and the reference
 * channels. Each test builds its own records, so no state is shared between tests.
 */
using System;
using System.IO;
using System.Linq;
using NationalInstruments.SoftFrontPanel.Model;
using Xunit;

namespace VirtualBench.Tests
{
    public class AnalysisTests
    {
        /// <summary>
        /// Sample i is offset + amplitude·sin(2π·frequency·i·interval). The defaults give 10000
        /// samples at 1 µs, which is 10 ms of signal, so 12345 Hz spans about 123 cycles and 10 kHz
        /// exactly 100.
        /// </summary>
        internal static AnalysisRecord Sine(double frequency, double amplitude, int length = 10000, double interval = 1e-6, double offset = 0) =>
            new AnalysisRecord(Enumerable.Range(0, length).Select(i => offset + amplitude * Math.Sin(2 * Math.PI * frequency * i * interval)).ToArray(), interval);

        /// <summary>
        /// The record is returned by a delegate, so Input(null) makes an input that supplies no
        /// record. Without a channel argument, a new channel named "Channel 1" is built, with true
        /// as its last argument.
        /// </summary>
        private static AnalysisInput Input(AnalysisRecord record, MsoAnalogChannel channel = null) =>
            new AnalysisInput(default, "Channel 1", channel ?? new MsoAnalogChannel(null, "Channel 1", default, true), () => true, () => record);

        [Theory]
        [InlineData(FftWindowType.Rectangular)]
        [InlineData(FftWindowType.Hanning)]
        [InlineData(FftWindowType.FlatTop)]
        public void FftPeaksAtTheSineFrequency(FftWindowType window)
        {
            var spectrum = WaveformMath.Spectrum(Sine(12345, 2), window);
            // The index of the largest bin is taken as the peak.
            int peak = Array.IndexOf(spectrum.Samples, spectrum.Samples.Max());
            // SampleInterval of the spectrum is the width of one frequency bin, so index times
            // width must fall within one bin of 12345 Hz.
            Assert.InRange(peak * spectrum.SampleInterval, 12345 - spectrum.SampleInterval, 12345 + spectrum.SampleInterval);
            // Only the flat-top spectrum is held to the sine's amplitude of 2, to one decimal
            // place.
            if (window == FftWindowType.FlatTop)
            {
                Assert.Equal(2, spectrum.Samples.Max(), 1);
            }
        }

        [Fact]
        public void SineMeasurementsGiveFrequencyAmplitudeAndRms()
        {
            var measurements = new AnalogMeasurements(null);
            // A 10 kHz sine with peak 1.5 about a mean of 0.25.
            measurements.Update(Sine(10e3, 1.5, offset: 0.25));
            Assert.Equal(10e3, measurements[MsoMeasurementType.Frequency].Measurement.CurrentValue, 10e3 * 1e-3);
            // Amplitude is expected as the full swing from −1.5 to +1.5, which is 3.0.
            Assert.Equal(3.0, measurements[MsoMeasurementType.Amplitude].Measurement.CurrentValue, 2);
            // RMS of an offset sine is √(0.25² + 1.5²/2) = √1.1875 ≈ 1.090.
            Assert.Equal(Math.Sqrt(0.25 * 0.25 + 1.5 * 1.5 / 2), measurements[MsoMeasurementType.Rms].Measurement.CurrentValue, 2);
            Assert.Equal(0.25, measurements[MsoMeasurementType.Mean].Measurement.CurrentValue, 2);
            Assert.Equal(50, measurements[MsoMeasurementType.DutyCycle].Measurement.CurrentValue, 0);
            double riseTime = measurements[MsoMeasurementType.RiseTime].Measurement.CurrentValue;
            // A 10%–90% rise spans sin from −0.8 to +0.8 of the peak about the mean, which takes
            // asin(0.8)/(π·f) ≈ 0.9273/31416 ≈ 29.5 µs.
            Assert.Equal(Math.Asin(0.8) / (Math.PI * 10e3), riseTime, 1e-6);
            // One Update call counts as one update.
            Assert.Equal(1, measurements.MeasurementsUpdated.CurrentValue);
        }

        [Fact]
        public void RecordWithoutEdgesLeavesTimeMeasurementsUnavailable()
        {
            var measurements = new AnalogMeasurements(null);
            // A ramp from 0 to 0.99 never crosses back, so it has no edges: time measurements have
            // nothing to time, while level measurements such as Maximum still work.
            measurements.Update(new AnalysisRecord(Enumerable.Range(0, 100).Select(i => i * 0.01).ToArray(), 1e-6));
            Assert.False(measurements[MsoMeasurementType.Frequency].Measurement.Available);
            Assert.False(measurements[MsoMeasurementType.Period].Measurement.Available);
            Assert.True(measurements[MsoMeasurementType.Maximum].Measurement.Available);
            // A null record must clear every measurement, not only the time ones.
            measurements.Update(null);
            Assert.All(measurements.AllMeasurements, m => Assert.False(m.Measurement.Available));
        }

        [Theory]
        [InlineData(MathOperation.Add, 5)]
        [InlineData(MathOperation.Subtract, -1)]
        [InlineData(MathOperation.Multiply, 6)]
        public void MathCombinesSamples(MathOperation operation, double expected)
        {
            // The inputs have 3 and 2 samples and the result has 2, so only overlapping samples
            // combine: 2+3=5, 2−3=−1, 2·3=6.
            var result = WaveformMath.Combine(operation, new AnalysisRecord(new[] { 2.0, 2, 2 }, 1), new AnalysisRecord(new[] { 3.0, 3 }, 1));
            Assert.Equal(new[] { expected, expected }, result.Samples);
        }

        [Fact]
        public void XYPairsSampleAgainstSample()
        {
            // Pairs are taken index by index; the third Y sample, 6, has no partner and is
            // dropped.
            Assert.Equal(new[] { (1.0, 4.0), (2.0, 5.0) }, WaveformMath.XYPairs(new AnalysisRecord(new[] { 1.0, 2 }, 1), new AnalysisRecord(new[] { 4.0, 5, 6 }, 1)));
        }

        [Fact]
        public void ReferenceSavesAndLoadsAndRefusesUnreadableFiles()
        {
            var source = Sine(1e3, 1, 500);
            var reference = new MsoAnalogReferenceChannel(null, "Reference 1", new[] { Input(source) });
            // Storing copies the input's record into the reference and turns the reference on.
            reference.StoreFromChannel(default, null);
            Assert.True(reference.Enabled.CurrentValue);
            string path = Path.GetTempFileName();
            try
            {
                reference.SaveToUri(new Uri(path));
                // This reference's input supplies no record, so its data can only come from the
                // file.
                var loaded = new MsoAnalogReferenceChannel(null, "Reference 2", new[] { Input(null) });
                Assert.True(loaded.LoadFromUri(new Uri(path)));
                Assert.Equal(source.Samples, loaded.Record.Samples);
                // Sample rate is the inverse of the 1 µs interval, 1e6.
                Assert.Equal(1e6, loaded.MsoSampleRate.CurrentValue, 3);
                Assert.True(loaded.SourceFileName.Available);

                File.WriteAllText(path, "not a waveform");
                // Unreadable content makes loading return false, and the next line checks the
                // earlier record is kept.
                Assert.False(loaded.LoadFromUri(new Uri(path)));
                Assert.Equal(source.Samples, loaded.Record.Samples);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void StoredReferenceKeepsTheScaleAndOffsetOfItsSource()
        {
            var channel = new MsoAnalogChannel(null, "Channel 1", default, true);
            // The source is set to 500 mV per division with an offset of 2 divisions before
            // storing.
            channel.UpdateVoltsPerDivision(VoltsPerDivision.Millivolts500);
            channel.UpdateVerticalDivisionsOffset(2);
            var reference = new MsoAnalogReferenceChannel(null, "Reference 1", new[] { Input(Sine(1e3, 1, 500), channel) });
            reference.StoreFromChannel(default, null);
            Assert.Equal((VoltsPerDivision.Millivolts500, 2.0), (reference.VoltsPerDivision.CurrentValue, reference.VerticalDivisionsOffset.CurrentValue));
            // The original scale is exposed as a plain number of volts, 0.5 for 500 mV.
            Assert.Equal((0.5, 2.0), (reference.OriginalVoltsPerDivision.CurrentValue, reference.OriginalVerticalDivisionsOffset.CurrentValue));
        }
    }
}
