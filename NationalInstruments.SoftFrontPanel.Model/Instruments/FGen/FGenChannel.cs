/*
 * Holds the settings of the function generator's single output as attributes, each reporting its
 * changes through the callback it is given. Refresh makes each setting available or not according
 * to the waveform type and narrows the frequency and amplitude ranges. Apply copies the current
 * values into the device's FGenSettings, mapping the waveform type to a device function and
 * percentages to fractions. FGenInstrument calls Refresh just before Apply each time it writes the
 * settings.
 */
using System;
using NationalInstruments.VirtualBench;

namespace NationalInstruments.SoftFrontPanel.Model
{
    internal sealed class FGenChannel : Channel, IFGenChannel
    {
        /// <summary>
        /// Amplitude is peak-to-peak, so its range is twice this limit while the offset spans minus
        /// to plus this limit.
        /// </summary>
        private const double OutputLimit = VirtualBenchDevice.FGenVoltageLimit;

        public FGenChannel(Action<IAttribute> changed)
            : base(changed, "FGen", false)
        {
            // Voltages may be shown in millivolts or volts.
            var volts = new AttributeUnits("V", MetricPrefix.Milli, MetricPrefix.None);
            var percent = new AttributeUnits("%");
            WaveformType = new EnumAttribute<FGenWaveformType>(changed, FGenWaveformType.Sine, (FGenWaveformType.Sine, "Sine"),
                (FGenWaveformType.Square, "Square"), (FGenWaveformType.Triangle, "Triangle"), (FGenWaveformType.DCVoltage, "DC"),
                (FGenWaveformType.ArbitraryWaveform, "Arbitrary"));
            // Starts at 1 kHz with the sine maximum because Sine is the default waveform; Refresh
            // replaces the maximum whenever a periodic type is current.
            Frequency = new DoubleAttribute(changed, 1000, 1e-6, MaximumFrequency(FGenWaveformType.Sine),
                new AttributeUnits("Hz", MetricPrefix.Micro, MetricPrefix.Milli, MetricPrefix.None, MetricPrefix.Kilo, MetricPrefix.Mega), "G9", 9);
            // This range assumes a zero offset; Refresh narrows it by the current offset.
            Amplitude = new DoubleAttribute(changed, 1, 0, 2 * OutputLimit, volts, "0.000");
            DCOffset = new DoubleAttribute(changed, 0, -OutputLimit, OutputLimit, volts, "0.000");
            // Held in percent; Apply divides by 100.
            DutyCycle = new DoubleAttribute(changed, 50, 10, 90, percent, "0.0");
            Symmetry = new DoubleAttribute(changed, 50, 0, 100, percent, "0.0");
            VoltageMode = new EnumAttribute<VoltageMode>(changed, Model.VoltageMode.OffsetWithCenterReference,
                (Model.VoltageMode.OffsetWithCenterReference, "Amplitude and Offset"), (Model.VoltageMode.HighAndLowLevelsWithGround, "High and Low Levels"));
            FilterEnabled = new BooleanAttribute(changed, true);
            SelfCalibrate = new BooleanAttribute(changed, false);
            ArbitraryWaveform = new FGenArbitraryWaveform(changed);
        }

        public EnumAttribute<FGenWaveformType> WaveformType { get; }

        public DoubleAttribute Frequency { get; }

        public DoubleAttribute Amplitude { get; }

        public DoubleAttribute DCOffset { get; }

        public DoubleAttribute DutyCycle { get; }

        public DoubleAttribute Symmetry { get; }

        public EnumAttribute<VoltageMode> VoltageMode { get; }

        public BooleanAttribute FilterEnabled { get; }

        public BooleanAttribute SelfCalibrate { get; }

        public FGenArbitraryWaveform ArbitraryWaveform { get; }

        IEnumAttribute<FGenWaveformType> IFGenChannel.WaveformType => WaveformType;

        IDoubleAttribute IFGenChannel.Frequency => Frequency;

        IDoubleAttribute IFGenChannel.Amplitude => Amplitude;

        IDoubleAttribute IFGenChannel.DCOffset => DCOffset;

