/*
 * Converts between horizontal divisions, seconds and common-timebase ticks (10^12 per second), and
 * keeps the panned window's offset in ticks. Seconds per division come from the TimePerDivision
 * index, and a time that includes the window offset is division × seconds minus the offset. Update
 * derives the window size and the pan range of ± half the record duration, and must follow any
 * scale change; ZoomAroundTimeDivision calls it before shifting the offset. While RecordDuration
 * is not positive, it defaults to the scale times the division count.
 */
using System;

namespace NationalInstruments.SoftFrontPanel.Model
{
    internal sealed partial class Timing : ITiming
    {
        /// <summary>Common timebase ticks per second.</summary>
        internal const double TicksPerSecond = 1e12;

        /// <summary>The longest time from the trigger to the centre of the record, in seconds.</summary>
        internal const double MaximumDelay = 10;

        internal Timing(Action<IAttribute> changed)
        {
            TimePerDivision = new EnumAttribute<TimePerDivision>(changed, Model.TimePerDivision.Microseconds100,
                MsoScales.Pairs<TimePerDivision>(MsoScales.Seconds, "s", Model.TimePerDivision.Nanoseconds1, Model.TimePerDivision.Seconds10));
            // The 0 to 0 range is replaced by Update at the end of the constructor.
            WindowOffset = new IntegerAttribute(changed, 0, 0, 0, new AttributeUnits("ticks"));
            WindowSize = new DoubleAttribute(changed, 0, 0, double.MaxValue, new AttributeUnits("s")) { Access = AttributeAccess.ReadOnly };
            DivisionCount = new IntegerAttribute(changed, 10, 2, 100);
            HorizontalDivisionsOnScreen = new DoubleAttribute(changed, 10, 1, 100);
            PixelsPerDivision = new IntegerAttribute(changed, 50, 1, 10000, new AttributeUnits("px"));
            ThumbnailPixelWidth = new DoubleAttribute(changed, 500, 0, double.MaxValue, new AttributeUnits("px"));
            // With the defaults of 100 µs per division and 10 divisions, this sets RecordDuration
            // to 1 ms, the window size to 1 ms and the offset range to ±5×10^8 ticks.
            Update();
        }

        public EnumAttribute<TimePerDivision> TimePerDivision { get; }

        public IntegerAttribute WindowOffset { get; }

        public DoubleAttribute WindowSize { get; }

        public IntegerAttribute DivisionCount { get; }

        public DoubleAttribute HorizontalDivisionsOnScreen { get; }

        public IntegerAttribute PixelsPerDivision { get; }

        public DoubleAttribute ThumbnailPixelWidth { get; }

        /// <summary>Gets or sets the duration of the record shown in seconds (that of the last acquisition).</summary>
        internal double RecordDuration { get; set; }

        internal double Seconds => MsoScales.Seconds(TimePerDivision.CurrentValue);

        /// <summary>
        /// Converts ticks to seconds: 5×10^8 ticks is 0.5 ms.
        /// </summary>
        internal double OffsetSeconds => WindowOffset.CurrentValue / TicksPerSecond;

        IEnumAttribute<TimePerDivision> ITiming.TimePerDivision => TimePerDivision;

        IIntegerAttribute ITiming.WindowOffset => WindowOffset;

        IDoubleAttribute ITiming.WindowSize => WindowSize;

        IIntegerAttribute ITiming.DivisionCount => DivisionCount;

        IDoubleAttribute ITiming.HorizontalDivisionsOnScreen => HorizontalDivisionsOnScreen;

        IIntegerAttribute ITiming.PixelsPerDivision => PixelsPerDivision;

        IDoubleAttribute ITiming.ThumbnailPixelWidth => ThumbnailPixelWidth;

        public double ConvertSecondsToTimeDivisions(double seconds, bool coerce = false, bool includeWindowOffset = false)
        {
            // For example, 250 µs at 100 µs per division is 2.5 divisions; with an offset of
            // 5×10^7 ticks (50 µs) it becomes 3.
            double divisions = (seconds + (includeWindowOffset ? OffsetSeconds : 0)) / Seconds;
            return coerce ? CoerceTimeDivisionsToHardwareBounds(divisions, includeWindowOffset) : divisions;
        }

        public double ConvertTimeDivisionsToSeconds(double divisions, bool coerce = false, bool includeWindowOffset = false)
        {
            divisions = coerce ? CoerceTimeDivisionsToHardwareBounds(divisions, includeWindowOffset) : divisions;
            // The inverse of ConvertSecondsToTimeDivisions, coercing the divisions before
            // converting.
            return divisions * Seconds - (includeWindowOffset ? OffsetSeconds : 0);
        }

