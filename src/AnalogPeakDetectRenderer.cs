using System;
using System.Windows;
using System.Windows.Media;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Data;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.Controls.ViewportManagement;
using NationalInstruments.DataInfrastructure;
using NationalInstruments.SoftFrontPanel.Resources;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Represents a visualization of min/max/dots data intended to be used in conjunction with the Oscilloscope Framework.
    /// Can visualize non-uniformly spaced data.
    /// </summary>
    /// <seealso cref="PlotRenderer"/>
    /// <seealso cref="NationalInstruments.Controls.AreaRenderer"/>
    /// <seealso cref="ViewportBase"/>
    /// <seealso cref="RenderTargetExtensions"/>
    /// <seealso cref="RenderTargetOptions"/>
    /// <seealso cref="IRenderTarget"/>
    internal sealed class AnalogPeakDetectRenderer : PlotRenderer
    {
        // The render data is organized as an array of triplets, each of the form (X, MinY, MaxY), with a uniform stride (3) and element index increment (3).
        private const int StrideLength = 3;

        /// <summary>
        /// Defaults to transparent. Both the stroke option and the fill option bind to this
        /// property, so changing Brush recolors the outline and the fill together.
        /// </summary>
        public static readonly DependencyProperty BrushProperty = DependencyProperty.Register(
            "Brush",
            typeof(Brush),
            typeof(AnalogPeakDetectRenderer),
            new UIPropertyMetadata(Brushes.Transparent));

        /// <summary>
        /// There is no culling or decimation, so the data reaches RenderGraphCore with every
        /// triplet intact. RelativeData[0] is the index dimension and RelativeData[1] is the sample
        /// dimension.
        /// </summary>
        private static readonly DataRequirements DataRequirements = new DataRequirements(
            DataCulling.None,
            DataDecimation.None,
            new[] {
                new DataDimension(DataDimensionSource.IndexData, DataDimensionScale.IndependentScale),
                new DataDimension(DataDimensionSource.SampleData, DataDimensionScale.DependentScale),
            });

        private bool fillArea = true;

        private const float BarWidth = 3;
        /// <summary>
        /// A sample whose minimum equals its maximum still draws as a bar 1 unit tall.
        /// </summary>
        private const float MinimumBarHeight = 1;

        private readonly RenderTargetOptions options;

        public AnalogPeakDetectRenderer(Brush brush)
        {
            this.Brush = brush;
            // The field already starts true, so this assignment raises no invalidation.
            this.FillArea = true;

            this.options = new RenderTargetOptions(this, new[] 
            {
                RenderTargetOption.CreateValue(RenderTargetOptionsProperty.BarWidth, 1.0),
                RenderTargetOption.CreateBinding(RenderTargetOptionsProperty.StrokeBrush, BrushProperty),
                RenderTargetOption.CreateBinding(RenderTargetOptionsProperty.Fill, BrushProperty),
            });
        }

        public override SupportedRenderModes SupportedRenderModes
        {
            get { return SupportedRenderModes.Data | SupportedRenderModes.BitmapClone; }
        }

        public Brush Brush
        {
            get { return (Brush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the area of the plot is filled.
        /// </summary>
        public bool FillArea
        {
            get
            {
                return this.fillArea;
            }

            set
            {
                // Invalidates only on an actual change, which avoids redundant redraws.
                if (this.fillArea != value)
                {
                    this.fillArea = value;
                    this.OnInvalidated(RenderInvalidatedEventArgs.VisualChange);
                }
            }
        }

        public override DataRequirements GetDataRequirements()
        {
            return DataRequirements;
        }

        protected override void RenderGraphCore(PlotRenderArgs renderArgs)
        {
            Buffer<double> xData = renderArgs.RelativeData[0];
            Buffer<double> yData = renderArgs.RelativeData[1];
            IRenderTarget renderTarget = renderArgs.RenderTarget;

            // Integer division drops a partial trailing triplet. For example, a Size of 10 gives 3
            // points.
            int totalPointCount = yData.Size / AnalogPeakDetectRenderer.StrideLength;
            if (totalPointCount <= 0)
            {
                // Nothing to do.
                return;
            }

            // In the case where we have more than one point to render, attempt to compute the visible slice of
            // samples to render.
            int firstIndexToRender = 0;
            // With a single point, both indices stay 0 and exactly that point is drawn.
            int lastIndexToRender = 0;
            if (totalPointCount > 1)
            {
                const int firstIndex = 0;
                int lastIndex = totalPointCount - 1;
                double firstXValue = xData[firstIndex * StrideLength];
                double lastXValue = xData[lastIndex * StrideLength];
                // The visible range is taken to be relative X from 0 to 1, with X assumed evenly
                // spaced between the first and last samples. Example: X runs from 0.2 to 1.8 over
                // 9 points, so the scale is 8/1.6 = 5. The first index is max(0, floor(-1 - 2)) =
                // 0, and the last is min(8, ceil(4 + 2)) = 6.
                double scaleFactor = (lastIndex - firstIndex) / (lastXValue - firstXValue);

                // Compute the integer-rounded indices of the endpoints slightly beyond the visible area just for leniency.
                // Ensure that they are inside the bounds.
                firstIndexToRender = (int)Math.Max(
                    firstIndex,
                    Math.Floor(((0 - firstXValue) * scaleFactor) - 2));
                // If the view lies entirely past the data, this keeps the first index within
                // bounds.
                firstIndexToRender = Math.Min(firstIndexToRender, lastIndex);

                lastIndexToRender = (int)Math.Min(
                    lastIndex,
                    Math.Ceiling(((1 - firstXValue) * scaleFactor) + 2));
                lastIndexToRender = Math.Max(lastIndexToRender, firstIndex);
            }

            // now the number of points can be computed.
            int pointCountToRender = lastIndexToRender - firstIndexToRender + 1;
            // This is non-positive when the clamped first index ends up beyond the last.
            if (pointCountToRender <= 0)
            {
                // Nothing to do.
                return;
            }

            if (FillArea)
            {
                double[] minValues = new double[pointCountToRender];
                double[] maxValues = new double[pointCountToRender];
                double[] indexValues = new double[pointCountToRender];

                // Copy all of the data for the currently rendered segment into arrays that can be passed to
                // the render target's area functionality.
                for (int rawIndex = firstIndexToRender, i = firstIndexToRender * AnalogPeakDetectRenderer.StrideLength, count = 0;
                     rawIndex <= lastIndexToRender;
                     ++rawIndex, ++count, i += AnalogPeakDetectRenderer.StrideLength)
                {
                    // Each triplet supplies X at offset 0, the minimum at +1 and the maximum at
                    // +2.
                    indexValues[count] = xData[i];
                    minValues[count] = yData[i + 1];
                    maxValues[count] = yData[i + 2];
                }

                // We need buffer objects corresponding to the min and max value arrays we built up.
                using (Buffer<double> indexBuffer = BufferPool.Default.GetBuffer(indexValues, Unit.None))
                using (Buffer<double> minBuffer = BufferPool.Default.GetBuffer(minValues, Unit.None))
                using (Buffer<double> maxBuffer = BufferPool.Default.GetBuffer(maxValues, Unit.None))
                {
                    // Fills between the minimum and maximum curves, which share one X buffer. The
                    // pooled buffers are disposed right after drawing.
                    renderTarget.DrawArea(this.options, indexBuffer, minBuffer, indexBuffer, maxBuffer);
                }
            }
            else
            {
                // The height of the graph region scales the bar heights.
                double graphHeight = renderTarget.Size.Height;

                int firstIndex = firstIndexToRender * AnalogPeakDetectRenderer.StrideLength;
                int lastIndex = lastIndexToRender * AnalogPeakDetectRenderer.StrideLength;
                double xValue;
                double y1Value;
                double y2Value;
                double y2MinusY1;
                Point point;
                Size size;

                // i is always the start of a triplet within the buffer, so i + 2 stays in range.
                for (int i = firstIndex; i <= lastIndex; i += StrideLength)
                {
                    // Extract the values at the current index
                    xValue = xData[i];
                    // The bar is placed at the midpoint of the minimum and maximum. y2Value holds
                    // the minimum and y2MinusY1 holds the maximum.
                    y1Value = (yData[i + 1] + yData[i + 2]) / 2;
                    y2Value = yData[i + 1];
                    y2MinusY1 = yData[i + 2];

                    // Subtraction is used to get a result vs. a (conceptually) negative number. The max will always be greater than min.
                    size = new Size(
                        BarWidth,
                        Math.Max(
                            MinimumBarHeight,
                            (y2MinusY1 - y2Value) * graphHeight));

                    point = new Point(xValue, y1Value);
                    renderTarget.DrawShape(this.options, point, PointShape.Rectangle, size);
                }
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            // Only Brush passes through the constructor, so the new instance always starts with
            // FillArea true.
            return new AnalogPeakDetectRenderer(this.Brush);
        }
    }
}
