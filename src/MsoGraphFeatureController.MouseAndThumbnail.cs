/*
 * Connects mouse, wheel and keyboard input on the main mixed-signal graph and its thumbnail to
 * instrument timing, channel offsets, cursors and trigger position, and keeps plots and off-screen
 * indicators in step with channel state. Main-graph presses start a shared pan helper, and the
 * cursor manager gets the first chance at each press, move and release. Thumbnail presses build a
 * per-gesture handler whose down/move/up delegates are kept in a field until release. Pan and zoom
 * changes usually run through Instrument.UpdateHardwareWithAction. The thumbnail's drag state and
 * start point are held in fields.
 */
using NationalInstruments.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;
using Cursors = NationalInstruments.SoftFrontPanel.Resources.Cursors;
using CursorType = NationalInstruments.SoftFrontPanel.Model.CursorType;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed partial class MsoGraphFeatureController : FeatureController<IMsoInstrument>, IFeatureAttributeObserver, IMsoGraphController
    {
        #region Analog

        /// <summary>
        /// Analog plots get both the time strategy's display decision and the channel's enabled
        /// flag. The off-screen indicators depend only on the enabled flag.
        /// </summary>
        private void UpdatePlotVisibility(IMsoAnalogChannel channel)
        {
            var shouldDisplay = TimeStrategy.ShouldDisplayChannelPlot(channel);
            var enabled = channel.Enabled.CurrentValue;

            var plotInformation = plotForChannel[channel];
            var analogHelper = (AnalogPlotHelper) plotInformation;
            analogHelper.UpdatePlotVisibility(shouldDisplay, enabled);

            var visibility = channel.Enabled.CurrentValue ? Visibility.Visible : Visibility.Collapsed;
            UpdateChannelHandleOffscreenIndicatorVisibility(channel, visibility);
        }

        /// <summary>
        /// Channels without a vertical or horizontal handle entry are skipped for that axis. A
        /// channel with a handle entry must also have both matching indicator entries, or the
        /// dictionary lookup throws.
        /// </summary>
        private void UpdateChannelHandleOffscreenIndicatorVisibility(IChannel channel, Visibility channelVisibility)
        {
            if (verticalHandleForChannel.ContainsKey(channel))
            {
                var handle = verticalHandleForChannel[channel].Handle;
                var belowScreenIndicator = belowScreenIndicatorForChannel[channel];
                UpdateOffscreenIndicatorVisibility(belowScreenIndicator, channelVisibility, handle.OffScreen == HandleOffScreenVisibility.Below);
                var aboveScreenIndicator = aboveScreenIndicatorForChannel[channel];
                UpdateOffscreenIndicatorVisibility(aboveScreenIndicator, channelVisibility, handle.OffScreen == HandleOffScreenVisibility.Above);
            }
            if (horizontalHandleForChannel.ContainsKey(channel))
            {
                var handle = horizontalHandleForChannel[channel].Handle;
                var leftOfScreenIndicator = leftOfScreenIndicatorForChannel[channel];
                UpdateOffscreenIndicatorVisibility(leftOfScreenIndicator, channelVisibility, handle.OffScreen == HandleOffScreenVisibility.Left);
                var rightOfScreenIndicator = rightOfScreenIndicatorForChannel[channel];
                UpdateOffscreenIndicatorVisibility(rightOfScreenIndicator, channelVisibility, handle.OffScreen == HandleOffScreenVisibility.Right);
                
            }
        }

        /// <summary>
        /// An indicator shows only when its channel is visible and the handle is off screen on that
        /// indicator's side. Otherwise it is collapsed, so a hidden channel never leaves an
        /// indicator behind.
        /// </summary>
        private void UpdateOffscreenIndicatorVisibility(FrameworkElement indicator, Visibility channelVisibility, bool handleIsOffScreen)
        {
            if (channelVisibility == Visibility.Visible && handleIsOffScreen)
            {
                indicator.Visibility = Visibility.Visible;
            }
            else
            {
                indicator.Visibility = Visibility.Collapsed;
            }

        }
        #endregion

        #region Digital

        /// <summary>
        /// The last digital signal is the one shown at the top edge, and Last() throws if there are
        /// no signals. A double-click moves it to the top at once. A single click only arms the
        /// drag flag, so a drag begins on the next mouse move.
        /// </summary>
        void OnDigitalOffscreenIndicatorClick(object sender, MouseButtonEventArgs e)
        {
            var topEdge = Instrument.LogicAnalyzer.DigitalSignals.Last();
            if (e.ClickCount > 1)
            {
                e.Handled = true;
                digitalOffScreenHandleMouseDown = false;
                Instrument.LogicAnalyzer.MoveSignalToTop(topEdge);
                Instrument.Refresh();
            }
            else
            {
                digitalOffScreenHandleMouseDown = true;
            }
        }

        /// <summary>
        /// The first move after an armed click hands the drag to the logic analyzer controller and
        /// clears the flag, so the drag is started only once per press.
        /// </summary>
        void OnDigitalOffScreenIndicatorMouseMove(object sender, MouseEventArgs e)
        {
            if (digitalOffScreenHandleMouseDown)
            {
                var topEdge = Instrument.LogicAnalyzer.DigitalSignals.Last();
                logicAnalyzerGraphFeatureController.StartDragFromOffScreenIndicator(topEdge, e);
                digitalOffScreenHandleMouseDown = false;
            }
        }

        /// <summary>
        /// Releasing without moving clears the flag, so a later plain hover cannot start a drag.
        /// </summary>
        void OnDigitalOffScreenIndicatorMouseUp(object sender, MouseEventArgs e)
        {
            digitalOffScreenHandleMouseDown = false;
        }

        #endregion

        /// <summary>
        /// Plus and minus zoom around time division 0. Left pans horizontally by
        /// PanShortcutKeyDistanceInDivisions and Right by a fixed -0.25 divisions. Up and Down move
        /// the vertical handles the same way. Horizontal actions pass shouldWarn as true and
        /// vertical ones pass false. Unmapped keys are left unhandled so other handlers can see
        /// them.
        /// </summary>
        private void OnKeyDownEvent(object sender, KeyEventArgs e)
        {
            var shouldWarn = false;
            Action action = null;
            if (e.Key == Key.Add || e.Key == Key.OemPlus)
            {
                shouldWarn = true;
                action = () => Instrument.Timing.ZoomAroundTimeDivision(0, -1);
            }
            else if (e.Key == Key.Subtract || e.Key == Key.OemMinus)
            {
                shouldWarn = true;
                action = () => Instrument.Timing.ZoomAroundTimeDivision(0, 1);
            }
            else if (e.Key == Key.NumPad4 || e.Key == Key.Left)
            {
                shouldWarn = true;
                action = () => MoveGraphPanningWindow(PanShortcutKeyDistanceInDivisions);
            }
            else if (e.Key == Key.NumPad6 || e.Key == Key.Right)
            {
                shouldWarn = true;
                action = () => MoveGraphPanningWindow(-0.25);
            }
            else if (e.Key == Key.NumPad8 || e.Key == Key.Up)
            {
                action = () => UpdateHandlePanningWindowInDivisions(PanShortcutKeyDistanceInDivisions);
            }
            else if (e.Key == Key.NumPad2 || e.Key == Key.Down)
            {
                action = () => UpdateHandlePanningWindowInDivisions(-0.25);
            }

            // Only a mapped key runs through the hardware update, marks the event handled and
            // records MSO use.
            if (action != null)
            {
                Instrument.UpdateHardwareWithAction(action, true, true, shouldWarn);

                e.Handled = true;

                SfpAnalytics.Instance.UsedMso();
            }
        }

        /// <summary>
        /// Converts divisions to pixels. With 0.25 divisions, 8 vertical divisions on screen and a
        /// 400-pixel graph, panDistance is 0.25 / 8 * 400 = 12.5 pixels.
        /// </summary>
        private void UpdateHandlePanningWindowInDivisions(double panDistanceInDivisions)
        {
            var panDistance = panDistanceInDivisions/graticuleRenderer.VerticalDivisionsOnScreen*View.MixedGraph.ActualHeight;
            UpdateHandlePanningWindow(panDistance);
        }

        /// <summary>
        /// Only visible vertical handles move. Custom-mode handles take the pixel distance
        /// directly. Other modes use a fraction of the graph height, so 12.5 pixels on a 400-pixel
        /// graph adds 0.03125. Cursors are adjusted after the handles move, and the graph is then
        /// refreshed.
        /// </summary>
        private void UpdateHandlePanningWindow(double panDistance)
        {
            foreach (var handle in verticalHandleForChannel.Values.Where(handleHelper =>
                handleHelper.Handle.Visibility == Visibility.Visible).Select(handleHelper => handleHelper.Handle))
            {
                if (handle.PositionMode == HandlePositionMode.Custom)
                {
                    handle.Position += panDistance;
                }
                else
                {
                    handle.Position += panDistance/View.MixedGraph.ActualHeight;
                }
            }

            cursorManager.AdjustCursorsBasedOnVerticalPan();

            View.MixedGraph.Refresh();
        }

        /// <summary>
        /// An event already handled elsewhere is ignored, so one wheel notch never zooms twice.
        /// Positive delta maps to -1, the same direction as the plus key. Negative delta maps to 1.
        /// Zero delta passes 0.
        /// </summary>
        private void OnScrollWheelMoved(object sender, MouseWheelEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }
            e.Handled = true;

            var zoomDirection = 0;
            if (e.Delta > 0)
            {
                zoomDirection = -1;
            }
            else if (e.Delta < 0)
            {
                zoomDirection = 1;
            }
            
            TimeStrategy.Zoom(zoomDirection, e);
        }

        /// <summary>
        /// Left double-click zooms in the -1 direction and right double-click in the 1 direction.
        /// Any other button passes 0.
        /// </summary>
        private void OnMouseDoubleClickOnGraph(object sender, MouseButtonEventArgs e)
        {
            var zoomDirection = 0;
            if (e.ChangedButton == MouseButton.Left)
            {
                zoomDirection = -1;
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                zoomDirection = 1;
            }

            TimeStrategy.Zoom(zoomDirection, e);
        }

        private void UpdateFrameRate()
        {
            // bind frame rate
            AttributeUtility.UpdateControlFromModel(View.FrameRate, Instrument.DisplaySettings.FrameRate, NumericAttributeField.CoercedValue);
        }

        private void UpdateRecordRate()
        {
            // bind record rate
            AttributeUtility.UpdateControlFromModel(View.RecordRate, Instrument.DisplaySettings.RecordRate, NumericAttributeField.CoercedValue);
        }

        /// <summary>
        /// Frame rate and record rate share one switch and are shown or collapsed together.
        /// </summary>
        private void UpdateFrameRateEnabled()
        {
            if (Instrument.DisplaySettings.FrameRateEnabled.CurrentValue)
            {
                View.FrameRate.Visibility = Visibility.Visible;
                View.RecordRate.Visibility = Visibility.Visible;
            }
            else
            {
                View.FrameRate.Visibility = Visibility.Collapsed;
                View.RecordRate.Visibility = Visibility.Collapsed;
            }
        }

        #region Handles

        /// <summary>
        /// The offset update runs once now for immediate feedback and again after the delayed
        /// hardware update, so the display reflects the hardware's value.
        /// channelOffsetChangeInProgress is cleared in the delayed callback. It is also cleared on
        /// a vertical pan release and in ReleaseMouseTracking.
        /// </summary>
        private void UpdateChannelOffset(ChannelHandleHelper handleHelper)
        {
            Action updateChannelOffsetAction = () => {
                handleHelper.UpdateChannelOffsetFromHandle();
                handleHelper.UpdateRelatedAxes(OnAxisRangeChanged);
                View.MixedGraph.Refresh();
                View.ThumbnailGraph.Refresh();
                TryUpdateTriggerLevelHandleFromModel(handleHelper.Channel);
                cursorManager.AdjustCursorsBasedOnChannelOffset();
                UpdateHorizontalAxis(true);
            };
            updateChannelOffsetAction();

            TryUpdateMeasurementIndicators(handleHelper.Channel);

            MsoInstrumentController.ScheduleHardwareUpdateAfterDelay(delegate
            {
                updateChannelOffsetAction();
                channelOffsetChangeInProgress = false;
            }, handleHelper.Channel.SupportsAveraging, handleHelper.Channel.SupportsPersistence);
        }

        /// <summary>
        /// Channels with no vertical axis are ignored. The range is applied only when the
        /// vertical-divisions offset is available, and the thumbnail axis, if present, gets the
        /// same range as the main axis.
        /// </summary>
        private void OnAxisRangeChanged(IMsoAnalogChannel channel)
        {
            if (!verticalAxisForChannel.ContainsKey(channel))
            {
                return;
            }

            var axis = verticalAxisForChannel[channel];

            var activeRange = channel.VerticalDisplay;
            var verticalDivisionsOffsetAvailable = channel.VerticalDivisionsOffset.Available;
            if (verticalDivisionsOffsetAvailable)
            {
                var graphRange = VerticalAxisRangeForChannel(channel);
                axis.Range = graphRange;
                if (thumbnailVerticalAxisForChannel.ContainsKey(channel))
                {
                    var thumbnailAxis = thumbnailVerticalAxisForChannel[channel];
                    thumbnailAxis.Range = graphRange;
                }
            }
        }

        #endregion

        /// <summary>
        /// Every press is marked handled. A double-click, with any button, goes to the zoom
        /// handler, and only a left single click starts a pan. The pan direction is left
        /// indeterminate until movement decides it.
        /// </summary>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (e.ClickCount > 1)
            {
                OnMouseDoubleClickOnGraph(sender, e);
                return;
            }
            if (e.ChangedButton == MouseButton.Left)
            {
                panHelper.Start(sender, e, PanDirection.Indeterminate);
                SfpAnalytics.Instance.UsedMso();
                // On the main graph, a press the cursor manager does not claim becomes a pan. XY
                // persistence is turned off for the drag and turned back on in OnMouseUp.
                if (sender == View.MixedGraph)
                {
                    if (!cursorManager.TryReceiveMainGraphMouseDown(e.GetPosition(View.MixedGraph)))
                    {
                        SetCursorForMousePosition();
                        XYPersistenceAllowed = false;
                    }
                }
            }
        }

        /// <summary>
        /// A cursor-specific mouse cursor from the cursor manager takes priority. Otherwise the pan
        /// cursor shows its pressed form while the left button is down.
        /// </summary>
        private void SetCursorForMousePosition()
        {
            var cursor = cursorManager.GetMouseCursorForGraphPoint(Mouse.GetPosition(View.MixedGraph));
            if (cursor == null)
            {
                View.MixedGraph.Cursor = Mouse.LeftButton == MouseButtonState.Pressed
                    ? Cursors.PanMouseDown
                    : Cursors.PanNormal;
            }
            else
            {
                View.MixedGraph.Cursor = cursor;
            }
        }

        /// <summary>
        /// The mouse cursor is refreshed on every move. The pan work is passed to panHelper.Update
        /// as a callback. Inside it, the cursor manager may claim a main-graph move first, and
        /// otherwise the time strategy handles it and measurement indicators are refreshed.
        /// </summary>
        void OnMouseMove(object sender, MouseEventArgs e)
        {
            SetCursorForMousePosition();
            Action timeWindowPanCallback = () => {
                if (sender == View.MixedGraph)
                {
                    if (cursorManager.TryReceiveMainGraphMouseMove(e.GetPosition(View.MixedGraph)))
                    {
                        return;
                    }
                }
                TimeStrategy.HandleMainGraphMouseMove(sender, e);
                RequestMeasurementIndicatorsRefresh();
            };
            panHelper.Update(sender, e, timeWindowPanCallback);
        }

        /// <summary>
        /// A release claimed by the cursor manager only refreshes the instrument. Otherwise, a
        /// vertical pan clears the offset flag. Only a horizontal pan passes true as the last
        /// UpdateHardwareWithAction argument. The window offset is then re-centered in the
        /// acquisition.
        /// </summary>
        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            SetCursorForMousePosition();
            if (sender == View.MixedGraph && cursorManager.TryReceiveMainGraphMouseUp(e.GetPosition(View.MixedGraph)))
            {
                Instrument.Refresh();
            }
            else
            {
                if (panHelper.IsInInteraction)
                {
                    if (panHelper.PanDirection == PanDirection.Vertical)
                    {
                        channelOffsetChangeInProgress = false;
                    }

                    var hardwareMustBeRefreshed = panHelper.PanDirection == PanDirection.Horizontal;
                    Instrument.UpdateHardwareWithAction(UpdateTimeInformation, true, true, hardwareMustBeRefreshed);
                }

                TryCenterWindowOffsetInAcquisition(true, true);
            }

            // These resets run on every release, whichever branch ran, so persistence, trigger
            // lines, pan state and XY origin lines never stay in their drag state.
            XYPersistenceAllowed = true;
            HideTransientTriggerLines();
            panHelper.Reset(sender);
            View.XYVerticalOriginLine.Visible = false;
            View.XYHorizontalOriginLine.Visible = false;
        }

        private void ReleaseMouseTracking()
        {
            channelOffsetChangeInProgress = false;
            triggerLevelHandleChangeInProgress = false;
        }

        private void HideTransientTriggerLines()
        {
            UpdateTriggerPositionLine(false);
            UpdateTriggerLevelLine(false);
        }

        #region ThumbnailGraph

        /// <summary>
        /// Picks one handler per press, in priority order: the cursor lines (only when not
        /// stopped), then any trigger-position element, then the zoom window. Any other point gets
        /// the jump handler. The press point is stored as the origin that later
        /// ConvertToGraphDivisions calls measure from.
        /// </summary>
        private ThumbnailMouseHandler CreateThumbnailMouseHandler(MouseEventArgs e)
        {
            previousThumbnailMousePoint = e.GetPosition(View.ThumbnailGraph);
            
            var isInStopMode = InstrumentModeBehavior.GetMonitorMode(View) == MonitorMode.Stopped;
            var cursorInteractionEnabled = !isInStopMode;

            if (cursorInteractionEnabled)
            {
                if (IsGrabbableLine(View.Cursor1Position, e))
                {
                    return CreateThumbnailCursorPositionMouseHandler(CursorNumber.cursor1, GetCursor1HorizontalPosition);
                }

                if (IsGrabbableLine(View.Cursor2Position, e))
                {
                    return CreateThumbnailCursorPositionMouseHandler(CursorNumber.cursor2, GetCursor2HorizontalPosition);
                }
            }

            if (IsGrabbableLine (View.ThumbnailTriggerPosition, e)
                || IsGrabbableElement(View.ThumbnailTriggerPosition2, e)
                || IsGrabbableElement(View.TriggerPositionLeftOffThumbnailIndicator, e))
            {
                return CreateThumbnailTriggerPositionMouseHandler();
            }

            // Respond to clicks on thumbnail outside zoom window by jumping to that position in the acquisition
            var mousePercentageFromLeft = GetThumbnailPositionPercentageFromMouse(e.GetPosition(View.ThumbnailGraph));
            if (Instrument.Timing.IsMouseInThumbnailZoomWindow(mousePercentageFromLeft))
            {
                return CreateThumbnailWindowPositionMouseHandler();
            }

            return CreateThumbnailWindowPositionJumpHandler();
        }

        /// <summary>
        /// When stopped, a trigger drag resets the trigger position and then behaves as a window
        /// pan. Otherwise, a double-click resets the trigger. A single click stores the start
        /// position and captures the mouse, so moves keep arriving outside the element.
        /// </summary>
        private ThumbnailMouseHandler CreateThumbnailTriggerPositionMouseHandler()
        {
            var isInStopMode = InstrumentModeBehavior.GetMonitorMode(View) == MonitorMode.Stopped;

            if (isInStopMode)
            {
                // treat position drag as panning the display around if we cannot take the user’s selected drag action
                var defaultHandler = CreateThumbnailWindowPositionMouseHandler();
                return new ThumbnailMouseHandler((sender, e) => {
                        ResetTriggerPosition();
                        defaultHandler.OnMouseDown(sender, e);
                    },
                    defaultHandler.OnMouseMove,
                    defaultHandler.OnMouseUp);
            }

            return new ThumbnailMouseHandler(
                delegate(object sender, MouseButtonEventArgs e)
                {
                    if (e.ClickCount > 1)
                    {
                        ResetTriggerPosition();
                        e.Handled = true;
                    }
                    else
                    {
                        double initialPosition;
                        // When the left off-thumbnail indicator is showing, the trigger first
                        // jumps by the click's offset from the stored press point, converted to
                        // divisions, and that jumped value becomes the drag start.
                        if (View.TriggerPositionLeftOffThumbnailIndicator.Visibility == Visibility.Visible)
                        {
                            var currentModelTriggerPosition = GetTriggerPositionFromModel();
                            var mousePositionInGraphDivisions = ConvertToGraphDivisions(e.GetPosition(View.ThumbnailTriggerPosition));
                            initialPosition = currentModelTriggerPosition + mousePositionInGraphDivisions;
                            UpdateTriggerPosition(initialPosition);
                        }
                        else
                        {
                            initialPosition = GetTriggerPositionFromModel();
                        }

                        TriggerPositionHandleChangeStarted();
                        initialHandlePosition = initialPosition;

                        ThumbnailState = ThumbnailActionState.DragTrigger;
                        ((UIElement) sender).CaptureMouse();
                    }
                },
                delegate(object sender, MouseEventArgs e)
                {
                    // Moves act only while this element holds capture. The converted drag distance
                    // is added to the start position, so the trigger follows the pointer without
                    // building up error.
                    if (sender is UIElement && ((UIElement) sender).IsMouseCaptured)
                    {
                        var mousePositionInGraphDivisions = ConvertToGraphDivisions(e.GetPosition(View.ThumbnailGraph));
                        UpdateTriggerPosition(initialHandlePosition + mousePositionInGraphDivisions);
                    }
                },
                (sender, e) => {
                    ((UIElement) sender).ReleaseMouseCapture();
                    TriggerPositionHandleChangeCompleted();
                });
        }

        /// <summary>
        /// The window pan handler starts a horizontal pan and, on each move, turns off persistence,
        /// pans by the helper's position change and shows the trigger line. Its release is the
        /// main-graph OnMouseUp, so ending a thumbnail drag uses the same clean-up as the main
        /// graph.
        /// </summary>
        private ThumbnailMouseHandler CreateThumbnailWindowPositionMouseHandler()
        {
            return new ThumbnailMouseHandler(
                delegate(object sender, MouseButtonEventArgs e)
                {
                    ThumbnailState = ThumbnailActionState.DragWindow;                    
                    panHelper.Start(sender, e, PanDirection.Horizontal);
                    SfpAnalytics.Instance.UsedMso();
                },
                
                delegate(object sender, MouseEventArgs e) {
                    Action primaryAction = () =>
                    {
                        UpdatePersistenceState(false);
                        UpdateThumbnailGraphPanningWindow(panHelper.GetPositionChange());
                        UpdateTriggerPositionLine(true);
                    };
                    panHelper.Update(sender, e, primaryAction);
                },

                OnMouseUp);

        }

        /// <summary>
        /// Works like the trigger handler, but the converted distance is subtracted from the start
        /// position. A -2.5 division result with a start of 1 sends the cursor to 3.5. The cursor
        /// manager is told when the change starts and ends.
        /// </summary>
        private ThumbnailMouseHandler CreateThumbnailCursorPositionMouseHandler(CursorNumber cursorNumber, GetCursorPosition cursorPositionMethod)
        {
            return new ThumbnailMouseHandler(
                delegate(object sender, MouseButtonEventArgs e)
                {
                    if (e.ClickCount > 1)
                    {
                        cursorManager.ResetCursorPosition(cursorNumber);
                        e.Handled = true;
                    }
                    else
                    {
                        initialHandlePosition = cursorPositionMethod();
                        ThumbnailState = ThumbnailActionState.DragCursor;
                        cursorManager.OnCursorPositionChangeStarted();
                        ((UIElement) sender).CaptureMouse();
                    }
                },
                delegate(object sender, MouseEventArgs e)
                {
                    if (sender is UIElement && ((UIElement) sender).IsMouseCaptured)
                    {
                        var mousePositionInGraphDivisions = ConvertToGraphDivisions(e.GetPosition(View.ThumbnailGraph));
                        cursorManager.UpdateCursorPositionFromThumbnail(cursorNumber, initialHandlePosition - mousePositionInGraphDivisions);
                    }
                },
                delegate(object sender, MouseButtonEventArgs e)
                {
                    ((UIElement) sender).ReleaseMouseCapture();
                    cursorManager.OnCursorPositionChangeCompleted();
                });
        }

        /// <summary>
        /// Starts a normal window pan, then moves the window by the click's distance from the
        /// midpoint of the thumbnail cursor's span, negated. With a span from 100 to 200, width is
        /// 100, and a click at 300 gives -(300 - 50 - 100) = -150 pixels. Later moves and the
        /// release use the normal pan handler.
        /// </summary>
        private ThumbnailMouseHandler CreateThumbnailWindowPositionJumpHandler()
        {
            var positionMouseHandler = CreateThumbnailWindowPositionMouseHandler();
            return new ThumbnailMouseHandler(
                ((sender, e) => {
                    positionMouseHandler.OnMouseDown(sender, e);
                    UIElement relativeToControl = View.ThumbnailCursor;
                    var pos = e.GetPosition(relativeToControl);
                    Point maxPos = View.ThumbnailCursor.GetScreenMaximumPosition();
                    double width = maxPos.X - View.ThumbnailCursor.GetScreenMinimumPosition().X;
                    var deltaInPixels = (pos.X - width/2.0 - View.ThumbnailCursor.GetScreenMinimumPosition().X)*-1d;

                    Instrument.UpdateHardwareWithAction(() => UpdateThumbnailGraphPanningWindow(deltaInPixels), true,
                        true, true);
                }),
                positionMouseHandler.OnMouseMove,
                positionMouseHandler.OnMouseUp);
        }

        /// <summary>
        /// Returns the first cursor's handle position for the active cursor type: time, track or
        /// manual. Any other type gives 0.
        /// </summary>
        private double GetCursor1HorizontalPosition()
        {
            if (Instrument.CursorCollection.ActiveCursorType.CurrentValue == CursorType.Time)
            {
                return View.TimeCursor1Handle.Position;
            }
            if (Instrument.CursorCollection.ActiveCursorType.CurrentValue == CursorType.Track)
            {
                return View.TrackCursor1Handle.Position;
            }
            if (Instrument.CursorCollection.ActiveCursorType.CurrentValue == CursorType.Manual)
            {
                return View.ManualCursorX1Handle.Position;
            }
            return 0;
        }

        /// <summary>
        /// Same lookup as GetCursor1HorizontalPosition for the second cursor, with 0 for other
        /// types.
        /// </summary>
        private double GetCursor2HorizontalPosition()
        {
            if (Instrument.CursorCollection.ActiveCursorType.CurrentValue == CursorType.Time)
            {
                return View.TimeCursor2Handle.Position;
            }
            if (Instrument.CursorCollection.ActiveCursorType.CurrentValue == CursorType.Track)
            {
                return View.TrackCursor2Handle.Position;
            }
            if (Instrument.CursorCollection.ActiveCursorType.CurrentValue == CursorType.Manual)
            {
                return View.ManualCursorX2Handle.Position;
            }
            return 0;
        }

        /// <summary>
        /// A fresh handler is built on each press and kept until release, so move and up go to the
        /// same gesture. The pan direction is then forced to horizontal, since the thumbnail only
        /// pans in time.
        /// </summary>
        private void OnThumbnailMouseDown(object sender, MouseButtonEventArgs e)
        {
            thumbnailMouseHandler = CreateThumbnailMouseHandler(e);
            thumbnailMouseHandler.OnMouseDown(sender, e);

            panHelper.UpdateDirection(PanDirection.Horizontal);
            e.Handled = true;
        }

        /// <summary>
        /// During a gesture, moves go to its handler. With no gesture, moves only update the hover
        /// state.
        /// </summary>
        private void OnThumbnailMouseMove(object sender, MouseEventArgs e)
        {
            if (thumbnailMouseHandler != null)
            {
                thumbnailMouseHandler.OnMouseMove(sender, e);
                return;
            }

            SetThumbnailMouseHoverState(e);
        }

        /// <summary>
        /// Clears the gesture so later moves fall back to hover tracking, and always returns the
        /// state to idle.
        /// </summary>
        private void OnThumbnailMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (thumbnailMouseHandler != null)
            {
                thumbnailMouseHandler.OnMouseUp(sender, e);
                thumbnailMouseHandler = null;
            }
            ThumbnailState = ThumbnailActionState.Idle;
        }

        /// <summary>
        /// Leaving resets only idle or hover states. A drag in progress keeps its state, because
        /// captured moves keep arriving. The override cursor is cleared only in that case.
        /// </summary>
        private void OnThumbnailMouseLeave(object sender, MouseEventArgs e)
        {
            if (ThumbnailState == ThumbnailActionState.Idle
                || ThumbnailState == ThumbnailActionState.HoverCursor
                || ThumbnailState == ThumbnailActionState.HoverWindow)
            {
                ThumbnailState = ThumbnailActionState.Idle;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Follows the same hit-test order as CreateThumbnailMouseHandler, so the hover state
        /// matches what a press would do. Trigger elements report HoverCursor, and the
        /// off-thumbnail indicator reports idle.
        /// </summary>
        private void SetThumbnailMouseHoverState(MouseEventArgs e)
        {
            var isInStopMode = InstrumentModeBehavior.GetMonitorMode(View) == MonitorMode.Stopped;

            if (IsGrabbableLine(View.Cursor1Position, e) && !isInStopMode)
            {
                ThumbnailState = ThumbnailActionState.HoverCursor;
                return;
            }
            if (IsGrabbableLine(View.Cursor2Position, e) && !isInStopMode)
            {
                ThumbnailState = ThumbnailActionState.HoverCursor;
                return;
            }
            if (IsGrabbableLine(View.ThumbnailTriggerPosition, e))
            {
                ThumbnailState = ThumbnailActionState.HoverCursor;
                return;
            }
            if (IsGrabbableElement(View.ThumbnailTriggerPosition2, e))
            {
                ThumbnailState = ThumbnailActionState.HoverCursor;
                return;
            }
            if (IsGrabbableElement(View.TriggerPositionLeftOffThumbnailIndicator, e))
            {
                ThumbnailState = ThumbnailActionState.Idle;
                return;
            }
            var mousePercentageFromLeft = GetThumbnailPositionPercentageFromMouse(e.GetPosition(View.ThumbnailGraph));
            if (Instrument.Timing.IsMouseInThumbnailZoomWindow(mousePercentageFromLeft))
            {
                ThumbnailState = ThumbnailActionState.HoverWindow;
                return;
            }
            ThumbnailState = ThumbnailActionState.Idle;
        }

        /// <summary>
        /// Returns a fraction of the thumbnail width rather than a percentage. 150 pixels on a
        /// 600-pixel thumbnail gives 0.25. Points outside the control give values outside 0 to 1.
        /// </summary>
        private double GetThumbnailPositionPercentageFromMouse(Point mousePosition)
        {
            var horizontalMousePosition = mousePosition.X;
            return horizontalMousePosition/View.ThumbnailGraph.ActualWidth;
        }

        /// <summary>
        /// Measures from the stored press point. With 10 divisions, a zoom ratio of 5, a 20-pixel
        /// drag and a 400-pixel plot area: 20 / 400 = 0.05, then 0.05 * -5 = -0.25, then -0.25 * 10
        /// = -2.5 divisions.
        /// </summary>
        private double ConvertToGraphDivisions(Point mousePosition)
        {
            var thumbnailRatio = -Instrument.Timing.GetThumbnailToZoomRatio(graticuleRenderer.HorizontalDivisionsOnScreen);
            var deltaPixels = mousePosition.X - previousThumbnailMousePoint.X;
            var ratioInThumbnailGraph = deltaPixels / View.ThumbnailGraph.GetPlotAreaSize().Width;
            var ratioInView = ratioInThumbnailGraph * thumbnailRatio;
            return graticuleRenderer.HorizontalDivisionsOnScreen * ratioInView;
        }

        /// <summary>
        /// The part of the pan TryPan could not apply is stored in the pan helper. This keyboard
        /// path does not add the earlier stored remainder, while PanInstrument does.
        /// </summary>
        void MoveGraphPanningWindow(double deltaInDivisions)
        {
            double divisionsRemainder;
            Instrument.Timing.TryPan(deltaInDivisions, out divisionsRemainder);
            Instrument.WindowIsChanging(updateTrigger: true);
            panHelper.PanRemainderInDivisions = divisionsRemainder;
        }

        /// <summary>
        /// Pixels are scaled by the full ActualWidth and negated. With -150 pixels, a width of 600,
        /// a ratio of 4 and 10 divisions: 150 / 600 * 4 = 1, then 1 * 10 = 10 divisions.
        /// </summary>
        private void UpdateThumbnailGraphPanningWindow(double deltaInPixels)
        {
            
            var thumbnailRatio = Instrument.Timing.GetThumbnailToZoomRatio(graticuleRenderer.HorizontalDivisionsOnScreen);
            var ratioInView = -deltaInPixels / View.ThumbnailGraph.ActualWidth * thumbnailRatio;
            var deltaInDivisions = ratioInView * graticuleRenderer.HorizontalDivisionsOnScreen;
            PanInstrument(deltaInDivisions);
            
        }

        /// <summary>
        /// The stored remainder is added to each new delta, so small moves that TryPan cannot apply
        /// on their own still add up. Time information and the graph refresh only when the position
        /// changed.
        /// </summary>
        private void PanInstrument(double deltaInDivisions)
        {
            double divisionsRemainder;
            bool posChanged = Instrument.Timing.TryPan(deltaInDivisions + panHelper.PanRemainderInDivisions, out divisionsRemainder);
            Instrument.WindowIsChanging(updateTrigger: true);
            panHelper.PanRemainderInDivisions = divisionsRemainder;

            if(posChanged)
            {
                UpdateTimeInformation();
                View.MixedGraph.Refresh();
            }
        }

        #endregion
    }
}