        IDoubleAttribute IFGenChannel.DutyCycle => DutyCycle;

        IDoubleAttribute IFGenChannel.Symmetry => Symmetry;

        IEnumAttribute<VoltageMode> IFGenChannel.VoltageMode => VoltageMode;

        IBooleanAttribute IFGenChannel.FilterEnabled => FilterEnabled;

        IBooleanAttribute IFGenChannel.SelfCalibrate => SelfCalibrate;

        IFGenArbitraryWaveform IFGenChannel.ArbitraryWaveform => ArbitraryWaveform;

        /// <summary>
        /// Shows the settings that apply to the waveform type and limits the frequency to the type's maximum and the
        /// amplitude so that the output stays within the instrument's limits around the offset.
        /// </summary>
        internal void Refresh()
        {
            var type = WaveformType.CurrentValue;
            // Only sine, square and triangle have a frequency and amplitude; DC keeps the offset
            // as its level, while an arbitrary waveform has its own gain and offset.
            bool periodic = type != FGenWaveformType.DCVoltage && type != FGenWaveformType.ArbitraryWaveform;
            Frequency.Available = periodic;
            Amplitude.Available = periodic;
            VoltageMode.Available = periodic;
            DCOffset.Available = type != FGenWaveformType.ArbitraryWaveform;
            DutyCycle.Available = type == FGenWaveformType.Square;
            Symmetry.Available = type == FGenWaveformType.Triangle;
            if (periodic)
            {
                // The minimum is kept and only the maximum follows the type, for example 1 MHz for
                // Triangle.
                Frequency.SetRange(Frequency.Minimum, MaximumFrequency(type));
            }
            // The peaks sit at offset plus or minus half the amplitude, so each side may rise only
            // to the limit: an offset of 1 V gives a range of 0 to 2 * (OutputLimit - 1). The
            // absolute value treats negative offsets alike, and since the offset cannot pass the
            // limit the maximum never goes below zero.
            Amplitude.SetRange(0, 2 * (OutputLimit - Math.Abs(DCOffset.CurrentValue)));
            ArbitraryWaveform.ShowOutputRange();
        }

        /// <summary>Writes the settings to the device.</summary>
        internal void Apply(FGenSettings output)
        {
            var arbitrary = ArbitraryWaveform;
            // Sine and any value not listed map to the sine function.
            output.Function = WaveformType.CurrentValue switch
            {
                FGenWaveformType.Square => FGenFunction.Square,
                FGenWaveformType.Triangle => FGenFunction.Triangle,
                FGenWaveformType.DCVoltage => FGenFunction.DC,
                FGenWaveformType.ArbitraryWaveform => FGenFunction.Arbitrary,
                _ => FGenFunction.Sine
            };
            // Every setting is written whatever the waveform type, including those Refresh made
            // unavailable.
            output.Frequency = Frequency.CurrentValue;
            output.Amplitude = Amplitude.CurrentValue;
            output.Offset = DCOffset.CurrentValue;
            // Percent to fraction: a 50 % duty cycle is written as 0.5.
            output.DutyCycle = DutyCycle.CurrentValue / 100;
            output.Symmetry = Symmetry.CurrentValue / 100;
            output.FilterEnabled = FilterEnabled.CurrentValue;
            output.ArbitrarySamples = arbitrary.Samples;
            output.ArbitrarySampleRate = arbitrary.SampleRate.CurrentValue;
            output.ArbitraryGain = arbitrary.Gain.CurrentValue;
            output.ArbitraryOffset = arbitrary.Offset.CurrentValue;
            // Enabled comes from the base Channel.
            output.Enabled = Enabled.CurrentValue;
        }

        /// <summary>
        /// Square is capped at 5 MHz and Triangle at 1 MHz; every other type gets 20 MHz, though
        /// Refresh only asks for periodic types.
        /// </summary>
        private static double MaximumFrequency(FGenWaveformType type) => type switch
        {
            FGenWaveformType.Square => 5e6,
            FGenWaveformType.Triangle => 1e6,
            _ => 20e6
        };
    }
}
