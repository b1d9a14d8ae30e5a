// Stand-in for NI Measurement Studio's plot renderers: they hold their settings and raise Invalidated; the
// stand-in graph never draws, so the built-in renderers draw nothing.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using NationalInstruments.Controls.Data;

namespace NationalInstruments.Controls.Rendering
{
    /// <summary>Draws a plot.</summary>
    public abstract class PlotRenderer : Freezable, IRenderable
    {
        /// <inheritdoc/>
        public event EventHandler<RenderInvalidatedEventArgs> Invalidated;

        /// <inheritdoc/>
        public abstract SupportedRenderModes SupportedRenderModes { get; }

        /// <summary>Room the renderer needs around the plot area.</summary>
        public virtual Thickness DisplayMargin
        {
            get { return new Thickness(); }
        }

        /// <summary>Returns the data the renderer needs.</summary>
        public abstract DataRequirements GetDataRequirements();

        /// <inheritdoc/>
        public void Render(RenderArgs renderArgs)
        {
            var plotArgs = renderArgs as PlotRenderArgs;
            if (plotArgs != null)
            {
                RenderGraphCore(plotArgs);
            }
            else
            {
                RenderLegendCore((LegendRenderArgs)renderArgs);
            }
        }

        /// <summary>Draws the plot.</summary>
        protected abstract void RenderGraphCore(PlotRenderArgs renderArgs);

        /// <summary>Draws the legend symbol.</summary>
        protected virtual void RenderLegendCore(LegendRenderArgs renderArgs)
        {
        }

        /// <summary>Raises <see cref="Invalidated"/>.</summary>
        protected void OnInvalidated(RenderInvalidatedEventArgs e)
        {
            Invalidated?.Invoke(this, e);
        }
    }

    /// <summary>Base of the stand-in's built-in renderers.</summary>
    public abstract class BuiltInPlotRenderer : PlotRenderer
    {
        private static readonly DataRequirements Requirements = new DataRequirements(
            DataCulling.None,
            DataDecimation.None,
            new[]
            {
                new DataDimension(DataDimensionSource.IndexData, DataDimensionScale.IndependentScale),
                new DataDimension(DataDimensionSource.SampleData, DataDimensionScale.DependentScale),
            });

        /// <inheritdoc/>
        public override SupportedRenderModes SupportedRenderModes
        {
            get { return SupportedRenderModes.Data | SupportedRenderModes.MultiThreaded; }
        }

        /// <inheritdoc/>
        public override DataRequirements GetDataRequirements()
        {
            return Requirements;
        }

        /// <inheritdoc/>
        protected override void RenderGraphCore(PlotRenderArgs renderArgs)
        {
        }

        /// <inheritdoc/>
        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    /// <summary>Draws a plot as lines.</summary>
    public class LinePlotRenderer : BuiltInPlotRenderer
    {
        /// <summary>Line brush.</summary>
        public Brush Stroke { get; set; }

        /// <summary>Line width.</summary>
        public double StrokeThickness { get; set; }
    }

    /// <summary>Draws a plot as points.</summary>
    public class PointPlotRenderer : BuiltInPlotRenderer
    {
        /// <summary>Outline brush.</summary>
        public Brush Stroke { get; set; }

        /// <summary>Fill brush.</summary>
        public Brush Fill { get; set; }

        /// <summary>Outline width.</summary>
        public double StrokeThickness { get; set; }

        /// <summary>Point shape.</summary>
        public PointShape Shape { get; set; }

        /// <summary>Point size.</summary>
        public Size Size { get; set; }
    }

    /// <summary>Draws intensity data through a color scale.</summary>
    public class IntensityPlotRenderer : BuiltInPlotRenderer
    {
        private ColorScale colorScale;

        /// <summary>Colors of the intensities.</summary>
        public ColorScale ColorScale
        {
            get
            {
                return colorScale;
            }

            set
            {
                colorScale = value;
                OnInvalidated(RenderInvalidatedEventArgs.VisualChange);
            }
        }
    }

    /// <summary>Draws a digital plot row.</summary>
    public class DigitalPlotRenderer : BuiltInPlotRenderer
    {
        /// <summary>Line brush.</summary>
        public Brush Stroke { get; set; }
    }

    /// <summary>The renderers of a digital plot's group row and signal rows.</summary>
    public class DigitalPlotRendererPair : BuiltInPlotRenderer
    {
        /// <summary>Renderer of the group row.</summary>
        public PlotRenderer GroupRenderer { get; set; }

        /// <summary>Renderer of the signal rows.</summary>
        public PlotRenderer SignalRenderer { get; set; }
    }

    /// <summary>A color at a value of a <see cref="ColorScale"/>.</summary>
    public class ColorScaleMarker
    {
        /// <summary>Creates the marker.</summary>
        public ColorScaleMarker(double value, Color color)
        {
            Value = value;
            Color = color;
        }

        /// <summary>The value.</summary>
        public double Value { get; private set; }

        /// <summary>The color.</summary>
        public Color Color { get; private set; }
    }

    /// <summary>Maps values to colors between markers.</summary>
    public class ColorScale
    {
        private readonly List<ColorScaleMarker> markers = new List<ColorScaleMarker>();

        /// <summary>The markers.</summary>
        public List<ColorScaleMarker> Markers
        {
            get { return markers; }
        }
    }
}
