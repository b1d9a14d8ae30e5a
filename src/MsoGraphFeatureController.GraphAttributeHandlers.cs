/*
 * Connects the oscilloscope graph's UI events and instrument attribute changes to handlers for
 * channel offset handles, off-screen indicators, handle stacking order, graph resizing, display
 * settings and timing readouts. Each Initialize method registers callbacks in two lists. The
 * AttributeActionList maps a model attribute to a refresh action. The EventCommandList maps a
 * control event to a handler. InitializeDictionaries fills the per-channel handle, indicator and
 * brush dictionaries, so it must run before InitializeChannelHandleAttributeHandlers, which
 * iterates them. Handle drag callbacks set the shared channelOffsetChangeInProgress flag and push
 * offsets to the model as the handle moves.
 */
using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.SoftFrontPanel.Controls.Numerics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed partial class MsoGraphFeatureController : FeatureController<Model.IMsoInstrument>, IFeatureAttributeObserver, IMsoGraphController
    {
        #region Private Methods
        /// <summary>
        /// Registers drag, double-click and rename handlers for every channel handle, then the
        /// XY-only handle handlers, then mouse-down handlers for the off-screen indicators of
        /// analog channels.
        /// </summary>
        private void InitializeChannelHandleAttributeHandlers(AttributeActionList attributeActionList, NationalInstruments.SoftFrontPanel.Controls.EventCommandList eventCommandList)
        {
            // The two dictionaries are concatenated, so a channel with both a vertical and a
            // horizontal handle, such as the XY channel, is visited twice. Each of its handles
            // gets its own set of commands, and its NameAlias action is added once per handle.
            foreach (KeyValuePair<Model.IChannel, ChannelHandleHelper> entry in verticalHandleForChannel.Concat(horizontalHandleForChannel))
            {
                var handleHelper = entry.Value;
                Controls.Handle handle = handleHelper.Handle;
                Model.IChannel channel = entry.Key;
                // A direct cast, so every channel key in both handle dictionaries must implement
                // IMsoAnalogChannel, or registration throws InvalidCastException.
                Model.IMsoAnalogChannel analogChannel = (Model.IMsoAnalogChannel)channel;

                // The handler always reads the vertical handle's visibility, even when a
                // horizontal handle raised the event, so every channel visited here also needs a
                // vertical handle entry.
                handle.OffScreenChanged += (sender, e) => UpdateChannelHandleOffscreenIndicatorVisibility(channel, verticalHandleForChannel[channel].Handle.Visibility);

                // When a drag starts, the handler sets the flag and turns persistence off for
                // channels that support it. It also raises this channel's handle above the others
                // and calls UpdateTriggerLevelLine(true).
                eventCommandList.Add(Controls.RegisterEventCommand.CreateChangeStartedEventCommand(handle, (sender, e) =>
                    {
                        channelOffsetChangeInProgress = true;
                        if (channel.SupportsPersistence)
                        {
                            UpdatePersistenceState(false);
                        }
                        BringChannelHandleToFront(analogChannel);
                        UpdateTriggerLevelLine(true);
                    }));
                // Writes the offset to the model on every position change, not only at the end,
                // and keeps persistence off while the handle moves.
                eventCommandList.Add(Controls.RegisterEventCommand.CreatePositionChangedEventCommand(handle, (sender, e) =>
                    {
                        channelOffsetChangeInProgress = true;
                        UpdateChannelOffset(handleHelper);
                        if (channel.SupportsPersistence)
                        {
                            UpdatePersistenceState(false);
                        }
                        UpdateTriggerLevelLine();
                    }));
                // Writes the final offset once more on release and calls
                // UpdateTriggerLevelLine(false), pairing with the true passed when the drag
                // started.
                eventCommandList.Add(Controls.RegisterEventCommand.CreateChangeCompletedEventCommand(handle, (sender, e) =>
                    {
                        UpdateChannelOffset(handleHelper);
                        UpdateTriggerLevelLine(false);
                    }));
                // Marks the double-click handled so it goes no further, then resets this channel's
                // offset through its handle helper.
                eventCommandList.Add(Controls.RegisterEventCommand.CreateDoubleClickEventCommand(handle, (sender, e) =>
                    {
                        e.Handled = true;
                        handleHelper.ResetChannelOffset(Instrument);
                        BringChannelHandleToFront(analogChannel);
                    }));
                // A rename refreshes this handle's label and also refreshes the XY handles.
                attributeActionList.Add(analogChannel.NameAlias, () =>
                    {
                        handleHelper.UpdateText();
                        UpdateXYHandles();
                    });
            }

            // Runs after the loop, so the XY handles also keep the generic commands registered
            // above; these XY commands are added on top of them.
            AddXYSpecificHandleAttributeHandlers(attributeActionList, eventCommandList);

            // All four indicator dictionaries are scanned, but only analog-channel keys get a
            // click command; other keys are skipped silently.
            foreach (KeyValuePair<Model.IChannel, ContentControl> entry in aboveScreenIndicatorForChannel.Concat(belowScreenIndicatorForChannel).Concat(leftOfScreenIndicatorForChannel).Concat(rightOfScreenIndicatorForChannel))
            {
                var channel = entry.Key;
                var indicator = entry.Value;
                if (channel is Model.IMsoAnalogChannel)
                {
                    // Each iteration's foreach variables are captured by the lambda, so each
                    // indicator's command refers to its own channel and indicator.
                    eventCommandList.Add(Controls.RegisterEventCommand.CreateLeftMouseDownEventCommand(indicator, (sender, e) => OnClickAnalogChannelOffScreenIndicator((Model.IMsoAnalogChannel)channel, indicator, e)));
                }
           }
        }

        /// <summary>
        /// Adds handlers for the two XY handles. Dragging either handle blocks XY persistence and
        /// shows its origin line for the duration of the drag.
        /// </summary>
        private void AddXYSpecificHandleAttributeHandlers(AttributeActionList attributeActions, Controls.EventCommandList eventCommandList)
        {
            Controls.Handle horizontalHandle;
            Controls.Handle verticalHandle;
            {
                // SupportedXYChannel must have entries in both handle dictionaries, or the
                // indexers throw KeyNotFoundException during registration.
                Model.IMsoXYChannel xyChannel = SupportedXYChannel;
                horizontalHandle = horizontalHandleForChannel[xyChannel].Handle;
                verticalHandle = verticalHandleForChannel[xyChannel].Handle;
                // Disallow persistence while an XY handle is being dragged.
                foreach (Controls.Handle handle in new Controls.Handle[] { horizontalHandle, verticalHandle })
                {
                    // ChangeStarted and ChangeCompleted set XYPersistenceAllowed false and then
                    // true, so it stays false only between press and release.
                    eventCommandList.Add(Controls.RegisterEventCommand.CreateChangeStartedEventCommand(handle, (sender, e) => { XYPersistenceAllowed = false; }));
                    eventCommandList.Add(Controls.RegisterEventCommand.CreateChangeCompletedEventCommand(handle, (sender, e) => { XYPersistenceAllowed = true; }));
                }
                // The handles cross over. Moving the horizontal handle sets the vertical origin
                // line's X, and moving the vertical handle sets the horizontal origin line's Y.
                // The handle is looked up again in the dictionary each time the event fires.
                eventCommandList.Add(Controls.RegisterEventCommand.CreatePositionChangedEventCommand(horizontalHandle, (sender, e) => View.XYVerticalOriginLine.RelativeX = horizontalHandleForChannel[xyChannel].Handle.RelativePosition));
                eventCommandList.Add(Controls.RegisterEventCommand.CreatePositionChangedEventCommand(verticalHandle, (sender, e) => View.XYHorizontalOriginLine.RelativeY = verticalHandleForChannel[xyChannel].Handle.RelativePosition));
            }
            // Each origin line is shown only while its handle is being dragged and hidden again on
            // completion.
            eventCommandList.Add(Controls.RegisterEventCommand.CreateChangeStartedEventCommand(horizontalHandle, (sender, e) => { View.XYVerticalOriginLine.Visible = true; }));
            eventCommandList.Add(Controls.RegisterEventCommand.CreateChangeStartedEventCommand(verticalHandle, (sender, e) => { View.XYHorizontalOriginLine.Visible = true; }));
            eventCommandList.Add(Controls.RegisterEventCommand.CreateChangeCompletedEventCommand(horizontalHandle, (sender, e) => { View.XYVerticalOriginLine.Visible = false; }));
            eventCommandList.Add(Controls.RegisterEventCommand.CreateChangeCompletedEventCommand(verticalHandle, (sender, e) => { View.XYHorizontalOriginLine.Visible = false; }));
        }

        /// <summary>
        /// Routes a press on an off-screen indicator to its channel's handle. A single click starts
        /// a drag of the matching handle, and a double click resets that offset.
        /// </summary>
        private void OnClickAnalogChannelOffScreenIndicator(Model.IMsoAnalogChannel channel, ContentControl indicator, MouseButtonEventArgs e)
        {
            // Only double clicks are marked handled; a single click is left unhandled and goes on
            // to StartDragging below.
            if (e.ClickCount > 1)
            {
                // This will do both bounce back to the middle of the screen, but also reset the level to the center of the channel.
                e.Handled = true;
            }
            
            // Handle vertical indicators.
            if (belowScreenIndicatorForChannel[channel] == indicator ||
                aboveScreenIndicatorForChannel[channel] == indicator)
            {
                // The vertical test runs first and uses the indexers, so the channel must have
                // above and below entries; the left and right lookups are reached only when
                // neither matches.
                if (e.ClickCount > 1)
                {
                    ResetVerticalOffset(channel);
                }
                else
                {
                    // The mouse event is passed on so the hidden handle starts a drag from this
                    // press as if it had been grabbed directly.
                    verticalHandleForChannel[channel].Handle.StartDragging(e);
                }
            }
            // Handle horizontal indicators.
            else if (leftOfScreenIndicatorForChannel[channel] == indicator ||
                   rightOfScreenIndicatorForChannel[channel] == indicator)
            {
                if (e.ClickCount > 1)
                {
                    // A horizontal offset is reset only for XY channels; a double click on a
                    // horizontal indicator of any other channel does nothing.
                    Model.IMsoXYChannel xyChannel = channel as Model.IMsoXYChannel;
                    if (xyChannel != null)
                    {
                        ResetHorizontalOffset(xyChannel);
                    }
                }
                else
                {
                    horizontalHandleForChannel[channel].Handle.StartDragging(e);
                }
            }
        }

        /// <summary>
        /// Moves the channel's vertical handle to the top z-index and shifts the handles that were
        /// above it down by one, keeping their relative order. It also copies each new index to the
        /// channel's plot. Example: with three channels, four slots are [0,1,2,3]. Moving index 1
        /// gives [0,2,3,1], so old 0→0, 2→1, 3→2 and 1→3.
        /// </summary>
        private void BringChannelHandleToFront(Model.IChannel channel)
        {
            // The extra slot is for reference channels, as the inline comment notes. The current
            // z-indices must be distinct and fall in 0 to count-1, or RemoveAt throws or IndexOf
            // returns -1.
            int totalZIndexCount = Instrument.Scope.AllChannels.Count + 1;   // + 1 for refs

            List<int> zIndices = Enumerable.Range(0, totalZIndexCount).ToList();

            // Move indicies into new order
            int indexThatWasMoved = Panel.GetZIndex(verticalHandleForChannel[channel].Handle);
            zIndices.RemoveAt(indexThatWasMoved);
            zIndices.Add(indexThatWasMoved);

            // Move indexes down and update accordingly.
            foreach (Model.IChannel currentChannel in verticalHandleForChannel.Keys)
            {
                Controls.Handle currentHandle = verticalHandleForChannel[currentChannel].Handle;
                // plotForChannel must contain every key of verticalHandleForChannel, or this
                // lookup throws.
                IPlotInformation currentPlot = plotForChannel[currentChannel];

                int currentIndex = Panel.GetZIndex(currentHandle);
                int newIndex = zIndices.IndexOf(currentIndex);

                Panel.SetZIndex(currentHandle, newIndex);
                currentPlot.ZIndex = newIndex;
            }
        }
        
        /// <summary>
        /// Raises one handle above every cursor, trigger and horizontal channel handle by setting
        /// its z-index to the current maximum plus one. Example: with a maximum of 5, a handle at 3
        /// becomes 6.
        /// </summary>
        private void BringHorizontalHandleToFront(UIElement handleToBringToFront)
        {
            int handleAlreadyOnTop = Panel.GetZIndex(handleToBringToFront);

            List<Controls.Handle> otherHandles = new List<Controls.Handle>() { View.TriggerLevelHandle, View.TriggerPositionHandle };
            var analogHandles = horizontalHandleForChannel.Values.Select(handleHelper => handleHelper.Handle);
            var allHandles = cursor1Handles.Concat(cursor2Handles).Concat(otherHandles).Concat(analogHandles);

            // Starts at 0, so negative z-indices never become the maximum.
            int maxZIndex = 0;
            foreach (Controls.Handle handle in allHandles)
            {
                int zIndex = Panel.GetZIndex(handle);
                maxZIndex = zIndex > maxZIndex ? zIndex : maxZIndex;
            }

            // Compares values only. If the handle already holds the maximum, or shares it with
            // another handle, nothing changes; otherwise each call can push the maximum one
            // higher.
            if (maxZIndex != handleAlreadyOnTop)
            {
                Panel.SetZIndex(handleToBringToFront, maxZIndex + 1);
            }
        }

        /// <summary>
        /// Registers the graph's scroll, key, resize and mouse handlers. The resize handler resizes
        /// the trigger and XY handles to the plot area and re-syncs cursors and handles.
        /// </summary>
        private void InitializeGraphAttributeHandlers(AttributeActionList attributeActionList, NationalInstruments.SoftFrontPanel.Controls.EventCommandList eventCommandList)
        {
            eventCommandList.Add(Controls.RegisterEventCommand.CreateScrollWheelEventCommand(View.MixedGraph, OnScrollWheelMoved));
            eventCommandList.Add(Controls.RegisterEventCommand.CreateKeyDownEventCommand(View.MixedGraph, OnKeyDownEvent));

            // On resize, update graph divisions and handles
            eventCommandList.Add(Controls.RegisterEventCommand.CreateResizeEventCommand(View.MixedGraph, (sender, e) =>
                {
                    // Divisions are recomputed before the model and cursors are updated from the
                    // new height. Cursor handles are adjusted to the new size before the cursors
                    // are reloaded from the model.
                    UpdateGraphDivisions();
                    UpdateModelFromGraphHeight();
                    cursorManager.UpdateCursorHandlesOnGraphResize();
                    cursorManager.UpdateCursorsFromModel();

                    double currentLayeredGraphHeight = View.MixedGraph.ActualHeight;
                    double currentLayeredGraphWidth = View.MixedGraph.ActualWidth;

                    // Before the first layout the actual size can be 0. Skipping then keeps the
                    // handles from being sized to an empty plot area.
                    if (currentLayeredGraphHeight > 0 && currentLayeredGraphWidth > 0)
                    {
                        // Handles that run across the plot take its width, and the trigger level
                        // handle, which runs vertically, takes its height.
                        View.TriggerPositionHandle.Width = View.MixedGraph.GetPlotAreaSize().Width;
                        View.TriggerLevelHandle.Height = View.MixedGraph.GetPlotAreaSize().Height;
                        View.XYHorizontalHandle.Width = View.MixedGraph.GetPlotAreaSize().Width;
                    }

                    // The same resize event arguments are raised again on the trigger position
                    // handle, so its own handlers run.
                    View.TriggerPositionHandle.RaiseEvent(e);
                    UpdateTriggerDelayIndicators();

                    foreach (ChannelHandleHelper handleHelper in horizontalHandleForChannel.Values)
                    {
                        // Horizontal handles recompute their translate transforms against the new
                        // size.
                        handleHelper.Handle.UpdateTranslateTransform();
                    }

                    // Schedules a hardware update with an empty action, passing true for both
                    // flags.
                    MsoInstrumentController.ScheduleHardwareUpdateAfterDelay(() => { }, true, true);

                    Instrument.WindowIsChanging(true, true);
                }));

            // Cursor handling.
            eventCommandList.Add(Controls.RegisterEventCommand.CreateLeftMouseDownEventCommand(View.MixedGraph, OnMouseDown));
            // Right-button presses go to the same OnMouseDown handler as left-button presses.
            eventCommandList.Add(Controls.RegisterEventCommand.CreateRightMouseDownEventCommand(View.MixedGraph, OnMouseDown));
            eventCommandList.Add(Controls.RegisterEventCommand.CreateMouseMoveEventCommand(View.MixedGraph, OnMouseMove));
            eventCommandList.Add(Controls.RegisterEventCommand.CreateMouseUpEventCommand(View.MixedGraph, OnMouseUp));
        }

        /// <summary>
        /// Maps display settings to UI refreshes. Both PersistenceEnabled and FreezePersistence
        /// trigger UpdatePersistenceStateFromModel.
        /// </summary>
        private void InitializeDisplayAttributeHandlers(AttributeActionList attributeActionList, NationalInstruments.SoftFrontPanel.Controls.EventCommandList eventCommandList)
        {
            // Persistence
            attributeActionList.Add(Instrument.DisplaySettings.PersistenceEnabled, () => UpdatePersistenceStateFromModel());
            attributeActionList.Add(Instrument.DisplaySettings.PersistenceDuration, () => UpdatePersistenceDuration());

            // Frame Rate
            attributeActionList.Add(Instrument.DisplaySettings.FrameRateEnabled, () => UpdateFrameRateEnabled());
            attributeActionList.Add(Instrument.DisplaySettings.FrameRate, () => UpdateFrameRate());
            attributeActionList.Add(Instrument.DisplaySettings.RecordRate, () => UpdateRecordRate());

            // Freeze and Time Mode
            attributeActionList.Add(Instrument.DisplaySettings.FreezePersistence, () => UpdatePersistenceStateFromModel());
            // On a time mode change the trigger position handle's visibility is always refreshed,
            // while vertical handles are re-synced from the model only in Normal mode.
            attributeActionList.Add(Instrument.DisplaySettings.TimeMode, () =>
            {
                UpdateTriggerPositionHandleVisibility();
                if (Instrument.DisplaySettings.TimeMode.CurrentValue == Model.MsoTimeMode.Normal)
                {
                    foreach (Model.IMsoAnalogChannel channel in Instrument.Scope.AnalogChannels)
                    {
                        UpdateVerticalChannelHandleFromModel(channel);
                    }
                }
                // Typing the loop variable as IMsoAnalogChannel casts every entry of AllChannels,
                // so each must implement that interface, or the loop throws InvalidCastException.
                foreach (Model.IMsoAnalogChannel channel in Instrument.Scope.AllChannels)
                {
                    UpdatePlotVisibility(channel);
                }
            });
        }

        /// <summary>
        /// Maps timing, scope and logic analyzer attributes to their readouts. It also hooks the
        /// time-per-division selector, which pushes user changes back.
        /// </summary>
        private void InitializeTimingAttributeHandlers(AttributeActionList attributeActionList, NationalInstruments.SoftFrontPanel.Controls.EventCommandList eventCommandList)
        {
            // A change to the window size or the window offset both refresh the same time
            // information.
            attributeActionList.Add(Instrument.Timing.WindowSize, UpdateTimeInformation);
            attributeActionList.Add(Instrument.Timing.WindowOffset, UpdateTimeInformation);

            attributeActionList.Add(Instrument.Timing.TimePerDivision, () =>
            {
                // Copies the model value into the selector, passing false, before the time
                // information is refreshed.
                AttributeUtility.UpdateControlFromModel(View.TimePerDivisionControl, Instrument.Timing.TimePerDivision, false);
                UpdateTimeInformation();
            });

            // These readouts show the attribute's current value as text, using the plain number
            // for the decimation factor and interpolation scale and the string form for the
            // interpolation mode.
            attributeActionList.Add(Instrument.Scope.DecimationFactor, () => View.DecimationFactor.Text = Instrument.Scope.DecimationFactor.CurrentValue.ToString());
            attributeActionList.Add(Instrument.Scope.InterpolationMode, () => View.InterpolationMode.Text = Instrument.Scope.InterpolationMode.CurrentValueAsString);
            attributeActionList.Add(Instrument.Scope.InterpolationScale, () => View.InterpolationScale.Text = Instrument.Scope.InterpolationScale.CurrentValue.ToString());

            // The logic analyzer decimation panel is collapsed, not just hidden, whenever the
            // logic analyzer is disabled.
            attributeActionList.Add(Instrument.LogicAnalyzer.Enabled, () => View.LADecimationInfo.Visibility = Instrument.LogicAnalyzer.Enabled.CurrentValue ? Visibility.Visible : Visibility.Collapsed);
            attributeActionList.Add(Instrument.LogicAnalyzer.DecimationFactor, () => View.LADecimationFactor.Text = Instrument.LogicAnalyzer.DecimationFactor.CurrentValue.ToString());

            // Event handlers that should be handled on the UI thread.
            eventCommandList.Add(Controls.RegisterEventCommand.CreateSelectionChangedEventCommand(View.TimePerDivisionControl, OnTimePerDivisionChanged));
        }

        /// <summary>
        /// Fills the channel-to-handle, indicator and brush dictionaries for analog, reference,
        /// math, XY and FFT channels. It also binds the two off-screen borders to the visibility of
        /// their indicators. Dictionary.Add throws on duplicate keys, so this method can run only
        /// once per dictionary set.
        /// </summary>
        private void InitializeDictionaries()
        {
            InitializeAnalogChannelHandles();
            InitializeReferenceChannelHandles();

            // Analog Math
            Model.IMsoAnalogMathChannel mathChannel = Instrument.Scope.AnalogMathChannels.First();
            // First() throws if the instrument has no math channel; the same applies to the XY
            // channel below.
            verticalHandleForChannel.Add(mathChannel, new VerticalChannelHandleHelper(mathChannel, View.MathHandle, DivisionInformation));
            aboveScreenIndicatorForChannel.Add(mathChannel, View.MathAboveScreenIndicator);
            belowScreenIndicatorForChannel.Add(mathChannel, View.MathBelowScreenIndicator);
            // Brushes use the indexer, so existing entries are overwritten rather than throwing.
            // The resource must exist and be a SolidColorBrush, or the cast fails.
            mainBrushForChannel[mathChannel] = (SolidColorBrush)View.Resources["MathMainBrush"];
            thumbnailBrushForChannel[mathChannel] = (SolidColorBrush)View.Resources["MathThumbnailBrush"];

            // XY
            Model.IMsoXYChannel xyChannel = Instrument.Scope.XYChannels.First();
            // The XY channel gets a main brush but no thumbnail brush.
            mainBrushForChannel[xyChannel] = (SolidColorBrush)View.Resources["XYMainBrush"];
            horizontalHandleForChannel.Add(xyChannel, new XYChannelHorizontalHandleHelper(xyChannel, View.XYHorizontalHandle, DivisionInformation));
            verticalHandleForChannel.Add(xyChannel, new XYChannelVerticalHandleHelper(xyChannel, View.XYVerticalHandle, DivisionInformation));
            belowScreenIndicatorForChannel.Add(xyChannel, View.XYBelowScreenIndicator);
            aboveScreenIndicatorForChannel.Add(xyChannel, View.XYAboveScreenIndicator);
            rightOfScreenIndicatorForChannel.Add(xyChannel, View.XYHandleRightOffScreenIndicator); // Horizontal indicators
            leftOfScreenIndicatorForChannel.Add(xyChannel, View.XYHandleLeftOffScreenIndicator);

            // Analog FFT Channel
            Model.IMsoAnalogFftChannel analogFftChannel = Instrument.Scope.AnalogFftChannels.FirstOrDefault();
            // The FFT channel is optional, and its handle and indicators are registered only when
            // one exists.
            if (analogFftChannel != null)
            {
                verticalHandleForChannel.Add(analogFftChannel, new VerticalChannelHandleHelper(analogFftChannel, View.FftHandle, DivisionInformation));
                aboveScreenIndicatorForChannel.Add(analogFftChannel, View.FftAboveScreenIndicator);
                belowScreenIndicatorForChannel.Add(analogFftChannel, View.FftBelowScreenIndicator);
                // The FFT channel reuses the math main brush and gets no thumbnail brush.
                mainBrushForChannel[analogFftChannel] = (SolidColorBrush)View.Resources["MathMainBrush"];
            }

            // Visibility bindings for off-screen indicator.
            // When there are any analog, math, or XY channels to display cursors for, have the indicator appear for all of
            // them. Otherwise, have the indicator disappear.
            List<UIElement> aboveScreenIndicators = new List<UIElement>();
            // Every child of the analog indicator panel is collected as a UIElement, along with
            // the math, FFT and XY indicators.
            foreach (UIElement child in View.AnalogChannelAboveScreenIndicators.Children) aboveScreenIndicators.Add(child);
            aboveScreenIndicators.Add(View.MathAboveScreenIndicator);
            // The FFT indicator joins the binding even when no FFT channel was registered above.
            aboveScreenIndicators.Add(View.FftAboveScreenIndicator);
            aboveScreenIndicators.Add(View.XYAboveScreenIndicator);
            // Per the comment above, the border shows when any collected indicator is visible.
            View.TopLeftOffscreenBorder.SetBinding(UIElement.VisibilityProperty, CreateVisibilityBindingForIndicators(aboveScreenIndicators));

            List<UIElement> belowScreenIndicators = new List<UIElement>();
            foreach (UIElement child in View.AnalogChannelBelowScreenIndicators.Children) belowScreenIndicators.Add(child);
            // The below-screen set also includes the digital indicator, which has no above-screen
            // counterpart.
            belowScreenIndicators.AddRange(new List<ContentControl>() { View.MathBelowScreenIndicator, View.DigitalBelowScreenIndicator, View.FftBelowScreenIndicator, View.XYBelowScreenIndicator });
            View.BottomLeftOffscreenBorder.SetBinding(UIElement.VisibilityProperty, CreateVisibilityBindingForIndicators(belowScreenIndicators));
        }
        #endregion
    }
}
