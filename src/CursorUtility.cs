using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using NationalInstruments.SoftFrontPanel.Model;


namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Computes cursor snap targets and pan choices in graph coordinates normalized so 0 and 1 are
    /// the graph edges and 0.5 is the center.
    /// </summary>
    internal static class CursorUtility
    {
        /// <summary>
        /// Returns the points whose X or Y is a data extreme. It is empty when either source has no
        /// samples, so the callers never index into an empty array.
        /// </summary>
        internal static Point[] CalculateRelativeSnapPoints(IMsoXYChannel channel, double horizontalDivisionsOnScreen, double verticalDivisionsOnScreen)
        {
            // don't try to snap to points with Zero Span
            if ((channel.XSource.Channel.Data.Samples.Length == 0) || (channel.YSource.Channel.Data.Samples.Length == 0))
            {
                return new Point[0];
            }

            // Triple-stride data interleaves x, min y and max y in each triple, so the
            // single-stride scan would treat min and max y values as separate samples.
            if (channel.Data.SampleStride.CurrentValue == SampleStride.Stride3)
            {
                return CalculateRelativeSnapPointsForTripleStride(channel, horizontalDivisionsOnScreen, verticalDivisionsOnScreen);
            }

            return CalculateRelativeSnapPointsForSingleStride(channel, horizontalDivisionsOnScreen, verticalDivisionsOnScreen);
        }

        /// <summary>
        /// Each output array always holds exactly one line, the channel's zero position. Example:
        /// offset 1 with 8 divisions gives (1 + 4) / 8 = 0.625, and offset 0 gives 0.5.
        /// </summary>
        internal static void CalculateRelativeSnapLines(IMsoXYChannel channel, double horizontalDivisionsOnScreen, double verticalDivisionsOnScreen, out double[] horizontalLines, out double[] verticalLines)
        {
            // Divide the vertical divisions offest to normalize it between 0 and 1 regardless of how many divs on screen there are.
            // For the horizontal lines, normalize it by vertical divisions on screen (which controls the Y axis. 
            var relativeVerticalOffset = channel.VerticalDivisionsOffset.CurrentValue;
            horizontalLines = new[] { (relativeVerticalOffset + (verticalDivisionsOnScreen / 2)) / verticalDivisionsOnScreen };

            // Vertical lines lie at the middle of a channel in an XY graph, otherwise should be the offset position.
            // Divide the horizontal divisions offset to normalize it between 0 and 1 regardless of how many divs on screen there are 
            var relativeHorizontalOffset = channel.HorizontalDivisionsOffset.CurrentValue;
            verticalLines = new[] { (relativeHorizontalOffset + (horizontalDivisionsOnScreen / 2)) / horizontalDivisionsOnScreen };
        }

        internal static Point CoerceRelativePointToSnapPointsAndLines(
            Point relativePoint,
            Point[] relativeSnapPoints,
            double[] relativeHorizontalSnapLines,
            double[] relativeVerticalSnapLines,
            double absoluteGraphWidth,
            double absoluteGraphHeight,
            double absoluteHorizontalSnapDistance,
            double absoluteVerticalSnapDistance)
        {
            // If there aren't any snap candidates, then no work is necessary
            if ((relativeSnapPoints.Length == 0) &&
                (relativeHorizontalSnapLines.Length == 0) &&
                (relativeVerticalSnapLines.Length == 0))
            {
                return relativePoint;
            }

            // Convert absolute measurements to relative measurements
            var relativeHorizontalSnapDistance = absoluteHorizontalSnapDistance / absoluteGraphWidth;
            var relativeVerticalSnapDistance = absoluteVerticalSnapDistance / absoluteGraphHeight;

            // Create an array containing the distances from the input point to the snap candidate points.
            // Note that not all snap candidate points are close enough to the input point to qualify as
            // possible snap candidate points. Any point which is determined not close enough to the
            // input point will have it's distance from the input point arbitrarily set as double.MaxValue
            // in the snap candidate points distance array.
            var snapCandidatePointsDistanceArray = new double[relativeSnapPoints.Length];
            for (var i = 0; i < relativeSnapPoints.Length; i++)
            {
                var snapPoint = relativeSnapPoints[i];

                var absoluteRelativeXDifference = Math.Abs(relativePoint.X - snapPoint.X);
                var absoluteRelativeYDifference = Math.Abs(relativePoint.Y - snapPoint.Y);

                // Only consider snap points which lie within the snap distance threshold for this channel
                if ((absoluteRelativeXDifference > relativeHorizontalSnapDistance) ||
                    (absoluteRelativeYDifference > relativeVerticalSnapDistance))
                {
                    // double.MaxValue marks a point as out of range. The selection below never
                    // returns an entry holding it.
                    snapCandidatePointsDistanceArray[i] = double.MaxValue;
                    continue;
                }

                // Use the Distance Formula to calculate distance between input point and this snap candidate point
                snapCandidatePointsDistanceArray[i] =
                    Math.Sqrt(Math.Pow(absoluteRelativeXDifference, 2) + Math.Pow(absoluteRelativeYDifference, 2));
            }

            // The array has zero length when only snap lines were supplied, and the code falls
            // through to the line checks.
            if (snapCandidatePointsDistanceArray.Length > 0)
            {
                // Find the snap candidate point with the shortest distance from the input point
                var minimumSnapCandidatePointDistance = snapCandidatePointsDistanceArray[0];
                var shortestSnapCandidatePointArrayIndex = 0;

                for (var i = 1; i < snapCandidatePointsDistanceArray.Length; i++)
                {
                    // A strict comparison keeps the earliest of equally distant points.
                    if (snapCandidatePointsDistanceArray[i] < minimumSnapCandidatePointDistance)
                    {
                        minimumSnapCandidatePointDistance = snapCandidatePointsDistanceArray[i];
                        shortestSnapCandidatePointArrayIndex = i;
                    }
                }

                // Guarantee that the smallest distance snap point found on this channel is actually a point except
                // for the double.MaxValue (which signifies that it wasn't close enough to the input point).
                // It is possible for all snap candidate point distances to be double.MaxValues, in which case this
                // will not trigger for the channel and will allow a different fall-through in case Snap Lines is enabled
                // for this channel.
                if (minimumSnapCandidatePointDistance != double.MaxValue)
                {
                    return relativeSnapPoints[shortestSnapCandidatePointArrayIndex];
                }
            }

            // A snap point always wins over the lines. When none is in range, each axis snaps
            // independently, so the result may move in X only, Y only, both or neither.
            var closestSnapLineOrPoint = relativePoint;

            // Snap to the vertical snap line is there are any, are within the distance of input point and are closer
            if (relativeVerticalSnapLines.Length != 0)
            {
                // Only the first entry is used, which matches the single line produced by
                // CalculateRelativeSnapLines.
                var verticalSnapLine = relativeVerticalSnapLines[0];
                if (Math.Abs(verticalSnapLine - relativePoint.X) <= relativeHorizontalSnapDistance)
                {
                    closestSnapLineOrPoint.X = verticalSnapLine;
                }
            }

            // Snap to the horizontal snap line is there are any, are within the distance of input point and are closer
            if (relativeHorizontalSnapLines.Length != 0)
            {
                var horizontalSnapLine = relativeHorizontalSnapLines[0];
                if (Math.Abs(horizontalSnapLine - relativePoint.Y) <= relativeVerticalSnapDistance)
                {
                    closestSnapLineOrPoint.Y = horizontalSnapLine;
                }
            }

            return new Point(closestSnapLineOrPoint.X, closestSnapLineOrPoint.Y);
        }

        /// <summary>
        /// Example: 2 V at 0.5 V/div with an offset of 1 gives 2 / 0.5 + 1 = 5 divisions.
        /// </summary>
        internal static double GetHorizontalPositionInDivisionsForVoltage(double voltage, IMsoXYChannel xyChannel)
        {
            var horizontalVoltsPerDivision = xyChannel.HorizontalVoltsPerDivisionAsDouble;
            var horizontalDivisionsOffset = xyChannel.HorizontalDivisionsOffset.CurrentValue;
            return voltage / horizontalVoltsPerDivision + horizontalDivisionsOffset;
        }

        /// <summary>
        /// A None result always carries NaN as its distance. A Center result uses the Euclidean
        /// distance, for example 3 and 4 give 5.
        /// </summary>
        internal static CursorPanInformation CreatePanInformation(
            bool cursorLinesVisible,
            bool horizontalPan,
            bool verticalPan,
            double horizontalDistance,
            double verticalDistance,
            MonitorMode instrumentMode)
        {
            // Cursor Panning can only take effect when the Cursor Lines are visible, else set the CursorPanType as None to indicate no Pan. Cursor Panning can't be currently done in Calibrate Mode
            if (!cursorLinesVisible || instrumentMode == MonitorMode.Calibrate)
            {
                return new CursorPanInformation(CursorPanType.None, double.NaN);
            }

            if (horizontalPan && verticalPan)
            {
                return new CursorPanInformation(
                       CursorPanType.Center,
                       Math.Sqrt(Math.Pow(horizontalDistance, 2) + Math.Pow(verticalDistance, 2)));
            }

            if (horizontalPan)
            {
                // A horizontal-only pan is reported as the vertical line and measured by
                // horizontalDistance. A vertical-only pan maps the other way.
                return new CursorPanInformation(CursorPanType.VerticallLine, horizontalDistance);
            }

            if (verticalPan)
            {
                return new CursorPanInformation(CursorPanType.HorizontalLine, verticalDistance);
            }

            return new CursorPanInformation(CursorPanType.None, double.NaN);
        }

        /// <summary>
        /// Returns -1 for an empty list or one holding only None entries. Otherwise it returns the
        /// index into cursorPanInformationList.
        /// </summary>
        internal static int GetPannedCursorInformationIndex(IList<CursorPanInformation> cursorPanInformationList)
        {
            // This is the foundation of choosing which candidate should be panned. The logic here basically
            // selects the candidate with the shortest distance and prefers the Center panning candidate.
            // If no Center panning candidate exists, then whichever horizontal/vertical line candidate has
            // the shortest distance is chosen. If the smallest distance candidate is Center panning candidate,
            // but another line candidate exists and has the same distance, the center panning candidate is preferred.
            //
            // If all candidates have a double.MaxValue distance, the CursorPanType is set to None and the
            // this method will return an index of -1. 

            var pannedCursorInformationIndex = -1;
            var selectedCursorPanType = CursorPanType.None;
            var selectedCursorPanDistance = double.MaxValue;
            for (var i = 0; i < cursorPanInformationList.Count; i++)
            {
                var cursorPanInformation = cursorPanInformationList[i];
                var cursorPanType = cursorPanInformation.PanType;
                var cursorPanDistance = cursorPanInformation.Distance;

                // A Center entry displaces any line candidate even when it is farther away. Among
                // Center entries, only a strictly smaller distance replaces the current one, so
                // the earliest of equal entries stays.
                var shouldUpdateCandidateForPannedCursor =
                    cursorPanType == CursorPanType.Center &&
                    (cursorPanDistance < selectedCursorPanDistance ||
                     selectedCursorPanType != CursorPanType.Center);
                // Line entries can never displace a Center entry. None entries fail both type
                // tests and are never chosen.
                shouldUpdateCandidateForPannedCursor |=
                    (cursorPanType == CursorPanType.HorizontalLine ||
                     cursorPanType == CursorPanType.VerticallLine) &&
                    selectedCursorPanType != CursorPanType.Center &&
                    cursorPanDistance < selectedCursorPanDistance;

                if (!shouldUpdateCandidateForPannedCursor)
                {
                    continue;
                }

                // This channel is the current candidate for the cursor to pan.
                pannedCursorInformationIndex = i;
                selectedCursorPanType = cursorPanType;
                selectedCursorPanDistance = cursorPanDistance;
            }

            return pannedCursorInformationIndex;
        }

        /// <summary>
        /// X and Y samples are paired by index. The Y loop reads xSamples with the Y index, so it
        /// relies on X having at least as many samples as Y.
        /// </summary>
        private static Point[] CalculateRelativeSnapPointsForSingleStride(IMsoXYChannel channel, double horizontalDivisionsOnScreen, double verticalDivisionsOnScreen)
        {
            var maximumYValue = channel.YSource.Channel.Data.Samples.MaximumValueInArray;
            var minimumYValue = channel.YSource.Channel.Data.Samples.MinimumValueInArray;
            var maximumXValue = channel.XSource.Channel.Data.Samples.MaximumValueInArray;
            var minimumXValue = channel.XSource.Channel.Data.Samples.MinimumValueInArray;

            // Needed to check arrays bounds.
            var xSamplesLength = channel.XSource.Channel.Data.Samples.Length;
            var ySamplesLength = channel.YSource.Channel.Data.Samples.Length;

            var xSamples = channel.XSource.Channel.Data.Samples.CurrentValue;
            var ySamples = channel.YSource.Channel.Data.Samples.CurrentValue;

            var relativeSnapPoints = new List<Point>();

            for (var i = 0; i < xSamplesLength; i++)
            {
                // Every sample equal to an extreme adds a point, so a flat peak yields many
                // points. A sample that is both an X and a Y extreme is added twice.
                if ((xSamples[i] == maximumXValue) || (xSamples[i] == minimumXValue))
                {
                    relativeSnapPoints.Add(
                        RelativePointFromAbsoluteValues(
                            channel,
                            xSamples[i],
                            ySamples[i],
                            horizontalDivisionsOnScreen,
                            verticalDivisionsOnScreen));
                }
            }

            // Compute snap points on the Y axis for observed data values
            for (var i = 0; i < ySamplesLength; i++)
            {
                if ((ySamples[i] == maximumYValue) || (ySamples[i] == minimumYValue))
                {
                    relativeSnapPoints.Add(
                        RelativePointFromAbsoluteValues(
                            channel,
                            xSamples[i],
                            ySamples[i],
                            horizontalDivisionsOnScreen,
                            verticalDivisionsOnScreen));
                }
            }

            return relativeSnapPoints.ToArray();
        }

        private static Point RelativePointFromAbsoluteValues(IMsoXYChannel channel, double absoluteXValue, double absoluteYValue, double horizontalDivisionsOnScreen, double verticalDivisionsOnScreen)
        {
            return new Point(
                CalculateRelativeXPosition(channel, absoluteXValue, horizontalDivisionsOnScreen),
                CalculateRelativeYPosition(channel, absoluteYValue, verticalDivisionsOnScreen));
        }

        /// <summary>
        /// Reads ySamples[2] before any length check, so Y needs at least one full triple. X uses
        /// the same triple layout, since x is read back at i - 1 and i - 2.
        /// </summary>
        private static Point[] CalculateRelativeSnapPointsForTripleStride(IMsoXYChannel channel, double horizontalDivisionsOnScreen, double verticalDivisionsOnScreen)
        {
            // Note: Each sample triple holds the x value at its first index, the minimum y value
            // at its second index and the maximum y value at its third index.

            var xSamples = channel.XSource.Channel.Data.Samples.CurrentValue;
            var ySamples = channel.YSource.Channel.Data.Samples.CurrentValue;

            // Initialize the maximum y value with index 2
            var maximumYValue = ySamples[2];

            // Initialize the minimum y value with index 1
            var minimumYValue = ySamples[1];

            // Initialize the maximum and minimum x values with index 0
            var maximumXValue = xSamples[0];
            var minimumXValue = xSamples[0];

            // Needed to check arrays bounds.
            var xSamplesLength = channel.XSource.Channel.Data.Samples.Length;
            var ySamplesLength = channel.YSource.Channel.Data.Samples.Length;

            // Compute the minimum and maximum x values
            for (var i = 0; i < xSamplesLength; i += 3)
            {
                var currentXValue = xSamples[i];
                // Both extremes start at the first x, so no single value can need to update both,
                // and the else-if skips nothing.
                if (currentXValue > maximumXValue)
                {
                    maximumXValue = currentXValue;
                }
                else if (currentXValue < minimumXValue)
                {
                    minimumXValue = currentXValue;
                }
            }

            // Find Minimum YValue
            for (var i = 1; i < ySamplesLength; i += 3)
            {
                if (ySamples[i] < minimumYValue)
                {
                    minimumYValue = ySamples[i];
                }
            }

            // Find Max YValue
            for (var i = 2; i < ySamplesLength; i += 3)
            {
                if (ySamples[i] > maximumYValue)
                {
                    maximumYValue = ySamples[i];
                }
            }

            // Compute relative snap points from the min and max x values
            var relativeSnapPoints = new List<Point>();
            for (var i = 0; i < xSamplesLength; i += 3)
            {
                var currentXSample = xSamples[i];
                // An extreme x adds two points, one at the triple's min y and one at its max y.
                if (currentXSample == maximumXValue || currentXSample == minimumXValue)
                {
                    relativeSnapPoints.Add(
                        RelativePointFromAbsoluteValues(
                            channel,
                            currentXSample,
                            ySamples[i + 1],
                            horizontalDivisionsOnScreen,
                            verticalDivisionsOnScreen));

                    relativeSnapPoints.Add(
                        RelativePointFromAbsoluteValues(
                            channel,
                            currentXSample,
                            ySamples[i + 2],
                            horizontalDivisionsOnScreen,
                            verticalDivisionsOnScreen));
                }
            }

            // Compute relative snap points from the min y values
            for (var i = 1; i < ySamplesLength; i += 3)
            {
                if (ySamples[i] == minimumYValue)
                {
                    relativeSnapPoints.Add(
                        RelativePointFromAbsoluteValues(
                            channel,
                            xSamples[i - 1],
                            ySamples[i],
                            horizontalDivisionsOnScreen,
                            verticalDivisionsOnScreen));
                }
            }

            // Compute snap relative points from the max y values
            for (var i = 2; i < ySamplesLength; i += 3)
            {
                if (ySamples[i] == maximumYValue)
                {
                    relativeSnapPoints.Add(
                        RelativePointFromAbsoluteValues(
                            channel,
                            xSamples[i - 2],
                            ySamples[i],
                            horizontalDivisionsOnScreen,
                            verticalDivisionsOnScreen));
                }
            }

            return relativeSnapPoints.ToArray();
        }

        /// <summary>
        /// Shifts by half the screen so that position 0 maps to 0.5. With 8 divisions, -4 maps to 0
        /// and 4 maps to 1, and values outside 0..1 are off screen.
        /// </summary>
        private static double CalculateRelativeXPosition(IMsoXYChannel xyChannel, double voltage, double horizontalDivisionsOnScreen)
        {
            var position = GetHorizontalPositionInDivisionsForVoltage(voltage, xyChannel);
            var divisions = horizontalDivisionsOnScreen;

            return (position + (divisions / 2)) / divisions;
        }

        private static double CalculateRelativeYPosition(IMsoXYChannel xyChannel, double voltage, double verticalDivisionsOnScreen)
        {
            var divisions = verticalDivisionsOnScreen;
            // Y converts volts through the channel itself rather than a volts-per-division value.
            // The half-screen shift matches the X mapping.
            var position = xyChannel.VerticalDivisionsOffset.CurrentValue + xyChannel.ConvertVoltsToDivisions(voltage) + (divisions / 2);
            return position / divisions;
        }
    }
}
