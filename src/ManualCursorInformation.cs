/*
 * Drives one manual cursor: a horizontal and a vertical handle move the graph marker, while the
 * cursor model stores time and voltage. Handle moves update the marker at once through the
 * constructor's subscriptions. UpdateModelFromCursorHandles writes both handle positions to the
 * model and then reads the model back into the handles. UpdateIndicator shows the model's time and
 * voltage in a format chosen by the cursor's channel type. Snap targets are produced only for
 * voltage-domain cursors on an XY channel whose two sources both hold samples.
 */
using System.Collections.Generic;
using System.Windows;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed class ManualCursorInformation : CursorInformation
    {
        private readonly Handle verticalHandle;
        private readonly Handle horizontalHandle;
        private readonly IManualCursor modelManualCursor;
        /// <summary>
        /// A single shared format object, chosen in UpdateIndicator for XY channels, labels the two
        /// values with the X and Y format strings.
        /// </summary>
        private static readonly ICursorIndicatorFormat XYCursorIndicatorFormat = new ManualCursorXYIndicatorFormat();

        private sealed class ManualCursorXYIndicatorFormat : ICursorIndicatorFormat
        {
            string ICursorIndicatorFormat.FirstValueFormat
            {
                get { return Strings.XCursorIndicatorFormat; }
            }

            string ICursorIndicatorFormat.SecondValueFormat
            {
                get { return Strings.YCursorIndicatorFormat; }
            }
        }

        internal ManualCursorInformation(
            MsoInstrumentView view,
            IMsoInstrument instrument,
            CursorIndicator indicator,
            Handle horizontalHandle,
            Handle verticalHandle,
            IManualCursor modelManualCursor,
            GraphPositionRenderer graphCursor,
            FrameworkElement thumbnailIndicator,
            IDictionary<CursorTerminalName, IMsoAnalogChannel> channelForTerminalName,
            IDictionary<IChannel, IPlotInformation> plotForChannel,
            IDivisionInformation divisionInformation,
            FrameworkElement offscreenIndicatorLeft,
            FrameworkElement offscreenIndicatorRight,
            FrameworkElement offscreenIndicatorBottom,
            FrameworkElement offscreenIndicatorTop)
            : base(view, instrument, indicator, graphCursor, offscreenIndicatorLeft, offscreenIndicatorRight, offscreenIndicatorBottom, offscreenIndicatorTop, modelManualCursor, channelForTerminalName, new Handle[] {horizontalHandle, verticalHandle}, divisionInformation)
        {
            this.verticalHandle = verticalHandle;
            this.horizontalHandle = horizontalHandle;
            this.modelManualCursor = modelManualCursor;

            // These lambdas keep the marker's relative Y and X in step with the vertical and
            // horizontal handles on every move.
            verticalHandle.PositionChanged += (s, e) => GraphCursor.RelativeY = this.verticalHandle.RelativePosition;
            horizontalHandle.PositionChanged += (s, e) => GraphCursor.RelativeX = this.horizontalHandle.RelativePosition;
        }

        internal override void UpdateModelFromCursorHandles()
        {
            UpdateModelFromHorizontalCursorHandle(horizontalHandle);
            UpdateModelFromVerticalCursorHandle(verticalHandle);
            // Reading the model back after writing lets the handles show whatever value the model
            // ended up holding.
            UpdateCursorFromModel();
        }

        internal override void ResetCursorPosition()
        {
            modelManualCursor.Reset();
        }

        internal override void UpdateIndicator()
        {
            // Any channel that is not an IMsoXYChannel, including a null one, gets the
            // value-with-subordinate format.
            Indicator.FormatInformation = AnalogChannelForCursor is IMsoXYChannel ? XYCursorIndicatorFormat : CursorIndicator.ValueWithSubordinateFormat;
            Indicator.UpdateValues(modelManualCursor.Time, modelManualCursor.Voltage);
        }

        internal override void UpdateCursorFromModel()
        {
            UpdateHorizontalCursorHandleFromModel(horizontalHandle);
            UpdateVerticalCursorHandleFromModel(verticalHandle);
        }

        protected override void UpdateModelTime(double coercedTime)
        {
            modelManualCursor.UpdateTime(coercedTime);
        }

        protected override void UpdateModelFrequency(double coercedFrequency)
        {
            modelManualCursor.UpdateFrequency(coercedFrequency);
        }

        protected override double GetModelTimeInSeconds()
        {
            return modelManualCursor.Time.CurrentValue;
        }

        protected override void CalculateRelativeSnapPointsAndLines(out Point[] points,
            out double[] verticalLines,
            out double[] horizontalLines)
        {
            if (IsVoltageDomainCursor)
            {

                // The cast throws InvalidCastException if a voltage-domain cursor's channel is not
                // an XY channel.
                var xyChannel = (IMsoXYChannel)AnalogChannelForCursor;

                // Both sources need samples; for example, 1000 X samples and 0 Y samples fall
                // through to the empty result.
                var sourceHasData = xyChannel.XSource.Channel.Data.Samples.Length > 0 &&
                                    xyChannel.YSource.Channel.Data.Samples.Length > 0;

                if (sourceHasData)
                {
                    // The out arguments here come in horizontal-then-vertical order, the reverse
                    // of this method's own parameters.
                    CursorUtility.CalculateRelativeSnapLines(xyChannel,
                        DivisionInformation.HorizontalDivisionsOnScreen,
                        DivisionInformation.VerticalDivisionsOnScreen,
                        out horizontalLines,
                        out verticalLines);
                    points = CursorUtility.CalculateRelativeSnapPoints(xyChannel, DivisionInformation.HorizontalDivisionsOnScreen,
                    DivisionInformation.VerticalDivisionsOnScreen);
                    return;
                }
            }

            CreateEmptySnapPointsAndLines(out points, out verticalLines, out horizontalLines);
        }

        protected override bool CursorLineCanBeDragged(LineRendererOrientation lineOrientation)
        {
            // Manual cursor lines can be dragged in either orientation.
            return true;
        }
    }
}
