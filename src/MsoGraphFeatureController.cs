/*
 * Drives the instrument's main mixed graph and its thumbnail graph from the MSO model. It keeps
 * per-channel plots, axes, brushes, handles and off-screen indicators in dictionaries keyed by
 * channel, and wires model attribute changes and mouse events to graph updates. The constructor
 * creates the time-mode strategies and a logic analyzer child controller, and
 * graphCompositeController forwards that child's lists and initialization.
 * InitializeComponentsInternal must run before the attribute lists are collected, because the
 * thumbnail handlers look up plots that InitializeThumbnail creates. The plot helpers, handles and
 * cursor manager all share one pan helper and one graticule renderer, so they read the same pan
 * and division state.
 */
using System.Linq;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed partial class MsoGraphFeatureController : FeatureController<NationalInstruments.SoftFrontPanel.Model.IMsoInstrument>, NationalInstruments.SoftFrontPanel.UserInterface.IFeatureAttributeObserver, NationalInstruments.SoftFrontPanel.UserInterface.IMsoGraphController
    {
        private const int ThumbnailDarkCursorDistanceBeyondEnd = 100;
        private const double PanShortcutKeyDistanceInDivisions = 0.25;
        /// <summary>
        /// Half-width in pixels of the band around a cursor line that IsGrabbableLine counts as a
        /// hit: a pointer 2 px from the line grabs it, one 3 px away does not.
        /// </summary>
        private const int CursorGrabRegionSize = 3;
        private const int SupportedXYChannelIndex = 0;
        /// <summary>
        /// These axes are fetched by position from the view's graphs in
        /// InitializeComponentsInternal (main graph axes 0, 1 and 2, thumbnail axis 0) and stay
        /// null until then.
        /// </summary>
        private NationalInstruments.Controls.AxisDouble mainGraphTimeAxis;
        private NationalInstruments.Controls.AxisDouble mainGraphFrequencyAxis;
        private NationalInstruments.Controls.AxisDouble thumbnailGraphTimeAxis;
        private NationalInstruments.Controls.AxisDouble mainGraphXyAxis;
        /// <summary>
        /// Holds the logic analyzer child controller, so its advanced menu items, initialization
        /// and attribute and event lists are folded into this controller's own.
        /// </summary>
        private readonly NationalInstruments.SoftFrontPanel.UserInterface.CompositeFeatureController graphCompositeController = new NationalInstruments.SoftFrontPanel.UserInterface.CompositeFeatureController();
        /// <summary>
        /// One pan helper is passed to every thumbnail plot helper and to the cursor manager, and
        /// is exposed as PanInformation, so all of them see the same pan state.
        /// </summary>
        private readonly NationalInstruments.SoftFrontPanel.UserInterface.MsoGraphFeatureController.PanHelper panHelper = new NationalInstruments.SoftFrontPanel.UserInterface.MsoGraphFeatureController.PanHelper();
        private NationalInstruments.SoftFrontPanel.UserInterface.LogicAnalyzerGraphFeatureController logicAnalyzerGraphFeatureController;
        /// <summary>
        /// Shared with the logic analyzer controller and the cursor manager, so both work from a
        /// single digital plot order.
        /// </summary>
        private NationalInstruments.SoftFrontPanel.UserInterface.IDigitalPlotOrderManager digitalPlotOrderManager;
        /// <summary>
        /// Main-graph vertical axis for each analog channel; the thumbnail counterpart below is
        /// filled by InitializeThumbnail.
        /// </summary>
        private System.Collections.Generic.IDictionary<NationalInstruments.SoftFrontPanel.Model.IMsoAnalogChannel, NationalInstruments.Controls.AxisDouble> verticalAxisForChannel = new System.Collections.Generic.Dictionary<NationalInstruments.SoftFrontPanel.Model.IMsoAnalogChannel, NationalInstruments.Controls.AxisDouble>();
        private System.Collections.Generic.IDictionary<NationalInstruments.SoftFrontPanel.Model.IMsoAnalogChannel, NationalInstruments.Controls.AxisDouble> thumbnailVerticalAxisForChannel = new System.Collections.Generic.Dictionary<NationalInstruments.SoftFrontPanel.Model.IMsoAnalogChannel, NationalInstruments.Controls.AxisDouble>();
        /// <summary>
        /// Handle helpers for each channel; AllChannelHandles yields the horizontal values first,
        /// then the vertical ones.
        /// </summary>
        private System.Collections.Generic.IDictionary<NationalInstruments.SoftFrontPanel.Model.IChannel, NationalInstruments.SoftFrontPanel.UserInterface.MsoGraphFeatureController.ChannelHandleHelper> verticalHandleForChannel = new System.Collections.Generic.Dictionary<NationalInstruments.SoftFrontPanel.Model.IChannel, NationalInstruments.SoftFrontPanel.UserInterface.MsoGraphFeatureController.ChannelHandleHelper>();
        private System.Collections.Generic.IDictionary<NationalInstruments.SoftFrontPanel.Model.IChannel, NationalInstruments.SoftFrontPanel.UserInterface.MsoGraphFeatureController.ChannelHandleHelper> horizontalHandleForChannel = new System.Collections.Generic.Dictionary<NationalInstruments.SoftFrontPanel.Model.IChannel, NationalInstruments.SoftFrontPanel.UserInterface.MsoGraphFeatureController.ChannelHandleHelper>();
        /// <summary>
        /// Off-screen indicator controls for each channel, one dictionary per edge of the plot
        /// area.
        /// </summary>
        private System.Collections.Generic.IDictionary<NationalInstruments.SoftFrontPanel.Model.IChannel, System.Windows.Controls.ContentControl> aboveScreenIndicatorForChannel = new System.Collections.Generic.Dictionary<NationalInstruments.SoftFrontPanel.Model.IChannel, System.Windows.Controls.ContentControl>();
        private System.Collections.Generic.IDictionary<NationalInstruments.SoftFrontPanel.Model.IChannel, System.Windows.Controls.ContentControl> belowScreenIndicatorForChannel = new System.Collections.Generic.Dictionary<NationalInstruments.SoftFrontPanel.Model.IChannel, System.Windows.Controls.ContentControl>();
        private System.Collections.Generic.IDictionary<NationalInstruments.SoftFrontPanel.Model.IChannel, System.Windows.Controls.ContentControl> leftOfScreenIndicatorForChannel = new System.Collections.Generic.Dictionary<NationalInstruments.SoftFrontPanel.Model.IChannel, System.Windows.Controls.ContentControl>();
        private System.Collections.Generic.IDictionary<NationalInstruments.SoftFrontPanel.Model.IChannel, System.Windows.Controls.ContentControl> rightOfScreenIndicatorForChannel = new System.Collections.Generic.Dictionary<NationalInstruments.SoftFrontPanel.Model.IChannel, System.Windows.Controls.ContentControl>();
        /// <summary>
        /// Main-graph plot helper for each channel; it is handed to the CursorManager and read by
        /// XYPersistenceAllowed for the XY channel.
        /// </summary>
        private System.Collections.Generic.IDictionary<NationalInstruments.SoftFrontPanel.Model.IChannel, NationalInstruments.SoftFrontPanel.UserInterface.IPlotInformation> plotForChannel = new System.Collections.Generic.Dictionary<NationalInstruments.SoftFrontPanel.Model.IChannel, NationalInstruments.SoftFrontPanel.UserInterface.IPlotInformation>();
        /// <summary>
        /// Thumbnail plot helper for each thumbnail channel, created by InitializeThumbnail and
        /// looked up by InitializeThumbnailAttributeHandlers.
        /// </summary>
        private System.Collections.Generic.IDictionary<NationalInstruments.SoftFrontPanel.Model.IChannel, NationalInstruments.SoftFrontPanel.UserInterface.IPlotInformation> thumbnailPlotForChannel = new System.Collections.Generic.Dictionary<NationalInstruments.SoftFrontPanel.Model.IChannel, NationalInstruments.SoftFrontPanel.UserInterface.IPlotInformation>();
        /// <summary>
        /// Brushes for each channel. InitializeThumbnail indexes thumbnailBrushForChannel for every
        /// thumbnail channel, so each of them must have an entry before it runs.
        /// </summary>
        private System.Collections.Generic.IDictionary<NationalInstruments.SoftFrontPanel.Model.IChannel, System.Windows.Media.SolidColorBrush> mainBrushForChannel = new System.Collections.Generic.Dictionary<NationalInstruments.SoftFrontPanel.Model.IChannel, System.Windows.Media.SolidColorBrush>();
        private System.Collections.Generic.IDictionary<NationalInstruments.SoftFrontPanel.Model.IChannel, System.Windows.Media.SolidColorBrush> thumbnailBrushForChannel = new System.Collections.Generic.Dictionary<NationalInstruments.SoftFrontPanel.Model.IChannel, System.Windows.Media.SolidColorBrush>();
        /// <summary>
        /// Both strategies are built once in the constructor, and TimeStrategy picks one of them
        /// from the current time mode.
        /// </summary>
        private NationalInstruments.SoftFrontPanel.UserInterface.MsoGraphFeatureController.TimeModeStrategy xyTimeModeStrategy;
        private NationalInstruments.SoftFrontPanel.UserInterface.MsoGraphFeatureController.TimeModeStrategy normalTimeModeStrategy;
        private NationalInstruments.SoftFrontPanel.Controls.IEventRegistrar triggerDelayHandlePositionEventRegistrar;
        private double previousTriggerHandlePosition;
        private bool triggerLevelHandleChangeInProgress;
        private bool digitalOffScreenHandleMouseDown = false;
        /// <summary>
        /// Stays null when the instrument has no cursor collection; otherwise
        /// InitializeComponentsInternal creates it.
        /// </summary>
        private NationalInstruments.SoftFrontPanel.UserInterface.CursorManager cursorManager;
        /// <summary>
        /// The same renderer is given to every handle as its DivisionInformation, passed to the
        /// cursor manager and exposed through DivisionInformation.
        /// </summary>
        private GraticuleRenderer graticuleRenderer;
        private AttributeActionList triggerHandleActions = new AttributeActionList();
        private System.Windows.Point previousThumbnailMousePoint;
        private double initialHandlePosition;
        private NationalInstruments.SoftFrontPanel.UserInterface.MsoGraphFeatureController.ThumbnailActionState thumbnailState;
        private NationalInstruments.SoftFrontPanel.UserInterface.MsoGraphFeatureController.ThumbnailMouseHandler thumbnailMouseHandler;
        private System.Collections.Generic.IList<NationalInstruments.SoftFrontPanel.Controls.Handle> cursor1Handles;
        private System.Collections.Generic.IList<NationalInstruments.SoftFrontPanel.Controls.Handle> cursor2Handles;
        /// <summary>
        /// The four trigger-position controls listed in the constructor: the left off-thumbnail
        /// indicator, the left and right off-screen indicators, and the handle.
        /// </summary>
        private System.Collections.Generic.HashSet<System.Windows.Controls.Control> templatedTriggerPositionControls;
        private bool refreshGraph;
        private bool refreshMeasurementIndicators;
        private bool channelOffsetChangeInProgress;
        /// <summary>
        /// Order matters here. The digital plot order manager must exist before the logic analyzer
        /// controller, which receives it. That controller is then added to the composite so later
        /// collection and initialization calls reach it.
        /// </summary>
        public MsoGraphFeatureController(NationalInstruments.SoftFrontPanel.UserInterface.MsoInstrumentController msoInstrumentController, NationalInstruments.SoftFrontPanel.UserInterface.MsoInstrumentView view) : base(msoInstrumentController)
        {
            this.View = view;
            this.xyTimeModeStrategy = new XYTimeModeStrategy(this);
            this.normalTimeModeStrategy = new NormalTimeModeStrategy(this);
            this.digitalPlotOrderManager = new DigitalPlotOrderManager(this.Instrument.LogicAnalyzer);
            var logicAnalyzerFeatureController = new LogicAnalyzerGraphFeatureController(msoInstrumentController, this, this.digitalPlotOrderManager);
            this.logicAnalyzerGraphFeatureController = logicAnalyzerFeatureController;
            this.graphCompositeController.Add(logicAnalyzerFeatureController);
            msoInstrumentController.RegisterFeatureAttributeObserver(this);
            this.graticuleRenderer = new GraticuleRenderer();
            this.ThumbnailState = ThumbnailActionState.Idle;
            // Gives the main graph an empty interaction collection, so the graph applies no
            // built-in interactions of its own.
            this.View.MixedGraph.Interactions = new NationalInstruments.Controls.Primitives.GraphInteractionCollection();
            this.templatedTriggerPositionControls = new System.Collections.Generic.HashSet<System.Windows.Controls.Control>()
            {
                this.View.TriggerPositionLeftOffThumbnailIndicator, this.View.TriggerPositionLeftOffScreenIndicator, this.View.TriggerPositionRightOffScreenIndicator, this.View.TriggerPositionHandle
            };
        }
        public MsoInstrumentView View
        {
            get;
            private set;
        }
        /// <summary>
        /// Exposes the shared pan helper read-only through IPanInformation.
        /// </summary>
        public IPanInformation PanInformation
        {
            get
            {
                return this.panHelper;
            }
        }
        public NationalInstruments.SoftFrontPanel.Controls.IDivisionInformation DivisionInformation
        {
            get
            {
                return this.graticuleRenderer;
            }
        }
        NationalInstruments.Controls.MixedGraph IMsoGraphController.MixedGraph
        {
            get
            {
                return this.View.MixedGraph;
            }
        }
        IDigitalPlotOrderManager IMsoGraphController.DigitalPlotOrderManager
        {
            get
            {
                return this.digitalPlotOrderManager;
            }
        }
        NationalInstruments.Controls.Rendering.DigitalPlotRendererPair IMsoGraphController.DefaultDigitalPlotRendererPair
        {
            get
            {
                return this.View.DefaultDigitalPlotRendererPair;
            }
        }
        NationalInstruments.Controls.Rendering.DigitalPlotRendererPair IMsoGraphController.DefaultBusPlotRendererPair
        {
            get
            {
                return this.View.DefaultBusPlotRendererPair;
            }
        }
        /// <summary>
        /// The logic analyzer graph controller also serves as the ISoftwareBusController.
        /// </summary>
        internal ISoftwareBusController SoftwareBusGraphController
        {
            get
            {
                return this.logicAnalyzerGraphFeatureController;
            }
        }
        private NationalInstruments.SoftFrontPanel.Controls.MeasurementIndicatorRenderer MeasurementIndicatorRendererInternal
        {
            get
            {
                return this.View.MeasurementIndicatorRenderer;
            }
        }
        /// <summary>
        /// Every assignment also sets Mouse.OverrideCursor, which applies to the whole application,
        /// to the cursor mapped for the new state; this includes the Idle assignment made in the
        /// constructor.
        /// </summary>
        private MsoGraphFeatureController.ThumbnailActionState ThumbnailState
        {
            get
            {
                return this.thumbnailState;
            }
            set
            {
                this.thumbnailState = value;
                System.Windows.Input.Mouse.OverrideCursor = mouseCursorForThumbnailState[this.ThumbnailState];
            }
        }
        /// <summary>
        /// Rebuilt lazily on each access as analog, then math, then reference channels.
        /// InitializeThumbnail and InitializeThumbnailAttributeHandlers both walk this sequence, so
        /// the same channels key the thumbnail dictionaries and receive handlers.
        /// </summary>
        private System.Collections.Generic.IEnumerable<NationalInstruments.SoftFrontPanel.Model.IMsoAnalogChannel> ThumbnailChannels
        {
            get
            {
                return this.Instrument.Scope.AnalogChannels.Concat<NationalInstruments.SoftFrontPanel.Model.IMsoAnalogChannel>(this.Instrument.Scope.AnalogMathChannels).Concat<NationalInstruments.SoftFrontPanel.Model.IMsoAnalogChannel>(this.Instrument.Scope.AnalogReferenceChannels);
            }
        }
        /// <summary>
        /// YT maps to the normal strategy and XY to the XY strategy; any other time mode value
        /// falls back to the normal one.
        /// </summary>
        private TimeModeStrategy TimeStrategy
        {
            get
            {
                switch(this.Instrument.DisplaySettings.TimeMode.CurrentValue)
                {
                    case NationalInstruments.SoftFrontPanel.Model.MsoTimeMode.YT:
                        return this.normalTimeModeStrategy;
                    case NationalInstruments.SoftFrontPanel.Model.MsoTimeMode.XY:
                        return this.xyTimeModeStrategy;
                    default:
                        return this.normalTimeModeStrategy;
                }
            }
        }
        /// <summary>
        /// Reads and writes persistence on the main-graph plot of SupportedXYChannel, and throws if
        /// plotForChannel has no entry for that channel.
        /// </summary>
        private bool XYPersistenceAllowed
        {
            get
            {
                return this.plotForChannel[this.SupportedXYChannel].PersistenceAllowed;
            }
            set
            {
                this.plotForChannel[this.SupportedXYChannel].PersistenceAllowed = value;
            }
        }
        private System.Collections.Generic.IEnumerable<NationalInstruments.SoftFrontPanel.UserInterface.MsoGraphFeatureController.ChannelHandleHelper> AllChannelHandles
        {
            get
            {
                return this.horizontalHandleForChannel.Values.Concat(this.verticalHandleForChannel.Values);
            }
        }
        /// <summary>
        /// The constructor passes an MsoInstrumentController to the base, so this cast holds for
        /// every instance built through it.
        /// </summary>
        private NationalInstruments.SoftFrontPanel.UserInterface.MsoInstrumentController MsoInstrumentController
        {
            get
            {
                return (NationalInstruments.SoftFrontPanel.UserInterface.MsoInstrumentController)this.InstrumentController;
            }
        }
        /// <summary>
        /// Adds a plot from a child controller using the phosphor mode derived from the current
        /// persistence and freeze settings, then places the plot's handle in the view's handle
        /// panel.
        /// </summary>
        void NationalInstruments.SoftFrontPanel.UserInterface.IMsoGraphController.AddPlot(NationalInstruments.SoftFrontPanel.UserInterface.IPlotInformation plotInformation)
        {
            NationalInstruments.Controls.Rendering.PhosphorMode activePhosphorMode = this.AsMsoGraphController.GetPhosphorMode(this.Instrument.DisplaySettings.PersistenceEnabled.CurrentValue);
            int activePersistenceDuration = this.GetNewPersistenceDuration();
            this.AddPlot(plotInformation, activePhosphorMode, activePersistenceDuration);
            this.AddChannelHandle(plotInformation.Handle);
        }
        /// <summary>
        /// Mirror of AddPlot: the plot leaves the graph and the cursor manager, then its handle is
        /// removed.
        /// </summary>
        void NationalInstruments.SoftFrontPanel.UserInterface.IMsoGraphController.RemovePlot(NationalInstruments.SoftFrontPanel.UserInterface.IPlotInformation plotInformation)
        {
            this.RemovePlot(plotInformation);
            this.RemoveChannelHandle(plotInformation.Handle);
        }
        /// <summary>
        /// Freezing only matters while persistence is on: enabled and frozen gives Frozen, enabled
        /// and not frozen gives Persistence, and disabled gives None whatever the freeze setting
        /// is.
        /// </summary>
        NationalInstruments.Controls.Rendering.PhosphorMode NationalInstruments.SoftFrontPanel.UserInterface.IMsoGraphController.GetPhosphorMode(bool persistenceIsEnabled)
        {
            NationalInstruments.Controls.Rendering.PhosphorMode phosphorMode;
            bool persistenceIsFrozen = this.Instrument.DisplaySettings.FreezePersistence.CurrentValue;
            if(persistenceIsEnabled)
            {
                if(persistenceIsFrozen)
                {
                    phosphorMode = NationalInstruments.Controls.Rendering.PhosphorMode.Frozen;
                }
                else
                {
                    phosphorMode = NationalInstruments.Controls.Rendering.PhosphorMode.Persistence;
                }
            }
            else
            {
                phosphorMode = NationalInstruments.Controls.Rendering.PhosphorMode.None;
            }
            return phosphorMode;
        }
        public override System.Collections.ObjectModel.ReadOnlyCollection<System.Windows.Controls.Control> CollectAdvancedSettingsMenuItems()
        {
            return this.graphCompositeController.CollectAdvancedSettingsMenuItems();
        }
        /// <summary>
        /// The steps run in this order. Handles get the shared renderer, then axes are fetched by
        /// index. Dictionaries are filled before the thumbnail reads brushes from them. The cursor
        /// manager is created and given to the logic analyzer controller before the composite
        /// initializes that controller and its handlers.
        /// </summary>
        public override void InitializeComponentsInternal()
        {
            this.View.TriggerPositionHandle.DivisionInformation = this.graticuleRenderer;
            this.View.TimeCursor1Handle.DivisionInformation = this.graticuleRenderer;
            this.View.TimeCursor2Handle.DivisionInformation = this.graticuleRenderer;
            this.View.TrackCursor1Handle.DivisionInformation = this.graticuleRenderer;
            this.View.TrackCursor2Handle.DivisionInformation = this.graticuleRenderer;
            this.View.ManualCursorX1Handle.DivisionInformation = this.graticuleRenderer;
            this.View.ManualCursorX2Handle.DivisionInformation = this.graticuleRenderer;
            this.View.ManualCursorY1Handle.DivisionInformation = this.graticuleRenderer;
            this.View.ManualCursorY2Handle.DivisionInformation = this.graticuleRenderer;
            this.View.XYHorizontalHandle.DivisionInformation = this.graticuleRenderer;
            // These casts depend on the view's axis order and types; if an axis at one of these
            // indices is not an AxisDouble, the cast throws.
            this.mainGraphTimeAxis = (NationalInstruments.Controls.AxisDouble)this.View.MixedGraph.Axes[0];
            this.mainGraphFrequencyAxis = (NationalInstruments.Controls.AxisDouble)this.View.MixedGraph.Axes[1];
            this.mainGraphXyAxis = (NationalInstruments.Controls.AxisDouble)this.View.MixedGraph.Axes[2];
            this.thumbnailGraphTimeAxis = (NationalInstruments.Controls.AxisDouble)this.View.ThumbnailGraph.Axes[0];
            this.InitializeDictionaries();
            this.InitializeThumbnail();
            this.InitializeGraph();
            // When the collection is null, cursorManager stays null and the logic analyzer
            // controller is not given one.
            if(this.Instrument.CursorCollection != null)
            {
                this.cursorManager = new CursorManager(this.Instrument, this.View, this.panHelper, this.graticuleRenderer, this.plotForChannel, this.digitalPlotOrderManager);
                this.logicAnalyzerGraphFeatureController.CursorManager = this.cursorManager;
            }
            this.graphCompositeController.InitializeComponentsInternal();
            this.graphCompositeController.InitializeHandlers();
            NationalInstruments.Controls.Primitives.GraphConfiguration.SetImmediateUpdates(this.View.MixedGraph, true);
        }
        public void UpdateDigitalOffscreenIndicatorVisibility(bool handleIsOffScreen)
        {
            this.UpdateOffscreenIndicatorVisibility(this.View.DigitalBelowScreenIndicator, System.Windows.Visibility.Visible, handleIsOffScreen);
        }
        /// <summary>
        /// The axis spans plus and minus VerticalDisplay volts around zero, shifted down by the
        /// channel offset converted to volts. For example, VerticalDisplay 5 with an offset that
        /// converts to 1 V gives a range of -6 to 4, so 0 V sits above the centre.
        /// </summary>
        internal static NationalInstruments.Controls.Range<double> VerticalAxisRangeForChannel(NationalInstruments.SoftFrontPanel.Model.IMsoAnalogChannel channel)
        {
            double verticalDisplay = channel.VerticalDisplay;
            double channelOffsetInVolts = channel.ConvertDivisionsToVolts(channel.VerticalDivisionsOffset.CurrentValue);
            double axisMax = verticalDisplay;
            double axisMin = -verticalDisplay;
            axisMax -= channelOffsetInVolts;
            axisMin -= channelOffsetInVolts;
            return new NationalInstruments.Controls.Range<double>(axisMin, axisMax);
        }
        /// <summary>
        /// Builds the main list from the instrument-mode, time-mode and display-mode actions, plus
        /// one group each for trigger, channel, graph, thumbnail, timing, display, cursor and
        /// analytics. The logic analyzer controller's main lists are then appended through the
        /// composite.
        /// </summary>
        protected override void CollectMainAttributesAndEventsLists(out AttributeActionList attributeActionList, out NationalInstruments.SoftFrontPanel.Controls.EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new NationalInstruments.SoftFrontPanel.Controls.EventCommandList(false);
            var mode = this.Instrument.InstrumentMode;
            // Entering Measure mode releases mouse tracking and hides the transient trigger lines;
            // other modes leave them as they are. The same attribute also gets a separate
            // measurement-indicator refresh action just below.
            attributeActionList.Add(mode, () =>
            {
                if(mode.CurrentValue == NationalInstruments.SoftFrontPanel.Model.MonitorMode.Measure)
                {
                    this.ReleaseMouseTracking();
                    this.HideTransientTriggerLines();
                }
            });
            attributeActionList.Add(this.Instrument.InstrumentMode, this.RequestMeasurementIndicatorsRefresh);
            attributeActionList.Add(this.Instrument.DisplaySettings.TimeMode, this.RequestMeasurementIndicatorsRefresh);
            this.InitializeTriggerAttributeHandlers(attributeActionList, eventCommandList);
            this.InitializeChannelAttributeHandlers(attributeActionList, eventCommandList);
            this.InitializeGraphAttributeHandlers(attributeActionList, eventCommandList);
            this.InitializeThumbnailAttributeHandlers(attributeActionList, eventCommandList);
            this.InitializeTimingAttributeHandlers(attributeActionList, eventCommandList);
            this.InitializeDisplayAttributeHandlers(attributeActionList, eventCommandList);
            this.InitializeCursorAttributeHandlers(attributeActionList, eventCommandList);
            this.AddAnalyticsAttributeActions(attributeActionList);
            // On a display mode change, plot visibility is recomputed for every scope channel.
            attributeActionList.Add(this.Instrument.DisplaySettings.DisplayMode, () =>
            {
                foreach(NationalInstruments.SoftFrontPanel.Model.IMsoAnalogChannel channel in this.Instrument.Scope.AllChannels)
                {
                    this.UpdatePlotVisibility(channel);
                }
            });
            attributeActionList.Add(this.graphCompositeController.MainAttributeActionList);
            eventCommandList.Add(this.graphCompositeController.MainEventCommandList);
        }
        /// <summary>
        /// This controller has no settings of its own; it only forwards the composite's settings
        /// lists.
        /// </summary>
        protected override void CollectSettingsAttributesAndEventsLists(out AttributeActionList attributeActionList, out NationalInstruments.SoftFrontPanel.Controls.EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new NationalInstruments.SoftFrontPanel.Controls.EventCommandList(false);
            //Other settings interested in this graph feature controller
            attributeActionList.Add(this.graphCompositeController.SettingsAttributeActionList);
            eventCommandList.Add(this.graphCompositeController.SettingsEventCommandList);
        }
        /// <summary>
        /// WPF updates IsMouseOver only for elements that take part in hit testing, so for an
        /// element with IsHitTestVisible false the pointer is checked against its bounds directly.
        /// With ActualWidth 20 and ActualHeight 10, a point at (20, 10) counts and (21, 5) does
        /// not. Both paths also require the element to be visible.
        /// </summary>
        private static bool IsGrabbableElement(System.Windows.FrameworkElement element, System.Windows.Input.MouseEventArgs eventArgs)
        {
            if(!element.IsHitTestVisible)
            {
                System.Windows.Point mousePosition = eventArgs.GetPosition(element);
                bool elementContainsMouse = 0 <= mousePosition.X && mousePosition.X
                <= element.ActualWidth && 0 <= mousePosition.Y
                && mousePosition.Y <= element.ActualHeight;
                return element.IsVisible && elementContainsMouse;
            }
            return element.IsVisible && element.IsMouseOver;
        }
        /// <summary>
        /// Only the horizontal offset relative to the line element is tested, so any vertical
        /// position counts. An X of -2.5 hits and an X of 3 misses; a hidden line never hits.
        /// </summary>
        private static bool IsGrabbableLine(System.Windows.Shapes.Line line, System.Windows.Input.MouseEventArgs eventArgs)
        {
            bool hitDetected = false;
            if(line.IsVisible)
            {
                double x = eventArgs.GetPosition(line).X;
                if(System.Math.Abs(x) < MsoGraphFeatureController.CursorGrabRegionSize)
                {
                    hitDetected = true;
                }
            }
            return hitDetected;
        }
        /// <summary>
        /// True only when the coerced trigger type is Edge or Glitch.
        /// </summary>
        private static bool IsSingleChannelTrigger(NationalInstruments.SoftFrontPanel.Model.ITriggerChannelSource trigger)
        {
            bool isEdge = trigger.CoercedType.CurrentValue == NationalInstruments.SoftFrontPanel.Model.TriggerType.Edge;
            bool isGlitch = trigger.CoercedType.CurrentValue == NationalInstruments.SoftFrontPanel.Model.TriggerType.Glitch;
            return isEdge || isGlitch;
        }
        /// <summary>
        /// The plot and its data are added as a pair, and RemovePlot takes out both.
        /// OnPlotAddedToGraph runs once both are in the graph, before the cursor manager is told
        /// about the plot.
        /// </summary>
        private void AddPlot(NationalInstruments.SoftFrontPanel.UserInterface.IPlotInformation plotInformation, NationalInstruments.Controls.Rendering.PhosphorMode activePhosphorMode, int activePersistenceDuration)
        {
            this.View.MixedGraph.Plots.Add(plotInformation.MixedPlot);
            this.View.MixedGraph.Data.Add(plotInformation.GraphData);
            plotInformation.OnPlotAddedToGraph(activePhosphorMode, activePersistenceDuration);
            ((IGraphCursorFeatureController)this.cursorManager).AddPlot(plotInformation);
        }
        private void AddChannelHandle(NationalInstruments.SoftFrontPanel.Controls.Handle handleToAdd)
        {
            this.View.ChannelHandles.Children.Add(handleToAdd);
        }
        /// <summary>
        /// Leaves the channel handle in place; the IMsoGraphController.RemovePlot path removes it
        /// separately.
        /// </summary>
        private void RemovePlot(NationalInstruments.SoftFrontPanel.UserInterface.IPlotInformation plotInformation)
        {
            this.View.MixedGraph.Plots.Remove(plotInformation.MixedPlot);
            this.View.MixedGraph.Data.Remove(plotInformation.GraphData);
            ((IGraphCursorFeatureController)this.cursorManager).RemovePlot(plotInformation);
        }
        private void RemoveChannelHandle(NationalInstruments.SoftFrontPanel.Controls.Handle handleToRemove)
        {
            this.View.ChannelHandles.Children.Remove(handleToRemove);
        }
        private void UpdateHorizontalAxisInternal()
        {
            this.UpdateHorizontalAxis(false);
        }

        /// <summary>
        /// Snap points and lines are rebuilt through the cursor manager right after the redraw, so
        /// the cursor manager must exist at this point.
        /// </summary>
        private void RefreshMainGraphInternal()
        {
            this.View.MixedGraph.Refresh();
            this.cursorManager.UpdateSnapPointsAndLines();
        }
        private void RefreshLogicAnalyzerGraphLayoutInternal()
        {
            this.logicAnalyzerGraphFeatureController.RefreshLogicAnalyzerGraph();
        }
        private void UpdateCursorsFromModel()
        {
            this.cursorManager.UpdateCursorsFromModel();
        }
        /// <summary>
        /// Clears the main graph's accumulated phosphor state, wiping persisted traces.
        /// </summary>
        private void ResetMainGraphInternal()
        {
            NationalInstruments.Controls.Rendering.Phosphor.ClearState(this.View.MixedGraph);
        }
        private void UpdatePersistenceStateFromModelInternal()
        {
            this.UpdatePersistenceStateFromModel();
        }
        /// <summary>
        /// UpdateThumbnailPanAndCursor runs after the thumbnail redraw.
        /// </summary>
        private void RefreshThumbnailGraphInternal()
        {
            this.View.ThumbnailGraph.Refresh();
            this.UpdateThumbnailPanAndCursor();
        }
        /// <summary>
        /// Indexes thumbnailPlotForChannel for every thumbnail channel, so InitializeThumbnail must
        /// have run first; a missing key throws.
        /// </summary>
        private void InitializeThumbnailAttributeHandlers(AttributeActionList attributeActionList, NationalInstruments.SoftFrontPanel.Controls.EventCommandList eventCommandList)
        {
            foreach(NationalInstruments.SoftFrontPanel.Model.IMsoAnalogChannel channel in this.ThumbnailChannels)
            {
                NationalInstruments.SoftFrontPanel.UserInterface.IPlotInformation plot = this.thumbnailPlotForChannel[channel];
                // Each new set of thumbnail samples rebuilds that channel's renderer and requests
                // a graph refresh. plot is a fresh variable on each iteration, so each action
                // updates its own channel.
                attributeActionList.Add(channel.ThumbnailData.Samples, () =>
                {
                    plot.UpdateRenderer();
                    this.AsMsoGraphController.RequestGraphRefresh();
                });
            }
            // Mouse events on the left off-thumbnail trigger indicator are forwarded with the
            // thumbnail graph as the sender. Pressing or dragging on the indicator is therefore
            // handled like the same action on the thumbnail.
            eventCommandList.Add(NationalInstruments.SoftFrontPanel.Controls.RegisterEventCommand.CreateLeftMouseDownEventCommand(this.View.TriggerPositionLeftOffThumbnailIndicator, (object sender, System.Windows.Input.MouseButtonEventArgs e) =>
            {
                this.OnThumbnailMouseDown(this.View.ThumbnailGraph, e);
            }));
            eventCommandList.Add(NationalInstruments.SoftFrontPanel.Controls.RegisterEventCommand.CreateMouseMoveEventCommand(this.View.TriggerPositionLeftOffThumbnailIndicator, (object sender, System.Windows.Input.MouseEventArgs e) =>
            {
                this.OnThumbnailMouseMove(this.View.ThumbnailGraph, e);
            }));
            eventCommandList.Add(NationalInstruments.SoftFrontPanel.Controls.RegisterEventCommand.CreateMouseUpEventCommand(this.View.TriggerPositionLeftOffThumbnailIndicator, (object sender, System.Windows.Input.MouseButtonEventArgs e) =>
            {
                this.OnThumbnailMouseUp(this.View.ThumbnailGraph, e);
            }));
            eventCommandList.Add(NationalInstruments.SoftFrontPanel.Controls.RegisterEventCommand.CreateMouseLeaveEventCommand(this.View.TriggerPositionLeftOffThumbnailIndicator, (object sender, System.Windows.Input.MouseEventArgs e) =>
            {
                this.OnThumbnailMouseLeave(this.View.ThumbnailGraph, e);
            }));
            eventCommandList.Add(NationalInstruments.SoftFrontPanel.Controls.RegisterEventCommand.CreateLeftMouseDownEventCommand(this.View.ThumbnailGraph, this.OnThumbnailMouseDown));
            eventCommandList.Add(NationalInstruments.SoftFrontPanel.Controls.RegisterEventCommand.CreateMouseMoveEventCommand(this.View.ThumbnailGraph, this.OnThumbnailMouseMove));
            eventCommandList.Add(NationalInstruments.SoftFrontPanel.Controls.RegisterEventCommand.CreateMouseUpEventCommand(this.View.ThumbnailGraph, this.OnThumbnailMouseUp));
            eventCommandList.Add(NationalInstruments.SoftFrontPanel.Controls.RegisterEventCommand.CreateMouseLeaveEventCommand(this.View.ThumbnailGraph, this.OnThumbnailMouseLeave));
            // On resize, the plot-area width is stored as the thumbnail pixel width only when it
            // is positive; a zero width keeps the old value. A delayed hardware update with an
            // empty action is scheduled either way.
            eventCommandList.Add(NationalInstruments.SoftFrontPanel.Controls.RegisterEventCommand.CreateResizeEventCommand(this.View.ThumbnailGraph, (object sender, System.Windows.SizeChangedEventArgs e) =>
            {
                System.Windows.Size size = this.View.ThumbnailGraph.GetPlotAreaSize();
                if(size.Width > 0)
                {
                    this.Instrument.Timing.ThumbnailPixelWidth.CurrentValue = size.Width;
                }
                this.MsoInstrumentController.ScheduleHardwareUpdateAfterDelay(() => { }, false, false);
            }));
        }
        /// <summary>
        /// For each thumbnail channel, builds a waveform from its thumbnail data, a plot and
        /// vertical axis on the thumbnail graph, and an analog plot helper. The helper is tied to
        /// the shared pan helper and the thumbnail time axis, with OnAxisRangeChanged as its
        /// callback. Dictionary.Add throws on a repeated channel, so this must run only once per
        /// controller.
        /// </summary>
        private void InitializeThumbnail()
        {
            NationalInstruments.SoftFrontPanel.Model.IEnumAttribute<NationalInstruments.SoftFrontPanel.Model.MsoDisplayMode> displayMode = this.Instrument.DisplaySettings.DisplayMode;
            foreach(NationalInstruments.SoftFrontPanel.Model.IMsoAnalogChannel channel in this.ThumbnailChannels)
            {
                var waveform = new NationalInstruments.SoftFrontPanel.Controls.AnalogWaveform(channel.ThumbnailData, channel, this.View.XAxis, this.Instrument.Timing, this.Instrument.Scope.AcquisitionSettings.DigitalPhosphorGamma);
                NationalInstruments.Controls.MixedPlot plot;
                NationalInstruments.Controls.AxisDouble verticalAxis;
                this.CreatePlotForChannel(channel, this.View.ThumbnailGraph, this.View.ThumbnailXAxis, out plot, out verticalAxis);
                var plotHelper = AnalogPlotHelper.CreateAnalogPlotHelper(channel, this.Instrument.DisplaySettings, this.View.ThumbnailGraph, plot, waveform, null, displayMode, this.thumbnailBrushForChannel[channel], false, this.panHelper, this.OnAxisRangeChanged, this.thumbnailGraphTimeAxis, null);
                this.thumbnailPlotForChannel.Add(channel, plotHelper);
                this.thumbnailVerticalAxisForChannel.Add(channel, verticalAxis);
            }

            AttributeUtility.CoerceWidthForDpi(this.View.ThumbnailTriggerPositionPath);
            AttributeUtility.CoerceWidthForDpi(this.View.ThumbnailTriggerPosition2);
        }
    }
}
