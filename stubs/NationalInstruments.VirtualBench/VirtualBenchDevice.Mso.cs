// Stand-in for the mixed-signal oscilloscope of an NI VirtualBench and its driver: the analog inputs are wired to
// the function generator output and sampled at the settings it is sent, aligned on the edge trigger or taken again
// around a trigger the model finds in a record.
using System;
using System.Diagnostics;
using System.Linq;

namespace NationalInstruments.VirtualBench
{
    /// <summary>The settings of one analog input.</summary>
    public sealed class MsoAnalogInputSettings
    {
        public bool Enabled { get; set; }

        /// <summary>Gets or sets the volts per division, at the probe tip.</summary>
        public double VoltsPerDivision { get; set; } = 1;

        /// <summary>Gets or sets the voltage shown at the centre of the screen.</summary>
        public double CenterVoltage { get; set; }

        public bool AcCoupled { get; set; }

        public double ProbeAttenuation { get; set; } = 1;

        /// <summary>Gets or sets the cut-off of the bandwidth-limit filter in hertz; 0 for the full bandwidth.</summary>
        public double BandwidthLimit { get; set; }
    }

    /// <summary>The acquisition and edge trigger settings of the oscilloscope.</summary>
    public sealed class MsoSettings
    {
        internal MsoSettings(int channels)
        {
            Channels = Enumerable.Range(0, channels).Select(_ => new MsoAnalogInputSettings()).ToArray();
        }

        public MsoAnalogInputSettings[] Channels { get; }

        public double SampleRate { get; set; } = 1e6;

        public int RecordLength { get; set; } = 1000;

        /// <summary>Gets or sets the number of sub-samples each peak-detect sample spans (1: plain sampling).</summary>
        public int PeakDetectSpan { get; set; } = 1;

        /// <summary>Gets or sets the analog channel index of the edge trigger; -1 triggers at once.</summary>
        public int TriggerChannel { get; set; }

        /// <summary>Gets or sets the trigger level in volts as displayed (after coupling and probe).</summary>
        public double TriggerLevel { get; set; }

        public bool TriggerRisingEdge { get; set; } = true;

        /// <summary>Gets or sets how far in volts the signal must first be on the other side of the level for an edge to count.</summary>
        public double TriggerHysteresis { get; set; }

        /// <summary>Gets or sets the time from the trigger to the centre of the record in seconds.</summary>
        public double TriggerDelay { get; set; }
    }

    /// <summary>One acquired record; the samples are in volts as displayed.</summary>
    public sealed class MsoAcquisition
    {
        /// <summary>Gets the samples of each channel (null for disabled ones); peak detect gives (value, min, max) triplets.</summary>
        public double[][] Samples { get; internal set; }

        /// <summary>Gets the time of the first sample from the trigger, in seconds.</summary>
        public double StartTime { get; internal set; }

        public double SampleInterval { get; internal set; }

        public bool Triggered { get; internal set; }
    }

    public sealed partial class VirtualBenchDevice
    {
        private const int TriggerSearchLimit = 1000000;
        private readonly Stopwatch msoClock = Stopwatch.StartNew();
        private MsoSettings mso;
        private double msoOrigin;

        public int MsoAnalogChannelCount => ProductType == "VB-8012" ? 2 : 4;

        /// <summary>Gets the analog bandwidth in hertz.</summary>
        public double MsoBandwidth => ProductType switch { "VB-8012" => 100e6, "VB-8034" => 350e6, _ => 500e6 };

        public double MsoMaximumSampleRate => 1e9;

        public MsoSettings Mso => mso ??= new MsoSettings(MsoAnalogChannelCount);

        /// <summary>
        /// Acquires one record, aligned on the edge trigger if one is found. The digital lines are then read over
        /// the same span (<see cref="DigitalRecordStart"/>).
        /// </summary>
        public MsoAcquisition AcquireMso()
        {
            var s = Mso;
            double now = msoClock.Elapsed.TotalSeconds;
            double trigger = s.TriggerChannel >= 0 && s.TriggerChannel < s.Channels.Length
                ? FindTrigger(s, s.Channels[s.TriggerChannel], now, 1 / s.SampleRate)
                : now;
            return Take(double.IsNaN(trigger) ? now : trigger, !double.IsNaN(trigger));
        }

