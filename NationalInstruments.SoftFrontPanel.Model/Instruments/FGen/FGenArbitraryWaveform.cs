using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>
    /// The arbitrary waveform of the function generator, read from a file by its extension: decimal text (samples
    /// separated by spaces, commas or lines), CSV (.csv: header lines skipped; time and value columns, or values
    /// only) or signed 16-bit little-endian binary (.bin: full scale is 1 V).
    /// </summary>
    internal sealed class FGenArbitraryWaveform : IFGenArbitraryWaveform
    {
        internal const int MaximumSamples = 1000000;
        private const double OutputLimit = NationalInstruments.VirtualBench.VirtualBenchDevice.FGenVoltageLimit;
        private static readonly char[] TextSeparators = { ' ', '\t', '\r', '\n', ',', ';' };
        private readonly List<string> files = new List<string>();
        private readonly SampleArray data;

        public FGenArbitraryWaveform(Action<IAttribute> changed)
        {
            var volts = new AttributeUnits("V", MetricPrefix.Milli, MetricPrefix.None);
            data = new SampleArray(changed) { Available = false };
            WaveformFileName = new StringAttribute(changed, string.Empty) { Access = AttributeAccess.ReadOnly, Available = false };
            AvailableWaveforms = new StringArrayAttribute(changed) { Access = AttributeAccess.ReadOnly };
            OutputIndex = new IntegerAttribute(changed, 0, 0, 0);
            CanUpdateProperties = new BooleanAttribute(changed, true) { Access = AttributeAccess.ReadOnly };
            ReloadWaveform = new BooleanAttribute(changed, false) { Available = false };
            WaveformSize = new IntegerAttribute(changed, 0, 0, MaximumSamples, new AttributeUnits("S")) { Access = AttributeAccess.ReadOnly };
            WaveformSourceMinimum = new DoubleAttribute(changed, 0, double.MinValue, double.MaxValue, volts, "G6") { Access = AttributeAccess.ReadOnly };
            WaveformSourceMaximum = new DoubleAttribute(changed, 0, double.MinValue, double.MaxValue, volts, "G6") { Access = AttributeAccess.ReadOnly };
            SampleRate = new DoubleAttribute(changed, 1e6, 1, 125e6, new AttributeUnits("S/s", MetricPrefix.None, MetricPrefix.Kilo, MetricPrefix.Mega), "G6", 6);
            Gain = new DoubleAttribute(changed, 1, 0, 1, AttributeUnits.Empty, "G6");
            Offset = new DoubleAttribute(changed, 0, -OutputLimit, OutputLimit, volts, "G6");
            WaveformOutputMinimum = new DoubleAttribute(changed, 0, -OutputLimit, OutputLimit, volts, "G6") { Access = AttributeAccess.ReadOnly };
            WaveformOutputMaximum = new DoubleAttribute(changed, 0, -OutputLimit, OutputLimit, volts, "G6") { Access = AttributeAccess.ReadOnly };
        }

        public double MinimumInstrumentOutputVoltage => -OutputLimit;

        public double MaximumInstrumentOutputVoltage => OutputLimit;

        public IAttribute Data => data;

        internal double[] Samples => data.CurrentValue;

        public StringAttribute WaveformFileName { get; }

        public StringArrayAttribute AvailableWaveforms { get; }

        public IntegerAttribute OutputIndex { get; }

        public BooleanAttribute CanUpdateProperties { get; }

        public BooleanAttribute ReloadWaveform { get; }

        public IntegerAttribute WaveformSize { get; }

        public DoubleAttribute WaveformSourceMinimum { get; }

        public DoubleAttribute WaveformSourceMaximum { get; }

        public DoubleAttribute SampleRate { get; }

        public DoubleAttribute Gain { get; }

        public DoubleAttribute Offset { get; }

        public DoubleAttribute WaveformOutputMinimum { get; }

        public DoubleAttribute WaveformOutputMaximum { get; }

        IStringAttribute IFGenArbitraryWaveform.WaveformFileName => WaveformFileName;

        IStringArrayAttribute IFGenArbitraryWaveform.AvailableWaveforms => AvailableWaveforms;

        IIntegerAttribute IFGenArbitraryWaveform.OutputIndex => OutputIndex;

        IBooleanAttribute IFGenArbitraryWaveform.CanUpdateProperties => CanUpdateProperties;

        IBooleanAttribute IFGenArbitraryWaveform.ReloadWaveform => ReloadWaveform;

        IIntegerAttribute IFGenArbitraryWaveform.WaveformSize => WaveformSize;

        IDoubleAttribute IFGenArbitraryWaveform.WaveformSourceMinimum => WaveformSourceMinimum;

        IDoubleAttribute IFGenArbitraryWaveform.WaveformSourceMaximum => WaveformSourceMaximum;

        IDoubleAttribute IFGenArbitraryWaveform.SampleRate => SampleRate;

        IDoubleAttribute IFGenArbitraryWaveform.Gain => Gain;

        IDoubleAttribute IFGenArbitraryWaveform.Offset => Offset;

        IDoubleAttribute IFGenArbitraryWaveform.WaveformOutputMinimum => WaveformOutputMinimum;

        IDoubleAttribute IFGenArbitraryWaveform.WaveformOutputMaximum => WaveformOutputMaximum;

        public void UpdateOutputRange(double minimum, double maximum)
        {
            // Gain maps the source span onto the requested span, and the offset puts the source
            // minimum at minimum. A source of -1..1 V asked for 0..4 V gives gain 4 / 2 = 2 and
            // offset 0 - 2 × (-1) = 2 V.
            double span = WaveformSourceMaximum.CurrentValue - WaveformSourceMinimum.CurrentValue;
            // A constant waveform has no span, so the gain stays as it is and only the offset
            // moves.
            if (span > 0)
            {
                Gain.CurrentValue = (maximum - minimum) / span;
            }
            Offset.CurrentValue = minimum - Gain.CurrentValue * WaveformSourceMinimum.CurrentValue;
            ShowOutputRange();
        }

        public void UpdateOutputWaveform(int index)
        {
            if (index >= 0 && index < files.Count)
            {
                Load(files[index]);
            }
        }

        /// <summary>
        /// The index must lie within the loaded files; the list indexer throws otherwise.
        /// </summary>
        public string GetGroupFromWaveformIndex(int index) => Folder(files[index]);

        /// <summary>
        /// Only the name of the containing folder counts, so files from folders of the same name in
        /// different places share a group.
        /// </summary>
        private static string Folder(string path) => Path.GetFileName(Path.GetDirectoryName(path));

        /// <summary>Reads a waveform file and outputs it; a file that cannot be read is reported in the notifications.</summary>
        internal void Load(string path)
        {
            double[] samples;
            double sampleRate;
            try
            {
                samples = Read(path, out sampleRate);
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException || e is UnauthorizedAccessException)
            {
                NotificationCollection.Instance.Add(new Notification(NotificationType.Error,
                    "The arbitrary waveform could not be loaded", $"{path}: {e.Message}"));
                return;
            }
            if (!files.Contains(path))
            {
                // after the files of its folder: the list groups them by folder and hands back the position
                int last = files.FindLastIndex(file => Folder(file) == Folder(path));
                files.Insert(last < 0 ? files.Count : last + 1, path);
                AvailableWaveforms.Update(files.Select(Path.GetFileName).ToArray());
                // The range follows the list before the index is set below, so the new last
                // position is accepted.
                OutputIndex.SetRange(0, files.Count - 1);
            }
            // The position is looked up rather than taken from the insert, because a file that is
            // already listed is reloaded in place.
            OutputIndex.Update(files.IndexOf(path));
            WaveformFileName.Update(Path.GetFileName(path));
            WaveformFileName.Available = true;
            ReloadWaveform.Available = true;
            data.Update(samples);
            data.Available = true;
            WaveformSize.Update(samples.Length);
            WaveformSourceMinimum.Update(samples.Min());
            WaveformSourceMaximum.Update(samples.Max());
            // Only a timed CSV yields a rate. Otherwise, or when the times give a zero, negative,
            // infinite or NaN rate, the current sample rate stays.
            if (double.IsFinite(sampleRate) && sampleRate > 0)
            {
                SampleRate.CurrentValue = sampleRate;
            }
            double span = samples.Max() - samples.Min();
            // The largest gain stretches the source span over the full output range. Samples from
            // -0.5 to 0.5 V (span 1) allow a gain of 2 × OutputLimit; a constant waveform allows
            // 1.
            Gain.SetRange(0, span > 0 ? 2 * OutputLimit / span : 1);
            // Gain 1 and offset 0 output the samples as read.
            Gain.CurrentValue = 1;
            Offset.CurrentValue = 0;
            ShowOutputRange();
        }

        /// <summary>Gets the file of the waveform output.</summary>
        internal string FilePath => files[(int)OutputIndex.CurrentValue];

        /// <summary>Shows the span of the output (clipped to what the instrument outputs) from gain and offset.</summary>
        internal void ShowOutputRange()
        {
            // Values past the instrument limit are shown at the limit.
            double Output(double sample) => Math.Clamp(sample * Gain.CurrentValue + Offset.CurrentValue, -OutputLimit, OutputLimit);
            WaveformOutputMinimum.Update(Output(WaveformSourceMinimum.CurrentValue));
            WaveformOutputMaximum.Update(Output(WaveformSourceMaximum.CurrentValue));
        }

        private static double[] Read(string path, out double sampleRate)
        {
            // NaN tells Load that the file gave no sample rate.
            sampleRate = double.NaN;
            byte[] bytes = File.ReadAllBytes(path);
            double[] samples;
            if (string.Equals(Path.GetExtension(path), ".csv", StringComparison.OrdinalIgnoreCase))
            {
                samples = ReadCsv(File.ReadAllLines(path), out sampleRate);
            }
            else if (!string.Equals(Path.GetExtension(path), ".bin", StringComparison.OrdinalIgnoreCase))
            {
                samples = File.ReadAllText(path).Split(TextSeparators, StringSplitOptions.RemoveEmptyEntries).Select(Parse).ToArray();
            }
            else
            {
                if (bytes.Length % 2 != 0)
                {
                    throw new InvalidDataException("The file does not hold whole 16-bit samples.");
                }
                // Each sample is divided by 32767, so 32767 gives 1.0 and -32768 gives slightly
                // below -1.0.
                samples = Enumerable.Range(0, bytes.Length / 2).Select(i => BitConverter.ToInt16(bytes, 2 * i) / (double)short.MaxValue).ToArray();
            }
            // An empty or whitespace-only text file gives no samples and is rejected here.
            if (samples.Length == 0 || samples.Length > MaximumSamples)
            {
                throw new InvalidDataException($"A waveform holds 1 to {MaximumSamples} samples; the file holds {samples.Length}.");
            }
            return samples;
        }

        /// <summary>Reads CSV rows after any header lines: a value, or a time and a value (the times give the sample rate).</summary>
        private static double[] ReadCsv(string[] lines, out double sampleRate)
        {
            // Blank lines and empty fields are dropped. Rows are skipped only until a first field
            // parses as a number; after that, any field that is not a number throws.
            var rows = lines.Where(line => line.Trim().Length > 0)
                .Select(line => line.Split(',').Select(field => field.Trim()).Where(field => field.Length > 0).ToArray())
                .Where(fields => fields.Length > 0)
                .SkipWhile(fields => !double.TryParse(fields[0], NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                .Select(fields => fields.Select(Parse).ToArray()).ToList();
            // A single row with one field makes the whole file value-only, read from the first
            // column.
            bool timed = rows.Count > 0 && rows.All(row => row.Length >= 2);
            // The rate is intervals over duration: times of 0, 1e-6 and 2e-6 s give 2 / 2e-6 = 1e6
            // S/s. A single row gives no rate.
            sampleRate = timed && rows.Count > 1 ? (rows.Count - 1) / (rows[^1][0] - rows[0][0]) : double.NaN;
            return rows.Select(row => row[timed ? 1 : 0]).ToArray();
        }

        /// <summary>
        /// NaN and infinity are refused, as well as text that is not a number.
        /// </summary>
        private static double Parse(string text) =>
            double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) && double.IsFinite(value)
                ? value
                : throw new InvalidDataException($"\"{text}\" is not a number.");

        private sealed class SampleArray : ArrayAttribute<double>
        {
            public SampleArray(Action<IAttribute> changed)
                : base(changed, Array.Empty<double>())
            {
            }
        }
    }
}
