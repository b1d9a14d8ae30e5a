/*
 * Provides the shared behavior of a single-handle cursor whose line is vertical and which moves
 * along the horizontal axis. Handle position changes drive the graph cursor's RelativeX, and the
 * update methods keep the model cursor, the graph handle, the abstract intercept and an optional
 * thumbnail marker in step. UpdateModelVoltage looks up the analog waveform for the cursor's
 * channel and writes the sample under the cursor to the model cursor, or NaN when no sample
 * applies. Subclasses supply the intercept update.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal abstract class VerticalCursorInformation : SingleHandleCursorInformation
    {
        protected VerticalCursorInformation(MsoInstrumentView view, IMsoInstrument instrument,
            CursorIndicator indicator, Handle handle, ICursor modelCursor, GraphPositionRenderer graphCursor,
            IDictionary<IChannel, IPlotInformation> plotForChannel, FrameworkElement thumbnailIndicator,
            FrameworkElement offscreenIndicatorLeft, FrameworkElement offscreenIndicatorRight,
            IDictionary<CursorTerminalName, IMsoAnalogChannel> channelForTerminalName, IDivisionInformation divisionInformation)
            : base(view, instrument, indicator, handle, graphCursor,
            offscreenIndicatorLeft, offscreenIndicatorRight, null, null, modelCursor, channelForTerminalName, divisionInformation)
        {
            _modelCursor = modelCursor;
            _graphCursor = graphCursor;
            _plotForChannel = plotForChannel;
            ThumbnailIndicator = thumbnailIndicator;
            // Dragging the handle immediately moves the drawn cursor line, independently of the
            // model updates.
            Handle.PositionChanged += OnHandlePositionChanged;
        }

        internal override void UpdateCursorFromModel()
        {
            UpdateHorizontalCursorHandleFromModel(Handle);
            UpdateCursorIntercept();
            UpdateThumbnailCursorFromModel();
        }

        internal override void UpdateModelFromCursorHandles()
        {
            // The handle position is written to the model first, then every view element is
            // refreshed from the model so they match the stored value.
            UpdateModelFromHorizontalCursorHandle(Handle);
            UpdateCursorFromModel();
            UpdateCursorIntercept();
            UpdateThumbnailCursorFromModel();
        }

        internal void UpdateModelFromThumbnailCursor(double positionInDivisions)
        {
            UpdateModelCursorFromHorizontalDivisions(positionInDivisions);
            UpdateCursorIntercept();
        }

        protected void UpdateModelVoltage()
        {
            IMsoAnalogChannel analogChannel = AnalogChannelForCursor;
            // A disabled channel or an off-screen cursor reports NaN instead of a voltage.
            if (!analogChannel.Enabled.CurrentValue || CursorIsOffScreen)
            {
                UpdateModelVoltageAsUnknown();
                return;
            }
            double cursorValueInTBTicks;

            if (IsTimeDomainCursor)
            {
                double timeCursorValueInSeconds = GetModelTimeInSeconds();
                cursorValueInTBTicks = Instrument.Timing.ConvertSecondsToCommonTBTicks(timeCursorValueInSeconds);
            }
            else
            {
                // In the frequency domain the hertz value is used directly as the horizontal
                // coordinate compared with the waveform's start and delta.
                cursorValueInTBTicks = GetModelFrequencyInHertz();
            }
            
            IPlotInformation plot = _plotForChannel[analogChannel];
            IAnalogWaveform waveform = ((AnalogWaveform)plot.GraphData).Waveform;
            int sampleStride = (int)waveform.SampleStride.CurrentValue;
            // Integer division: with 1000 samples and a stride of 2 this gives 500 points along
            // the horizontal axis.
            double scaledWaveformLength = waveform.Samples.Length / sampleStride;
            double waveformStart = waveform.Start.CurrentValue;
            double waveformEnd = waveformStart + (scaledWaveformLength - 1) * waveform.Delta.CurrentValue;
            // Example: start 0, delta 1 and 500 points give an end of 499; a cursor at 249.5 gives
            // a ratio of 0.5 and an index of round(249.5) = 250, rounding away from zero.
            double tRatio = (cursorValueInTBTicks - waveformStart) / (waveformEnd - waveformStart);
            int sampleIndex = (int)Math.Round(tRatio * (scaledWaveformLength - 1), MidpointRounding.AwayFromZero);

            // The index is checked against the visible sample range, in stride-scaled points,
            // before it is scaled to the raw sample array.
            bool cursorWithinBounds = (waveform.Samples.Length != 0
                                       && sampleIndex >= waveform.VisibleSamplesStartIndex.CurrentValue
                                       && sampleIndex <= waveform.VisibleSamplesEndIndex.CurrentValue);

            if (cursorWithinBounds)
            {
                // Converts the point index back to a raw sample position; in the example 250
                // becomes 500.
                sampleIndex *= sampleStride;
                double cursorVoltage = waveform.Samples.CurrentValue[sampleIndex];
                _modelCursor.UpdateVoltage(cursorVoltage);
            }
            else
            {
                UpdateModelVoltageAsUnknown();
            }
        }

        protected override void CalculateRelativeSnapPointsAndLines(out Point[] points, out double[] verticalLines,
            out double[] horizontalLines)
        {
            // Vertical cursors supply no snap points or lines.
            CreateEmptySnapPointsAndLines(out points, out verticalLines, out horizontalLines);
        }

        protected override bool CursorLineCanBeDragged(LineRendererOrientation lineOrientation)
        {
            // Only the vertical line can be dragged, matching movement along the horizontal axis
            // only.
            return lineOrientation == LineRendererOrientation.Vertical;
        }

        protected abstract void UpdateCursorIntercept();

        private void UpdateThumbnailCursorFromModel()
        {
            // The thumbnail marker is moved only when cursors are enabled and the cursor is in the
            // time domain; otherwise it keeps its last position.
            if (Instrument.CursorCollection.Enabled.CurrentValue && IsTimeDomainCursor)
            {
                // TimeFromCenter is a position in divisions, converted by the timing model to a
                // percentage for the relative panel.
                double timeInDivisions = TimeFromCenter;
                double position = Instrument.Timing.TimeAsPercent(timeInDivisions);
                RelativePanel.SetRelativeHorizontalPosition(ThumbnailIndicator, position);
            }
        }

        private void UpdateModelVoltageAsUnknown()
        {
            _modelCursor.UpdateVoltage(Double.NaN);
        }

        #region Event Handlers

        private void OnHandlePositionChanged(object sender, ValueChangedEventArgs<double> valueChangedEventArgs)
        {
            _graphCursor.RelativeX = Handle.RelativePosition;
        }

        #endregion

        protected readonly FrameworkElement ThumbnailIndicator;
        private readonly ICursor _modelCursor;
        private readonly GraphPositionRenderer _graphCursor;
        private readonly IDictionary<IChannel, IPlotInformation> _plotForChannel;
    }
}