        /// <summary>
        /// Takes the last record again around a trigger found in it, <paramref name="triggerTime"/> seconds from its
        /// time 0, as the device does for the triggers it does not search itself.
        /// </summary>
        public MsoAcquisition RetakeMso(double triggerTime) => Take(msoOrigin + triggerTime, true);

        /// <summary>Samples the record around <paramref name="origin"/> (its time 0) at the trigger delay.</summary>
        private MsoAcquisition Take(double origin, bool triggered)
        {
            var s = Mso;
            double dt = 1 / s.SampleRate;
            int n = Math.Max(2, s.RecordLength);
            var result = new MsoAcquisition
            {
                StartTime = s.TriggerDelay - (n - 1) * dt / 2,
                SampleInterval = dt,
                Triggered = triggered,
            };
            result.Samples = s.Channels.Select(c => c.Enabled ? Sample(c, origin + result.StartTime, dt, n, Math.Max(1, s.PeakDetectSpan)) : null).ToArray();
            DigitalRecordStart = result.StartTime;
            FGenVoltageSource = t => MsoInput(origin + t);
            msoOrigin = origin;
            return result;
        }

        /// <summary>
        /// The time of the first edge crossing of the trigger level after <paramref name="from"/> that follows the signal
        /// having been beyond the hysteresis on the other side; NaN if none.
        /// </summary>
        private double FindTrigger(MsoSettings s, MsoAnalogInputSettings input, double from, double dt)
        {
            double dc = input.AcCoupled ? Enumerable.Range(0, 1000).Average(i => MsoInput(from + i * dt * 10)) : 0;
            double Level(double t) => (MsoInput(t) - dc) * input.ProbeAttenuation;
            double sign = s.TriggerRisingEdge ? 1 : -1, previous = Level(from);
            bool armed = false;
            for (int i = 1; i < TriggerSearchLimit; i++)
            {
                double t = from + i * dt;
                double value = Level(t);
                armed |= sign * (previous - s.TriggerLevel) <= -s.TriggerHysteresis;
                if (armed && sign * (previous - s.TriggerLevel) < 0 && sign * (value - s.TriggerLevel) >= 0)
                {
                    return t - dt + dt * (s.TriggerLevel - previous) / (value - previous);
                }
                previous = value;
            }
            return double.NaN;
        }

        private double[] Sample(MsoAnalogInputSettings input, double start, double dt, int n, int span)
        {
            int stride = span > 1 ? 3 : 1;
            var samples = new double[n * stride];
            double cutoff = Math.Min(MsoBandwidth, input.BandwidthLimit > 0 ? input.BandwidthLimit : double.MaxValue);
            double alpha = 1 - Math.Exp(-2 * Math.PI * cutoff * dt / span);
            double filtered = MsoInput(start);
            for (int i = 0; i < n; i++)
            {
                double min = double.MaxValue, max = double.MinValue, first = 0;
                for (int j = 0; j < span; j++)
                {
                    filtered += alpha * (MsoInput(start + (i + (double)j / span) * dt) - filtered);
                    first = j == 0 ? filtered : first;
                    min = Math.Min(min, filtered);
                    max = Math.Max(max, filtered);
                }
                samples[i * stride] = first;
                if (stride == 3)
                {
                    samples[i * 3 + 1] = min;
                    samples[i * 3 + 2] = max;
                }
            }
            double dc = input.AcCoupled ? Enumerable.Range(0, n).Average(i => samples[i * stride]) : 0;
            double limit = 5 * input.VoltsPerDivision;
            for (int i = 0; i < samples.Length; i++)
            {
                double volts = (samples[i] - dc) * input.ProbeAttenuation;
                samples[i] = Math.Clamp(volts, input.CenterVoltage - limit, input.CenterVoltage + limit);
            }
            return samples;
        }

        /// <summary>What the analog inputs read: the function generator output.</summary>
        private double MsoInput(double time) => FGenOutputVoltage(time);
    }
}