        public double ConvertSecondsToCommonTBTicks(double seconds) => seconds * TicksPerSecond;

        public double ConvertTimeDivisionsToCommonTBTicks(double divisions) => ConvertSecondsToCommonTBTicks(divisions * Seconds);

        public double CoerceTimeDivisionsToHardwareBounds(double divisions, bool includeWindowOffset = false)
        {
            double shift = includeWindowOffset ? OffsetSeconds / Seconds : 0;
            // The lower bound is half the division count left of centre and the upper bound is the
            // 10 s maximum delay in divisions, both shifted by the offset. At 100 µs per division
            // with no offset the bounds are -5 and 100000.
            return Math.Clamp(divisions, -DivisionCount.CurrentValue / 2.0 + shift, MaximumDelay / Seconds + shift);
        }

        /// <summary>
        /// Gives a position in the record as a fraction of its width, with 0.5 at the record's
        /// centre: in a 1 ms record, 0.25 ms gives 0.75.
        /// </summary>
        public double TimeAsPercent(double seconds) => 0.5 + seconds / RecordDuration;

        public bool IsMouseInThumbnailZoomWindow(double percentFromLeft)
        {
            // The zoom window is WindowSize wide and centred on minus the offset.
            double half = WindowSize.CurrentValue / 2;
            return percentFromLeft >= TimeAsPercent(-OffsetSeconds - half) && percentFromLeft <= TimeAsPercent(-OffsetSeconds + half);
        }

        public double GetThumbnailToZoomRatio(double horizontalDivisionsOnScreen) =>
            RecordDuration / (horizontalDivisionsOnScreen * Seconds);

        public void GetPanRangeLimits(out double minimum, out double maximum)
        {
            // The remaining travel in divisions each way: with a range of ±5×10^8 ticks, an offset
            // of 0 and 100 µs per division, the limits are -5 and 5.
            minimum = (WindowOffset.Minimum - WindowOffset.CurrentValue) / TicksPerSecond / Seconds;
            maximum = (WindowOffset.Maximum - WindowOffset.CurrentValue) / TicksPerSecond / Seconds;
        }

        public bool TryPan(double divisions, out double remainder)
        {
            GetPanRangeLimits(out double minimum, out double maximum);
            // Whatever exceeds the range is returned as the remainder: a request of 7 with a limit
            // of 5 applies 5 and leaves 2.
            double applied = Math.Clamp(divisions, minimum, maximum);
            remainder = divisions - applied;
            long old = WindowOffset.CurrentValue;
            // The shift is rounded to whole ticks, and false is returned when nothing moved, for
            // example at the limit.
            UpdateWindowOffset(old + (long)Math.Round(ConvertTimeDivisionsToCommonTBTicks(applied)));
            return WindowOffset.CurrentValue != old;
        }

        public void UpdateWindowOffset(long ticks) => WindowOffset.CurrentValue = ticks;

        public void ZoomAroundTimeDivision(double centerDivisions, int steps)
        {
            double before = Seconds;
            // The index is clamped to the supported list, which holds all 31 values, so zooming
            // past either end stops at 1 ns or 10 s.
            int index = Math.Clamp((int)TimePerDivision.CurrentValue + steps, 0, TimePerDivision.SupportedEnumValuePairs.Count - 1);
            TimePerDivision.CurrentValue = (TimePerDivision)index;
            // Refreshes the window size for the new scale; the pan range keeps RecordDuration once
            // it is positive.
            Update();
            // Keeps the time under centerDivisions fixed: that time is d × seconds minus the
            // offset, so the offset grows by d × (new − old seconds). Zooming from 100 µs to 200
            // µs around division 2 adds 2×10^8 ticks.
            UpdateWindowOffset(WindowOffset.CurrentValue + (long)Math.Round(centerDivisions * (Seconds - before) * TicksPerSecond));
        }

        /// <summary>Brings the window size and the pan range up to date with the scale and the record.</summary>
        internal void Update()
        {
            // Only a missing record duration is defaulted; one that is already set is kept.
            if (RecordDuration <= 0)
            {
                RecordDuration = Seconds * DivisionCount.CurrentValue;
            }
            WindowSize.Update(Seconds * HorizontalDivisionsOnScreen.CurrentValue);
            // Truncated to whole ticks.
            long limit = (long)(RecordDuration / 2 * TicksPerSecond);
            WindowOffset.SetRange(-limit, limit);
        }
    }
}
