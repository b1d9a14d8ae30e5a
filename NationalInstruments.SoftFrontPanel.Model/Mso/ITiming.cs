namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>
    /// The timebase and the displayed window. Times are in seconds from the centre of the record; positions are in
    /// divisions from the centre of the screen. The window centre lies <see cref="WindowOffset"/> before the record
    /// centre, so a time t shows at (t + offset) / time per division.
    /// </summary>
    public partial interface ITiming
    {
        IEnumAttribute<TimePerDivision> TimePerDivision { get; }

        /// <summary>Gets the pan of the window in common timebase ticks.</summary>
        IIntegerAttribute WindowOffset { get; }

        /// <summary>Gets the duration of the window in seconds.</summary>
        IDoubleAttribute WindowSize { get; }

        /// <summary>Gets the number of divisions the record spans (even).</summary>
        IIntegerAttribute DivisionCount { get; }

        IDoubleAttribute HorizontalDivisionsOnScreen { get; }

        IIntegerAttribute PixelsPerDivision { get; }

        IDoubleAttribute ThumbnailPixelWidth { get; }

        double ConvertSecondsToTimeDivisions(double seconds, bool coerce = false, bool includeWindowOffset = false);

        double ConvertTimeDivisionsToSeconds(double divisions, bool coerce = false, bool includeWindowOffset = false);

        double ConvertSecondsToCommonTBTicks(double seconds);

        double ConvertTimeDivisionsToCommonTBTicks(double divisions);

        /// <summary>Coerces a trigger position in divisions between the end of the record and the longest delay.</summary>
        double CoerceTimeDivisionsToHardwareBounds(double divisions, bool includeWindowOffset = false);

        /// <summary>Gets where a time lies in the record, from 0 (start) to 1 (end).</summary>
        double TimeAsPercent(double seconds);

        bool IsMouseInThumbnailZoomWindow(double percentFromLeft);

        /// <summary>Gets how many main-graph divisions one thumbnail division spans.</summary>
        double GetThumbnailToZoomRatio(double horizontalDivisionsOnScreen);

        /// <summary>Gets how far, in divisions, the window may pan either way.</summary>
        void GetPanRangeLimits(out double minimum, out double maximum);

        /// <summary>Pans the window; false when it could not move. The part that did not fit is returned.</summary>
        bool TryPan(double divisions, out double remainder);

        void UpdateWindowOffset(long ticks);

        /// <summary>Changes the time per division by <paramref name="steps"/>, keeping the time at a position in place.</summary>
        void ZoomAroundTimeDivision(double centerDivisions, int steps);
    }
}
