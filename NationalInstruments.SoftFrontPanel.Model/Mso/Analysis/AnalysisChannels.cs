/*
 * Implements the oscilloscope's computed channels: a math channel that combines two sources, an
 * FFT channel, an XY channel and a reference channel that holds a stored waveform. Compute is the
 * common path for all of them. It asks Calculate for a record only while the channel is enabled,
 * passes the result, null when there is none, to the measurements, and then runs the OnComputed
 * hook. Sources are AnalogChannelSource choices whose Record reads the chosen input's last record
 * at each access. The reference channel takes its record from a channel or from a text file and
 * saves it in the same text form; files it cannot read are reported as error notifications.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>Base of the channels the model computes: the last computed record and its measurements.</summary>
    internal abstract partial class AnalysisChannel : MsoAnalogChannel, IMsoAnalogChannel
    {
        /// <summary>
        /// Measurements exist before the virtual CreateDisplayAttributes runs. That call reaches
        /// derived overrides before their constructor bodies, so the sources and other derived
        /// members are still null at that point.
        /// </summary>
        protected AnalysisChannel(Action<IAttribute> changed, string name)
            : base(changed, name, AnalogChannelName.Math, false)
        {
            Measurements = new AnalogMeasurements(changed);
            CreateDisplayAttributes(changed);
        }

        /// <summary>Gets the computed record (null while disabled or without data).</summary>
        public AnalysisRecord Record { get; private set; }

        public AnalogMeasurements Measurements { get; }

        IAnalogMeasurements IMsoAnalogChannel.Measurements => Measurements;

        /// <summary>Recomputes the record from the sources and measures it.</summary>
        public void Compute()
        {
            // A disabled channel never calls Calculate, so its record is null and Calculate's side
            // effects, such as the XY pairs, are left as they were.
            Record = Enabled.CurrentValue ? Calculate() : null;
            // Runs before OnComputed, so the hooks see both the new record and its measurements.
            Measurements.Update(Record);
            OnComputed();
        }

        protected abstract AnalysisRecord Calculate();

        /// <summary>
        /// For every Calculate, an empty record counts as no data, the same as null.
        /// </summary>
        protected static bool HasData(AnalysisRecord record) => record != null && record.Length > 0;
    }

    internal sealed partial class MsoAnalogMathChannel : AnalysisChannel, IMsoAnalogMathChannel
    {
        public MsoAnalogMathChannel(Action<IAttribute> changed, string name, IReadOnlyList<AnalysisInput> inputs)
            : base(changed, name)
        {
            // The sources default to the first and second inputs; AnalogChannelSource clamps the
            // index, so with a single input both sources pick it.
            FirstSource = new AnalogChannelSource(changed, inputs, 0);
            SecondSource = new AnalogChannelSource(changed, inputs, 1);
            // Offers add, subtract and multiply; the enum's FFT value belongs to its own channel
            // and is not a choice here.
            MathOperation = new EnumAttribute<MathOperation>(changed, Model.MathOperation.Add,
                (Model.MathOperation.Add, "+"), (Model.MathOperation.Subtract, "-"), (Model.MathOperation.Multiply, "\u00d7"));
        }

        public AnalogChannelSource FirstSource { get; }

        public AnalogChannelSource SecondSource { get; }

        public EnumAttribute<MathOperation> MathOperation { get; }

        IAnalogChannelSource IMsoAnalogMathChannel.FirstSource => FirstSource;

        IAnalogChannelSource IMsoAnalogMathChannel.SecondSource => SecondSource;

        IEnumAttribute<MathOperation> IMsoAnalogMathChannel.MathOperation => MathOperation;

        protected override AnalysisRecord Calculate()
        {
            AnalysisRecord first = FirstSource.Record, second = SecondSource.Record;
            // Both sources must have samples; if either is null or empty, the channel has no
            // record.
            return HasData(first) && HasData(second) ? WaveformMath.Combine(MathOperation.CurrentValue, first, second) : null;
        }
    }

    internal sealed partial class MsoAnalogFftChannel : AnalysisChannel, IMsoAnalogFftChannel, IFftParameters
    {
        private static readonly AttributeUnits Hertz = new AttributeUnits("Hz", MetricPrefix.None, MetricPrefix.Kilo, MetricPrefix.Mega);

        public MsoAnalogFftChannel(Action<IAttribute> changed, string name, IReadOnlyList<AnalysisInput> inputs)
            : base(changed, name)
        {
            Source = new AnalogChannelSource(changed, inputs, 0);
            WindowType = new EnumAttribute<FftWindowType>(changed, FftWindowType.Hanning,
                (FftWindowType.Rectangular, "Rectangular"), (FftWindowType.Hanning, "Hanning"), (FftWindowType.Hamming, "Hamming"),
                (FftWindowType.BlackmanHarris, "Blackman-Harris"), (FftWindowType.FlatTop, "Flat Top"));
            // The centre starts at 5 MHz within 0 to 500 MHz; the span per division starts at 1
            // MHz within 1 Hz to 100 MHz.
            CenterFrequency = new DoubleAttribute(changed, 5e6, 0, 500e6, Hertz);
            FrequencyPerDivision = new DoubleAttribute(changed, 1e6, 1, 100e6, Hertz);
            // Starts as NaN and is read-only; OnComputed fills it once a spectrum exists.
            ResolutionBandwidth = new DoubleAttribute(changed, double.NaN, 0, double.MaxValue, Hertz) { Access = AttributeAccess.ReadOnly };
        }

        public AnalogChannelSource Source { get; }

        public EnumAttribute<FftWindowType> WindowType { get; }

        public DoubleAttribute CenterFrequency { get; }

        public DoubleAttribute FrequencyPerDivision { get; }

        IAnalogChannelSource IMsoAnalogFftChannel.Source => Source;

        IFftParameters IMsoAnalogFftChannel.FftParameters => this;

        IEnumAttribute<FftWindowType> IFftParameters.WindowType => WindowType;

        IDoubleAttribute IFftParameters.CenterFrequency => CenterFrequency;

        IDoubleAttribute IFftParameters.FrequencyPerDivision => FrequencyPerDivision;

        /// <summary>Windows for frequency resolution come first, the one for amplitude accuracy (flat top) apart.</summary>
        public string GetGroupFromWindowName(FftWindowType windowType) =>
            windowType == FftWindowType.FlatTop ? "Amplitude accuracy" : "Frequency resolution";

        /// <summary>
        /// The spectrum of the source's last record with the chosen window, or no record when the
        /// source has no samples.
        /// </summary>
        protected override AnalysisRecord Calculate() =>
            HasData(Source.Record) ? WaveformMath.Spectrum(Source.Record, WindowType.CurrentValue) : null;
    }

    internal sealed partial class MsoXYChannel : AnalysisChannel, IMsoXYChannel
    {
        public MsoXYChannel(Action<IAttribute> changed, string name, IReadOnlyList<AnalysisInput> inputs)
            : base(changed, name)
        {
            // X defaults to the first input and Y to the second.
            XSource = new AnalogChannelSource(changed, inputs, 0);
            YSource = new AnalogChannelSource(changed, inputs, 1);
        }

        public AnalogChannelSource XSource { get; }

        public AnalogChannelSource YSource { get; }

        IAnalogChannelSource IMsoXYChannel.XSource => XSource;

        IAnalogChannelSource IMsoXYChannel.YSource => YSource;

        /// <summary>Gets the (X, Y) pairs of the last records of the two sources.</summary>
        public (double X, double Y)[] Pairs { get; private set; } = Array.Empty<(double, double)>();

        /// <summary>
        /// Gets the trace as a cursor on it reads it, X in volts along the horizontal axis: the Y samples spread over the
        /// range of X (null without data).
        /// </summary>
        public AnalysisRecord CursorRecord => Pairs.Length == 0 ? null : new AnalysisRecord(Pairs.Select(pair => pair.Y).ToArray(),
            (Pairs.Max(pair => pair.X) - Pairs.Min(pair => pair.X)) / Math.Max(Pairs.Length - 1, 1), Pairs.Min(pair => pair.X));

        /// <summary>
        /// This only changes the choice; the pairs are rebuilt by Calculate, not here.
        /// </summary>
        public void UpdateXSource(AnalogChannelName name) => XSource.Terminal.CurrentValue = name;

        public void UpdateYSource(AnalogChannelName name) => YSource.Terminal.CurrentValue = name;

        /// <summary>The record is the Y source; <see cref="Pairs"/> hold X against it.</summary>
        protected override AnalysisRecord Calculate()
        {
            AnalysisRecord x = XSource.Record, y = YSource.Record;
            bool data = HasData(x) && HasData(y);
            // Pairs are stored as a side effect so that OnComputed can publish them; they become
            // empty unless both sources have data.
            Pairs = data ? WaveformMath.XYPairs(x, y) : Array.Empty<(double, double)>();
            // The Y record serves as the channel's record, so the measurements describe the Y
            // source.
            return data ? y : null;
        }
    }

    /// <summary>
    /// A reference waveform. Files are text: "key=value" header lines (SampleInterval, StartTime, Source, Stored),
    /// a blank line, then one sample per line, all in invariant culture.
    /// </summary>
    internal sealed partial class MsoAnalogReferenceChannel : AnalysisChannel, IMsoAnalogReferenceChannel
    {
        /// <summary>
        /// The channels a waveform can be stored from, matched by name.
        /// </summary>
        private readonly IReadOnlyList<AnalysisInput> inputs;
        /// <summary>
        /// The waveform this reference holds, or null when cleared; Calculate returns it as it is.
        /// </summary>
        private AnalysisRecord stored;

        public MsoAnalogReferenceChannel(Action<IAttribute> changed, string name, IReadOnlyList<AnalysisInput> inputs)
            : base(changed, name)
        {
            this.inputs = inputs;
            // Starts at the first input but stays unavailable until a waveform is stored from a
            // channel.
            SourceChannel = new EnumAttribute<AnalogChannelName>(changed, inputs[0].Name, inputs.Select(input => (input.Name, input.DisplayName)).ToArray());
            SourceChannelDisplayName = new StringAttribute(changed, string.Empty);
            SourceFileName = new StringAttribute(changed, string.Empty);
            DateTimeAtStorage = new DateTimeAttribute(changed, DateTime.MinValue);
            MsoSampleRate = new DoubleAttribute(changed, double.NaN, 0, double.MaxValue, new AttributeUnits("S/s", MetricPrefix.None, MetricPrefix.Kilo, MetricPrefix.Mega, MetricPrefix.Giga));
            OriginalVoltsPerDivision = new DoubleAttribute(changed, double.NaN, 0, double.MaxValue, new AttributeUnits("V/div"));
            OriginalVerticalDivisionsOffset = new DoubleAttribute(changed, double.NaN, double.MinValue, double.MaxValue, new AttributeUnits("div"));
            // The descriptive attributes are read-only to the user; they describe the stored
            // waveform and are changed by storing, loading and clearing.
            foreach (var attribute in new AttributeBase[] { SourceChannel, SourceChannelDisplayName, SourceFileName, DateTimeAtStorage, MsoSampleRate, OriginalVoltsPerDivision, OriginalVerticalDivisionsOffset })
            {
                attribute.Access = AttributeAccess.ReadOnly;
            }
            // Starts cleared: disabled, with every descriptive attribute unavailable and a null
            // record.
            ClearReferenceChannel();
        }

        public EnumAttribute<AnalogChannelName> SourceChannel { get; }

        public StringAttribute SourceChannelDisplayName { get; }

        public StringAttribute SourceFileName { get; }

        public DateTimeAttribute DateTimeAtStorage { get; }

        public DoubleAttribute MsoSampleRate { get; }

        public DoubleAttribute OriginalVoltsPerDivision { get; }

        public DoubleAttribute OriginalVerticalDivisionsOffset { get; }

        IEnumAttribute<AnalogChannelName> IMsoAnalogReferenceChannel.SourceChannel => SourceChannel;

        IStringAttribute IMsoAnalogReferenceChannel.SourceChannelDisplayName => SourceChannelDisplayName;

        IStringAttribute IMsoAnalogReferenceChannel.SourceFileName => SourceFileName;

        IDateTimeAttribute IMsoAnalogReferenceChannel.DateTimeAtStorage => DateTimeAtStorage;

        IDoubleAttribute IMsoAnalogReferenceChannel.MsoSampleRate => MsoSampleRate;

        IDoubleAttribute IMsoAnalogReferenceChannel.OriginalVoltsPerDivision => OriginalVoltsPerDivision;

        IDoubleAttribute IMsoAnalogReferenceChannel.OriginalVerticalDivisionsOffset => OriginalVerticalDivisionsOffset;

        /// <summary>Stores the last record of <paramref name="channel"/> and shows it at the channel's scale and offset.</summary>
        public void StoreFromChannel(AnalogChannelName channel, IMsoInstrument instrument)
        {
            // First throws when no input has this name.
            var input = inputs.First(candidate => candidate.Name.Equals(channel));
            var record = input.Record();
            // Nothing is stored from a channel without samples, and the previous reference stays.
            if (record == null || record.Length == 0)
            {
                return;
            }
            // Show enables the channel and recomputes it before the scale is taken over.
            Show(record, input.DisplayName, DateTime.Now);
            // Takes over the source's scale and offset so that the stored trace appears where it
            // was shown.
            UpdateVoltsPerDivision(input.Channel.VoltsPerDivision.CurrentValue);
            UpdateVerticalDivisionsOffset(input.Channel.VerticalDivisionsOffset.CurrentValue);
            // The original scale is kept as a number in volts, while the reference's own scale may
            // change later.
            OriginalVoltsPerDivision.Update(MsoScales.Volts(input.Channel.VoltsPerDivision.CurrentValue));
            OriginalVerticalDivisionsOffset.Update(input.Channel.VerticalDivisionsOffset.CurrentValue);
            OriginalVoltsPerDivision.Available = OriginalVerticalDivisionsOffset.Available = true;
            SourceChannel.Update(channel);
            SourceChannel.Available = true;
            // A waveform stored from a channel has no file name; loading a file does the reverse.
            SourceFileName.Available = false;
        }

        /// <summary>
        /// Expects a stored waveform and writes the format that LoadFromUri reads.
        /// </summary>
        public void SaveToUri(Uri uri)
        {
            // LoadFromUri reads the header back by key; the empty string becomes the blank line
            // that ends the header.
            var lines = new List<string>
            {
                "SampleInterval=" + Format(stored.SampleInterval),
                "StartTime=" + Format(stored.StartTime),
                "Source=" + SourceChannelDisplayName.CurrentValue,
                "Stored=" + DateTimeAtStorage.CurrentValue.ToString("o", CultureInfo.InvariantCulture),
                string.Empty
            };
            // The round-trip format lets each sample load back bit for bit.
            lines.AddRange(stored.Samples.Select(Format));
            File.WriteAllLines(uri.LocalPath, lines);
        }

        public bool LoadFromUri(Uri uri)
        {
            try
            {
                var lines = File.ReadAllLines(uri.LocalPath);
                // The first empty line separates the header from the samples; the index is −1 when
                // there is none.
                int blank = Array.IndexOf(lines, string.Empty);
                // Splits at the first '=' only, so a source name that contains '=' survives. A
                // header line without '=' throws IndexOutOfRangeException and a repeated key
                // throws ArgumentException; both end in a refusal below.
                var header = lines.Take(blank).Select(line => line.Split('=', 2)).ToDictionary(pair => pair[0], pair => pair[1]);
                // Empty lines after the header are skipped; a sample that is not a number throws
                // FormatException, which also ends in a refusal.
                var samples = lines.Skip(blank + 1).Where(line => line.Length > 0).Select(Parse).ToArray();
                double interval = Parse(header["SampleInterval"]);
                // !(interval > 0) also refuses NaN, which fails every comparison, as well as zero
                // and negative intervals.
                if (blank < 0 || samples.Length == 0 || !(interval > 0))
                {
                    return Refuse(uri, "it holds no waveform.");
                }
                // The stored time is parsed with RoundtripKind to match the "o" format that
                // SaveToUri writes.
                Show(new AnalysisRecord(samples, interval, Parse(header["StartTime"])), header["Source"],
                    DateTime.Parse(header["Stored"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
                // A file carries no source channel and no original scale, so those attributes
                // become unavailable.
                SourceChannel.Available = OriginalVoltsPerDivision.Available = OriginalVerticalDivisionsOffset.Available = false;
                SourceFileName.Update(Path.GetFileName(uri.LocalPath));
                SourceFileName.Available = true;
                return true;
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or FormatException
                or KeyNotFoundException or IndexOutOfRangeException or ArgumentException)
            {
                // Only the listed exception types become a refusal carrying the exception's
                // message; any other exception propagates.
                return Refuse(uri, exception.Message);
            }
        }

        /// <summary>Reports a reference file that cannot be loaded in the notifications; the reference stays.</summary>
        private static bool Refuse(Uri uri, string reason)
        {
            // Adds an error notification; returning false lets LoadFromUri refuse in a single
            // statement.
            NotificationCollection.Instance.Add(new Notification(NotificationType.Error,
                "The reference waveform could not be loaded", $"{uri.LocalPath}: {reason}"));
            return false;
        }

        public void ClearReferenceChannel()
        {
            stored = null;
            SourceChannel.Available = false;
            SourceFileName.Available = false;
            SourceChannelDisplayName.Available = false;
            DateTimeAtStorage.Available = false;
            MsoSampleRate.Available = false;
            OriginalVoltsPerDivision.Available = false;
            OriginalVerticalDivisionsOffset.Available = false;
            // Disabling before Compute makes Compute skip Calculate and pass a null record to the
            // measurements.
            Enabled.Update(false);
            Compute();
        }

        protected override AnalysisRecord Calculate() => stored;

        private void Show(AnalysisRecord record, string source, DateTime time)
        {
            stored = record;
            SourceChannelDisplayName.Update(source);
            SourceChannelDisplayName.Available = true;
            DateTimeAtStorage.Update(time);
            DateTimeAtStorage.Available = true;
            // The sample rate is the reciprocal of the interval: 1 µs per sample shows 1 MS/s.
            MsoSampleRate.Update(1 / record.SampleInterval);
            MsoSampleRate.Available = true;
            // Enabling first makes the Compute that follows call Calculate and pick up the new
            // record.
            Enabled.Update(true);
            Compute();
        }

        /// <summary>
        /// Round-trip format in invariant culture, so files read the same under any locale.
        /// </summary>
        private static string Format(double value) => value.ToString("R", CultureInfo.InvariantCulture);

        /// <summary>
        /// Accepts a leading sign, a decimal point, an exponent and surrounding whitespace in
        /// invariant culture, which covers what Format writes.
        /// </summary>
        private static double Parse(string text) => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
    }
}
