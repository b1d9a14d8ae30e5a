/*
 * Keeps one scope cursor in sync between the graph drawing, its drag handles and the model cursor.
 * The horizontal axis is handled by one of three strategies, chosen from the cursor's terminal:
 * Math means frequency, ArbFunctionGenerator means XY voltage, and anything else means time. Each
 * strategy converts between horizontal divisions and the model value in both directions. A drag
 * starts in ReceiveMouseDown, which records which axes are grabbed. ReceiveMouseMove turns pixels
 * into relative coordinates, snaps them when both axes are grabbed, converts them to divisions
 * from center and writes the model, which then refreshes the drawing through
 * UpdateCursorFromModel. Handle off-screen events drive the four edge indicators.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    using AnalogChannelByTerminalDictionary = IDictionary<Model.CursorTerminalName, 
        Model.IMsoAnalogChannel>;

    /// <summary>
    /// Subclasses supply how the model is read and written, the snap geometry and which cursor
    /// lines may be dragged; this base class does the coordinate math and the mouse handling.
    /// </summary>
    internal abstract class CursorInformation
    {
        /// <summary>
        /// Strategies hold no state and receive the cursor on every call, so each cursor can keep
        /// one instance per domain and switch between them as the terminal changes.
        /// </summary>
        private abstract class DomainStrategy
        {
            internal abstract double GetHorizontalPositionInDivisionsFromModel(
                CursorInformation cursorInformation);
            internal abstract double GetHorizontalPositionInDivisionsFromValue(
                CursorInformation cursorInformation, double horizontalValue);
            internal abstract void UpdateModelCursorFromHorizontalDivisions(CursorInformation cursorInformation, 
                double horizontalDivisions);
        }

        private sealed class TimeDomainStrategy : DomainStrategy
        {
            internal override double GetHorizontalPositionInDivisionsFromModel(
                CursorInformation cursorInformation)
            {
                // The time is measured from the trigger delay indicator rather than from the
                // trigger itself, which matches how ConvertTimeDivisionsToSecondsFromTrigger adds
                // that delay back.
                double timeFromCenter = cursorInformation.TimeFromCenter;
                return GetHorizontalPositionInDivisionsFromValue(cursorInformation, timeFromCenter);
            }

            internal override double GetHorizontalPositionInDivisionsFromValue(
                CursorInformation cursorInformation, double horizontalValue)
            {
                // This is the inverse of the instrument timing conversion used in
                // ConvertTimeDivisionsToSecondsFromTrigger, and it is called with the same two
                // flag arguments so that a round trip returns the same position.
                return cursorInformation.Instrument.Timing.ConvertSecondsToTimeDivisions(horizontalValue, 
                    false, true);
            }

            internal override void UpdateModelCursorFromHorizontalDivisions(CursorInformation cursorInformation, 
                double horizontalDivisions)
            {
                cursorInformation.UpdateModelTime(
                    cursorInformation.ConvertTimeDivisionsToSecondsFromTrigger(horizontalDivisions));
            }
        }

        private sealed class FrequencyDomainStrategy : DomainStrategy
        {
            internal override double GetHorizontalPositionInDivisionsFromModel(
                CursorInformation cursorInformation)
            {
                return GetHorizontalPositionInDivisionsFromValue(cursorInformation,
                    cursorInformation.GetModelFrequencyInHertz());
            }

            internal override double GetHorizontalPositionInDivisionsFromValue(
                CursorInformation cursorInformation, double horizontalValue)
            {
                // The cast assumes the channel mapped to the Math terminal is an FFT channel; any
                // other channel type throws InvalidCastException here.
                IMsoAnalogFftChannel fftChannel = (IMsoAnalogFftChannel)cursorInformation.AnalogChannelForCursor;
                double frequencyPerDivision = fftChannel.FftParameters.FrequencyPerDivision.CurrentValue;
                double centerFrequency = fftChannel.FftParameters.CenterFrequency.CurrentValue;
                // Divisions are counted from the center frequency, for example a value of 1250 Hz
                // with a 1000 Hz center and 100 Hz per division gives 2.5 divisions.
                return (horizontalValue - centerFrequency) / frequencyPerDivision;
            }

            internal override void UpdateModelCursorFromHorizontalDivisions(CursorInformation cursorInformation, 
                double horizontalDivisions)
            {
                IMsoAnalogFftChannel fftChannel = (IMsoAnalogFftChannel)cursorInformation.AnalogChannelForCursor;
                double frequencyPerDivision = fftChannel.FftParameters.FrequencyPerDivision.CurrentValue;
                double centerFrequency = fftChannel.FftParameters.CenterFrequency.CurrentValue;
                // This is the inverse of the conversion above: 2.5 divisions times 100 Hz plus a
                // 1000 Hz center gives 1250 Hz.
                double frequency = horizontalDivisions * frequencyPerDivision + centerFrequency;
                // The frequency is rounded to three decimal places, so 1234.56789 is stored as
                // 1234.568.
                frequency = Math.Round(frequency, 3, MidpointRounding.AwayFromZero);
                cursorInformation.UpdateModelFrequency(frequency);
            }
        }

        private sealed class VoltageDomainStrategy : DomainStrategy
        {
            internal override double GetHorizontalPositionInDivisionsFromModel(
                CursorInformation cursorInformation)
            {
                // In the XY domain the model's time value holds the horizontal voltage, so it is
                // read through GetModelTimeInSeconds.
                return GetHorizontalPositionInDivisionsFromValue(cursorInformation,
                    cursorInformation.GetModelTimeInSeconds());
            }

            internal override double GetHorizontalPositionInDivisionsFromValue(
                CursorInformation cursorInformation, double horizontalValue)
            {
                return CursorUtility.GetHorizontalPositionInDivisionsForVoltage(horizontalValue,
                    (IMsoXYChannel)cursorInformation.AnalogChannelForCursor);
            }

            internal override void UpdateModelCursorFromHorizontalDivisions(CursorInformation cursorInformation, 
                double horizontalDivisions)
            {
                IMsoXYChannel xyChannel = (IMsoXYChannel)cursorInformation.AnalogChannelForCursor;
                double horizontalVoltsPerDivision = xyChannel.HorizontalVoltsPerDivisionAsDouble;
                double horizontalDivisionsOffset = xyChannel.HorizontalDivisionsOffset.CurrentValue;
                // The offset is subtracted in divisions before scaling, for example 3 divisions
                // with an offset of 1 at 0.5 V per division gives 1.0, which is stored through
                // UpdateModelTime.
                double timeDifferenceInSeconds = 
                    horizontalDivisions * horizontalVoltsPerDivision - 
                    horizontalDivisionsOffset * horizontalVoltsPerDivision;
                cursorInformation.UpdateModelTime(timeDifferenceInSeconds);
            }
        }

        private const int FrequencyDigits = 3;
        /// <summary>
        /// A cursor line can be grabbed when the pointer is less than 8 pixels from it, measured
        /// across the line.
        /// </summary>
        private const double CursorLineGrabDistanceAbsolute = 8.0;
        /// <summary>
        /// While snapping, a point is pulled to a snap target within 11 pixels on either axis.
        /// </summary>
        private const double SnapDistanceAbsolute = 11.0;
        /// <summary>
        /// All three strategies are created up front, and ActiveDomainStrategy picks one on every
        /// use, so a change of terminal takes effect right away.
        /// </summary>
        private readonly DomainStrategy timeDomainStrategy = new TimeDomainStrategy();
        private readonly DomainStrategy frequencyDomainStrategy = new FrequencyDomainStrategy();
        private readonly DomainStrategy voltageDomainStrategy = new VoltageDomainStrategy();
        private readonly IMsoInstrument instrument;
        private readonly MsoInstrumentView view;
        private readonly CursorIndicator indicator;
        private readonly FrameworkElement offscreenIndicatorLeft;
        private readonly FrameworkElement offscreenIndicatorRight;
        private readonly FrameworkElement offscreenIndicatorBottom;
        private readonly FrameworkElement offscreenIndicatorTop;
        private readonly ICursor modelCursor;
        /// <summary>
        /// These two flags name the direction of movement: horizontal is set when the vertical line
        /// is grabbed, and vertical is set when the horizontal line is grabbed.
        /// </summary>
        private bool handlingHorizontalMouseDrag;
        private bool handlingVerticalMouseDrag;
        /// <summary>
        /// These snap caches are filled only when a drag grabs both lines, and until then they stay
        /// null.
        /// </summary>
        private Point[] snapPoints;
        private double[] horizontalSnapLines;
        private double[] verticalSnapLines;

        protected CursorInformation(MsoInstrumentView view, IMsoInstrument instrument,
            CursorIndicator indicator, GraphPositionRenderer graphCursor, 
            FrameworkElement offscreenIndicatorLeft, FrameworkElement offscreenIndicatorRight, 
            FrameworkElement offscreenIndicatorBottom, FrameworkElement offscreenIndicatorTop, 
            ICursor modelCursor, AnalogChannelByTerminalDictionary channelForTerminalName, 
            IEnumerable<Handle> handles, IDivisionInformation divisionInformation)
        {
            this.instrument = instrument;
            this.view = view;
            this.indicator = indicator;
            this.GraphCursor = graphCursor;
            this.offscreenIndicatorLeft = offscreenIndicatorLeft;
            this.offscreenIndicatorRight = offscreenIndicatorRight;
            this.offscreenIndicatorTop = offscreenIndicatorTop;
            this.offscreenIndicatorBottom = offscreenIndicatorBottom;
            this.Handles = handles;
            this.modelCursor = modelCursor;
            this.ChannelForTerminalName = channelForTerminalName;
            this.DivisionInformation = divisionInformation;

            // Any handle that changes its off-screen state makes all four edge indicators be
            // recomputed.
            foreach (Handle handle in this.Handles)
            {
                handle.OffScreenChanged += this.OnHandleOffScreenChanged;
            }
        }
        protected IEnumerable<Handle> Handles { get; private set; }
        protected IMsoInstrument Instrument { get { return instrument; } }
        protected MsoInstrumentView View { get { return view; } }
        protected CursorIndicator Indicator { get { return indicator; } }
        protected bool IsFrequencyDomainCursor
        {
            get
            {
                // The Math terminal marks the cursor as a frequency cursor.
                return modelCursor.Terminal.CurrentValue == CursorTerminalName.Math;
            }
        }
        protected bool IsVoltageDomainCursor
        {
            get
            {
                return modelCursor.Terminal.CurrentValue == CursorTerminalName.ArbFunctionGenerator;
            }
        }
        /// <summary>
        /// The time domain is the fallback for every terminal other than Math and
        /// ArbFunctionGenerator.
        /// </summary>
        protected bool IsTimeDomainCursor { get { return !IsFrequencyDomainCursor && !IsVoltageDomainCursor; } }
        protected double TimeFromCenter
        {
            get
            {
                return GetModelTimeInSeconds() - Instrument.Trigger.DelayIndicator.CurrentValue;
            }
        }
        protected AnalogChannelByTerminalDictionary ChannelForTerminalName { get; private set; }
        protected IMsoAnalogChannel AnalogChannelForCursor
        {
            get
            {
                // The dictionary indexer throws KeyNotFoundException if the current terminal has
                // no channel mapped to it.
                return ChannelForTerminalName[this.modelCursor.Terminal.CurrentValue];
            }
        }
        protected GraphPositionRenderer GraphCursor { get; private set; }
        protected IDivisionInformation DivisionInformation { get; private set; }
        private bool HandlingMouseDrag
        {
            get { return handlingHorizontalMouseDrag || handlingVerticalMouseDrag; }
            // Setting this property writes both flags, which is how mouse-up ends a drag on either
            // axis.
            set { handlingVerticalMouseDrag = value; handlingHorizontalMouseDrag = value; }
        }
        private DomainStrategy ActiveDomainStrategy
        {
            get
            {
                return IsTimeDomainCursor ?
                    timeDomainStrategy : (IsFrequencyDomainCursor ? frequencyDomainStrategy : voltageDomainStrategy);
            }
        }
        /// <summary>
        /// Snapping applies only when both lines are dragged at once, that is when the grab is at
        /// their intersection.
        /// </summary>
        private bool ShouldSnap { get { return handlingHorizontalMouseDrag && handlingVerticalMouseDrag; } }


        internal abstract void ResetCursorPosition();
        internal abstract void UpdateIndicator();
        internal abstract void UpdateCursorFromModel();
        internal abstract void UpdateModelFromCursorHandles();
        protected abstract double GetModelTimeInSeconds();
        protected abstract void CalculateRelativeSnapPointsAndLines(out Point[] points, 
            out double[] verticalLines, out double[] horizontalLines);
        protected abstract void UpdateModelTime(double coercedTime);
        protected abstract void UpdateModelFrequency(double coercedFrequency);
        protected abstract bool CursorLineCanBeDragged(LineRendererOrientation lineOrientation);

        internal void UpdateCursorVisibility(bool visible)
        {
            foreach (Handle handle in Handles)
            {
                handle.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            }
            GraphCursor.Visible = visible;
        }

        internal void UpdateSnapPointsAndLines()
        {
            // Snap targets are recomputed only for a two-axis drag, and otherwise any earlier
            // arrays are left as they were.
            if (ShouldSnap)
            {
                CalculateRelativeSnapPointsAndLines(out this.snapPoints, out this.verticalSnapLines, 
                    out this.horizontalSnapLines);
            }
        }

        internal CursorPanInformation GetCursorPanInformation(Point graphPoint)
        {
            // When a line can't be dragged, the grab-area helpers set its distance to NaN, and
            // that value is passed on to CursorUtility.
            double absoluteHorizontalDistance,
                absoluteVerticalDistance;
            bool pointIsInHorizontalGrabArea = PointIsInHorizontalGrabArea(graphPoint,
                out absoluteHorizontalDistance);
            bool pointIsInVerticalGrabArea = PointIsInVerticalGrabArea(graphPoint, out absoluteVerticalDistance);
            MonitorMode instrumentMode = this.instrument.InstrumentMode.CurrentValue;
            return CursorUtility.CreatePanInformation(GraphCursor.Visible, pointIsInHorizontalGrabArea,
                pointIsInVerticalGrabArea, absoluteHorizontalDistance, absoluteVerticalDistance, instrumentMode);
        }

        internal bool ReceiveMouseDown(Point graphPoint)
        {
            double absoluteDistance;
            // Both flags must be set before UpdateSnapPointsAndLines runs, because ShouldSnap
            // reads both of them.
            handlingVerticalMouseDrag = CursorLineCanBeDragged(LineRendererOrientation.Horizontal) && 
                PointIsInVerticalGrabArea(graphPoint, out absoluteDistance);
            handlingHorizontalMouseDrag = CursorLineCanBeDragged(LineRendererOrientation.Vertical) && 
                PointIsInHorizontalGrabArea(graphPoint, out absoluteDistance);
            UpdateSnapPointsAndLines();
            return HandlingMouseDrag;
        }

        internal bool ReceiveMouseMove(Point graphPoint)
        {
            if (HandlingMouseDrag)
            {
                // The pointer is converted to relative coordinates from 0 to 1, with Y flipped,
                // before snapping and division math.
                Point relativePointForDrawing = GetGraphPointRelative(graphPoint);
                if (ShouldSnap)
                {
                    // Snapping works in relative coordinates, and the graph's pixel size is passed
                    // so that the 11-pixel threshold can be scaled on each axis.
                    relativePointForDrawing = CursorUtility.CoerceRelativePointToSnapPointsAndLines(
                        relativePointForDrawing, this.snapPoints, this.horizontalSnapLines, this.verticalSnapLines,
                        view.MixedGraph.ActualWidth, view.MixedGraph.ActualHeight,
                        SnapDistanceAbsolute, SnapDistanceAbsolute);
                }
                if (handlingHorizontalMouseDrag)
                {
                    // Each model update also calls UpdateCursorFromModel, so the drawn cursor
                    // follows the pointer on every move.
                    UpdateModelCursorFromHorizontalDivisions(
                        RelativeHorizontalPositionToDivisionsFromCenter(relativePointForDrawing.X));
                }
                if (handlingVerticalMouseDrag)
                {
                    UpdateModelCursorFromVerticalDivisions(
                        RelativeVerticalPositionToDivisionsFromCenter(relativePointForDrawing.Y));
                }
                return true;
            }
            return false;
        }

        internal bool ReceiveMouseUp(Point graphPoint)
        {
            if (HandlingMouseDrag)
            {
                // The returned true tells the caller that this cursor consumed the mouse-up.
                HandlingMouseDrag = false;
                return true;
            }
            return false;
        }

        internal void AddCursorIndicator()
        {
            View.cursorIndicatorItemsControl.Items.Add(Indicator);
        }

        internal double RelativeHorizontalPositionToDivisionsFromCenter(double relativePosition)
        {
            // The relative position 0.5 is the center, for example 0.75 with 10 divisions on
            // screen gives 2.5 divisions.
            return (relativePosition - 0.5) * DivisionInformation.HorizontalDivisionsOnScreen;
        }

        internal double RelativeVerticalPositionToDivisionsFromCenter(double relativePosition)
        {
            return (relativePosition - 0.5) * DivisionInformation.VerticalDivisionsOnScreen;
        }
        protected static void CreateEmptySnapPointsAndLines(out Point[] points, out double[] verticalLines, 
            out double[] horizontalLines)
        {
            // Subclasses without snap targets use this helper, which gives empty arrays so that
            // snapping finds nothing to pull to.
            points = new Point[0];
            verticalLines = new double[0];
            horizontalLines = new double[0];
        }

        protected double ConvertTimeDivisionsToSecondsFromTrigger(double timeInDivs)
        {
            // The trigger delay indicator is added so the result is seconds from the trigger, the
            // inverse of TimeFromCenter.
            return Instrument.Timing.ConvertTimeDivisionsToSeconds(timeInDivs, false, true) + 
                Instrument.Trigger.DelayIndicator.CurrentValue;
        }

        protected void UpdateHorizontalCursorHandleFromModel(Handle handle)
        {
            // A horizontal handle's position is in divisions from center, and the graph line then
            // takes the handle's relative position.
            handle.Position = ActiveDomainStrategy.GetHorizontalPositionInDivisionsFromModel(this);
            this.GraphCursor.RelativeX = handle.RelativePosition;
        }

        protected void UpdateVerticalCursorHandleFromModel(Handle handle)
        {
            double voltage = modelCursor.Voltage.CurrentValue;
            // A NaN voltage leaves the handle where it is.
            if (!double.IsNaN(voltage))
            {
                IMsoAnalogChannel analogChannel = AnalogChannelForCursor;
                double positionInDivisionsFromCenter = analogChannel.ConvertVoltsToDivisions(voltage);
                double fromCenter = analogChannel.VerticalDivisionsOffset.CurrentValue + positionInDivisionsFromCenter;
                // A vertical handle's position is a fraction of the screen height, for example an
                // offset of 1 plus 2 divisions over 8 divisions gives 0.375.
                handle.Position = fromCenter / DivisionInformation.VerticalDivisionsOnScreen;
            }
        }

        protected double GetModelFrequencyInHertz()
        {
            // Frequency shares the model's time slot, so it is read through the same accessor.
            return GetModelTimeInSeconds();
        }

        protected void UpdateModelFromHorizontalCursorHandle(Handle handle)
        {
            // Unlike UpdateModelCursorFromHorizontalDivisions, this method does not call
            // UpdateCursorFromModel afterwards.
            ActiveDomainStrategy.UpdateModelCursorFromHorizontalDivisions(this, handle.Position);
        }

        protected void UpdateModelFromVerticalCursorHandle(Handle handle)
        {
            // The fraction is turned back into divisions, so 0.375 on 8 divisions gives 3, before
            // the offset is removed.
            UpdateModelCursorFromVerticalDivisions(handle.Position * DivisionInformation.VerticalDivisionsOnScreen);
        }

        protected void UpdateModelCursorFromHorizontalDivisions(double divisions)
        {
            ActiveDomainStrategy.UpdateModelCursorFromHorizontalDivisions(this, divisions);
            // The view is refreshed from the model after writing, so it shows the value the model
            // stored.
            UpdateCursorFromModel();
        }
        private void UpdateModelCursorFromVerticalDivisions(double divisions)
        {
            IMsoAnalogChannel xyChannel = ChannelForTerminalName[this.modelCursor.Terminal.CurrentValue];
            // Removing the channel offset is the inverse of UpdateVerticalCursorHandleFromModel,
            // so 3 divisions with an offset of 1 leaves 2 divisions to convert to volts.
            double zeroAdjustedDivision = divisions - xyChannel.VerticalDivisionsOffset.CurrentValue;
            double voltageFromCenter = xyChannel.ConvertDivisionsToVolts(zeroAdjustedDivision);
            modelCursor.UpdateVoltage(voltageFromCenter);
            UpdateCursorFromModel();
        }

        private void OnHandleOffScreenChanged(object sender, EventArgs eventArgs)
        {
            // All four flags are rebuilt from every handle, so an indicator stays visible while
            // any handle is still off that edge.
            bool anyTopHandlesOffScreen = false,
                anyBottomHandlesOffScreen = false,
                anyRightHandlesOffScreen = false,
                anyLeftHandlesOffScreen = false;
            foreach (Handle handle in Handles)
            {
                anyTopHandlesOffScreen |= handle.OffScreen == HandleOffScreenVisibility.Top;
                anyLeftHandlesOffScreen |= handle.OffScreen == HandleOffScreenVisibility.Left;
                anyBottomHandlesOffScreen |= handle.OffScreen == HandleOffScreenVisibility.Bottom;
                anyRightHandlesOffScreen |= handle.OffScreen == HandleOffScreenVisibility.Right;
            }
            SetOffScreenIndicatorVisibility(offscreenIndicatorTop, anyTopHandlesOffScreen);
            SetOffScreenIndicatorVisibility(offscreenIndicatorBottom, anyBottomHandlesOffScreen);
            SetOffScreenIndicatorVisibility(offscreenIndicatorRight, anyRightHandlesOffScreen);
            SetOffScreenIndicatorVisibility(offscreenIndicatorLeft, anyLeftHandlesOffScreen);
        }

        private void SetOffScreenIndicatorVisibility(FrameworkElement offScreenIndicator, bool visible)
        {
            // A null indicator is skipped, so a cursor may pass null for edges it does not show.
            if (offScreenIndicator != null)
            {
                offScreenIndicator.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private bool PointIsInHorizontalGrabArea(Point graphPoint, out double absoluteDistance)
        {
            if (CursorLineCanBeDragged(LineRendererOrientation.Vertical))
            {
                Point relativeGraphPoint = GetGraphPointRelative(graphPoint);
                double width = view.MixedGraph.ActualWidth;
                // The relative gap is scaled by the graph width into pixels, so it can be compared
                // with the 8-pixel grab distance.
                absoluteDistance = Math.Abs(relativeGraphPoint.X - GraphCursor.RelativeX) * width;
                return absoluteDistance < CursorLineGrabDistanceAbsolute;
            }
            // NaN marks that there is no measurable distance when the vertical line can't be
            // dragged.
            absoluteDistance = double.NaN;
            return false;
        }

        private bool PointIsInVerticalGrabArea(Point graphPoint, out double absoluteDistance)
        {
            if (CursorLineCanBeDragged(LineRendererOrientation.Horizontal))
            {
                Point relativeGraphPoint = GetGraphPointRelative(graphPoint);
                double height = view.MixedGraph.ActualHeight;
                absoluteDistance = Math.Abs(relativeGraphPoint.Y - GraphCursor.RelativeY) * height;
                return absoluteDistance < CursorLineGrabDistanceAbsolute;
            }
            absoluteDistance = double.NaN;
            return false;
        }

        private Point GetGraphPointRelative(Point graphPointAbsolute)
        {
            double width = view.MixedGraph.ActualWidth, height = view.MixedGraph.ActualHeight;
            double relativeX = graphPointAbsolute.X / width;
            // Y is flipped so 0 is the bottom and 1 is the top, for example y = 100 on a 400-pixel
            // graph gives 0.75.
            double relativeY = 1.0 - (graphPointAbsolute.Y / height);
            return new Point(relativeX, relativeY);
        }
    }
}
