// Stand-in for NI Measurement Studio's rendering primitives: render arguments, targets, options and data requirements.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using NationalInstruments.Controls.Data;
using NationalInstruments.DataInfrastructure;

namespace NationalInstruments.Controls.Rendering
{
    /// <summary>How a renderer may be drawn.</summary>
    [Flags]
    public enum SupportedRenderModes
    {
        /// <summary>From plot data.</summary>
        Data = 1,

        /// <summary>By copying a bitmap.</summary>
        BitmapClone = 2,

        /// <summary>On a worker thread.</summary>
        MultiThreaded = 4
    }

    /// <summary>Shape drawn at a point.</summary>
    public enum PointShape
    {
        /// <summary>A rectangle.</summary>
        Rectangle,

        /// <summary>A diamond.</summary>
        Diamond
    }

    /// <summary>Data of an Invalidated event.</summary>
    public class RenderInvalidatedEventArgs : EventArgs
    {
        /// <summary>The look changed.</summary>
        public static readonly RenderInvalidatedEventArgs VisualChange = new RenderInvalidatedEventArgs();
    }

    /// <summary>Something a graph draws.</summary>
    public interface IRenderable
    {
        /// <summary>Raised when the item must be drawn again.</summary>
        event EventHandler<RenderInvalidatedEventArgs> Invalidated;

        /// <summary>How the item may be drawn.</summary>
        SupportedRenderModes SupportedRenderModes { get; }

        /// <summary>Draws the item.</summary>
        void Render(RenderArgs renderArgs);
    }

    /// <summary>A surface to draw on; positions are relative (0 to 1).</summary>
    public interface IRenderTarget
    {
        /// <summary>Size in pixels.</summary>
        Size Size { get; }

        /// <summary>Draws a shape at each point.</summary>
        void DrawShapes(RenderTargetOptions options, Buffer<double> xValues, Buffer<double> yValues, PointShape shape, Size size);

        /// <summary>Draws a shape at a point.</summary>
        void DrawShape(RenderTargetOptions options, Point point, PointShape shape, Size size);

        /// <summary>Fills the area between two lines.</summary>
        void DrawArea(RenderTargetOptions options, Buffer<double> x1, Buffer<double> y1, Buffer<double> x2, Buffer<double> y2);
    }

    /// <summary>A render target drawn by the graphics hardware.</summary>
    public interface IHardwareRenderTarget : IRenderTarget
    {
    }

    /// <summary>Arguments of a draw.</summary>
    public abstract class RenderArgs
    {
        /// <summary>Creates the arguments.</summary>
        protected RenderArgs(IRenderTarget renderTarget)
        {
            RenderTarget = renderTarget;
        }

        /// <summary>Where to draw.</summary>
        public IRenderTarget RenderTarget { get; private set; }
    }

    /// <summary>Arguments of drawing a plot.</summary>
    public class PlotRenderArgs : RenderArgs
    {
        /// <summary>Creates the arguments.</summary>
        public PlotRenderArgs(IRenderTarget renderTarget, IPlot plot, RelativeDataCollection relativeData)
            : base(renderTarget)
        {
            Plot = plot;
            RelativeData = relativeData;
        }

        /// <summary>The plot drawn.</summary>
        public IPlot Plot { get; private set; }

        /// <summary>The plot data, relative to the plot area.</summary>
        public RelativeDataCollection RelativeData { get; private set; }
    }

    /// <summary>Arguments of drawing a plot's legend symbol.</summary>
    public class LegendRenderArgs : RenderArgs
    {
        /// <summary>Creates the arguments.</summary>
        public LegendRenderArgs(IRenderTarget renderTarget)
            : base(renderTarget)
        {
        }
    }

    /// <summary>Drawing options a render target reads.</summary>
    public enum RenderTargetOptionsProperty
    {
        /// <summary>Brush of shapes.</summary>
        Brush,

        /// <summary>Brush of lines.</summary>
        StrokeBrush,

        /// <summary>Brush of areas.</summary>
        Fill,

        /// <summary>Width of bars.</summary>
        BarWidth,

        /// <summary>Line width of shapes.</summary>
        ShapeStrokeThickness
    }

    /// <summary>One drawing option: a value or a binding to a property of the owner.</summary>
    public sealed class RenderTargetOption
    {
        private readonly RenderTargetOptionsProperty property;
        private readonly object value;
        private readonly DependencyProperty source;

        private RenderTargetOption(RenderTargetOptionsProperty property, object value, DependencyProperty source)
        {
            this.property = property;
            this.value = value;
            this.source = source;
        }

        /// <summary>Returns an option bound to <paramref name="source"/> of the owner.</summary>
        public static RenderTargetOption CreateBinding(RenderTargetOptionsProperty property, DependencyProperty source)
        {
            return new RenderTargetOption(property, null, source);
        }

        /// <summary>Returns an option with a fixed value.</summary>
        public static RenderTargetOption CreateValue(RenderTargetOptionsProperty property, object value)
        {
            return new RenderTargetOption(property, value, null);
        }
    }

    /// <summary>The drawing options of an owner, handed to a render target.</summary>
    public sealed class RenderTargetOptions
    {
        private readonly DependencyObject owner;
        private readonly RenderTargetOption[] options;

        /// <summary>Creates the options.</summary>
        public RenderTargetOptions(DependencyObject owner, params RenderTargetOption[] options)
        {
            this.owner = owner;
            this.options = options;
        }
    }
}
