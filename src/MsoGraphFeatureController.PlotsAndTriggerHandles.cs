/*
 * Builds the MSO graph's plots, channel handles and off-screen indicators, and keeps the trigger
 * level and trigger position handles in step with the instrument model. InitializeGraph creates
 * one plot per analog, math, FFT, reference and XY channel. Each plot is stored in per-channel
 * dictionaries, and the brush and handle dictionaries filled by
 * InitializeAnalogOrReferenceChannelHandles are read along the way. Each handle drag runs through
 * a started, changed and completed handler. The level handle shares the
 * triggerLevelHandleChangeInProgress flag, so model updates are ignored mid-drag. The position
 * handle shares panHelper.TriggerPan and previousTriggerHandlePosition. Final values reach
 * hardware through Instrument.UpdateHardwareWithAction.
 */
using NationalInstruments.Controls;
using NationalInstruments.Controls.Graphs;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Controls.Extensions;
using NationalInstruments.SoftFrontPanel.Controls.Numerics;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;
using NationalInstruments.SoftFrontPanel.UserInterface;
using NationalInstruments.SoftFrontPanel.UserInterface.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    // Handles initializing and updating the graph and it's elements.
    // Contains all of the MSO-specific code for the primary graph (time, spectral, XY modes)
    // and the thumbnail graph.
    internal sealed partial class MsoGraphFeatureController : FeatureController<IMsoInstrument>, IFeatureAttributeObserver, IMsoGraphController
    {
        /// <summary>
        /// Creates the plots first, then raises the first math channel's handle, adds the graticule
        /// renderer to the main graph, and gives every axis of both graphs a new SilentLinear
        /// scale.
        /// </summary>
        private void InitializeGraph()
        {
            InitializeAnalogPlots();
            // First() throws InvalidOperationException if the scope has no analog math channels.
            BringChannelHandleToFront(Instrument.Scope.AnalogMathChannels.First());

            View.MixedGraph.Children.Add(graticuleRenderer);
            foreach (ICartesianAxis axis in View.MixedGraph.Axes.Concat(View.ThumbnailGraph.Axes))
            {
                axis.ScaleKind = new SilentLinear();
            }
        }

        /// <summary>
        /// Used for analog, math, FFT and reference channels: their data is wrapped in an
        /// AnalogWaveform built on the shared X axis, instrument timing and phosphor gamma, and
        /// plotted against mainGraphTimeAxis.
        /// </summary>
        private void InitializeAnalogMathFftReferenceChannelPlotsHelper(
            IMsoAnalogChannel channel,
            IEnumAttribute<MsoDisplayMode> displayModeAttribute,
            int zIndex
        )
        {
            var plot = new AnalogWaveform(channel.Data, channel, View.XAxis, Instrument.Timing, Instrument.Scope.AcquisitionSettings.DigitalPhosphorGamma);
            InitializePlotsHelper(channel, displayModeAttribute, mainGraphTimeAxis, plot, zIndex);
        }

        /// <summary>
        /// XY channels differ only in their data provider, an XYWaveform, and in passing
        /// mainGraphXyAxis where the other channels pass the time axis.
        /// </summary>
        private void InitializeXYChannelPlotsHelper(
            IMsoXYChannel channel,
            IEnumAttribute<MsoDisplayMode> displayModeAttribute,
            int zIndex
        )
        {
            InitializePlotsHelper(channel, displayModeAttribute, mainGraphXyAxis, new XYWaveform(channel), zIndex);
        }

        /// <summary>
        /// Creates the main plot and its vertical axis, wraps them in plot information together
        /// with any existing thumbnail plot, and registers both per channel. Dictionary.Add throws
        /// on a duplicate key, so each channel can be initialized only once. The
        /// mainBrushForChannel indexer throws KeyNotFoundException unless a brush was stored for
        /// the channel beforehand.
        /// </summary>
        private void InitializePlotsHelper(
            IMsoAnalogChannel channel,
            IEnumAttribute<MsoDisplayMode> displayModeAttribute,
            AxisDouble timeAxis,
            object dataProvider,
            int zIndex
        )
        {
            IPlotInformation thumbnailPlotInformation = null;
            // A channel with no thumbnail plot passes null as its thumbnail information.
            if (thumbnailPlotForChannel.ContainsKey(channel))
            {
                thumbnailPlotInformation = thumbnailPlotForChannel[channel];
            }

            MixedPlot plot;
            AxisDouble verticalAxis;
            CreatePlotForChannel(channel, View.MixedGraph, View.XAxis, out plot, out verticalAxis);

            var plotInformation = AnalogPlotHelper.CreateAnalogPlotHelper(
                channel, Instrument.DisplaySettings, View.MixedGraph, plot, dataProvider,
                thumbnailPlotInformation, displayModeAttribute, mainBrushForChannel[channel],
                true, panHelper, OnAxisRangeChanged, timeAxis, mainGraphFrequencyAxis
            );

            plotForChannel.Add(channel, plotInformation);
            verticalAxisForChannel.Add(channel, verticalAxis);

            // Channels without persistence support have their phosphor mode forced to None right
            // after creation.
            if (!channel.SupportsPersistence)
            {
                plotInformation.UpdatePersistenceMode(PhosphorMode.None);
            }

            // Only channels that already have a vertical handle get one; its z-index is set to the
            // same value as the plot's stacking order.
            if (verticalHandleForChannel.ContainsKey(channel))
            {
                Panel.SetZIndex(verticalHandleForChannel[channel].Handle, zIndex);
            }
        }

        /// <summary>
        /// Counts z-index up from 1 through analog, math, FFT, reference and then XY channels, each
        /// group taken in reverse. With Ch1..Ch4 the order is Ch4=1, Ch3=2, Ch2=3, Ch1=4, and math
        /// channels continue at 5. So within a group the first channel gets the highest value, and
        /// later groups sit above earlier ones.
        /// </summary>
        private void InitializeAnalogPlots()
        {
            int zIndex = 1;
            foreach (IMsoAnalogChannel channel in Instrument.Scope.AnalogChannels.Reverse()
                                                    .Concat(Instrument.Scope.AnalogMathChannels.Reverse())
                                                    .Concat(Instrument.Scope.AnalogFftChannels.Reverse()))
            {
                InitializeAnalogMathFftReferenceChannelPlotsHelper(channel, Instrument.DisplaySettings.DisplayMode, zIndex++);
            }

            // Reference channels pass their own per-channel DisplayMode attribute instead of the
            // instrument-wide display mode.
            foreach (IMsoAnalogReferenceChannel channel in Instrument.Scope.AnalogReferenceChannels.Reverse())
            {
                InitializeAnalogMathFftReferenceChannelPlotsHelper(channel, channel.DisplayMode, zIndex++);
            }

            foreach (IMsoXYChannel channel in Instrument.Scope.XYChannels.Reverse())
            {
                InitializeXYChannelPlotsHelper(channel, Instrument.DisplaySettings.DisplayMode, zIndex++);
            }
        }

        /// <summary>
        /// For each channel, looks up its brushes by putting index+1 into the key formats: index 0
        /// with "Ch{0}MainBrush" gives "Ch1MainBrush". Main and thumbnail brushes come from the
        /// view's resources, the off-screen brush from application resources. It then creates one
        /// handle and two off-screen indicators per channel. These are registered with Add, which
        /// throws if a channel is initialized twice.
        /// </summary>
        private void InitializeAnalogOrReferenceChannelHandles(ReadOnlyCollection<IMsoAnalogChannel> channels, string mainBrushFormat, string thumbnailBrushFormat, string offscreenIndicatorBrushFormat)
        {
            var analogHandleStyle = (Style)View.Resources["AnalogHandle"];
            var offThumbnailIndicatorStyle = (Style)View.Resources["AnalogVerticalOffScreenIndicator"];
            for (int channelIndex = 0; channelIndex < channels.Count; ++channelIndex)
            {
                IMsoAnalogChannel channel = channels[channelIndex];
                var mainBrush = (SolidColorBrush)View.Resources[string.Format(mainBrushFormat, channelIndex + 1)];
                // Brushes are assigned through the indexer, so a repeated key overwrites the entry
                // instead of throwing.
                mainBrushForChannel[channel] = mainBrush;
                var thumbnailBrush = (SolidColorBrush)View.Resources[string.Format(thumbnailBrushFormat, channelIndex + 1)];
                thumbnailBrushForChannel[channel] = thumbnailBrush;
                var offScreenBrush = (SolidColorBrush)Application.Current.Resources[string.Format(offscreenIndicatorBrushFormat, channelIndex + 1)];

                var handle = new Handle
                {
                    Fill = mainBrush,
                    HandleTooltipTitle = Strings.TooltipVerticalPosition,
                    Style = analogHandleStyle
                };
                AddChannelHandle(handle);
                // The helper ties the channel to its handle and to the shared DivisionInformation.
                verticalHandleForChannel.Add(channel, new VerticalChannelHandleHelper(channel, handle, DivisionInformation));

                // The above and below indicators use the same brush and style; only the panel each
                // is added to tells them apart.
                var aboveScreenIndicator = new ContentControl
                {
                    Background = offScreenBrush,
                    Style = offThumbnailIndicatorStyle
                };
                View.AnalogChannelAboveScreenIndicators.Children.Add(aboveScreenIndicator);
                aboveScreenIndicatorForChannel.Add(channel, aboveScreenIndicator);

                var belowScreenIndicator = new ContentControl
                {
                    Background = offScreenBrush,
                    Style = offThumbnailIndicatorStyle
                };
                View.AnalogChannelBelowScreenIndicators.Children.Add(belowScreenIndicator);
                belowScreenIndicatorForChannel.Add(channel, belowScreenIndicator);
            }
        }

        private void InitializeAnalogChannelHandles()
        {
            InitializeAnalogOrReferenceChannelHandles(Instrument.Scope.AnalogChannels, "Ch{0}MainBrush", "Ch{0}ThumbnailBrush", "Ch{0}IndicatorBrush");
        }

        private void InitializeReferenceChannelHandles()
        {
            // Copies the reference channels into a read-only list of IMsoAnalogChannel; Cast
            // throws InvalidCastException for any element that does not implement it.
            var channels = new ReadOnlyCollection<IMsoAnalogChannel>(Instrument.Scope.AnalogReferenceChannels.Cast<IMsoAnalogChannel>().ToList());
            // The thumbnail format is the main-brush key, so each reference channel's thumbnail
            // brush is the same resource as its main brush.
            InitializeAnalogOrReferenceChannelHandles(channels, "Ref{0}MainBrush", "Ref{0}MainBrush", "Ref{0}IndicatorBrush");
        }

        /// <summary>
        /// Setting the flag makes UpdateTriggerLevelModelFromHandle act and makes
        /// TryUpdateTriggerLevelHandleFromModel ignore model changes for the rest of the drag; the
        /// level line is shown.
        /// </summary>
        private void OnTriggerLevelHandleChangeStarted(object sender, EventArgs e)
        {
            triggerLevelHandleChangeInProgress = true;
            UpdateTriggerLevelLine(true);
        }

        /// <summary>
        /// Clears the flag first, so model notifications that arrive after this point can move the
        /// handle again. The handle position, a fraction of the screen, times
        /// VerticalDivisionsOnScreen gives divisions: 0.25 × 10 = 2.5 divisions, then converted to
        /// volts. The casts assume the first trigger is an edge trigger on an analog channel and
        /// throw InvalidCastException otherwise.
        /// </summary>
        private void OnTriggerLevelHandleChangeCompleted(object sender, EventArgs e)
        {
            triggerLevelHandleChangeInProgress = false;

            Instrument.UpdateHardwareWithAction(() =>
            {
                var trigger = (IEdgeTriggerChannelSource)Instrument.Trigger.Triggers.First();
                var channel = (IMsoAnalogChannel)trigger.Channel;
                // When assigning the new value to model, the offset is removed since
                // the model does not support it.
                double level = channel.ConvertDivisionsToVolts(View.TriggerLevelHandle.Position * graticuleRenderer.VerticalDivisionsOnScreen);
                trigger.UpdateAnalogTriggerLevel(level);
            }, true, true, false);

            // Hides the level line once the final level has been handed to the hardware update.
            UpdateTriggerLevelLine(false);
        }

        /// <summary>
        /// Moves the handle from the model, except while a drag is in progress. It returns early if
        /// the first trigger is not an edge trigger, if its level is unavailable, or if its channel
        /// is not the updated channel. The channel's vertical offset in volts is added back, then
        /// divided by twice VerticalDisplay. For example, a level of 0.5 V plus a 0.5 V offset with
        /// VerticalDisplay 2 gives 1.0 / 4 = 0.25.
        /// </summary>
        private void TryUpdateTriggerLevelHandleFromModel(IChannel updatedChannel)
        {
            if (!triggerLevelHandleChangeInProgress)
            {
                var trigger = Instrument.Trigger.Triggers.First() as IEdgeTriggerChannelSource;
                if (trigger == null || !trigger.AnalogTriggerLevel.Available)
                {
                    return;
                }

                var channel = trigger.Channel as IMsoAnalogChannel;
                if (channel == null || channel != updatedChannel)
                {
                    return;
                }

                // Include the channel's vertical offset
                double level = trigger.AnalogTriggerLevel.CurrentValue + channel.ConvertDivisionsToVolts(channel.VerticalDivisionsOffset.CurrentValue);

                // Enabled state follows only drawability; visibility is decided separately in
                // UpdateAnalogTriggerHandle.
                View.TriggerLevelHandle.IsEnabled = trigger.AnalogTriggerLevel.IsAttributeDrawable();
                View.TriggerLevelHandle.Position = level / (channel.VerticalDisplay * 2);
                // The new position may move the handle off-screen, so the above and below
                // indicators are re-evaluated.
                UpdateTriggerLevelOffscreenIndicators(View.TriggerLevelHandle.Visibility);
            }
        }

        /// <summary>
        /// Each indicator receives the handle's visibility together with whether the handle is off
        /// the top or off the bottom of the screen.
        /// </summary>
        private void UpdateTriggerLevelOffscreenIndicators(Visibility visibility)
        {
            UpdateOffscreenIndicatorVisibility(
                View.TriggerLevelAboveScreenIndicator,
                visibility,
                View.TriggerLevelHandle.OffScreen == HandleOffScreenVisibility.Above
            );
            UpdateOffscreenIndicatorVisibility(
                View.TriggerLevelBelowScreenIndicator,
                visibility,
                View.TriggerLevelHandle.OffScreen == HandleOffScreenVisibility.Below
            );
        }

        /// <summary>
        /// Runs only during a level drag. It computes the level the same way as the completion
        /// handler but passes the write to ScheduleHardwareUpdateAfterDelay instead of writing at
        /// once. It moves the line without changing its visibility. The completion handler writes
        /// the final value.
        /// </summary>
        private void UpdateTriggerLevelModelFromHandle(object sender, ValueChangedEventArgs<double> e)
        {
            if (triggerLevelHandleChangeInProgress)
            {
                var trigger = (IEdgeTriggerChannelSource)Instrument.Trigger.Triggers.First();
                var channel = (IMsoAnalogChannel)trigger.Channel;
                // When assigning the new value to model, the offset is removed since
                // the model does not support it.
                double desiredLevel = channel.ConvertDivisionsToVolts(View.TriggerLevelHandle.Position * graticuleRenderer.VerticalDivisionsOnScreen);
                MsoInstrumentController.ScheduleHardwareUpdateAfterDelay(() => trigger.UpdateAnalogTriggerLevel(desiredLevel));
                UpdateTriggerLevelLine();
            }
        }

        /// <summary>
        /// Casts the first trigger to a single-channel source, throwing InvalidCastException if it
        /// is not one, and centers its analog level inside a hardware update.
        /// </summary>
        private void UpdateTriggerLevelToAverage()
        {
            var trigger = (ISingleChannelTriggerSource)Instrument.Trigger.Triggers.First();
            Instrument.UpdateHardwareWithAction(() => trigger.CenterAnalogTriggerLevel(), true, true, false);
        }

        /// <summary>
        /// The handle is force-hidden whenever IsSingleChannelTrigger is false; the attribute
        /// callbacks are then rewired for the new trigger.
        /// </summary>
        private void UpdateTriggerHandles(ITriggerChannelSource trigger)
        {
            var channelTrigger = (ISingleChannelTriggerSource)trigger;
            UpdateAnalogTriggerHandle(channelTrigger, !IsSingleChannelTrigger(trigger));

            UpdateTriggerHandleAttributeActions(trigger);
        }

        /// <summary>
        /// Old callbacks are unregistered before the map is cleared, so none stay attached to the
        /// previous trigger. Only single-channel triggers get a level callback; any other trigger
        /// leaves the map empty when it is re-registered.
        /// </summary>
        private void UpdateTriggerHandleAttributeActions(ITriggerChannelSource trigger)
        {
            NotifyRemoveHandlers(triggerHandleActions);
            triggerHandleActions.Clear();

            if (IsSingleChannelTrigger(trigger))
            {
                var channelTrigger = (ISingleChannelTriggerSource)trigger;
                triggerHandleActions.Add(channelTrigger.AnalogTriggerLevel, () =>
                {
                    // If there's a vertical offset change in progress, then there will be
                    // another callback when it has finished and we want to wait until then
                    // to update.
                    if (!channelOffsetChangeInProgress)
                    {
                        UpdateAnalogTriggerHandle(channelTrigger);
                    }
                });
            }
            else
            {
                var coercedType = trigger.CoercedType.CurrentValue;
            }

            NotifyAddHandlers(triggerHandleActions);
        }

        /// <summary>
        /// forceHide is OR'd with the time strategy's setting. canControlReadOnly || controllable
        /// reduces to drawable || controllable. So a drawable but not controllable level still
        /// shows, read-only, unless forced hidden. Passing the trigger's own channel lets
        /// TryUpdateTriggerLevelHandleFromModel's channel check pass.
        /// </summary>
        private void UpdateAnalogTriggerHandle(ISingleChannelTriggerSource trigger, bool forceHide = false)
        {
            forceHide |= TimeStrategy.AlwaysHidesTriggerHandles;
            bool controllable = trigger.AnalogTriggerLevel.IsAttributeControllable();
            bool drawable = trigger.AnalogTriggerLevel.IsAttributeDrawable();
            bool canControlReadOnly = drawable && !controllable;

            bool visible = !forceHide && (canControlReadOnly || controllable);
            var visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            View.TriggerLevelHandle.Visibility = visibility;
            UpdateTriggerLevelOffscreenIndicators(visibility);

            TryUpdateTriggerLevelHandleFromModel(trigger.Channel);
        }

        /// <summary>
        /// The line's X is the mirror of the handle's relative position: 0.3 gives 0.7. It is shown
        /// only when requested and the handle is visible.
        /// </summary>
        private void UpdateTriggerPositionLine(bool visible)
        {
            View.TriggerPositionLine.RelativeX = 1 - View.TriggerPositionHandle.RelativePosition;
            View.TriggerPositionLine.Visible = visible && View.TriggerPositionHandle.IsVisible;
        }

        /// <summary>
        /// Null only moves the line and leaves its visibility unchanged; true or false also sets
        /// visibility, and true still requires a visible handle.
        /// </summary>
        private void UpdateTriggerLevelLine(bool? visible = default(bool?))
        {
            View.TriggerLevelLine.RelativeY = View.TriggerLevelHandle.RelativePosition;
            if (visible.HasValue)
            {
                View.TriggerLevelLine.Visible = visible.Value && View.TriggerLevelHandle.IsVisible;
            }
        }

        /// <summary>
        /// Refreshes everything that depends on timing: the trigger handle, cursors, thumbnail pan,
        /// graph and mouse cursor.
        /// </summary>
        private void UpdateTimeInformation()
        {
            UpdateTriggerPositionHandle();
            cursorManager.UpdateCursorsFromModel();
            UpdateThumbnailPanAndCursor();
            AsMsoGraphController.RequestGraphRefresh();
            SetCursorForMousePosition();
        }

        /// <summary>
        /// A null selection is ignored. The zoom step is the difference of the enum values cast to
        /// int: selected 12 and current 10 give dif = 2. The zoom centers on
        /// TimeStrategy.TimePerDivZoomCenterInDivisions, and analytics are recorded only for a
        /// handled selection.
        /// </summary>
        private void OnTimePerDivisionChanged(object sender, SelectionChangedEventArgs e)
        {
            var itemPicker = (ItemPicker)sender;
            if (itemPicker.SelectedValue != null)
            {
                var selectedTimePerDivValue = (TimePerDivision)itemPicker.SelectedValue;
                int dif = (int)selectedTimePerDivValue - (int)Instrument.Timing.TimePerDivision.CurrentValue;
                Instrument.UpdateHardwareWithAction(() =>
                {
                    Instrument.Timing.ZoomAroundTimeDivision(TimeStrategy.TimePerDivZoomCenterInDivisions, dif);
                }, true, true);

                SfpAnalytics.Instance.UsedMso();
            }
        }

        /// <summary>
        /// Clamps the delay indicator, converted to divisions, between minus and plus
        /// DivisionCount. With a DivisionCount of 5, 7.2 becomes 5 and -8 becomes -5.
        /// </summary>
        private void UpdateTriggerPositionHandle()
        {
            // Update the trigger position handle.
            double triggerPositionInDivisions = Instrument.Timing.ConvertSecondsToTimeDivisions(Instrument.Trigger.DelayIndicator.CurrentValue);

            long halfDivisions = Instrument.Timing.DivisionCount.CurrentValue;
            long negativeHalfDivisions = -halfDivisions;
            triggerPositionInDivisions = Math.Min(Math.Max(negativeHalfDivisions, triggerPositionInDivisions), halfDivisions);
            Action updatePosition = () => View.TriggerPositionHandle.Position = triggerPositionInDivisions;

            // When events are registered, the position is set inside an EventRegistrarGate scope
            // for the trigger delay handle's position registrar, which is disposed right after;
            // otherwise it is set directly.
            if (InstrumentController.EventsAreRegistered)
            {
                using (new EventRegistrarGate(triggerDelayHandlePositionEventRegistrar))
                {
                    updatePosition();
                }
            }
            else
            {
                updatePosition();
            }

            UpdateTriggerPositionOffScreenIndicatorVisibility();
            UpdateTriggerPositionIndicatorWidth();

            // During a trigger pan, cursors follow the model, and the clamped position becomes the
            // new baseline for the next drag delta in OnTriggerPositionHandleChanged.
            if (panHelper.TriggerPan)
            {
                cursorManager.UpdateCursorsFromModel();
                previousTriggerHandlePosition = triggerPositionInDivisions;
            }

            UpdateTriggerDelayIndicators();
            UpdateThumbnailPanAndCursor();
        }

        /// <summary>
        /// In continuous mode the window offset is the negated trigger delay in common timebase
        /// ticks, truncated by the long cast and clamped to the WindowOffset range. For example,
        /// 1500.7 ticks gives -1500, raised to -1000 if that is the minimum. Otherwise the offset
        /// and the centered delay indicator are both reset to 0. Either way the action runs through
        /// UpdateHardwareWithAction.
        /// </summary>
        private void ResetTriggerPosition()
        {
            Action resetAction;
            bool isInContinuous = InstrumentModeBehavior.GetMonitorMode(View) == MonitorMode.Continuous;
            if (isInContinuous)
            {
                resetAction = () =>
                {
                    long windowOffset = (long)(-Instrument.Timing.ConvertSecondsToCommonTBTicks(Instrument.Trigger.Delay.CurrentValue));
                    long minimumOffset = Instrument.Timing.WindowOffset.Minimum;
                    long maximumOffset = Instrument.Timing.WindowOffset.Maximum;
                    long coercedOffset = Math.Min(Math.Max(windowOffset, minimumOffset), maximumOffset);
                    Instrument.Timing.UpdateWindowOffset(coercedOffset);
                };
            }
            else
            {
                resetAction = () =>
                {
                    Instrument.Timing.UpdateWindowOffset(0);
                    Instrument.WindowIsChanging();
                    Instrument.Trigger.UpdateDelayIndicatorRelativeToWindowCenter(0);
                };
            }

            Instrument.UpdateHardwareWithAction(resetAction, true, true, true);
        }

        /// <summary>
        /// The left and right indicators are always passed Visible together with the handle's
        /// off-screen side.
        /// </summary>
        private void UpdateTriggerPositionOffScreenIndicatorVisibility()
        {
            ContentControl leftScreenIndicator = View.TriggerPositionLeftOffScreenIndicator;
            ContentControl rightScreenIndicator = View.TriggerPositionRightOffScreenIndicator;
            UpdateOffscreenIndicatorVisibility(
                leftScreenIndicator, Visibility.Visible,
                View.TriggerPositionHandle.OffScreen == HandleOffScreenVisibility.Left
            );
            UpdateOffscreenIndicatorVisibility(
                rightScreenIndicator, Visibility.Visible,
                View.TriggerPositionHandle.OffScreen == HandleOffScreenVisibility.Right
            );

            // The thumbnail will only have a negative indicator since the trigger delay cannot
            // exceed the end of acquisition.
            var thumbnailIndicator = View.TriggerPositionLeftOffThumbnailIndicator;
            UpdateOffscreenIndicatorVisibility(thumbnailIndicator, Visibility.Visible, Instrument.IsTriggerBeforeAcquisition);
        }

        /// <summary>
        /// Iterates over a snapshot because parts are removed from templatedTriggerPositionControls
        /// inside the loop. Controls whose template does not yet contain ShieldPath stay in the
        /// collection and are retried on the next call.
        /// </summary>
        private void UpdateTriggerPositionIndicatorWidth()
        {
            var controlsWithDelayedWidths = templatedTriggerPositionControls.ToList();
            foreach (Control part in controlsWithDelayedWidths)
            {
                var shieldPath = (FrameworkElement)part.Template.FindName("ShieldPath", part);
                if (shieldPath != null)
                {
                    shieldPath.CoerceWidthForDpi();
                    var textBlock = (FrameworkElement)shieldPath.Parent;
                    textBlock.CoerceWidthForDpi();
                    templatedTriggerPositionControls.Remove(part);
                }
            }
        }

        /// <summary>
        /// Reads Trigger.Delay, whereas UpdateTriggerPositionHandle reads DelayIndicator.
        /// </summary>
        private double GetTriggerPositionFromModel()
        {
            return Instrument.Timing.ConvertSecondsToTimeDivisions(Instrument.Trigger.Delay.CurrentValue);
        }

        private void OnTriggerPositionHandleChangeStarted(object sender, EventArgs e)
        {
            TriggerPositionHandleChangeStarted();
        }

        /// <summary>
        /// Records the model's current position as the drag baseline and sets TriggerPan before the
        /// first change event arrives. It also turns persistence off and shows the position line.
        /// </summary>
        private void TriggerPositionHandleChangeStarted()
        {
            previousTriggerHandlePosition = GetTriggerPositionFromModel();
            panHelper.TriggerPan = true;
            UpdatePersistenceState(false);
            UpdateTriggerPositionLine(true);
        }

        /// <summary>
        /// In continuous mode the drag is a pan: the delta from the baseline is clamped to the pan
        /// limits and the handle snapped back. For example, baseline 1.0, handle at 4.0 and limits
        /// -2..2 give delta 3 clamped to 2, so the handle sits at 3.0 and the display pans 2.
        /// Otherwise only the delay indicator moves. Both graphs are then refreshed.
        /// </summary>
        private void OnTriggerPositionHandleChanged(object sender, ValueChangedEventArgs<double> e)
        {
            bool isInContinuous = Instrument.DisplaySettings.MonitorMode == MonitorMode.Continuous;
            if (isInContinuous)
            {
                double triggerHandleNewPosition = View.TriggerPositionHandle.Position;
                double triggerHandleHorizontalDif = triggerHandleNewPosition - previousTriggerHandlePosition;
                double coercedHorizontalDif;
                double minimumLimit;
                double maximumLimit;
                Instrument.Timing.GetPanRangeLimits(out minimumLimit, out maximumLimit);
                coercedHorizontalDif = Math.Min(Math.Max(triggerHandleHorizontalDif, minimumLimit), maximumLimit);

                View.TriggerPositionHandle.Position = previousTriggerHandlePosition + coercedHorizontalDif;
                TimeStrategy.HorizontalPan(coercedHorizontalDif);
            }
            else
            {
                double triggerPositionTimeDivisions = View.TriggerPositionHandle.Position;
                UpdateTriggerPosition(triggerPositionTimeDivisions);
            }
            View.MixedGraph.Refresh();
            View.ThumbnailGraph.Refresh();
            UpdateTriggerPositionLine(true);
            RequestMeasurementIndicatorsRefresh();
        }

        /// <summary>
        /// Coerces the position to hardware bounds and writes it back to the handle. Only the delay
        /// indicator changes here; the actual delay is written when the drag completes.
        /// </summary>
        private void UpdateTriggerPosition(double triggerPositionInDivisions)
        {
            triggerPositionInDivisions = Instrument.Timing.CoerceTimeDivisionsToHardwareBounds(triggerPositionInDivisions);

            View.TriggerPositionHandle.Position = triggerPositionInDivisions;

            double triggerPositionInSeconds = Instrument.Timing.ConvertTimeDivisionsToSeconds(triggerPositionInDivisions);
            Instrument.Trigger.UpdateDelayIndicator(triggerPositionInSeconds);
            Instrument.WindowIsChanging();
        }

        private void OnTriggerPositionHandleChangeCompleted(object sender, EventArgs e)
        {
            TriggerPositionHandleChangeCompleted();
        }

        /// <summary>
        /// Clears TriggerPan, then in one hardware update writes the delay from the handle's final
        /// position, re-centers the window offset and refreshes cursors. The line is hidden
        /// afterwards.
        /// </summary>
        private void TriggerPositionHandleChangeCompleted()
        {
            panHelper.TriggerPan = false;
            Instrument.UpdateHardwareWithAction(() =>
            {
                double delaySeconds = Instrument.Timing.ConvertTimeDivisionsToSeconds(View.TriggerPositionHandle.Position);
                Instrument.Trigger.UpdateDelay(delaySeconds);

                TryCenterWindowOffsetInAcquisition(true, true);
                cursorManager.UpdateCursorsFromModel();
            }, true, true, true);
            UpdateTriggerPositionLine(false);
        }

        /// <summary>
        /// relativePosition is 1 minus the delay indicator's time fraction. The thumbnail marker
        /// shifts by width × (relativePosition - 0.5): a 200 px width at 0.75 gives 50 px, and 0.5
        /// stays centered. A fraction of 1.2 gives -0.2, so both markers become Hidden and keep
        /// their layout space.
        /// </summary>
        private void UpdateTriggerDelayIndicators()
        {
            UpdateTriggerPositionOffScreenIndicatorVisibility();

            double triggerPosition = Instrument.Trigger.DelayIndicator.CurrentValue;
            double relativePosition = 1.0 - Instrument.Timing.TimeAsPercent(triggerPosition);

            View.TriggerPositionHandle.ValueText = Instrument.Trigger.DelayIndicatorRelativeToWindowCenter.FormattedValueWithUnits;
            View.TriggerPositionHandle.IsEnabled = true;

            double offsetInPixels = View.ThumbnailGraph.GetPlotAreaSize().Width * (relativePosition - 0.5);
            View.ThumbnailTriggerPositionTransform.X = offsetInPixels;
            var visibility = relativePosition >= 0 ? Visibility.Visible : Visibility.Hidden;
            View.ThumbnailTriggerPosition.Visibility = visibility;
            View.ThumbnailTriggerPosition2.Visibility = visibility;
        }

        /// <summary>
        /// Rounds the plot-area height up to whole pixels: 300.2 becomes 301.
        /// </summary>
        private void UpdateModelFromGraphHeight()
        {
            // Specify graticule resolution as seen in an oscilloscope.
            Instrument.DisplaySettings.GraticuleHeight.CurrentValue = (long)Math.Ceiling(View.MixedGraph.GetPlotAreaSize().Height);
        }

        /// <summary>
        /// The time strategy decides per channel; a handle that should not show is Collapsed, not
        /// Hidden, so it takes no layout space.
        /// </summary>
        private void UpdateAnalogHandleVisibility(ChannelHandleHelper handle)
        {
            bool shouldDisplayHandle = TimeStrategy.ShouldDisplayChannelHandle(handle.Channel);
            Visibility visibility = shouldDisplayHandle ? Visibility.Visible : Visibility.Collapsed;

            // Update handle visibility
            handle.Handle.Visibility = visibility;
        }
    }
}
