/*
 * Draws every XY sample as its own horizontal segment, one pixel wide, at the sample's y and
 * starting at its x. Each sample is wrapped in a separate two-point data collection and passed to
 * a line renderer, so adjacent samples are never connected. Stroke thickness and segment width
 * come from XYPeakDetectRenderer.PointSize, and layout queries are answered by the line renderer.
 */
using System;
using System.Windows;
using System.Windows.Media;
using NationalInstruments.Controls.Data;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.Core;
using NationalInstruments.DataInfrastructure;


namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    // Used for Sample Mode to illustrate values map to a pixel in time
    internal sealed class XYSampleModePersistenceRenderer : PlotRenderer
    {
        private readonly LinePlotRenderer coreRenderer = new LinePlotRenderer();
        private readonly double lineWidth;

        internal XYSampleModePersistenceRenderer(Brush brush)
        {
            this.coreRenderer.Stroke = brush;
            this.coreRenderer.StrokeThickness = XYPeakDetectRenderer.PointSize.Height;
            this.lineWidth = XYPeakDetectRenderer.PointSize.Width;
        }

        public override SupportedRenderModes SupportedRenderModes
        {
            get { return this.coreRenderer.SupportedRenderModes; }
        }

        public override Thickness DisplayMargin
        {
            get { return this.coreRenderer.DisplayMargin; }
        }

        public override DataRequirements GetDataRequirements()
        {
            return this.coreRenderer.GetDataRequirements();
        }

        protected override void RenderGraphCore(PlotRenderArgs renderArgs)
        {
            var xData = renderArgs.RelativeData[0];
            var yData = renderArgs.RelativeData[1];
            var renderTarget = renderArgs.RenderTarget;
            // The loop count comes from the y buffer, so the x buffer must hold at least as many
            // entries.
            var sampleCount = yData.Size;

            var xValuesToPlot = new[] { double.NaN, double.NaN };
            var yValuesToPlot = new[] { double.NaN, double.NaN };

            // This is one pixel in relative units. With an 800-pixel target, 1 / 800 = 0.00125, so
            // each segment spans x to x + 0.00125, extending right rather than centered.
            var pixelSize = this.lineWidth / renderTarget.Size.Width;

            for (var renderIndex = 0; renderIndex < sampleCount; renderIndex++)
            {
                var xValue = xData[renderIndex];
                var yValue = yData[renderIndex];
                xValuesToPlot[0] = xValue;
                xValuesToPlot[1] = xValue + pixelSize;
                yValuesToPlot[0] = yValue;
                yValuesToPlot[1] = yValue;

                // Each sample gets its own two-point collection, so each call draws one short
                // segment instead of one polyline through all samples.
                var xSingleBuffer = BufferPool.Default.GetBuffer(xValuesToPlot, Unit.None);
                var ySingleBuffer = BufferPool.Default.GetBuffer(yValuesToPlot, Unit.None);

                var singleSampleRelativeDataCollection = new RelativeDataCollection(new[] { xSingleBuffer, ySingleBuffer });
                var singleSampleRenderArgs = new PlotRenderArgs(
                    renderArgs.RenderTarget,
                    renderArgs.Plot,
                    singleSampleRelativeDataCollection);

                this.coreRenderer.Render(singleSampleRenderArgs);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            // The copy gets the same stroke brush; the constructor sets width and thickness from
            // PointSize again.
            return new XYSampleModePersistenceRenderer(this.coreRenderer.Stroke);
        }

        protected override void RenderLegendCore(LegendRenderArgs renderArgs)
        {
            // This renderer cannot draw a legend entry.
            throw new NotSupportedException();
        }
    }
}
