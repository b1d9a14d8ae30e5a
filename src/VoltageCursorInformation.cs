/*
 * Keeps one voltage cursor's drag handle, graph line, indicator and model voltage in step. Moving
 * the handle raises PositionChanged, which moves the graph line. UpdateModelFromCursorHandles
 * turns the handle's fraction into a voltage on the cursor's channel, stores it in the model, and
 * then re-places the handle from the model. Vertical pans go through
 * AdjustCursorPositionFromVerticalPan. This cursor carries only a voltage, so the inherited time
 * and frequency overrides throw, and the snap override returns empty arrays.
 */
using NationalInstruments.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using System;
using System.Collections.Generic;
using System.Windows;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    //==============================================================================
    //
    // VoltageCursorInformation
    //
    //==============================================================================
    internal sealed class VoltageCursorInformation : SingleHandleCursorInformation
    {
        #region Private Members
        private readonly IVoltageCursor modelVoltageCursor;
        /// <summary>
        /// Maps the cursor's selected terminal to its analog channel; if the terminal is missing
        /// from the map, the indexer throws KeyNotFoundException.
        /// </summary>
        private readonly IDictionary<CursorTerminalName, IMsoAnalogChannel> channelForTerminalName;
        private readonly IPanInformation panInformation;
        #endregion // Private Members

        #region Construction
        public VoltageCursorInformation(
            MsoInstrumentView view,
            IMsoInstrument instrument,
            CursorIndicator indicator,
            Handle handle,
            IVoltageCursor modelVoltageCursor,
            GraphPositionRenderer graphCursor,
            IDivisionInformation divisionInformation,
            IPanInformation panInformation,
            IDictionary<CursorTerminalName, IMsoAnalogChannel> channelForTerminalName,
            FrameworkElement offscreenIndicatorAbove,
            FrameworkElement offscreenIndicatorBelow) 
            : base(view, instrument, indicator, handle,
                    graphCursor, null, null, offscreenIndicatorBelow,
                    offscreenIndicatorAbove, modelVoltageCursor, channelForTerminalName, divisionInformation)
        {
            this.modelVoltageCursor = modelVoltageCursor;
            this.channelForTerminalName = channelForTerminalName;
            this.panInformation = panInformation;

            // From construction on, the graph line follows the handle no matter what moved the
            // handle.
            this.Handle.PositionChanged += this.OnHandlePositionChanged;
        }

        #endregion // Construction

        #region Internal

        internal override void ResetCursorPosition()
        {
            this.modelVoltageCursor.Reset();
        }

        internal override void UpdateIndicator()
        {
            // in the voltage case, only update the first value, times are not displayed
            this.Indicator.FormatInformation = 
                CursorIndicator.SingleValueFormat;
            this.Indicator.UpdateFirstValueAndClearSecondValue(
                this.modelVoltageCursor.Voltage);
        }

        internal override void UpdateCursorFromModel()
        {
            this.UpdateVerticalCursorHandleFromModel(this.Handle);
        }

        internal override void UpdateModelFromCursorHandles()
        {
            IMsoAnalogChannel channel = 
                this.channelForTerminalName[this.modelVoltageCursor.Terminal.CurrentValue];
                        
            // Handle position times on-screen divisions gives a count of divisions from the
            // graph's reference, and subtracting the channel's vertical offset gives divisions
            // from that channel's zero. For example, position 0.5 on 8 divisions gives 4, and an
            // offset of 1 leaves 3 divisions to convert to volts.
            double topDivision = this.Handle.Position * this.DivisionInformation.VerticalDivisionsOnScreen;
            double divisionRelativeToZero = topDivision - channel.VerticalDivisionsOffset.CurrentValue;
            double voltage = channel.ConvertDivisionsToVolts(divisionRelativeToZero);

            this.modelVoltageCursor.UpdateVoltage(voltage);
            // Re-placing the handle from the stored voltage makes the handle show whatever value
            // the model actually kept.
            this.UpdateCursorFromModel();
        }

        internal void AdjustCursorPositionFromVerticalPan()
        {
            IMsoAnalogChannel channel =
               this.channelForTerminalName[this.modelVoltageCursor.Terminal.CurrentValue];


            // An enabled channel keeps its stored voltage, and only the handle is redrawn from it.
            // Otherwise the handle is shifted by the pan itself and the voltage is recomputed from
            // the new position.
            if (channel.Enabled.CurrentValue)
            {
                this.UpdateCursorFromModel();
            }
            else
            {
                    double positionChange = this.panInformation.GetPositionChange();
                    // The pan change is divided by the graph's ActualHeight to express it as a
                    // fraction of the graph; for example, a change of 50 on a height of 500 moves
                    // the handle by 0.1.
                    this.Handle.Position += positionChange/this.View.MixedGraph.ActualHeight;
                    this.UpdateModelFromCursorHandles();
            }

        }
        #endregion // Internal

        #region Protected

        protected override double GetModelTimeInSeconds()
        {
            // Time and frequency have no meaning for this cursor, so these overrides throw
            // InvalidOperationException instead of returning a value.
            throw new InvalidOperationException("Voltage cursors don't have a time.");
        }

        protected override void UpdateModelFrequency(double coercedFrequency)
        {
            throw new InvalidOperationException("Voltage cursors don't have a frequency.");
        }

        protected override void UpdateModelTime(double coercedTime)
        {
            throw new InvalidOperationException("Voltage cursors don't have a time.");
        }

        protected override void CalculateRelativeSnapPointsAndLines(out Point[] points, out double[] verticalLines, out double[] horizontalLines)
        {
            // Reports no snap points and no snap lines for this cursor.
            CursorInformation.CreateEmptySnapPointsAndLines(out points, out verticalLines, out horizontalLines);
        }

        protected override bool CursorLineCanBeDragged(LineRendererOrientation lineOrientation)
        {
            // Returns true only for the Vertical orientation; any other orientation returns false.
            return lineOrientation == LineRendererOrientation.Vertical;
        }

        #endregion // Protected

        #region Private

        //----------------------------------------------------------------------------
        // Event Handlers
        //----------------------------------------------------------------------------

        private void OnHandlePositionChanged(
            object sender, ValueChangedEventArgs<double> valueChangedEventArgs)
        {
            this.GraphCursor.RelativeY = this.Handle.RelativePosition;
        }
        #endregion // Private
    }
}
