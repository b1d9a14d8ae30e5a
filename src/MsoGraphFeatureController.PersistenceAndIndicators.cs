/*
 * Keeps the MSO graph in step with the instrument model. Persistence mode and duration go to every
 * channel plot and to the logic analyzer controller. This part also sizes graph divisions from the
 * plot area, builds a plot and hidden vertical axis per analog channel, tracks mouse pans, moves
 * the trigger and window offset, and draws measurement indicators. Attribute changes are batched:
 * OnChangeAttributesBegin clears the refresh flags, handlers set them during the batch, and
 * OnChangeAttributesEnd does the deferred work in a fixed order.
 */
using NationalInstruments.Controls;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.SoftFrontPanel.Model;
using System;
using System.Collections.Generic;
using NationalInstruments.Controls.DataVisualization.Primitives;
using NationalInstruments.Controls.Primitives;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Resources;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Controls all of the graph features for the MSO.
    /// </summary>
    internal sealed partial class MsoGraphFeatureController : FeatureController<IMsoInstrument>, IFeatureAttributeObserver, IMsoGraphController
    {
        /// <summary>
        /// Milliseconds passed to each plot for every persistence duration, with Infinite carried
        /// as 0. GetNewPersistenceDuration indexes this directly, so a PersistenceDuration value
        /// missing here throws KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<PersistenceDuration, int> MillisecondsForPersistenceDuration = new Dictionary<PersistenceDuration, int>
        {
            { PersistenceDuration.OneSecond, 1000 },
            { PersistenceDuration.TwoSeconds, 2000 },
            { PersistenceDuration.FiveSeconds, 5000 },
            { PersistenceDuration.TenSeconds, 10000 },
            { PersistenceDuration.Infinite, 0 }
        };

        /// <summary>
        /// Starting range of each per-channel vertical axis that CreatePlotForChannel creates.
        /// </summary>
        private static readonly Range<double> DefaultPlotRange = Range.Create(-5.0, 5.0);

        // A lot of stuff depends on these dictionaries being ordered consistently.
        private static Dictionary<ThumbnailActionState, Cursor> mouseCursorForThumbnailState = new Dictionary<ThumbnailActionState, Cursor>
        {
            { ThumbnailActionState.Idle, NationalInstruments.SoftFrontPanel.Resources.Cursors.PanNormal },
            { ThumbnailActionState.HoverCursor, System.Windows.Input.Cursors.SizeWE },
            { ThumbnailActionState.DragCursor, System.Windows.Input.Cursors.SizeWE },
            { ThumbnailActionState.DragTrigger, System.Windows.Input.Cursors.SizeWE },
            { ThumbnailActionState.HoverWindow, NationalInstruments.SoftFrontPanel.Resources.Cursors.PanNormal },
            { ThumbnailActionState.DragWindow, NationalInstruments.SoftFrontPanel.Resources.Cursors.PanMouseDown }
        };

        /// <summary>
        /// Reads the model's enabled flag and routes it through UpdatePersistenceState, so the
        /// phosphor mode follows the model's current value.
        /// </summary>
        private void UpdatePersistenceStateFromModel()
        {
            bool persistenceIsEnabled = Instrument.DisplaySettings.PersistenceEnabled.CurrentValue;
            UpdatePersistenceState(persistenceIsEnabled);
        }

        /// <summary>
        /// Only the first trigger source drives the handles, and First() throws if the trigger has
        /// no sources. The position handle is then collapsed whenever the current time strategy
        /// says trigger handles are hidden.
        /// </summary>
        private void UpdateTriggerPositionHandleVisibility()
        {
            ITrigger trigger = Instrument.Trigger;
            ITriggerChannelSource triggerSource = trigger.Triggers.First();
            UpdateTriggerHandles(triggerSource);
            View.TriggerPositionHandle.Visibility = TimeStrategy.AlwaysHidesTriggerHandles ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Casting to the interface lets code inside the class call members that are implemented
        /// explicitly, such as GetPhosphorMode. The class implements IMsoGraphController, so the
        /// cast cannot yield null.
        /// </summary>
        private IMsoGraphController AsMsoGraphController
        {
            get
            {
                return (this as IMsoGraphController);
            }
        }

        /// <summary>
        /// Turns the enabled flag into a phosphor mode through the interface, then applies that
        /// mode to the plots.
        /// </summary>
        private void UpdatePersistenceState(bool persistenceIsEnabled)
        {
            PhosphorMode phosphorMode = AsMsoGraphController.GetPhosphorMode(persistenceIsEnabled);
            UpdatePersistence(phosphorMode);
        }

        /// <summary>
        /// Plots whose channel does not support persistence keep their current mode. The logic
        /// analyzer controller gets the mode regardless of any channel.
        /// </summary>
        private void UpdatePersistence(PhosphorMode phosphorMode)
        {
            foreach (KeyValuePair<IChannel, IPlotInformation> kv in this.plotForChannel)
            {
                IChannel channel = kv.Key;
                IPlotInformation plot = kv.Value;
                if (channel.SupportsPersistence)
                {
                    plot.UpdatePersistenceMode(phosphorMode);
                }
            }

            this.logicAnalyzerGraphFeatureController.UpdatePersistenceMode(phosphorMode);
        }

        /// <summary>
        /// Unlike UpdatePersistence, this sends the duration to every plot without checking
        /// SupportsPersistence, then to the logic analyzer controller.
        /// </summary>
        private void UpdatePersistenceDuration()
        {
            int persistenceDurationInMilliseconds = GetNewPersistenceDuration();

            foreach (IPlotInformation plot in this.plotForChannel.Values)
            {
                plot.UpdatePersistenceDuration(persistenceDurationInMilliseconds);
            }

            this.logicAnalyzerGraphFeatureController.UpdatePersistenceDuration(persistenceDurationInMilliseconds);
        }

        /// <summary>
        /// For example, FiveSeconds in the model yields 5000 and Infinite yields 0.
        /// </summary>
        private int GetNewPersistenceDuration()
        {
            PersistenceDuration persistenceDurationInModel = Instrument.DisplaySettings.PersistenceDuration.CurrentValue;
            int millisecondsForSelectedEnum = MillisecondsForPersistenceDuration[persistenceDurationInModel];

            return millisecondsForSelectedEnum;
        }

        /// <summary>
        /// Zeroes the channel's vertical offset inside UpdateHardwareWithAction. The named flags
        /// ask for a change signal and a forced update, and leave the driver unsuspended.
        /// </summary>
        private void ResetVerticalOffset(IMsoAnalogChannel channel)
        {
            InstrumentController.Instrument.UpdateHardwareWithAction(
            () =>
            {
                channel.UpdateVerticalDivisionsOffset(0.0);
            }, shouldSignalChange: true, forceUpdate: true, suspendDriver: false);
        }

        /// <summary>
        /// Same pattern as ResetVerticalOffset, applied to the XY channel's horizontal offset.
        /// </summary>
        private void ResetHorizontalOffset(IMsoXYChannel channel)
        {
            InstrumentController.Instrument.UpdateHardwareWithAction(
            () =>
            {
                channel.UpdateHorizontalDivisionsOffset(0.0);
            }, shouldSignalChange: true, forceUpdate: true, suspendDriver: false);
        }

        /// <summary>
        /// Vertical divisions are fixed at 8, and the horizontal count scales with the plot's
        /// aspect ratio. For a 1200 by 600 area: 1200/600 * 2/3 * 8 = 10.667 divisions.
        /// DivisionCount becomes ceil(10.667/2)*2 = 12 and PixelsPerDivision becomes
        /// ceil(1200/10.667) = 113.
        /// </summary>
        private void UpdateGraphDivisions()
        {
            // Update size of the graph divisions.
            graticuleRenderer.VerticalDivisionsOnScreen = 8;

            Size graphArea = View.MixedGraph.GetPlotAreaSize();
            {
                // A plot area with zero width or height, as before layout, would divide by zero.
                // In that case nothing is updated and the renderer keeps its previous horizontal
                // division count.
                if ((graphArea.Height > 0.0) && (graphArea.Width > 0.0))
                {
                    graticuleRenderer.HorizontalDivisionsOnScreen = graphArea.Width / graphArea.Height * (2.0 / 3.0) * graticuleRenderer.VerticalDivisionsOnScreen;

                    // Only the values written to the model are clamped to at least one division;
                    // the renderer keeps the raw value. A 100 by 600 area gives 0.889 on the
                    // renderer, 1 for HorizontalDivisionsOnScreen and ceil(0.5)*2 = 2 for
                    // DivisionCount.
                    double horizontalDivisionsOnScreen = Math.Max(graticuleRenderer.HorizontalDivisionsOnScreen, 1.0);

                    // Each timing attribute is written only when it is controllable, so any subset
                    // of the three may be updated.
                    if (AttributeUtility.IsAttributeControllable(Instrument.Timing.DivisionCount))
                    {
                        // Graphs aren't drawn with a divison count of any odd numbers, minimum being two.
                        Instrument.Timing.DivisionCount.CurrentValue = ((int)Math.Ceiling(horizontalDivisionsOnScreen / 2.0)) * 2;
                    }

                    if (AttributeUtility.IsAttributeControllable(Instrument.Timing.HorizontalDivisionsOnScreen))
                    {
                        Instrument.Timing.HorizontalDivisionsOnScreen.CurrentValue = horizontalDivisionsOnScreen;
                    }

                    if (AttributeUtility.IsAttributeControllable(Instrument.Timing.PixelsPerDivision))
                    {
                        Instrument.Timing.PixelsPerDivision.CurrentValue = (int)Math.Ceiling(graphArea.Width / horizontalDivisionsOnScreen);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a one-way MultiBinding with one child binding per indicator's Visibility. The
        /// view's OrVisibilityValueConverter resource combines them into a single value. The cast
        /// throws if that resource holds another type.
        /// </summary>
        private MultiBinding CreateVisibilityBindingForIndicators(IEnumerable<UIElement> indicators)
        {
            OrVisibilityValueConverter visibilityConverter = (OrVisibilityValueConverter)View.Resources["OrVisibilityValueConverter"];
            MultiBinding visibilityBinding = new MultiBinding { Converter = visibilityConverter, Mode = BindingMode.OneWay };
            foreach (UIElement indicator in indicators)
            {
                visibilityBinding.Bindings.Add(new Binding("Visibility") { Source = indicator });
            }

            return visibilityBinding;
        }

        /// <summary>
        /// Each analog channel gets its own hidden vertical axis with no range adjuster and no grid
        /// lines, fixed at DefaultPlotRange. The plot's horizontal scale binds to the shared
        /// horizontal axis and its vertical scale to this new axis. It is wrapped in a MixedPlot
        /// named after the channel plus "Plot", and both objects are returned through out
        /// parameters.
        /// </summary>
        private void CreatePlotForChannel(IMsoAnalogChannel channel,
                                          MixedGraph graph,
                                          ICartesianAxis horizontalAxis,
                                          out MixedPlot mixedPlotForChannel,
                                          out AxisDouble verticalAxisForChannel)
        {
            Binding horizontalScaleBinding = new Binding
            {
                Source = horizontalAxis
            };

            Plot plot;
            {
                AxisDouble newVerticalAxisForChannel = new AxisDouble
                {
                    Adjuster = RangeAdjuster.None,
                    MajorGridLines = null,
                    Orientation = System.Windows.Controls.Orientation.Vertical,
                    Range = DefaultPlotRange,
                    Visibility = Visibility.Collapsed
                };

                verticalAxisForChannel = newVerticalAxisForChannel;

                graph.Axes.Add(verticalAxisForChannel);

                mixedPlotForChannel = new MixedPlot();
                plot = new Plot();
                plot.SetBinding(Plot.HorizontalScaleProperty, horizontalScaleBinding);
                plot.SetBinding(Plot.VerticalScaleProperty, new Binding { Source = verticalAxisForChannel });
                graph.Plots.Add(mixedPlotForChannel);
                mixedPlotForChannel.AnalogPlot = plot;
                mixedPlotForChannel.Name = string.Format("{0}Plot", channel.AnalogChannelName);
            }
        }

        /// <summary>
        /// Converts a pixel delta to divisions as delta / plot width * horizontal divisions. For
        /// example, 90 px on a 900 px wide plot showing 10 divisions is 1 division.
        /// </summary>
        private double GetPanDeltaInDivisions(double delta)
        {
            double plotAreaWidth = View.MixedGraph.GetPlotAreaSize().Width;
            double deltaFractionOfWidth = delta / plotAreaWidth;
            return graticuleRenderer.HorizontalDivisionsOnScreen * deltaFractionOfWidth;
        }

        /// <summary>
        /// Tracks one mouse pan gesture. Start captures the mouse and records the position. Update
        /// measures movement since the last accepted position, locks a direction once the movement
        /// passes the threshold, accumulates PanPixels and runs the caller's action. Reset releases
        /// capture and zeroes the totals.
        /// </summary>
        private sealed class PanHelper : IPanInformation
        {
            /// <summary>
            /// Pixels the mouse must move on one axis before a press turns into a pan, so small
            /// jitters during a click do not pan.
            /// </summary>
            private const double Threshold = 3.0;
            private Point previousMousePosition;
            private bool thresholdReached;
            /// <summary>
            /// Last accepted movement, taken as previous minus current position, so dragging right
            /// or down gives negative components.
            /// </summary>
            private Vector delta;

            public double PanPixels { get; private set; }

            /// <summary>
            /// True once the threshold is reached, or as soon as TriggerPan is set even if the
            /// mouse has not moved.
            /// </summary>
            public bool IsInInteraction
            {
                get
                {
                    return this.thresholdReached || this.TriggerPan;
                }
            }

            public double PanRemainderInDivisions { get; set; }

            internal PanDirection PanDirection { get; private set; }

            internal bool TriggerPan { get; set; }

            public double GetPositionChange()
            {
                return this.GetDirectionalPositionChange(this.PanDirection);
            }

            internal void Start(object sender, MouseEventArgs e, PanDirection panDirectionFilter = PanDirection.Indeterminate)
            {
                FrameworkElement observedElement = (FrameworkElement)sender;
                this.previousMousePosition = e.GetPosition(observedElement);
                observedElement.CaptureMouse();
                this.PanDirection = panDirectionFilter;
                // A concrete direction filter marks the threshold as already reached, so the first
                // Update pans in that direction at once. Indeterminate waits for movement to
                // choose the direction.
                thresholdReached = (panDirectionFilter != PanDirection.Indeterminate);
            }

            internal void UpdateDirection(PanDirection direction)
            {
                this.PanDirection = direction;
            }

            internal void Update(object sender, MouseEventArgs e, Action updateAction)
            {
                FrameworkElement observedElement = (FrameworkElement)sender;
                // Moves that arrive while the element does not hold mouse capture are ignored, for
                // example before Start or after Reset.
                if (!observedElement.IsMouseCaptured)
                {
                    return;
                }

                Point mousePosition = e.GetPosition(observedElement);
                // Moving from x=100 to x=104 gives delta.X = -4.
                this.delta = this.previousMousePosition - mousePosition;

                if (!this.thresholdReached)
                {
                    // Horizontal is tested first, so diagonal movement past the threshold on both
                    // axes picks Horizontal. Moving 4 px right and 5 px down gives Horizontal. The
                    // direction then stays until Start, UpdateDirection or the next gesture.
                    if (Math.Abs(this.delta.X) > Threshold)
                    {
                        this.thresholdReached = true;
                        this.PanDirection = PanDirection.Horizontal;
                    }
                    else if (Math.Abs(this.delta.Y) > Threshold)
                    {
                        this.thresholdReached = true;
                        this.PanDirection = PanDirection.Vertical;
                    }
                }

                // previousMousePosition advances only after the threshold is reached. The first
                // accepted delta therefore includes all earlier small movement. Starting at x=100,
                // a move to 102 is ignored; a move to 104 adds -4 to PanPixels.
                if (this.thresholdReached)
                {
                    this.previousMousePosition = mousePosition;
                    this.PanPixels += this.GetPositionChange();
                    updateAction();
                }
            }

            /// <summary>
            /// Indeterminate or any other direction yields no movement.
            /// </summary>
            internal double GetDirectionalPositionChange(PanDirection direction)
            {
                switch (direction)
                {
                    case PanDirection.Horizontal:
                        return this.delta.X;
                    case PanDirection.Vertical:
                        return this.delta.Y;
                    default:
                        return 0.0;
                }
            }

            /// <summary>
            /// Does nothing unless the element holds capture. PanDirection and TriggerPan are not
            /// cleared here; the next Start sets the direction again.
            /// </summary>
            internal void Reset(object sender)
            {
                FrameworkElement observedElement = (FrameworkElement)sender;
                if (!observedElement.IsMouseCaptured)
                {
                    return;
                }

                observedElement.ReleaseMouseCapture();
                this.thresholdReached = false;
                this.PanPixels = 0.0;
                this.PanRemainderInDivisions = 0.0;
            }
        }

        /// <summary>
        /// Bundles three mouse delegates so a thumbnail's down, move and up handlers can be passed
        /// around as one object. Each OnMouse method forwards the sender and event arguments
        /// unchanged.
        /// </summary>
        private sealed class ThumbnailMouseHandler
        {
            private readonly MouseButtonEventHandler mouseDownAction;
            private readonly MouseEventHandler mouseMoveAction;
            private readonly MouseButtonEventHandler mouseUpAction;

            public ThumbnailMouseHandler(MouseButtonEventHandler mouseDown, MouseEventHandler mouseMove, MouseButtonEventHandler mouseUp)
            {
                this.mouseDownAction = mouseDown;
                this.mouseMoveAction = mouseMove;
                this.mouseUpAction = mouseUp;
            }

            public void OnMouseDown(object sender, MouseButtonEventArgs e)
            {
                this.mouseDownAction(sender, e);
            }

            public void OnMouseMove(object sender, MouseEventArgs e)
            {
                this.mouseMoveAction(sender, e);
            }

            public void OnMouseUp(object sender, MouseButtonEventArgs e)
            {
                this.mouseUpAction(sender, e);
            }
        }

        private sealed partial class AnalogPlotHelper : PlotInformation
        {
            private readonly IDisplaySettings displaySettings;
            private readonly IPlotInformation thumbnailPlot;
            private readonly SolidColorBrush brush;
            private readonly IEnumAttribute<MsoDisplayMode> displayMode;
            private readonly bool allowSparseRenderer;
            private readonly PanHelper panHelper;
            private readonly Action<IMsoAnalogChannel> onAxisRangeChanged;
            private readonly WaveformHelper waveformHelper;

            private AxisDouble graphTimeAxis;
            private AxisDouble graphFrequencyAxis;
            private bool persistenceAllowed;
        }

        /// <summary>
        /// Indexes the first XY channel of the scope, which throws if the scope has no XY channels.
        /// </summary>
        private IMsoXYChannel SupportedXYChannel
        {
            get
            {
                return Instrument.Scope.XYChannels[0];
            }
        }

        /// <summary>
        /// Only sets the flag; the redraw happens in OnChangeAttributesEnd.
        /// </summary>
        void IMsoGraphController.RequestGraphRefresh()
        {
            this.refreshGraph = true;
        }

        /// <summary>
        /// Clearing both flags at the start of a batch means only requests made during this batch
        /// cause work at its end.
        /// </summary>
        public void OnChangeAttributesBegin()
        {
            this.refreshGraph = false;
            this.refreshMeasurementIndicators = false;
        }

        /// <summary>
        /// Nothing is refreshed unless refreshGraph was set. The horizontal axis is updated before
        /// the indicators and the graph are redrawn. Cursors are not reloaded from the model while
        /// a channel offset change is in progress. The thumbnail is refreshed last.
        /// </summary>
        public void OnChangeAttributesEnd()
        {
            if (this.refreshGraph)
            {
                this.UpdateHorizontalAxisInternal();

                // refreshMeasurementIndicators alone has no effect, because it is only checked
                // inside the refreshGraph branch; RequestMeasurementIndicatorsRefresh sets both
                // flags for that reason.
                if (this.refreshMeasurementIndicators)
                {
                    this.ForceMeasurementIndicatorsRefresh();
                }

                this.ForceGraphRefresh();

                if (!this.channelOffsetChangeInProgress)
                {
                    this.UpdateCursorsFromModel();
                }

                // ClearPersistence acts as a one-shot request. The main graph is reset and the
                // persistence state reapplied from the model. The attribute is then written back
                // to false so the clear happens only once.
                if (Instrument.DisplaySettings.ClearPersistence.CurrentValue)
                {
                    this.ResetMainGraphInternal();
                    this.UpdatePersistenceStateFromModelInternal();
                    Instrument.DisplaySettings.ClearPersistence.CurrentValue = false;
                }

                this.RefreshThumbnailGraphInternal();
            }
        }

        /// <summary>
        /// Refreshes the logic analyzer layout before the main graph.
        /// </summary>
        public void ForceGraphRefresh()
        {
            this.RefreshLogicAnalyzerGraphLayoutInternal();
            this.RefreshMainGraphInternal();
        }

        /// <summary>
        /// Searches the analog scope channels first, then the digital channels of each hardware bus
        /// in order. It returns the first measurement that is both a favorite and showing
        /// indicators. When none matches, both outputs are null and the result is false.
        /// </summary>
        internal static bool TryGetMeasurementForIndicatorsInformation(IMsoInstrument msoInstrument, out IChannel channel, out IMsoMeasurement msoMeasurement)
        {
            //analog first
            foreach (IMsoAnalogChannel analogChannel in msoInstrument.Scope.AllChannels)
            {
                foreach (IMsoMeasurement measure in analogChannel.Measurements.AllMeasurements)
                {
                    if (measure.Favorite.CurrentValue && measure.MeasurementIndicators.ShowIndicators.CurrentValue)
                    {
                        channel = analogChannel;
                        msoMeasurement = measure;
                        return true;
                    }
                }
            }

            //then digital/bus
            foreach (IMsoBus bus in msoInstrument.LogicAnalyzer.HardwareBuses)
            {
                foreach (IMsoDigitalChannel digitalChannel in bus.DigitalChannels)
                {
                    foreach (IMsoMeasurement measure in digitalChannel.Measurements.AllMeasurements)
                    {
                        if (measure.Favorite.CurrentValue && measure.MeasurementIndicators.ShowIndicators.CurrentValue)
                        {
                            channel = digitalChannel;
                            msoMeasurement = measure;
                            return true;
                        }
                    }
                }
            }

            channel = null;
            msoMeasurement = null;

            return false;
        }

        /// <summary>
        /// Coerces the requested position to hardware bounds, converts it to seconds, and updates
        /// the delay indicator and window-changing state on every call. The real trigger delay is
        /// written to hardware only when finished is true. The result tells the caller whether
        /// coercion changed the value; a request for 7.0 divisions clamped to 5.0 returns true.
        /// </summary>
        private bool SetTriggerPosition(double desiredTriggerPositionInDivisions, bool finished)
        {
            double coercedTriggerPositionInDivisions = Instrument.Timing.CoerceTimeDivisionsToHardwareBounds(desiredTriggerPositionInDivisions, true);
            bool coercionOccurred = coercedTriggerPositionInDivisions != desiredTriggerPositionInDivisions;

            double triggerDelayInSeconds = Instrument.Timing.ConvertTimeDivisionsToSeconds(coercedTriggerPositionInDivisions, true, true);
            Instrument.Trigger.UpdateDelayIndicator(triggerDelayInSeconds);
            Instrument.WindowIsChanging(true, true);

            if (finished)
            {
                Instrument.UpdateHardwareWithAction(() => Instrument.Trigger.UpdateDelay(triggerDelayInSeconds),
                                                    true, true, false);
            }

            return coercionOccurred;
        }

        /// <summary>
        /// Centering is allowed only outside single-acquisition mode and when the trigger state is
        /// not Auto.
        /// </summary>
        private bool ShouldCenterWindowOffset
        {
            get
            {
                bool centerWindowOffsetInSingleAcquisition = Instrument.InstrumentMode.CurrentValue == MonitorMode.SingleAcquisition;
                bool centerWindowOffsetInAutoTrigger = Instrument.Trigger.TriggerState.CurrentValue == TriggerState.Auto;

                return !centerWindowOffsetInAutoTrigger && !centerWindowOffsetInSingleAcquisition;
            }
        }

        /// <summary>
        /// Returns false when centering is not allowed. The current window offset is read as the
        /// division position of zero seconds. An offset of zero already counts as centered and
        /// returns true. Otherwise the trigger position is shifted by the offset and the hardware
        /// window offset is set again. The result is true only if WindowOffset then reads zero.
        /// </summary>
        private bool TryCenterWindowOffsetInAcquisition(bool finished, bool adjustForTriggerLimit = false)
        {
            if (!this.ShouldCenterWindowOffset)
            {
                return false;
            }

            double windowOffsetInDivisions = Instrument.Timing.ConvertSecondsToTimeDivisions(0.0, false, true);
            if (windowOffsetInDivisions == 0.0)
            {
                return true;
            }

            // The window position relative to the trigger delay can be changed without moving the center of the window.
            // The trigger delay indicator will remain left of center and the actual delay will move in the opposite direction
            double triggerPositionChange = this.TriggerPositionInDivisions - windowOffsetInDivisions;
            // For example, a trigger at 2 divisions with a window offset of 3 divisions is moved
            // to -1 division. The return value, whether coercion occurred, is not used here.
            this.SetTriggerPosition(triggerPositionChange, finished);

            if (adjustForTriggerLimit)
            {
                // TriggerPositionInDivisions is evaluated again here, after SetTriggerPosition has
                // passed a new delay to UpdateDelayIndicator. The difference is converted to
                // ticks, and the cast to long truncates toward zero. The next two lines clamp the
                // tick value to the WindowOffset attribute's minimum and maximum.
                var hardwarePositionChangeInTicks = (long)Instrument.Timing.ConvertTimeDivisionsToCommonTBTicks(triggerPositionChange - this.TriggerPositionInDivisions);
                hardwarePositionChangeInTicks = Math.Max(hardwarePositionChangeInTicks, Instrument.Timing.WindowOffset.Minimum);
                hardwarePositionChangeInTicks = Math.Min(hardwarePositionChangeInTicks, Instrument.Timing.WindowOffset.Maximum);
                Instrument.Timing.UpdateWindowOffset(hardwarePositionChangeInTicks);
            }
            else
            {
                // Without the trigger-limit adjustment, the window offset simply returns to zero.
                Instrument.Timing.UpdateWindowOffset(0);
            }

            this.Instrument.WindowIsChanging(true, true);

            // If the trigger was moved 0, we consider this command to be a success, so we'll return true.
            if (Instrument.Timing.WindowOffset.CurrentValue == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the delay indicator in seconds on every access and converts it to divisions, so it
        /// reflects the latest indicator value.
        /// </summary>
        private double TriggerPositionInDivisions
        {
            get
            {
                double desiredTriggerPositionInSeconds = Instrument.Trigger.DelayIndicator.CurrentValue;
                double triggerPositionInDivisions = Instrument.Timing.ConvertSecondsToTimeDivisions(desiredTriggerPositionInSeconds, true, true);
                return triggerPositionInDivisions;
            }
        }

        /// <summary>
        /// Registers two attribute actions that report sample mode and trigger type changes to
        /// analytics, only while the monitor mode is Normal. The attributes are captured once when
        /// registered, and only the first trigger's DesiredType is watched.
        /// </summary>
        private void AddAnalyticsAttributeActions(AttributeActionList attributeActionList)
        {
            IEnumAttribute<MsoSampleMode> desiredSampleMode = this.Instrument.Scope.AcquisitionSettings.SampleMode;
            IEnumAttribute<TriggerType> desiredTriggerType = this.Instrument.Trigger.Triggers.First().DesiredType;

            attributeActionList.Add(desiredSampleMode, () =>
            {
                if (Instrument.InstrumentMode.CurrentValue == MonitorMode.Normal)
                {
                    SfpAnalytics.Instance.UpdatedScopeSampleMode(desiredSampleMode.CurrentValue);
                }
            });

            attributeActionList.Add(desiredTriggerType, () =>
            {
                if (Instrument.InstrumentMode.CurrentValue == MonitorMode.Normal)
                {
                    SfpAnalytics.Instance.UpdatedTriggerType(desiredTriggerType.CurrentValue);
                }
            });
        }

        /// <summary>
        /// The lookup result is ignored because a missing measurement leaves both outputs null.
        /// UpdateMeasurementIndicators then clears and hides the renderer.
        /// </summary>
        private void ForceMeasurementIndicatorsRefresh()
        {
            IChannel channel;
            IMsoMeasurement msoMeasurement;

            TryGetMeasurementForIndicatorsInformation(Instrument, out channel, out msoMeasurement);
            UpdateMeasurementIndicators(channel, msoMeasurement);
        }

        /// <summary>
        /// Sets refreshGraph as well, because OnChangeAttributesEnd looks at the indicator flag
        /// only inside the graph-refresh branch.
        /// </summary>
        private void RequestMeasurementIndicatorsRefresh()
        {
            this.refreshMeasurementIndicators = true;
            this.refreshGraph = true;
        }

        /// <summary>
        /// Redraws only when the given channel is the one owning the current favorite indicator
        /// measurement, compared by reference. Otherwise it returns false and leaves the renderer
        /// untouched.
        /// </summary>
        private bool TryUpdateMeasurementIndicators(IChannel measurementsChannel)
        {
            IChannel favoriteChannel;
            IMsoMeasurement favoriteMsoMeasurement;

            if (TryGetMeasurementForIndicatorsInformation(Instrument, out favoriteChannel, out favoriteMsoMeasurement) &&
                (measurementsChannel == favoriteChannel))
            {
                UpdateMeasurementIndicators(measurementsChannel, favoriteMsoMeasurement);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Indicators are cleared first so stale ones disappear even when nothing new is shown.
        /// They become visible only if all six conditions in the showMeasurements expression hold:
        /// live time mode, Normal monitor mode, measurement available, value not NaN, value
        /// certain, and indicators switched on.
        /// </summary>
        private void UpdateMeasurementIndicators(IChannel channel, IMsoMeasurement msoMeasurement)
        {
            MeasurementIndicatorRenderer measurementIndicatorRenderer = this.MeasurementIndicatorRendererInternal;
            measurementIndicatorRenderer.ClearIndicators();

            bool showMeasurements = false;

            if (msoMeasurement != null && channel != null)
            {
                var measurementValue = msoMeasurement.Measurement;

                bool isInLiveMode = Instrument.DisplaySettings.TimeMode.CurrentValue == MsoTimeMode.Live;
                bool isDataWaveform = Instrument.InstrumentMode.CurrentValue == MonitorMode.Normal;
                bool isNotNaN = !Double.IsNaN(measurementValue.CurrentValue);
                bool measurementIsNotUncertain = !measurementValue.CurrentValueIsUncertain;
                bool showIndicators = msoMeasurement.MeasurementIndicators.ShowIndicators.CurrentValue;

                showMeasurements = (isInLiveMode && isDataWaveform && measurementValue.Available && isNotNaN && measurementIsNotUncertain && showIndicators);
            }

            if (showMeasurements)
            {
                // The render color is set for the channel before the indicator shapes are rebuilt.
                UpdateMeasurementIndicatorsRenderColorInternal(channel);
                UpdateMeasurementIndicatorsRenderer(channel, msoMeasurement);
            }

            measurementIndicatorRenderer.Visible = showMeasurements;
        }

        /// <summary>
        /// Computes the horizontal plot edges once, clears the renderer, then rebuilds each of the
        /// measurement's available indicators as a copy. Each copy keeps the original time and
        /// voltage values and adds positions scaled into the plot. Indicator types not matched
        /// below are passed through unchanged.
        /// </summary>
        private void UpdateMeasurementIndicatorsRenderer(IChannel channel, IMsoMeasurement msoMeasurement)
        {
            double plotEdgeLeft;
            double plotEdgeRight;

            GetPlotEdgesInternal(channel, out plotEdgeLeft, out plotEdgeRight);

            MeasurementIndicatorRenderer measurementIndicatorRenderer = this.MeasurementIndicatorRendererInternal;
            measurementIndicatorRenderer.ClearIndicators();

            IMsoMeasurementIndicators measurementIndicators = msoMeasurement.MeasurementIndicators;
            List<IMsoMeasurementIndicator> indicators = new List<IMsoMeasurementIndicator>();
            for (int index = 0; index < measurementIndicators.AvailableIndicators.CurrentValue; index++)
            {
                IMsoMeasurementIndicator indicator = measurementIndicators.GetIndicator(index);

                IMsoMeasurementIndicator convertedMeasurement = null;

                // Tries the horizontal line, vertical line, area and point indicator types in
                // turn; only the first match is converted.
                MsoMeasurementHorizontalLineIndicator horizontalLineIndicator = indicator as MsoMeasurementHorizontalLineIndicator;
                if (horizontalLineIndicator != null)
                {
                    convertedMeasurement = new MsoMeasurementHorizontalLineIndicator(horizontalLineIndicator.AbsoluteVoltage,
                                                                                        ScaleVerticalPositionToRelativeY(channel, horizontalLineIndicator.AbsoluteVoltage));
                }
                else
                {
                    MsoMeasurementVerticalLineIndicator verticalLineIndicator = indicator as MsoMeasurementVerticalLineIndicator;
                    if (verticalLineIndicator != null)
                    {
                        convertedMeasurement = new MsoMeasurementVerticalLineIndicator(verticalLineIndicator.TimeInTBTicks,
                                                                                       ScaleHorizontalPositionToRelativeX(verticalLineIndicator.TimeInTBTicks, plotEdgeLeft, plotEdgeRight));
                    }
                    else
                    {
                        MsoMeasurementAreaIndicator areaIndicator = indicator as MsoMeasurementAreaIndicator;
                        if (areaIndicator != null)
                        {
                            convertedMeasurement = new MsoMeasurementAreaIndicator(areaIndicator.TimeInTBTicksOne,
                                                                                   areaIndicator.TimeInTBTicksTwo,
                                                                                   areaIndicator.AbsoluteVoltageOne,
                                                                                   areaIndicator.AbsoluteVoltageTwo,
                                                                                   ScaleHorizontalPositionToRelativeX(areaIndicator.TimeInTBTicksOne, plotEdgeLeft, plotEdgeRight),
                                                                                   ScaleHorizontalPositionToRelativeX(areaIndicator.TimeInTBTicksTwo, plotEdgeLeft, plotEdgeRight),
                                                                                   ScaleVerticalPositionToRelativeY(channel, areaIndicator.AbsoluteVoltageOne),
                                                                                   ScaleVerticalPositionToRelativeY(channel, areaIndicator.AbsoluteVoltageTwo));
                        }
                        else
                        {
                            MsoMeasurementPointIndicator pointIndicator = indicator as MsoMeasurementPointIndicator;
                            if (pointIndicator != null)
                            {
                                convertedMeasurement = new MsoMeasurementPointIndicator(pointIndicator.TimeInTBTicks,
                                                                                        pointIndicator.AbsoluteVoltage,
                                                                                        ScaleHorizontalPositionToRelativeX(pointIndicator.TimeInTBTicks, plotEdgeLeft, plotEdgeRight),
                                                                                        ScaleVerticalPositionToRelativeY(channel, pointIndicator.AbsoluteVoltage),
                                                                                        pointIndicator.DisplayText);
                            }
                            else
                            {
                                convertedMeasurement = indicator;
                            }
                        }
                    }
                }

                indicators.Add(convertedMeasurement);
            }

            measurementIndicatorRenderer.AddMeasurementIndicators(indicators);
        }

        /// <summary>
        /// Maps the left edge to 0 and the right edge to 1. With edges -5 and 5, position 0 gives
        /// 0.5 and position 10 gives 1.5. A NaN position stays NaN so an indicator's missing
        /// coordinate is carried through unchanged.
        /// </summary>
        private double ScaleHorizontalPositionToRelativeX(double positionInAxisUnits, double plotEdgeLeft, double plotEdgeRight)
        {
            if (Double.IsNaN(positionInAxisUnits))
            {
                return Double.NaN;
            }

            double positionInRelativeDisplayUnits = (positionInAxisUnits - plotEdgeLeft) / (plotEdgeRight - plotEdgeLeft);
            return positionInRelativeDisplayUnits;
        }

        /// <summary>
        /// The channel must be an analog channel, since it is cast to IMsoAnalogChannel, which
        /// throws InvalidCastException otherwise. With VerticalDisplay 5 V and no offset, the
        /// bounds are 5 and -5 over a 10 V window. Then 0 V gives 0.5 and 5 V gives 1.0. With a 1 V
        /// offset, the bounds become 4 and -6, and 0 V gives 0.6.
        /// </summary>
        private double ScaleVerticalPositionToRelativeY(IChannel channel, double positionInVolts)
        {
            if (Double.IsNaN(positionInVolts))
            {
                return Double.NaN;
            }

            var msoChannel = (IMsoAnalogChannel)channel;

            double offsetInVolts = msoChannel.ConvertDivisionsToVolts(msoChannel.VerticalDivisionsOffset.CurrentValue);

            double rangeInVolts = msoChannel.VerticalDisplay;
            double lowerEdgeOfPlotAreaInVolts = rangeInVolts - offsetInVolts;
            double windowHeightInVolts = 2.0 * rangeInVolts;
            double upperEdgeOfPlotAreaInVolts = lowerEdgeOfPlotAreaInVolts - windowHeightInVolts;

            double positionInRelativeDisplayUnits = (positionInVolts - upperEdgeOfPlotAreaInVolts) / windowHeightInVolts;
            return positionInRelativeDisplayUnits;
        }

        /// <summary>
        /// For FFT channels, the edges are the fifth and sixth outputs of CalculateGraphAxisRange
        /// at the current horizontal division count. The other outputs are all discarded into one
        /// variable. For other channels, the edges are the range of the graph's first axis, which
        /// must be an AxisDouble.
        /// </summary>
        private void GetPlotEdgesInternal(IChannel channel, out double plotEdgeLeft, out double plotEdgeRight)
        {
            IMsoAnalogFftChannel fftChannel = channel as IMsoAnalogFftChannel;
            if (fftChannel != null)
            {
                double unused;
                //FFT plot is on the horizontal scale.
                Instrument.CalculateGraphAxisRange(Instrument.Timing.HorizontalDivisionsOnScreen.CurrentValue,
                                                   out unused, out unused, out unused, out unused,
                                                   out plotEdgeLeft, out plotEdgeRight, out unused, out unused);
            }
            else
            {
                AxisDouble verticalAxis = (AxisDouble)View.MixedGraph.Axes[0];
                plotEdgeLeft = verticalAxis.Range.Minimum;
                plotEdgeRight = verticalAxis.Range.Maximum;
            }
        }

        /// <summary>
        /// An analog channel's color key comes from the view's name-to-key table, whose indexer
        /// throws for a name it does not contain. Any other channel uses
        /// DigitalChannelName.Nchannel with the "DigitalColor" key.
        /// </summary>
        private void UpdateMeasurementIndicatorsRenderColorInternal(IChannel channel)
        {
            IMsoAnalogChannel analogChannel = channel as IMsoAnalogChannel;
            if (analogChannel != null)
            {
                string colorKey = MsoInstrumentView.ChannelColorKeyForAnalogChannelName[analogChannel.AnalogChannelName];
                MeasurementIndicatorRendererInternal.UpdateRendererChannel(analogChannel.AnalogChannelName, colorKey);
            }
            else
            {
                MeasurementIndicatorRendererInternal.UpdateRendererChannel(DigitalChannelName.Nchannel, "DigitalColor");
            }
        }
    }
}
