/*
 * Adds display attributes to the computed channels: vertical units, the FFT's resolution
 * bandwidth, the reference's drawing mode and the XY channel's horizontal axis. Each channel
 * builds these attributes in CreateDisplayAttributes, which the AnalysisChannel constructor calls.
 * It refreshes them in OnComputed, which runs after every Compute. The math channel reports V²
 * while it multiplies. The FFT channel derives the bandwidth from the window and the source
 * record. The XY channel mirrors its horizontal offset from the X source channel's vertical offset
 * and publishes the computed pairs as X and Y arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The units of a computed channel's vertical axis.</summary>
    public enum MsoVerticalUnits
    {
        Volts,
        /// <summary>
        /// Units of the product of two voltages, which the math channel reports while it
        /// multiplies.
        /// </summary>
        VoltsSquared
    }

    public partial interface IMsoAnalogMathChannel
    {
        IEnumAttribute<MsoVerticalUnits> VerticalUnits { get; }
    }

    public partial interface IMsoAnalogFftChannel
    {
        IEnumAttribute<MsoVerticalUnits> VerticalUnits { get; }
    }

    public partial interface IFftParameters
    {
        /// <summary>Gets the equivalent noise bandwidth of one frequency bin of the last spectrum.</summary>
        IDoubleAttribute ResolutionBandwidth { get; }
    }

    public partial interface IMsoAnalogReferenceChannel
    {
        IEnumAttribute<MsoVerticalUnits> VerticalUnits { get; }

        /// <summary>Gets how the stored waveform is drawn.</summary>
        IEnumAttribute<MsoDisplayMode> DisplayMode { get; }
    }

    /// <summary>The X and Y values the XY channel draws against each other.</summary>
    public interface IXYParametricData
    {
        IDoubleArrayAttribute XValues { get; }

        IDoubleArrayAttribute YValues { get; }
    }

    /// <summary>The horizontal axis of an XY channel shows the X source with its own scale and offset.</summary>
    public partial interface IMsoXYChannel
    {
        IXYParametricData ParametricData { get; }

        IEnumAttribute<VoltsPerDivision> HorizontalVoltsPerDivision { get; }

        double HorizontalVoltsPerDivisionAsDouble { get; }

        /// <summary>Gets the position of the X zero volt level, in divisions from the centre of the screen.</summary>
        IDoubleAttribute HorizontalDivisionsOffset { get; }

        void UpdateHorizontalDivisionsOffset(double divisions);

        /// <summary>Zooms both axes by <paramref name="increment"/> scale steps (negative: in, as the time zoom) keeping the given point in place.</summary>
        void ZoomAroundDivisions(double horizontalDivisions, double verticalDivisions, int increment);
    }

    internal abstract partial class AnalysisChannel
    {
        public EnumAttribute<MsoVerticalUnits> VerticalUnits { get; private set; }

        /// <summary>
        /// Runs from the AnalysisChannel constructor, so an override runs before the body of its
        /// own class's constructor. It may use the callback and the attributes of the base channel,
        /// but not members the derived constructor sets, such as the sources.
        /// </summary>
        protected virtual void CreateDisplayAttributes(Action<IAttribute> changed)
        {
            // Starts as volts and is read-only to the user; a channel changes it with Update after
            // computing, as the math channel does.
            VerticalUnits = new EnumAttribute<MsoVerticalUnits>(changed, MsoVerticalUnits.Volts,
                (MsoVerticalUnits.Volts, "V"), (MsoVerticalUnits.VoltsSquared, "V\u00b2")) { Access = AttributeAccess.ReadOnly };
        }

        /// <summary>Called after each computation.</summary>
        protected virtual void OnComputed()
        {
        }
    }

    internal sealed partial class MsoAnalogMathChannel
    {
        IEnumAttribute<MsoVerticalUnits> IMsoAnalogMathChannel.VerticalUnits => VerticalUnits;

        /// <summary>
        /// Multiplying two voltage records gives V², while adding or subtracting keeps V; the check
        /// runs after each computation, so a change of operation shows with the next record.
        /// </summary>
        protected override void OnComputed() =>
            VerticalUnits.Update(MathOperation.CurrentValue == Model.MathOperation.Multiply ? MsoVerticalUnits.VoltsSquared : MsoVerticalUnits.Volts);
    }

    internal sealed partial class MsoAnalogFftChannel
    {
        public DoubleAttribute ResolutionBandwidth { get; }

        IEnumAttribute<MsoVerticalUnits> IMsoAnalogFftChannel.VerticalUnits => VerticalUnits;

        IDoubleAttribute IFftParameters.ResolutionBandwidth => ResolutionBandwidth;

        /// <summary>RBW = ENBW of the window × sample rate / samples, ENBW = N·Σw² / (Σw)².</summary>
        protected override void OnComputed()
        {
            var source = Source.Record;
            // Available only when this channel produced a record and its source has samples;
            // otherwise the last value stays but is marked unavailable.
            ResolutionBandwidth.Available = Record != null && HasData(source);
            if (ResolutionBandwidth.Available)
            {
                // One window weight per source sample, of the window type the spectrum uses.
                var window = WaveformMath.Window(WindowType.CurrentValue, source.Length);
                // ENBW in bins: a window of N ones gives N·N/N² = 1, and by the Cauchy–Schwarz
                // inequality any non-constant window gives more than 1, which widens each bin.
                double sum = window.Sum(), enbw = source.Length * window.Sum(w => w * w) / (sum * sum);
                // Dividing by the record duration N·dt: 1000 samples at 1 µs with ENBW 1 give 1 /
                // 1 ms = 1000 Hz.
                ResolutionBandwidth.Update(enbw / (source.Length * source.SampleInterval));
            }
        }
    }

    internal sealed partial class MsoAnalogReferenceChannel
    {
        public EnumAttribute<MsoDisplayMode> DisplayMode { get; private set; }

        IEnumAttribute<MsoVerticalUnits> IMsoAnalogReferenceChannel.VerticalUnits => VerticalUnits;

        IEnumAttribute<MsoDisplayMode> IMsoAnalogReferenceChannel.DisplayMode => DisplayMode;

        protected override void CreateDisplayAttributes(Action<IAttribute> changed)
        {
            base.CreateDisplayAttributes(changed);
            // The stored waveform is drawn as a line at first; Dots is the other choice.
            DisplayMode = new EnumAttribute<MsoDisplayMode>(changed, MsoDisplayMode.Line, (MsoDisplayMode.Line, "Line"), (MsoDisplayMode.Dots, "Dots"));
        }
    }

    internal sealed partial class MsoXYChannel : IXYParametricData
    {
        /// <summary>
        /// Backing arrays of the parametric data, filled from Pairs after each computation.
        /// </summary>
        private DoubleArrayAttribute xValues, yValues;

        public EnumAttribute<VoltsPerDivision> HorizontalVoltsPerDivision { get; private set; }

        public DoubleAttribute HorizontalDivisionsOffset { get; private set; }

        public double HorizontalVoltsPerDivisionAsDouble => MsoScales.Volts(HorizontalVoltsPerDivision.CurrentValue);

        IXYParametricData IMsoXYChannel.ParametricData => this;

        IDoubleArrayAttribute IXYParametricData.XValues => xValues;

        IDoubleArrayAttribute IXYParametricData.YValues => yValues;

        IEnumAttribute<VoltsPerDivision> IMsoXYChannel.HorizontalVoltsPerDivision => HorizontalVoltsPerDivision;

        IDoubleAttribute IMsoXYChannel.HorizontalDivisionsOffset => HorizontalDivisionsOffset;

        protected override void CreateDisplayAttributes(Action<IAttribute> changed)
        {
            base.CreateDisplayAttributes(changed);
            xValues = new DoubleArrayAttribute(changed);
            yValues = new DoubleArrayAttribute(changed);
            // Offers the same scales as the channel's vertical scale attribute and starts at
            // Volts1, so the zoom steps both axes through the same list.
            HorizontalVoltsPerDivision = new EnumAttribute<VoltsPerDivision>(changed, Model.VoltsPerDivision.Volts1,
                VoltsPerDivision.SupportedEnumValuePairs.Select(pair => (pair.Key, pair.Value)).ToArray());
            // Uses the same range as the vertical offset, because its value is copied from the X
            // source channel's vertical offset.
            HorizontalDivisionsOffset = new DoubleAttribute(changed, 0, VerticalDivisionsOffset.Minimum, VerticalDivisionsOffset.Maximum, AttributeUnits.Empty);
        }

        /// <summary>The horizontal offset is the X source's vertical offset (the graph pans from it).</summary>
        public void UpdateHorizontalDivisionsOffset(double divisions)
        {
            // The X source channel owns the value, so that channel may coerce it; the coerced
            // result is copied back so that both agree.
            XSource.Channel.UpdateVerticalDivisionsOffset(divisions);
            HorizontalDivisionsOffset.CurrentValue = XSource.Channel.VerticalDivisionsOffset.CurrentValue;
        }

        public void ZoomAroundDivisions(double horizontalDivisions, double verticalDivisions, int increment)
        {
            // Volts under the zoom point at the old scale; this must be read before the scale
            // changes.
            double x = (horizontalDivisions - HorizontalDivisionsOffset.CurrentValue) * HorizontalVoltsPerDivisionAsDouble;
            HorizontalVoltsPerDivision.CurrentValue = Step(HorizontalVoltsPerDivision, increment);
            // Puts the same volts back under the point at the new scale. For a point at 3 div,
            // offset 1 and 1 V/div, x is 2 V. If the step lands on 0.5 V/div, the offset becomes 3
            // − 2/0.5 = −1, and (3 − (−1))·0.5 is again 2 V.
            UpdateHorizontalDivisionsOffset(horizontalDivisions - x / HorizontalVoltsPerDivisionAsDouble);
            // The vertical axis repeats the same steps with the channel's own scale and conversion
            // helpers.
            double y = ConvertDivisionsToVolts(verticalDivisions - VerticalDivisionsOffset.CurrentValue);
            UpdateVoltsPerDivision(Step(VoltsPerDivision, increment));
            UpdateVerticalDivisionsOffset(verticalDivisions - ConvertVoltsToDivisions(y));
        }

        protected override void OnComputed()
        {
            // Picks up offset changes made on the X source channel itself.
            HorizontalDivisionsOffset.Update(XSource.Channel.VerticalDivisionsOffset.CurrentValue);
            // Pairs are rebuilt only when Calculate runs, and Compute skips Calculate while the
            // channel is disabled.
            xValues.Update(Pairs.Select(pair => pair.X).ToArray());
            yValues.Update(Pairs.Select(pair => pair.Y).ToArray());
        }

        /// <summary>The supported scale <paramref name="increment"/> steps coarser (positive) or finer than the current one.</summary>
        private static VoltsPerDivision Step(EnumAttribute<VoltsPerDivision> scale, int increment)
        {
            var scales = scale.SupportedEnumValuePairs.Select(pair => pair.Key).ToList();
            // Clamped at both ends, so stepping past the finest or coarsest scale keeps that end
            // scale.
            return scales[Math.Clamp(scales.IndexOf(scale.CurrentValue) + increment, 0, scales.Count - 1)];
        }
    }

    public static partial class DeviceUtility
    {
        /// <summary>The operator shown between the two sources of a math channel.</summary>
        public static readonly IReadOnlyDictionary<MathOperation, string> MathOperatorStringForMathOperation = new Dictionary<MathOperation, string>
        {
            [MathOperation.Add] = "+",
            [MathOperation.Subtract] = "\u2212",
            [MathOperation.Multiply] = "\u00d7",
            [MathOperation.Fft] = "FFT"
        };
    }
}
