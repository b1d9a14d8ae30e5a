// Stand-in for NI Measurement Studio's plots (they hold their settings; the stand-in graph draws nothing).
using System.Collections.ObjectModel;
using System.Windows;
using NationalInstruments.Controls.Rendering;

namespace NationalInstruments.Controls
{
    /// <summary>A plot's common settings.</summary>
    public interface IPlot
    {
        /// <summary>Whether the plot shows.</summary>
        Visibility Visibility { get; set; }

        /// <summary>Text that names the plot.</summary>
        string Label { get; set; }
    }

    /// <summary>A plot drawn by a renderer.</summary>
    public interface IRenderablePlot
    {
        /// <summary>The renderer that draws the plot.</summary>
        PlotRenderer ActualRenderer { get; }
    }

    /// <summary>An analog plot against a horizontal and a vertical scale.</summary>
    public class Plot : FrameworkElement, IPlot
    {
        /// <summary>Identifies <see cref="HorizontalScale"/>.</summary>
        public static readonly DependencyProperty HorizontalScaleProperty =
            DependencyProperty.Register("HorizontalScale", typeof(ICartesianAxis), typeof(Plot));

        /// <summary>Identifies <see cref="VerticalScale"/>.</summary>
        public static readonly DependencyProperty VerticalScaleProperty =
            DependencyProperty.Register("VerticalScale", typeof(ICartesianAxis), typeof(Plot));

        /// <summary>Horizontal scale.</summary>
        public ICartesianAxis HorizontalScale
        {
            get { return (ICartesianAxis)GetValue(HorizontalScaleProperty); }
            set { SetValue(HorizontalScaleProperty, value); }
        }

        /// <summary>Vertical scale.</summary>
        public ICartesianAxis VerticalScale
        {
            get { return (ICartesianAxis)GetValue(VerticalScaleProperty); }
            set { SetValue(VerticalScaleProperty, value); }
        }

        /// <summary>Renderer that draws the plot.</summary>
        public PlotRenderer Renderer { get; set; }

        /// <summary>Drawing order; higher draws on top.</summary>
        public int ZIndex { get; set; }

        /// <inheritdoc/>
        public string Label { get; set; }
    }

    /// <summary>How a digital plot lays out its signals.</summary>
    public enum DigitalPlotDisplayMode
    {
        /// <summary>Each signal on its own row.</summary>
        Independent,

        /// <summary>Signals as one bus row that can be expanded.</summary>
        ExpandableCompact
    }

    /// <summary>One signal of a <see cref="DigitalPlot"/>.</summary>
    public class DigitalSignalPlot : Plot
    {
    }

    /// <summary>A plot of digital signals.</summary>
    public class DigitalPlot : Plot
    {
        private readonly Collection<DigitalSignalPlot> signalPlots = new Collection<DigitalSignalPlot>();

        /// <summary>How the signals are laid out.</summary>
        public DigitalPlotDisplayMode DisplayMode { get; set; }

        /// <summary>Renderer of the group row.</summary>
        public PlotRenderer GroupRenderer { get; set; }

        /// <summary>Renderer of the signal rows.</summary>
        public PlotRenderer SignalRenderer { get; set; }

        /// <summary>Space above the group, in pixels.</summary>
        public double GroupPadding { get; set; }

        /// <summary>Whether the signals show expanded.</summary>
        public bool IsExpanded { get; set; }

        /// <summary>The signals.</summary>
        public Collection<DigitalSignalPlot> SignalPlots
        {
            get { return signalPlots; }
        }
    }

    /// <summary>A plot of a <see cref="MixedGraph"/>: an analog or a digital plot.</summary>
    public class MixedPlot : FrameworkElement, IPlot, IRenderablePlot
    {
        internal MixedGraph Graph { get; set; }

        /// <summary>The analog plot.</summary>
        public Plot AnalogPlot { get; set; }

        /// <summary>The digital plot.</summary>
        public DigitalPlot DigitalPlot { get; set; }

        /// <summary>The plot in use: the analog plot if set, else the digital plot.</summary>
        public Plot ActualPlot
        {
            get { return AnalogPlot ?? DigitalPlot; }
        }

        /// <summary>Position in the graph's plots, or -1.</summary>
        public int Index
        {
            get { return Graph == null ? -1 : Graph.Plots.IndexOf(this); }
        }

        /// <inheritdoc/>
        public string Label { get; set; }

        PlotRenderer IRenderablePlot.ActualRenderer
        {
            get
            {
                if (AnalogPlot != null || DigitalPlot == null)
                {
                    return AnalogPlot == null ? null : AnalogPlot.Renderer;
                }

                return new DigitalPlotRendererPair { GroupRenderer = DigitalPlot.GroupRenderer, SignalRenderer = DigitalPlot.SignalRenderer };
            }
        }
    }
}
