using System;
using System.Linq;
using System.Numerics;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>Math, FFT and XY computations on acquired records.</summary>
    internal static class WaveformMath
    {
        /// <summary>Combines two records sample by sample; the result is as long as the shorter one.</summary>
        public static AnalysisRecord Combine(MathOperation operation, AnalysisRecord first, AnalysisRecord second)
        {
            Func<double, double, double> apply = operation switch
            {
                MathOperation.Add => (a, b) => a + b,
                MathOperation.Subtract => (a, b) => a - b,
                MathOperation.Multiply => (a, b) => a * b,
                _ => throw new ArgumentOutOfRangeException(nameof(operation))
            };
            int length = Math.Min(first.Length, second.Length);
            var samples = new double[length];
            for (int i = 0; i < length; i++)
            {
                samples[i] = apply(first.Samples[i], second.Samples[i]);
            }
            return first with { Samples = samples };
        }

        /// <summary>Gets the X and Y values of an XY display: sample i of one record against sample i of the other.</summary>
        public static (double X, double Y)[] XYPairs(AnalysisRecord x, AnalysisRecord y) =>
            x.Samples.Zip(y.Samples, (a, b) => (a, b)).ToArray();

        /// <summary>
        /// Computes the amplitude spectrum (peak volts) of a record with a window. The record is zero-padded to a power
        /// of two; the result starts at 0 Hz with <see cref="AnalysisRecord.SampleInterval"/> holding the frequency step.
        /// </summary>
        public static AnalysisRecord Spectrum(AnalysisRecord record, FftWindowType windowType)
        {
            int length = record.Length;
            if (length < 2)
            {
                return AnalysisRecord.Empty;
            }
            int size = 1;
            while (size < length)
            {
                size <<= 1;
            }
            var window = Window(windowType, length);
            var data = new Complex[size];
            for (int i = 0; i < length; i++)
            {
                data[i] = record.Samples[i] * window[i];
            }
            Transform(data);
            double gain = window.Sum();
            var magnitudes = new double[size / 2 + 1];
            for (int k = 0; k < magnitudes.Length; k++)
            {
                magnitudes[k] = data[k].Magnitude / gain * (k == 0 || k == size / 2 ? 1 : 2);
            }
            return new AnalysisRecord(magnitudes, 1.0 / (size * record.SampleInterval));
        }

        public static double[] Window(FftWindowType type, int length)
        {
            double[] coefficients = type switch
            {
                FftWindowType.Hanning => new[] { 0.5, 0.5 },
                FftWindowType.Hamming => new[] { 0.54, 0.46 },
                FftWindowType.BlackmanHarris => new[] { 0.35875, 0.48829, 0.14128, 0.01168 },
                FftWindowType.FlatTop => new[] { 0.21557895, 0.41663158, 0.277263158, 0.083578947, 0.006947368 },
                _ => new[] { 1.0 }
            };
            var window = new double[length];
            for (int i = 0; i < length; i++)
            {
                double sum = 0;
                for (int term = 0; term < coefficients.Length; term++)
                {
                    sum += (term % 2 == 0 ? 1 : -1) * coefficients[term] * Math.Cos(2 * Math.PI * term * i / length);
                }
                window[i] = sum;
            }
            return window;
        }

        /// <summary>In-place radix-2 FFT; the length must be a power of two.</summary>
        private static void Transform(Complex[] data)
        {
            int n = data.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                {
                    j ^= bit;
                }
                j ^= bit;
                if (i < j)
                {
                    (data[i], data[j]) = (data[j], data[i]);
                }
            }
            for (int span = 2; span <= n; span <<= 1)
            {
                var step = Complex.FromPolarCoordinates(1, -2 * Math.PI / span);
                for (int start = 0; start < n; start += span)
                {
                    Complex factor = Complex.One;
                    for (int k = 0; k < span / 2; k++)
                    {
                        Complex even = data[start + k];
                        Complex odd = data[start + k + span / 2] * factor;
                        data[start + k] = even + odd;
                        data[start + k + span / 2] = even - odd;
                        factor *= step;
                    }
                }
            }
        }
    }
}
