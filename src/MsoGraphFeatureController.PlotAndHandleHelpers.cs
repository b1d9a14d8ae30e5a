/*
 * Extends the MSO graph controller with nested helpers for scales, plot renderers and channel
 * handles. SilentLinear builds linear data mappers that raise their change event only when Range
 * is assigned. AnalogPlotHelper sets up a plot's data slot and then chooses, on each
 * UpdateRenderer call, among the renderers owned by an analog or XY waveform helper. The choice
 * depends on sample mode, display mode, sparse plotting, persistence and whether the channel is an
 * FFT channel. On a switch it rebinds the plot's horizontal scale and reports the channel through
 * a callback. The handle helpers turn a dragged handle's position into a channel division offset
 * and keep handle text, fill and related axes in step with the channel's sources.
 */
using NationalInstruments.Controls;
using NationalInstruments.Controls.Data;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.DataInfrastructure;
using NationalInstruments.DataInfrastructure.Descriptors;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
  internal sealed partial class MsoGraphFeatureController
    : FeatureController<IMsoInstrument>,
      IFeatureAttributeObserver,
      IMsoGraphController
  {
    /// <summary>
    /// Linear scale kind whose mappers report changes only for explicit Range assignments, not for
    /// pans, zooms or automatic range adjustments.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "nothing to dispose here")]
    private sealed class SilentLinear : RangeScaleKind
    {
      public override string Name
      {
        // Returns the type's own name, "SilentLinear".
        get { return typeof(SilentLinear).Name; }
      }

      public override MappingType Mapping
      {
        get { return MappingType.Linear; }
      }

      /// <summary>
      /// Takes the standard linear mapper for TData and wraps it, so all mapping arithmetic stays
      /// linear and only event raising differs.
      /// </summary>
      public override IRangeDataMapper<TData> CreateDataMapper<TData>()
      {
        var mapper = RangeScaleKind.Linear.CreateDataMapper<TData>();
        return new SilentRangeDataMapper<TData>(mapper);
      }

      private sealed class SilentRangeDataMapper<TData> : IRangeDataMapper<TData>
      {
        /// <summary>
        /// Wrapped mapper; every member below delegates to it, and its own change notifications are
        /// never subscribed to or passed on.
        /// </summary>
        private readonly IRangeDataMapper<TData> mapper;

        public SilentRangeDataMapper(IRangeDataMapper<TData> mapper)
        {
          this.mapper = mapper;
        }

        #region IDataMapper & IRangeDataMapper<TData> members

        /// <summary>
        /// Raised only from the Range setter, always with the reason "AdjustRange" and a null
        /// second argument.
        /// </summary>
        public event EventHandler<DataMapperChangedEventArgs> DataMapperChanged;

        public Type DataType
        {
          get { return ((IDataMapper)this.mapper).DataType; }
        }

        public IDataTypeDescriptor<TData> Descriptor
        {
          get { return ((IDataMapper<TData>)this.mapper).Descriptor; }
        }

        public RangeAdjuster RangeAdjuster
        {
          get { return ((IRangeDataMapper)this.mapper).RangeAdjuster; }
          set { ((IRangeDataMapper)this.mapper).RangeAdjuster = value; }
        }

        public Range<TData> Range
        {
          get { return this.mapper.Range; }
          set
          {
            // The new range is stored before the event is raised, so handlers that read Range see
            // the updated value.
            this.mapper.Range = value;
            if (this.DataMapperChanged != null)
            {
              this.DataMapperChanged(this, new DataMapperChangedEventArgs("AdjustRange", null));
            }
          }
        }

        public bool IsInverted
        {
          get { return this.mapper.IsInverted; }
          set { this.mapper.IsInverted = value; }
        }

        /// <summary>
        /// Forwards without raising DataMapperChanged, even if the wrapped mapper changes its range
        /// while fitting the data.
        /// </summary>
        public void AdjustRange(BufferCollection<TData> data, double minimumMargin, double maximumMargin)
        {
          ((IDataMapper<TData>)this.mapper).AdjustRange(data, minimumMargin, maximumMargin);
        }

        public bool CanAcceptRange(Range<TData> range)
        {
          return this.mapper.CanAcceptRange(range);
        }

        public Range<TData> CoerceRange(Range<TData> range)
        {
          return this.mapper.CoerceRange(range);
        }

        public bool Contains(TData value)
        {
          return ((IDataMapper<TData>)this.mapper).Contains(value);
        }

        public IRange GetRange()
        {
          return ((IRangeDataMapper)this.mapper).GetRange();
        }

        public Buffer<TData> InverseMap(Buffer<double> relativeValues, Unit unit)
        {
          return ((IDataMapper<TData>)this.mapper).InverseMap(relativeValues, unit);
        }

        public Buffer<double> Map(Buffer<TData> values)
        {
          return ((IDataMapper<TData>)this.mapper).Map(values);
        }

        public double Map(TData value)
        {
          return ((IDataMapper<TData>)this.mapper).Map(value);
        }

        public bool Overlaps(BufferCollection<TData> data)
        {
          return ((IDataMapper<TData>)this.mapper).Overlaps(data);
        }

        /// <summary>
        /// Pan and zoom also reach the wrapped mapper silently; listeners learn of the new range
        /// only if someone later assigns Range.
        /// </summary>
        public void Transform(double panFactor, double zoomFactor)
        {
          ((IDataMapper)this.mapper).Transform(panFactor, zoomFactor);
        }

        public bool TryInverseMap(double relativeValue, out TData value)
        {
          return ((IDataMapper<TData>)this.mapper).TryInverseMap(relativeValue, out value);
        }

        /// <summary>
        /// Restoring saved state is forwarded without an event as well.
        /// </summary>
        public void Restore(object restoreState)
        {
          ((IDataMapper)this.mapper).Restore(restoreState);
        }

        #endregion
      }
    }

    #region Plot information help classes

    private sealed partial class AnalogPlotHelper : PlotInformation
    {
      #region Creation

      /// <summary>
      /// Picks the waveform helper by the runtime type of data: AnalogWaveform and XYWaveform each
      /// get their own helper. Any other type leaves the helper null.
      /// </summary>
      [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "this creation method is simple in a rather repetitious way")]
      internal static AnalogPlotHelper CreateAnalogPlotHelper(IChannel channel,
        IDisplaySettings displaySettings,
        MixedGraph graph,
        MixedPlot mixedPlot,
        object data,
        IPlotInformation thumbnailPlot,
        IEnumAttribute<MsoDisplayMode> displayMode,
        SolidColorBrush brush,
        bool allowSparseRenderer,
        PanHelper panHelper,
        Action<IMsoAnalogChannel> onAxisRangeChanged,
        AxisDouble graphTimeAxis,
        AxisDouble graphFrequencyAxis)
      {
        WaveformHelper waveformHelper = null;

        if (data is AnalogWaveform)
        {
          waveformHelper = new AnalogWaveformHelper((AnalogWaveform)data, brush, displaySettings);
        }
        else if (data is XYWaveform)
        {
          waveformHelper = new XYWaveformHelper((XYWaveform)data, brush, displaySettings);
        }

        return new AnalogPlotHelper(channel,
                                    displaySettings,
                                    graph,
                                    mixedPlot,
                                    waveformHelper,
                                    data,
                                    thumbnailPlot,
                                    displayMode,
                                    brush,
                                    allowSparseRenderer,
                                    panHelper,
                                    onAxisRangeChanged,
                                    graphTimeAxis,
                                    graphFrequencyAxis);
      }

      /// <summary>
      /// The base receives the plot and data; the last three base arguments are passed as null.
      /// </summary>
      private AnalogPlotHelper(IChannel channel,
                               IDisplaySettings displaySettings,
                               MixedGraph graph,
                               MixedPlot mixedPlot,
                               WaveformHelper waveformHelper,
                               object data,
                               IPlotInformation thumbnailPlot,
                               IEnumAttribute<MsoDisplayMode> displayMode,
                               SolidColorBrush brush,
                               bool allowSparseRenderer,
                               PanHelper panHelper,
                               Action<IMsoAnalogChannel> onAxisRangeChanged,
                               AxisDouble graphTimeAxis,
                               AxisDouble graphFrequencyAxis)
        : base(channel, graph, mixedPlot, data, null, null, null)
      {
        // Persistence is allowed by default; UpdateRenderer combines this flag with the display
        // setting.
        this.persistenceAllowed = true;
        this.displaySettings = displaySettings;
        this.panHelper = panHelper;
        this.onAxisRangeChanged = onAxisRangeChanged;
        this.waveformHelper = waveformHelper;

        int dataIndex = this.AsPlotInformation.MixedPlot.Index;

        // Puts this plot's graph data into the graph's Data collection at the plot's own index, so
        // the data and the plot stay paired.
        this.MixedGraph.Data[dataIndex] = AsPlotInformation.GraphData;
        this.displayMode = displayMode;
        this.allowSparseRenderer = allowSparseRenderer;
        this.thumbnailPlot = thumbnailPlot;
        // Starts with both the main and the thumbnail plot hidden until a caller shows them.
        this.UpdatePlotVisibility(false, false);

        this.brush = brush;
        this.graphTimeAxis = graphTimeAxis;
        this.graphFrequencyAxis = graphFrequencyAxis;

        // Runs last because it binds the horizontal scale to graphTimeAxis or graphFrequencyAxis,
        // which must already be set. Passing true forces a renderer assignment and binding even
        // when the current renderer already matches.
        this.UpdateRenderer(true);
      }

      #endregion

      #region IPlotInformation overrides

      public override MixedPlot ActivePlot
      {
        get { return ((IPlotInformation)this).MixedPlot; }
      }

      public override MsoSampleMode WaveformSampleMode
      {
        get { return this.waveformHelper.WaveformSampleMode; }
      }

      /// <summary>
      /// Setting the Z order also updates the thumbnail plot and the phosphor brush, so all three
      /// stack alike.
      /// </summary>
      public override int ZIndex
      {
        get
        {
          return this.AsPlotInformation.MixedPlot.AnalogPlot.ZIndex;
        }
        set
        {
          this.AsPlotInformation.MixedPlot.AnalogPlot.ZIndex = value;
          if (this.thumbnailPlot != null)
          {
            this.thumbnailPlot.ZIndex = value;
          }
          // The cast to byte keeps only the low eight bits in the default unchecked context: 300
          // becomes 44.
          Phosphor.SetZIndex(this.brush, (byte)value);
        }
      }

      public override bool PersistenceAllowed
      {
        get
        {
          return this.persistenceAllowed;
        }
        set
        {
          // Only a real change triggers a renderer update, so assigning the same value again does
          // nothing.
          if (value != this.persistenceAllowed)
          {
            this.persistenceAllowed = value;
            this.UpdateRenderer();
          }
        }
      }

      public override void UpdatePlotVisibility(bool mainPlotVisible, bool thumbnailPlotVisible)
      {
        // The main plot's visibility is set directly on the underlying plot element.
        var visibility = GetVisibility(mainPlotVisible);
        this.ActivePlot.ActualPlot.Visibility = visibility;
        if (this.thumbnailPlot != null)
        {
          // The thumbnail receives the same flag for both its main and its thumbnail visibility.
          this.thumbnailPlot.UpdatePlotVisibility(thumbnailPlotVisible, thumbnailPlotVisible);
        }
      }

      public override void UpdateRenderer()
      {
        this.UpdateRenderer(false);
      }

      public override void UpdatePersistenceDuration(int duration)
      {
        // The duration is applied only when the brush carries a color ramp; otherwise the call has
        // no effect.
        var colorRamp = Phosphor.GetColorRamp(this.brush);
        if (colorRamp != null)
        {
          colorRamp.Duration = duration;
        }
      }

      public override void UpdatePersistenceMode(PhosphorMode phosphorMode)
      {
        Phosphor.SetMode(this.brush, phosphorMode);
      }

      #endregion

      #region Private methods

      /// <summary>
      /// Chooses a renderer by priority: digital phosphor (only if intensity data exists), then
      /// peak detect, then line (Line mode, no sparse plotting, or an FFT channel), then points
      /// (Dots with sparse plotting). For example, a normal sample mode in Dots with sparse
      /// plotting on a non-FFT channel picks the point renderer on the time axis, while the same
      /// settings on an FFT channel pick the line renderer on the frequency axis. If no branch
      /// matches, the renderer and binding stay as they are.
      /// </summary>
      private void UpdateRenderer(bool initialize)
      {
        MsoDisplayMode plotDisplayMode = displayMode.CurrentValue;
        // Persistence counts only when both the display setting and this plot's PersistenceAllowed
        // flag are on.
        bool persistenceEnabled = displaySettings.PersistenceEnabled.CurrentValue && persistenceAllowed;

        // The current renderer is read so each branch switches only when its renderer differs.
        PlotRenderer newRenderer = ((IRenderablePlot)AsPlotInformation.MixedPlot).ActualRenderer;
        AxisDouble timeAxis = null;
        bool isChanged = false;

        var channel = (IMsoAnalogChannel)AsPlotInformation.Channel;
        // An FFT channel is treated as math; it takes the line renderer and the frequency axis.
        var math = channel as IMsoAnalogFftChannel;
        bool isMath = math != null;

        // PersistenceEnabled may have changed, need to update PointPlotRenderer.
        this.waveformHelper.UpdateForPersistenceEnabled(persistenceEnabled);

        // Digital phosphor mode without intensity data falls through to the later branches,
        // usually to the line or point renderer.
        if (this.WaveformSampleMode == MsoSampleMode.DigitalPhosphor 
          && channel.Data.Intensity != null)
        {
          // A switch is recorded when the phosphor renderer is not active yet, or on the first
          // call.
          if ((newRenderer != this.waveformHelper.DigitalPhosphorRenderer)
            || initialize)
          {
            isChanged = true;
            newRenderer = this.waveformHelper.DigitalPhosphorRenderer;
            timeAxis = this.graphTimeAxis;
          }
        }
        else if ((this.WaveformSampleMode == MsoSampleMode.PeakDetect))
        {
          if ((newRenderer != this.waveformHelper.PeakDetectRenderer) || initialize)
          {
            isChanged = true;
            newRenderer = this.waveformHelper.PeakDetectRenderer;
            timeAxis = this.graphTimeAxis;
          }
          // Runs on every update, not only on a switch, so a display-mode change still reaches an
          // active peak-detect renderer.
          this.waveformHelper.ConfigurePeakDetectRendererForDisplayMode(this.allowSparseRenderer, plotDisplayMode);
        }
        else if ((plotDisplayMode == MsoDisplayMode.Line ||
            !this.allowSparseRenderer) || isMath)
        {
          // This branch also covers any display mode when sparse plotting is not allowed.
          if ((newRenderer != this.waveformHelper.LinePlotRenderer) || initialize)
          {
            isChanged = true;
            newRenderer = this.waveformHelper.LinePlotRenderer;
            // Only FFT channels bind to the frequency axis; all other renderers use the time axis.
            timeAxis = isMath ? this.graphFrequencyAxis : this.graphTimeAxis;
          }
        }
        else if ((plotDisplayMode == MsoDisplayMode.Dots) && this.allowSparseRenderer)
        {
          // Reached only for Dots with sparse plotting on a non-FFT channel outside phosphor and
          // peak-detect modes.
          if ((newRenderer != this.waveformHelper.PointPlotRenderer) || initialize)
          {
            isChanged = true;
            newRenderer = this.waveformHelper.PointPlotRenderer;
            timeAxis = this.graphTimeAxis;
          }
        }

        // The renderer, the horizontal-scale binding and the axis callback change only on a
        // switch, so repeated calls with unchanged settings leave the plot untouched.
        if (isChanged)
        {
          AsPlotInformation.MixedPlot.AnalogPlot.Renderer = newRenderer;
          AsPlotInformation.MixedPlot.AnalogPlot.SetBinding(
            Plot.HorizontalScaleProperty, new Binding() { Source = timeAxis });
          // Lets the controller refresh this channel's axis after the horizontal scale has been
          // rebound.
          onAxisRangeChanged((IMsoAnalogChannel)AsPlotInformation.Channel);
        }
      }

      /// <summary>
      /// Holds one renderer per drawing style. Each subclass fills these slots, and UpdateRenderer
      /// compares them by reference with the plot's active renderer.
      /// </summary>
      private abstract class WaveformHelper
      {
        internal abstract MsoSampleMode WaveformSampleMode
        {
          get;
        }

        public PlotRenderer PeakDetectRenderer
        {
          get;
          protected set;
        }

        public PlotRenderer PointPlotRenderer
        {
          get;
          protected set;
        }

        public PlotRenderer DigitalPhosphorRenderer
        {
          get;
          protected set;
        }

        public PlotRenderer LinePlotRenderer
        {
          get;
          protected set;
        }

        internal abstract void ConfigurePeakDetectRendererForDisplayMode(bool allowSparsePlotting, MsoDisplayMode plotDisplayMode);

        internal abstract void UpdateForPersistenceEnabled(bool persistenceEnabled);
      }

      [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "plot renderer cannot be disposed")]
      private sealed class XYWaveformHelper : WaveformHelper
      {
        private readonly XYWaveform xyPlot;
        private readonly SolidColorBrush brush;

        /// <summary>
        /// PeakDetectRenderer must be created first, because UpdateForPersistenceEnabled casts it
        /// and sets its persistence flag. That call then creates the point and line renderers.
        /// DigitalPhosphorRenderer is never set for XY data.
        /// </summary>
        internal XYWaveformHelper(XYWaveform xyPlot, SolidColorBrush brush, IDisplaySettings displaySettings)
        {
          this.xyPlot = xyPlot;
          this.brush = brush;
          this.PeakDetectRenderer = new XYPeakDetectRenderer(brush);
          this.UpdateForPersistenceEnabled(displaySettings.PersistenceEnabled.CurrentValue);
        }

        internal override MsoSampleMode WaveformSampleMode
        {
          get { return this.xyPlot.WaveformSampleMode; }
        }

        internal override void ConfigurePeakDetectRendererForDisplayMode(bool allowSparsePlotting, MsoDisplayMode plotDisplayMode) { }

        /// <summary>
        /// A new point renderer is created only when the current one is not already of the required
        /// kind, so repeated calls keep the same instance. When persistence turns on, the point
        /// renderer is replaced by a persistence renderer; UpdateRenderer then sees a reference
        /// mismatch and assigns the new renderer.
        /// </summary>
        internal override void UpdateForPersistenceEnabled(bool persistenceEnabled)
        {
          if (persistenceEnabled && !(this.PointPlotRenderer is XYSampleModePersistenceRenderer))
          {
            this.PointPlotRenderer = new XYSampleModePersistenceRenderer(this.brush);
          }
          else if (!persistenceEnabled && !(this.PointPlotRenderer is PointPlotRenderer))
          {
            this.PointPlotRenderer = 
              new PointPlotRenderer() { Stroke = this.brush, Size = XYPeakDetectRenderer.PointSize };
          }
          // XY data uses the point renderer for both Line and Dots modes, so the line slot always
          // refers to the same instance.
          this.LinePlotRenderer = this.PointPlotRenderer;
          ((XYPeakDetectRenderer)this.PeakDetectRenderer).PersistenceEnabled = persistenceEnabled;
        }
      }

      [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "plot renderer cannot be disposed")]
      private sealed class AnalogWaveformHelper : WaveformHelper
      {
        private AnalogWaveform analogWaveform;

        /// <summary>
        /// Builds all four renderers once with the channel brush; the analog helper never replaces
        /// them.
        /// </summary>
        internal AnalogWaveformHelper(AnalogWaveform analogWaveform, SolidColorBrush brush, IDisplaySettings displaySettings)
        {
          this.analogWaveform = analogWaveform;
          this.PeakDetectRenderer = new AnalogPeakDetectRenderer(brush);
          this.DigitalPhosphorRenderer = new DigitalPhosphorRenderer(displaySettings, brush);
          this.LinePlotRenderer = new LinePlotRenderer() { Stroke = brush };
          this.PointPlotRenderer = new PointPlotRenderer()
          {
            Fill = brush,
            Shape = PointShape.Diamond,
            Size = new Size(5, 5),
            StrokeThickness = 0
          };
        }

        internal override MsoSampleMode WaveformSampleMode
        {
          get { return this.analogWaveform.WaveformSampleMode; }
        }

        /// <summary>
        /// The peak-detect band is filled when sparse plotting is off or the mode is Line. Only
        /// Dots with sparse plotting draws it unfilled.
        /// </summary>
        internal override void ConfigurePeakDetectRendererForDisplayMode(bool allowSparsePlotting, MsoDisplayMode plotDisplayMode)
        {
          ((AnalogPeakDetectRenderer)this.PeakDetectRenderer).FillArea =
            (!allowSparsePlotting) || (plotDisplayMode == MsoDisplayMode.Line);
        }

        /// <summary>
        /// Does nothing because no analog renderer depends on persistence.
        /// </summary>
        internal override void UpdateForPersistenceEnabled(bool persistenceEnabled) { }
      }
      #endregion
    }
    #endregion

    #region Channel and Handle help classes

    /// <summary>
    /// Links a graph handle to a channel. Subclasses turn the handle position into the channel's
    /// division offset and set the handle's text, fill, axes and reset behavior.
    /// </summary>
    private abstract class ChannelHandleHelper
    {
      internal ChannelHandleHelper(IMsoAnalogChannel channel, Handle handle, IDivisionInformation divisionInformation)
      {
        this.Channel = channel;
        this.Handle = handle;
        this.DivisionInformation = divisionInformation;
      }

      internal Handle Handle { get; private set; }

      internal IMsoAnalogChannel Channel { get; private set; }

      protected IDivisionInformation DivisionInformation { get; private set; }

      /// <summary>
      /// The cast holds only for XY channels; only the XY subclasses read this property.
      /// </summary>
      protected IMsoXYChannel ChannelAsXYChannel
      {
        get { return (IMsoXYChannel)this.Channel; }
      }

      internal abstract void UpdateChannelOffsetFromHandle();

      internal abstract void UpdateText();

      internal abstract void UpdateFill(
        IDictionary<IChannel, SolidColorBrush> brushForChannel,
        IDictionary<IChannel, ContentControl> belowScreenIndicatorForChannel,
        IDictionary<IChannel, ContentControl> aboveScreenIndicatorForChannel,
        IDictionary<IChannel, ContentControl> leftOfScreenIndicatorForChannel,
        IDictionary<IChannel, ContentControl> rightOfScreenIndicatorForChannel);

      internal abstract void UpdateRelatedAxes(Action<IMsoAnalogChannel> updateChannelAxis);

      internal abstract void ResetChannelOffset(IMsoInstrument instrument);
    }

    private class VerticalChannelHandleHelper : ChannelHandleHelper
    {

      internal VerticalChannelHandleHelper(
        IMsoAnalogChannel channel, Handle handle, IDivisionInformation divisionInformation)
        : base(channel, handle, divisionInformation)
      {
      }

      internal override void UpdateChannelOffsetFromHandle()
      {
        // Converts the handle position into divisions: position 0.25 with 8 divisions on screen
        // gives an offset of 2.
        double horizontalPosition = this.Handle.Position * this.DivisionInformation.VerticalDivisionsOnScreen;
        this.Channel.UpdateVerticalDivisionsOffset(horizontalPosition);
        // Reads back the offset the channel actually holds and divides by the same count. This
        // snaps the handle to that value, for example 2 / 8 = 0.25.
        this.Handle.Position = this.Channel.VerticalDivisionsOffset.CurrentValue / this.DivisionInformation.VerticalDivisionsOnScreen;
      }

      internal override void UpdateText()
      {
        this.Handle.Text = this.Channel.NameAlias.CurrentValue;
      }

      internal override void UpdateFill(IDictionary<IChannel, SolidColorBrush> brushForChannel, IDictionary<IChannel, ContentControl> belowScreenIndicatorForChannel, IDictionary<IChannel, ContentControl> aboveScreenIndicatorForChannel, IDictionary<IChannel, ContentControl> leftOfScreenIndicatorForChannel, IDictionary<IChannel, ContentControl> rightOfScreenIndicatorForChannel)
      {
        // The indexer throws if the channel has no brush in the dictionary.
        this.Handle.Fill = brushForChannel[(IChannel)this.Channel];
      }

      internal override void UpdateRelatedAxes(Action<IMsoAnalogChannel> updateChannelAxis)
      {
        updateChannelAxis(this.Channel);
      }

      internal override void ResetChannelOffset(IMsoInstrument instrument)
      {
        // Sets the offset back to zero through the instrument's hardware-update wrapper rather
        // than on the channel directly.
        instrument.UpdateHardwareWithAction(() => this.Channel.UpdateVerticalDivisionsOffset(0.0), true, true, false);
      }
    }

    /// <summary>
    /// Handles the horizontal offset of an XY channel; its text and colors come from the channel's
    /// X source.
    /// </summary>
    private sealed class XYChannelHorizontalHandleHelper : ChannelHandleHelper
    {
      internal XYChannelHorizontalHandleHelper(IMsoXYChannel channel, Handle handle, IDivisionInformation divisionInformation)
        : base(channel, handle, divisionInformation)
      {
      }

      internal override void UpdateChannelOffsetFromHandle()
      {
        // Unlike the vertical helper, the handle position is passed on unscaled, and the handle is
        // then set to the offset the channel keeps.
        this.ChannelAsXYChannel.UpdateHorizontalDivisionsOffset(this.Handle.Position);
        this.Handle.Position = this.ChannelAsXYChannel.HorizontalDivisionsOffset.CurrentValue;
      }

      internal override void UpdateText()
      {
        this.Handle.Text = this.ChannelAsXYChannel.XSource.Channel.NameAlias.CurrentValue;
      }

      internal override void UpdateFill(IDictionary<IChannel, SolidColorBrush> brushForChannel,
        IDictionary<IChannel, ContentControl> belowScreenIndicatorForChannel,
        IDictionary<IChannel, ContentControl> aboveScreenIndicatorForChannel,
        IDictionary<IChannel, ContentControl> leftOfScreenIndicatorForChannel,
        IDictionary<IChannel, ContentControl> rightOfScreenIndicatorForChannel)
      {
        // The brush is looked up by the X source channel, but the off-screen indicators are looked
        // up by the XY channel itself.
        var channel = this.ChannelAsXYChannel.XSource.Channel;
        var brush = brushForChannel[channel];

        this.Handle.Fill = brush;
        // Only the left and right indicators are recolored, because this handle moves
        // horizontally.
        rightOfScreenIndicatorForChannel[this.Channel].Background = brush;
        leftOfScreenIndicatorForChannel[this.Channel].Background = brush;
      }

      internal override void UpdateRelatedAxes(Action<IMsoAnalogChannel> updateChannelAxis)
      {
        // Both the XY channel's axis and its X source's axis are refreshed, since each depends on
        // this offset.
        updateChannelAxis(this.Channel);
        updateChannelAxis(this.ChannelAsXYChannel.XSource.Channel);
      }

      internal override void ResetChannelOffset(IMsoInstrument instrument)
      {
        instrument.UpdateHardwareWithAction(() => this.ChannelAsXYChannel.UpdateHorizontalDivisionsOffset(0.0), true, true, false);
      }
    }

    /// <summary>
    /// Keeps the scaled vertical offset logic and the reset of the base vertical helper, but takes
    /// text, color and the second axis from the Y source.
    /// </summary>
    private sealed class XYChannelVerticalHandleHelper : VerticalChannelHandleHelper
    {
      internal XYChannelVerticalHandleHelper(IMsoXYChannel channel, Handle handle, IDivisionInformation divisionInformation)
        : base(channel, handle, divisionInformation)
      {
      }

      internal override void UpdateText()
      {
        this.Handle.Text = this.ChannelAsXYChannel.YSource.Channel.NameAlias.CurrentValue;
      }

      internal override void UpdateFill(IDictionary<IChannel, SolidColorBrush> brushForChannel,
        IDictionary<IChannel, ContentControl> belowScreenIndicatorForChannel,
        IDictionary<IChannel, ContentControl> aboveScreenIndicatorForChannel,
        IDictionary<IChannel, ContentControl> leftOfScreenIndicatorForChannel,
        IDictionary<IChannel, ContentControl> rightOfScreenIndicatorForChannel)
      {
        var channel = this.ChannelAsXYChannel.YSource.Channel;
        var brush = brushForChannel[channel];

        this.Handle.Fill = brush;
        // Only the above and below indicators are recolored, matching the vertical direction of
        // this handle.
        belowScreenIndicatorForChannel[this.Channel].Background = brush;
        aboveScreenIndicatorForChannel[this.Channel].Background = brush;
      }

      internal override void UpdateRelatedAxes(Action<IMsoAnalogChannel> updateChannelAxis)
      {
        updateChannelAxis(this.Channel);
        // The Y source's axis is refreshed along with the XY channel's own axis.
        updateChannelAxis(this.ChannelAsXYChannel.YSource.Channel);
      }
    }

    #endregion
  }
}
