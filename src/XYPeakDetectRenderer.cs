/*
 * Draws peak-detect XY data as two series that share x values: one series for the minimum y and
 * one for the maximum y. Without persistence, all triples are unpacked into arrays and drawn in
 * one pass by a point renderer. With persistence, each triple becomes a one-pixel horizontal
 * segment drawn by a line renderer. Render does the drawing for both paths, and layout queries are
 * answered by the line renderer.
 */
using System;
using System.Windows;
using System.Windows.Media;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Data;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.Core;
using NationalInstruments.DataInfrastructure;


namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    // For Peak Detect mode, each sample triple holds an x value followed by the minimum and
    // maximum y values; both the minimums and the maximums are rendered.
    internal sealed class XYPeakDetectRenderer : PlotRenderer
    {
        private readonly LinePlotRenderer coreLineRenderer = new LinePlotRenderer();
        private readonly PointPlotRenderer corePointRenderer = new PointPlotRenderer();
        /// <summary>
        /// Also used by XYSampleModePersistenceRenderer. Height sets the stroke thickness and Width
        /// sets the segment width, both 1.
        /// </summary>
        internal static readonly SMSize PointSize = new SMSize(1, 1);
        private const int StrideLength = 3;

        internal XYPeakDetectRenderer(Brush brush)
        {
            this.coreLineRenderer.Stroke = brush;
            this.coreLineRenderer.StrokeThickness = PointSize.Height;

            this.corePointRenderer.Stroke = brush;
            this.corePointRenderer.Size = (Size)PointSize;
        }

        /// <summary>
        /// Mode, margin and data requirements all come from the line renderer, even when the point
        /// renderer does the drawing.
        /// </summary>
        public override SupportedRenderModes SupportedRenderModes
        {
            get { return this.coreLineRenderer.SupportedRenderModes; }
        }

        public override Thickness DisplayMargin
        {
            get { return this.coreLineRenderer.DisplayMargin; }
        }

        public override DataRequirements GetDataRequirements()
        {
            return this.coreLineRenderer.GetDataRequirements();
        }

        /// <summary>
        /// Read on every RenderGraphCore call, so a change takes effect on the next render.
        /// </summary>
        internal bool PersistenceEnabled { get; set; }

        protected override void RenderGraphCore(PlotRenderArgs renderArgs)
        {
            // Both buffers are indexed with the same stride of three: x is read at each triple's
            // first index, and the y extremes at the next two.
            var xData = renderArgs.RelativeData[0];
            var yData = renderArgs.RelativeData[1];
            var renderTarget = renderArgs.RenderTarget;

            // If persistence is enabled, then each sample is also plotted on the left so that adjacent
            // samples are drawn to connect which can better show discontinuities
            if (this.PersistenceEnabled)
            {
                this.PlotWithPersistence(renderArgs, xData, yData);
            }
            else
            {
                this.PlotWithoutPersistence(renderArgs, xData, yData);
            }
        }

        /// <summary>
        /// Renders two separate series that share one x buffer, minimums first, so a minimum is
        /// never joined to its maximum.
        /// </summary>
        private static void Render(PlotRenderArgs renderArgs, double[] xValuesToPlot, double[] yMinimumsToPlot, double[] yMaximumsToPlot, PlotRenderer coreRenderer)
        {
            var xData = BufferPool.Default.GetBuffer(xValuesToPlot, Unit.None);
            var yMinData = BufferPool.Default.GetBuffer(yMinimumsToPlot, Unit.None);
            var yMaxData = BufferPool.Default.GetBuffer(yMaximumsToPlot, Unit.None);
            var minValueCollection = new RelativeDataCollection(new[] { xData, yMinData });
            var maxValueCollection = new RelativeDataCollection(new[] { xData, yMaxData });

            var minRenderArgs = new PlotRenderArgs(
                renderArgs.RenderTarget,
                renderArgs.Plot,
                minValueCollection);
            var maxRenderArgs = new PlotRenderArgs(
                renderArgs.RenderTarget,
                renderArgs.Plot,
                maxValueCollection);
            coreRenderer.Render(minRenderArgs);
            coreRenderer.Render(maxRenderArgs);
        }

        private void PlotWithoutPersistence(PlotRenderArgs renderArgs, Buffer<double> xValues, Buffer<double> yValues)
        {
            // Integer division by the stride, so a y buffer of 9 entries gives 3 points read from
            // indices 0, 3 and 6.
            var numberOfPointsToRender = yValues.Size / StrideLength;
            var xValuesToRender = new double[numberOfPointsToRender];
            var yMinimumsToRender = new double[numberOfPointsToRender];
            var yMaximumsToRender = new double[numberOfPointsToRender];
            var renderIndex = 0;

            for (var sampleIndex = 0; sampleIndex < yValues.Size; sampleIndex += StrideLength)
            {
                xValuesToRender[renderIndex] = xValues[sampleIndex];
                yMinimumsToRender[renderIndex] = yValues[sampleIndex + 1];
                yMaximumsToRender[renderIndex] = yValues[sampleIndex + 2];
                renderIndex += 1;
            }

            // A single call per series draws all points at once.
            Render(renderArgs, xValuesToRender, yMinimumsToRender, yMaximumsToRender, this.corePointRenderer);
        }

        private void PlotWithPersistence(PlotRenderArgs renderArgs, Buffer<double> xValues, Buffer<double> yValues)
        {
            var numberOfPointsToRender = yValues.Size / StrideLength;

            var xValuesToPlot = new[] { double.NaN, double.NaN };
            var yMinimumsToPlot = new[] { double.NaN, double.NaN };
            var yMaximumsToPlot = new[] { double.NaN, double.NaN };

            // This is half a pixel in relative units. With a 400-pixel target, 1 / 400 / 2 =
            // 0.00125, so a segment spans x - 0.00125 to x + 0.00125, one pixel centered on x.
            var xDistanceBetweenPoints = PointSize.Width / renderArgs.RenderTarget.Size.Width / 2;

            var xBufferIndex = 0;
            // Each triple is rendered separately, so segments from neighboring triples are never
            // joined; the three two-entry arrays are reused on every pass.
            for (var renderIndex = 0; renderIndex < numberOfPointsToRender; renderIndex++)
            {
                var xValue = xValues[xBufferIndex];
                var yValue1 = yValues[xBufferIndex + 1];
                var yValue2 = yValues[xBufferIndex + 2];

                xValuesToPlot[0] = xValue - xDistanceBetweenPoints;
                xValuesToPlot[1] = xValue + xDistanceBetweenPoints;
                yMinimumsToPlot[0] = yValue1;
                yMinimumsToPlot[1] = yValue1;
                yMaximumsToPlot[0] = yValue2;
                yMaximumsToPlot[1] = yValue2;

                Render(renderArgs, xValuesToPlot, yMinimumsToPlot, yMaximumsToPlot, this.coreLineRenderer);

                xBufferIndex += StrideLength;
            }
        }

        /// <summary>
        /// The Freezable copy gets the same stroke brush through the constructor, which sets
        /// thickness and point size from PointSize again.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new XYPeakDetectRenderer(this.coreLineRenderer.Stroke);
        }

        protected override void RenderLegendCore(LegendRenderArgs renderArgs)
        {
            // This renderer cannot draw a legend entry.
            throw new NotSupportedException();
        }
    }
}
