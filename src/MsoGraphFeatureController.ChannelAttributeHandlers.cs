/*
 * Connects instrument model attributes and graph view input events to the updates that keep
 * cursors, trigger handles, channel handles and plots in step with each other. The Initialize
 * methods add lambdas to a caller-supplied AttributeActionList, keyed by model attributes, and add
 * handle and indicator events to an EventCommandList. A click on an off-screen indicator either
 * resets a value (double click) or passes the mouse event to the matching handle's StartDragging,
 * so a drag can begin from the indicator. The handlers share the per-channel dictionaries
 * plotForChannel, verticalHandleForChannel and horizontalHandleForChannel. Several offset handlers
 * skip writing handle positions from the model while channelOffsetChangeInProgress, or for XY also
 * panHelper.IsInInteraction, is set.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using NationalInstruments.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using CursorType = NationalInstruments.SoftFrontPanel.Model.CursorType;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed partial class MsoGraphFeatureController : FeatureController<IMsoInstrument>, IFeatureAttributeObserver, IMsoGraphController
    {
        /// <summary>
        /// Casts sender to Handle, so this may only be attached to events raised by a Handle; any
        /// other sender throws InvalidCastException.
        /// </summary>
        private void OnCursorHandlePositionChangeStarted(object sender, EventArgs e)
        {
            OnCursorPositionChangeStarted((Handle)sender);
        }

        /// <summary>
        /// A double click resets the cursor through cursorManager. A single click starts a drag on
        /// the handle that matches both the active cursor type and the cursor number. For Time,
        /// Track and Voltage cursors, a number other than cursor1 or cursor2 does nothing. For
        /// Manual cursors, every number other than cursor1 falls to the default branch and uses the
        /// cursor 2 handles.
        /// </summary>
        private void OnClickCursorOffScreenIndicator(CursorNumber cursorNum, HandleOffScreenVisibility offScreenVisibility, MouseButtonEventArgs e)
        {
            // A double click arrives as a second mouse down with ClickCount 2, after the first
            // click has already started a drag, so this branch only has to reset.
            if (e.ClickCount > 1)
            {
                // Marking the event handled stops it from routing further, so the reset is not
                // followed by other mouse-down handling.
                e.Handled = true;
                cursorManager.ResetCursorPosition(cursorNum);
            }
            else
            {
                if (Instrument.CursorCollection.ActiveCursorType.CurrentValue == CursorType.Time)
                {
                    switch (cursorNum)
                    {
                        case CursorNumber.cursor1:
                            View.TimeCursor1Handle.StartDragging(e);
                            break;
                        case CursorNumber.cursor2:
                            View.TimeCursor2Handle.StartDragging(e);
                            break;
                    }
                }
                else if (Instrument.CursorCollection.ActiveCursorType.CurrentValue == CursorType.Track)
                {
                    switch (cursorNum)
                    {
                        case CursorNumber.cursor1:
                            View.TrackCursor1Handle.StartDragging(e);
                            break;
                        case CursorNumber.cursor2:
                            View.TrackCursor2Handle.StartDragging(e);
                            break;
                    }
                }
                else if (Instrument.CursorCollection.ActiveCursorType.CurrentValue == CursorType.Voltage)
                {
                    switch (cursorNum)
                    {
                        case CursorNumber.cursor1:
                            View.VoltageCursor1Handle.StartDragging(e);
                            break;
                        case CursorNumber.cursor2:
                            View.VoltageCursor2Handle.StartDragging(e);
                            break;
                    }
                }
                else if (Instrument.CursorCollection.ActiveCursorType.CurrentValue == CursorType.Manual)
                {
                    // Manual cursors have separate X and Y handles. An indicator off the left or
                    // right edge belongs to the X handle, and any other off-screen side belongs to
                    // the Y handle. For example, cursor1 off the right edge drags
                    // ManualCursorX1Handle. The default branch ensures handle is always assigned
                    // before use.
                    Handle handle;
                    switch (cursorNum)
                    {
                        case CursorNumber.cursor1:
                            if ((offScreenVisibility == HandleOffScreenVisibility.Left) ||
                                (offScreenVisibility == HandleOffScreenVisibility.Right))
                            {
                                handle = View.ManualCursorX1Handle;
                            }
                            else
                            {
                                handle = View.ManualCursorY1Handle;
                            }
                            break;
                        default:
                            if ((offScreenVisibility == HandleOffScreenVisibility.Left) ||
                                (offScreenVisibility == HandleOffScreenVisibility.Right))
                            {
                                handle = View.ManualCursorX2Handle;
                            }
                            else
                            {
                                handle = View.ManualCursorY2Handle;
                            }
                            break;
                    }

                    handle.StartDragging(e);
                }
            }
        }

        /// <summary>
        /// Runs when any cursor drag begins. It raises the dragged handle, tells cursorManager,
        /// then calls UpdateTriggerLevelLine(true) for Voltage cursors and
        /// UpdateTriggerPositionLine(true) for every other cursor type.
        /// </summary>
        private void OnCursorPositionChangeStarted(UIElement handle)
        {
            BringHorizontalHandleToFront(handle);
            cursorManager.OnCursorPositionChangeStarted();

            if (Instrument.CursorCollection.ActiveCursorType.CurrentValue == CursorType.Voltage)
            {
                UpdateTriggerLevelLine(true);
            }
            else
            {
                UpdateTriggerPositionLine(true);
            }
        }

        /// <summary>
        /// Both trigger lines are updated with false whatever the cursor type, so the line switched
        /// on at the start is reset even if the active cursor type changed during the drag.
        /// </summary>
        private void OnCursorPositionChangeCompleted()
        {
            cursorManager.OnCursorPositionChangeCompleted();
            UpdateTriggerPositionLine(false);
            UpdateTriggerLevelLine(false);
        }
        
        /// <summary>
        /// Returns before registering anything when the instrument has no trigger, so no trigger
        /// handle or indicator events are wired then. Only the first entry of Triggers is observed,
        /// and First() throws if that collection is empty.
        /// </summary>
        private void InitializeTriggerAttributeHandlers(AttributeActionList attributeActionList, EventCommandList eventCommandList)
        {
            if (Instrument.Trigger == null)
            {
                return;
            }

            var trigger = Instrument.Trigger;
            var mainTrigger = trigger.Triggers.First();

            // Changing the coerced trigger type rebuilds the trigger handles for the main trigger
            // only.
            attributeActionList.Add(
                mainTrigger.CoercedType,
                () => UpdateTriggerHandles(mainTrigger));

            attributeActionList.Add(
                trigger.DelayIndicator,
                () =>
                {
                    UpdateTriggerPositionHandle();
                    AsMsoGraphController.RequestGraphRefresh();
                });

            // Each trigger state change tries to recenter the window offset within the
            // acquisition.
            attributeActionList.Add(
                trigger.TriggerState,
                () => TryCenterWindowOffsetInAcquisition(true, true));

            // The three position-handle commands are built as one array so the same set can be
            // added to eventCommandList and also given to the registrar kept in
            // triggerDelayHandlePositionEventRegistrar, which holds this group apart from the
            // other commands.
            var triggerDelayHandleCommands =
                new[]
                    {
                        RegisterEventCommand.CreateChangeStartedEventCommand(
                            View.TriggerPositionHandle, OnTriggerPositionHandleChangeStarted),
                        RegisterEventCommand.CreatePositionChangedEventCommand(
                            View.TriggerPositionHandle, OnTriggerPositionHandleChanged),
                        RegisterEventCommand.CreateChangeCompletedEventCommand(
                            View.TriggerPositionHandle, OnTriggerPositionHandleChangeCompleted),
                    };

            triggerDelayHandlePositionEventRegistrar = RegisterEventCommand.CreateEventRegistrar(triggerDelayHandleCommands);

            eventCommandList.Add(triggerDelayHandleCommands);
            
            // The level handle follows a start, position-changed and completed sequence; each
            // position change writes the handle value back to the trigger level model.
            eventCommandList.Add(
                RegisterEventCommand.CreateChangeStartedEventCommand(
                View.TriggerLevelHandle, OnTriggerLevelHandleChangeStarted));
            
            eventCommandList.Add(
                RegisterEventCommand.CreatePositionChangedEventCommand(
                View.TriggerLevelHandle, UpdateTriggerLevelModelFromHandle));
            
            eventCommandList.Add(
                RegisterEventCommand.CreateChangeCompletedEventCommand(
                View.TriggerLevelHandle, OnTriggerLevelHandleChangeCompleted));

            // Double clicking the level handle sets the trigger level to the average.
            eventCommandList.Add(
                RegisterEventCommand.CreateDoubleClickEventCommand(
                View.TriggerLevelHandle,
                (sender, e) => UpdateTriggerLevelToAverage()));

            // The above-screen and below-screen level indicators share one handler, since both
            // either reset or start a drag on the same handle.
            eventCommandList.Add(
                RegisterEventCommand.CreateLeftMouseDownEventCommand(
                    View.TriggerLevelAboveScreenIndicator,
                    (sender, e) => OnClickTriggerLevelOffScreenIndicator(e)));

            eventCommandList.Add(
                RegisterEventCommand.CreateLeftMouseDownEventCommand(
                    View.TriggerLevelBelowScreenIndicator,
                    (sender, e) => OnClickTriggerLevelOffScreenIndicator(e)));

            // Double clicking the position handle resets the trigger position and marks the event
            // handled.
            eventCommandList.Add(
                RegisterEventCommand.CreateDoubleClickEventCommand(
                    View.TriggerPositionHandle,
                    (sender, e) =>
                        {
                            e.Handled = true;
                            ResetTriggerPosition();
                        }));

            eventCommandList.Add(
                RegisterEventCommand.CreateLeftMouseDownEventCommand(
                    View.TriggerPositionLeftOffScreenIndicator,
                    (sender, e) => OnClickTriggerPositionOffScreenIndicator(e)));

            eventCommandList.Add(
                RegisterEventCommand.CreateLeftMouseDownEventCommand(
                    View.TriggerPositionRightOffScreenIndicator,
                    (sender, e) => OnClickTriggerPositionOffScreenIndicator(e)));
        }

        /// <summary>
        /// A double click sets the level to the average; a single click starts a drag on the level
        /// handle. Unlike the position indicator, e.Handled is not set here.
        /// </summary>
        private void OnClickTriggerLevelOffScreenIndicator(MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1)
            {
                UpdateTriggerLevelToAverage();
            }
            else
            {
                View.TriggerLevelHandle.StartDragging(e);
            }
        }

        /// <summary>
        /// Mirrors the trigger position handle's double click: a reset with the event marked
        /// handled, and otherwise a drag that starts from the indicator.
        /// </summary>
        private void OnClickTriggerPositionOffScreenIndicator(MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1)
            {
                e.Handled = true;
                ResetTriggerPosition();
            }
            else
            {
                View.TriggerPositionHandle.StartDragging(e);
            }
        }

        /// <summary>
        /// Registers type-specific handlers for each analog, math, reference, FFT and XY channel,
        /// then a measurement-indicator refresh for every scope channel and for each digital
        /// channel of each hardware bus.
        /// </summary>
        private void InitializeChannelAttributeHandlers(AttributeActionList attributeActionList, EventCommandList eventCommandList)
        {
            foreach (var channel in Instrument.Scope.AnalogChannels)
            {
                InitializeAnalogChannelAttributeHandlers(channel, attributeActionList);
            }

            foreach (var channel in Instrument.Scope.AnalogMathChannels)
            {
                InitializeMathChannelAttributeHandlers(channel, attributeActionList);
            }

            foreach (var channel in Instrument.Scope.AnalogReferenceChannels)
            {
                InitializeReferenceChannelAttributeHandlers(channel, attributeActionList);
            }

            foreach (var channel in Instrument.Scope.AnalogFftChannels)
            {
                InitializeFftChannelAttributeHandlers(channel, attributeActionList);
            }

            foreach (var channel in Instrument.Scope.XYChannels)
            {
                InitializeXYChannelAttributeHandlers(channel, attributeActionList);
            }

            // The explicit element type makes foreach cast each element of AllChannels, and the
            // Measurements value is also cast to IMsoMeasurements; an element that does not
            // implement these throws InvalidCastException.
            foreach (IMsoAnalogChannel channel in Instrument.Scope.AllChannels)
            {
                attributeActionList.Add(
                    ((IMsoMeasurements)channel.Measurements).MeasurementsUpdated,
                    RequestMeasurementIndicatorsRefresh);
            }

            foreach (var bus in Instrument.LogicAnalyzer.HardwareBuses)
            {
                foreach (var channel in bus.DigitalChannels)
                {
                    attributeActionList.Add(
                        ((IMsoMeasurements)channel.Measurements).MeasurementsUpdated,
                        RequestMeasurementIndicatorsRefresh);
                }
            }
                        
            // The digital below-screen indicator gets mouse down, move and up handlers, which
            // together let a drag start and continue from the indicator.
            InitializeChannelHandleAttributeHandlers(attributeActionList, eventCommandList);

            eventCommandList.Add(
                RegisterEventCommand.CreateLeftMouseDownEventCommand(View.DigitalBelowScreenIndicator, OnDigitalOffscreenIndicatorClick));
            eventCommandList.Add(
                RegisterEventCommand.CreateMouseMoveEventCommand(View.DigitalBelowScreenIndicator, OnDigitalOffScreenIndicatorMouseMove));
            eventCommandList.Add(
                RegisterEventCommand.CreateMouseUpEventCommand(View.DigitalBelowScreenIndicator, OnDigitalOffScreenIndicatorMouseUp));
        }

        /// <summary>
        /// An XY channel is drawn from its parametric X and Y arrays, so a change to either one
        /// updates plot visibility and the renderer and then requests a redraw.
        /// </summary>
        private void InitializeXYChannelAttributeHandlers(IMsoXYChannel channel, AttributeActionList attributeActionList)
        {
            attributeActionList.Add(
                channel.ParametricData.XValues,
                () =>
                {
                    UpdatePlotVisibility(channel);
                    plotForChannel[channel].UpdateRenderer();
                    AsMsoGraphController.RequestGraphRefresh();
                });

            attributeActionList.Add(
                channel.ParametricData.YValues,
                () =>
                {
                    UpdatePlotVisibility(channel);
                    plotForChannel[channel].UpdateRenderer();
                    AsMsoGraphController.RequestGraphRefresh();
                });

            // Toggling an XY channel re-evaluates the visibility of every handle in
            // AllChannelHandles, not just this channel's handles.
            attributeActionList.Add(
                channel.Enabled,
                () =>
                {
                    UpdatePlotVisibility(channel);

                    foreach (var handle in AllChannelHandles)
                    {
                        UpdateAnalogHandleVisibility(handle);
                    }
                });

            // A vertical scale change goes through OnAxisRangeChanged, while a horizontal scale
            // change only requests a redraw. Both re-evaluate the mouse cursor, because what lies
            // under the pointer may have moved.
            attributeActionList.Add(
                channel.VoltsPerDivision,
                () =>
                {
                    OnAxisRangeChanged(channel);
                    SetCursorForMousePosition();
                });

            attributeActionList.Add(
                channel.HorizontalVoltsPerDivision,
                () =>
                {
                    AsMsoGraphController.RequestGraphRefresh();
                    SetCursorForMousePosition();
                });

            // Off-screen indicator visibility uses the vertical handle's Visibility even for a
            // horizontal offset. The horizontal handle receives the raw offset in divisions, while
            // vertical handles use a value scaled by the divisions on screen.
            attributeActionList.Add(
                channel.HorizontalDivisionsOffset,
                () =>
                {
                    UpdateChannelHandleOffscreenIndicatorVisibility(channel, verticalHandleForChannel[channel].Handle.Visibility);
                    // Skipped while a pan interaction or a channel offset change is in progress,
                    // so the handle is not moved from the model during either one.
                    if (!panHelper.IsInInteraction && !channelOffsetChangeInProgress)
                    {
                        horizontalHandleForChannel[channel].Handle.Position = channel.HorizontalDivisionsOffset.CurrentValue;
                    }
                });

            attributeActionList.Add(
                channel.VerticalDivisionsOffset,
                () =>
                {
                    UpdateChannelHandleOffscreenIndicatorVisibility(channel, verticalHandleForChannel[channel].Handle.Visibility);
                    if (!panHelper.IsInInteraction && !channelOffsetChangeInProgress)
                    {
                        UpdateVerticalChannelHandleFromModel(channel);
                    }
                });

            // Changing the X or Y source terminal refreshes the labels, fills and origin line
            // colors of all XY handles.
            attributeActionList.Add(
                channel.XSource.Terminal,
                () => UpdateXYHandles());

            attributeActionList.Add(
                channel.YSource.Terminal,
                () => UpdateXYHandles());
        }

        /// <summary>
        /// Registers analog input channel handlers: samples, enable, vertical scale, probe
        /// attenuation and vertical offset.
        /// </summary>
        private void InitializeAnalogChannelAttributeHandlers(IMsoAnalogChannel channel, AttributeActionList attributeActionList)
        {
            attributeActionList.Add(
                channel.Data.Samples,
                () =>
                {
                    UpdatePlotVisibility(channel);
                    plotForChannel[channel].UpdateRenderer();
                    AsMsoGraphController.RequestGraphRefresh();
                });

            // Enabling a channel updates the plot and handle visibility and the cursors, and then
            // syncs the vertical handle control from channel.Enabled through AttributeUtility.
            attributeActionList.Add(
                channel.Enabled,
                () =>
                {
                    UpdatePlotVisibility(channel);

                    UpdateAnalogHandleVisibility(verticalHandleForChannel[channel]);
                    
                    cursorManager.UpdateCursorsFromModel();

                    AttributeUtility.UpdateControlFromModel(
                        verticalHandleForChannel[channel].Handle,
                        channel.Enabled);
                });

            // After the axis range changes, cursors are moved to follow the new scale and the
            // trigger level handle is updated if applicable.
            attributeActionList.Add(
                channel.VoltsPerDivision,
                () =>
                {
                    OnAxisRangeChanged(channel);
                    cursorManager.AdjustCursorsBasedOnChannelOffset();
                    TryUpdateTriggerLevelHandleFromModel(channel);                    
                });

            // Probe attenuation is handled like a scale change, since it alters the axis range,
            // but it does not adjust the cursors.
            attributeActionList.Add(
                channel.ProbeAttenuation,
                () =>
                {
                    OnAxisRangeChanged(channel);
                    TryUpdateTriggerLevelHandleFromModel(channel);
                    AsMsoGraphController.RequestGraphRefresh();
                });

            // Offset changes go through UpdateVerticalChannelHandleFromModel, which checks
            // channelOffsetChangeInProgress but not panHelper, unlike the XY handlers.
            attributeActionList.Add(
                channel.VerticalDivisionsOffset,
                () => UpdateVerticalChannelHandleFromModel(channel));
        }

        /// <summary>
        /// Math channel handlers match the analog ones, plus a MathOperation handler that refreshes
        /// cursor properties and redraws the graph.
        /// </summary>
        private void InitializeMathChannelAttributeHandlers(IMsoAnalogMathChannel channel, AttributeActionList attributeActionList)
        {
            attributeActionList.Add(
                channel.Data.Samples,
                () =>
                {
                    UpdatePlotVisibility(channel);
                    plotForChannel[channel].UpdateRenderer();
                    AsMsoGraphController.RequestGraphRefresh();
                });

            attributeActionList.Add(
                channel.MathOperation,
                () =>
                {
                    cursorManager.UpdateCursorProperties();
                    AsMsoGraphController.RequestGraphRefresh();
                });

            attributeActionList.Add(
                channel.Enabled,
                () =>
                {
                    UpdatePlotVisibility(channel);

                    UpdateAnalogHandleVisibility(verticalHandleForChannel[channel]);
                    
                    cursorManager.UpdateCursorsFromModel();
                    
                    AsMsoGraphController.RequestGraphRefresh();
                });

            attributeActionList.Add(
                channel.VoltsPerDivision,
                () =>
                {
                    OnAxisRangeChanged(channel);
                    cursorManager.AdjustCursorsBasedOnChannelOffset();
                    TryUpdateTriggerLevelHandleFromModel(channel);
                    AsMsoGraphController.RequestGraphRefresh();
                });

            attributeActionList.Add(
                channel.VerticalDivisionsOffset,
                () => UpdateVerticalChannelHandleFromModel(channel));
        }

        /// <summary>
        /// A reference channel shows stored samples. When new samples arrive, its handle is raised
        /// and re-shown rather than its plot visibility being updated.
        /// </summary>
        private void InitializeReferenceChannelAttributeHandlers(IMsoAnalogReferenceChannel channel, AttributeActionList attributeActionList)
        {
            attributeActionList.Add(
                channel.Data.Samples,
                () =>
                {
                    BringChannelHandleToFront(channel);
                    UpdateAnalogHandleVisibility(verticalHandleForChannel[channel]);
                    plotForChannel[channel].UpdateRenderer();
                    AsMsoGraphController.RequestGraphRefresh();
                });

            attributeActionList.Add(
                channel.Enabled,
                () =>
                {
                    // The enable change runs its view updates through
                    // Instrument.UpdateHardwareWithAction, passing false.
                    Instrument.UpdateHardwareWithAction(() =>
                    {
                        UpdatePlotVisibility(channel);
                        UpdateAnalogHandleVisibility(verticalHandleForChannel[channel]);
                    }, false);
                });

            attributeActionList.Add(
                channel.DisplayMode,
                () =>
                {
                    plotForChannel[channel].UpdateRenderer();
                    AsMsoGraphController.RequestGraphRefresh();
                    UpdatePlotVisibility(channel);
                });

            attributeActionList.Add(
                channel.VoltsPerDivision,
                () => OnAxisRangeChanged(channel));

            // The offset is applied only when the attribute is Available. This path does not check
            // channelOffsetChangeInProgress and does not adjust the cursors.
            attributeActionList.Add(
                channel.VerticalDivisionsOffset,
                () =>
                {
                    if (channel.VerticalDivisionsOffset.Available)
                    {
                        OnAxisRangeChanged(channel);
                        // Handle position is the offset divided by the divisions on screen; for
                        // example, 2 divisions with 8 on screen gives 0.25.
                        verticalHandleForChannel[channel].Handle.Position = channel.VerticalDivisionsOffset.CurrentValue / graticuleRenderer.VerticalDivisionsOnScreen;
                        UpdateChannelHandleOffscreenIndicatorVisibility(channel, verticalHandleForChannel[channel].Handle.Visibility);
                    }
                });
        }

        /// <summary>
        /// Refreshes the text and fill of both handles of each XY channel from the shared brush and
        /// indicator dictionaries. The horizontal origin line takes the Y source channel's brush
        /// and the vertical one the X source's brush. With more than one XY channel, the last one
        /// in the loop sets the origin line colors.
        /// </summary>
        private void UpdateXYHandles()
        {
            foreach (var channel in Instrument.Scope.XYChannels)
            {
                var horizontalChannelHandle = horizontalHandleForChannel[channel];
                var verticalChannelHandle = verticalHandleForChannel[channel];
                horizontalChannelHandle.UpdateText();
                verticalChannelHandle.UpdateText();
                horizontalChannelHandle.UpdateFill(mainBrushForChannel, belowScreenIndicatorForChannel, aboveScreenIndicatorForChannel, 
                    leftOfScreenIndicatorForChannel, rightOfScreenIndicatorForChannel);
                verticalChannelHandle.UpdateFill(mainBrushForChannel, belowScreenIndicatorForChannel, aboveScreenIndicatorForChannel,
                    leftOfScreenIndicatorForChannel, rightOfScreenIndicatorForChannel);
                View.XYHorizontalOriginLine.DashColor = (Brush)mainBrushForChannel[channel.YSource.Channel];
                View.XYVerticalOriginLine.DashColor = (Brush)mainBrushForChannel[channel.XSource.Channel];
            }
        }

        /// <summary>
        /// Shared vertical offset path for analog and math channels and for XY channels. It does
        /// nothing while channelOffsetChangeInProgress is set. The axis range is updated first,
        /// then the handle is positioned at offset divided by divisions on screen, then the cursors
        /// and the off-screen indicator, and finally the graph and measurement indicators are
        /// redrawn.
        /// </summary>
        private void UpdateVerticalChannelHandleFromModel(IMsoAnalogChannel channel)
        {
            if (!channelOffsetChangeInProgress)
            {
                OnAxisRangeChanged(channel);
                verticalHandleForChannel[channel].Handle.Position = channel.VerticalDivisionsOffset.CurrentValue / graticuleRenderer.VerticalDivisionsOnScreen;
                cursorManager.AdjustCursorsBasedOnChannelOffset();
                UpdateChannelHandleOffscreenIndicatorVisibility(channel, verticalHandleForChannel[channel].Handle.Visibility);
                AsMsoGraphController.RequestGraphRefresh();
                RequestMeasurementIndicatorsRefresh();
            }
        }

        /// <summary>
        /// FFT channel handlers follow the math channel pattern, but the offset handler is written
        /// inline and requests no measurement indicator refresh.
        /// </summary>
        private void InitializeFftChannelAttributeHandlers(IMsoAnalogFftChannel channel, AttributeActionList attributeActionList)
        {
            attributeActionList.Add(
                channel.Data.Samples,
                () =>
                {
                    UpdatePlotVisibility(channel);
                    plotForChannel[channel].UpdateRenderer();
                    AsMsoGraphController.RequestGraphRefresh();
                });

            attributeActionList.Add(
                channel.Enabled,
                () =>
                {
                    UpdatePlotVisibility(channel);

                    UpdateAnalogHandleVisibility(verticalHandleForChannel[channel]);
                    cursorManager.UpdateCursorsFromModel();
                    AsMsoGraphController.RequestGraphRefresh();
                });

            attributeActionList.Add(
                channel.VoltsPerDivision,
                () =>
                {
                    OnAxisRangeChanged(channel);
                    cursorManager.AdjustCursorsBasedOnChannelOffset();
                    TryUpdateTriggerLevelHandleFromModel(channel);
                    AsMsoGraphController.RequestGraphRefresh();
                });

            // Skipped while a channel offset change is in progress. Otherwise the same steps as
            // UpdateVerticalChannelHandleFromModel run, apart from the measurement indicator
            // refresh.
            attributeActionList.Add(
                channel.VerticalDivisionsOffset,
                () =>
                {
                    if (!channelOffsetChangeInProgress)
                    {
                        OnAxisRangeChanged(channel);
                        verticalHandleForChannel[channel].Handle.Position = channel.VerticalDivisionsOffset.CurrentValue / graticuleRenderer.VerticalDivisionsOnScreen;
                        cursorManager.AdjustCursorsBasedOnChannelOffset();
                        UpdateChannelHandleOffscreenIndicatorVisibility(channel, verticalHandleForChannel[channel].Handle.Visibility);
                        AsMsoGraphController.RequestGraphRefresh();
                    }
                });
        }
    }
}
