/*
 * Draws a digital phosphor image by keeping a per-pixel intensity history and passing it to an
 * inner IntensityPlotRenderer. On each graph render it reads the raw byte image, its size and a
 * phosphor value from the traits of the third incoming buffer, and fades the stored history by the
 * time elapsed since the last render. It then merges in the new frame and builds X and Y
 * coordinate buffers for every pixel. A stopwatch spans the gap between renders. The color scale
 * runs from the brush color at zero alpha to the full brush color and is rebuilt whenever the
 * brush changes. Most overrides forward straight to the inner renderer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Data;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.DataInfrastructure;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using Buffer = NationalInstruments.DataInfrastructure.Buffer;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Renders data like the self-leveling phosphor renderer, except that the leveling is constant.
    /// It's just meant to saturate at peak digital whiteness levels, so everything is constant
    /// and opacity calculations are not relative. This also means that traces may not always be
    /// completely erased after the persistence duration has elapsed.
    /// </summary>
	public class DigitalPhosphorRenderer : PlotRenderer
	{
        /// <summary>
        /// Maps a raw byte 0..255 onto 0..1.
        /// </summary>
        private const double Divisor = 1.0 / 255.0;
        /// <summary>
        /// Rate at which the phosphor value saturates opacity in RenderGraphCore.
        /// </summary>
        private const double IntensityToOpacityBeta = 0.1;

        /// <summary>
        /// Stopped at the start of each graph render and restarted at its end, so its elapsed time
        /// is the gap since the previous render ended; on the first render it has never run and
        /// reads 0.
        /// </summary>
        private readonly Stopwatch renderTimer = new Stopwatch();
        private readonly IntensityPlotRenderer coreRenderer;
        private readonly IDisplaySettings displaySettings;

        /// <summary>
        /// One double per pixel, width * height long, kept across renders so older intensity can
        /// fade instead of vanishing.
        /// </summary>
        private double[] dataWithHistory;

        public DigitalPhosphorRenderer(IDisplaySettings displaySettings, SolidColorBrush brush)
		{
            this.displaySettings = displaySettings;
            // Rebuilding the scale on every brush change keeps the trace color in step with the
            // brush.
            brush.Changed += (o,e) => UpdateColorScale(brush);

            coreRenderer = new IntensityPlotRenderer();
            // Invalidations raised by the inner renderer are re-raised from this renderer.
            coreRenderer.Invalidated += (o,e) => OnInvalidated(e);
            UpdateColorScale(brush);
		}

		public override SupportedRenderModes SupportedRenderModes
        {
            get { return coreRenderer.SupportedRenderModes; }
        }

        public override Thickness DisplayMargin
        {
            get { return coreRenderer.DisplayMargin; }
        }

        public void UpdateColorScale(SolidColorBrush brush)
        {
            var color = brush.Color;
            var colorScale = new ColorScale();

            // Both markers share the brush RGB: intensity 0 is fully transparent, 1 is the opaque
            // brush color. CreateInstanceCore relies on the second marker holding that color.
            colorScale.Markers.AddRange(new []
            {
                new ColorScaleMarker(0.0, Color.FromArgb(0, color.R, color.G, color.B)),
                new ColorScaleMarker(1.0, color)
            });

            coreRenderer.ColorScale = colorScale;
        }

        public override DataRequirements GetDataRequirements()
        {
            return coreRenderer.GetDataRequirements();
        }

        protected override void RenderLegendCore(LegendRenderArgs renderArgs)
        {
            coreRenderer.Render(renderArgs);
        }

        protected override Freezable CreateInstanceCore()
        {
            // Rebuilds the copy from marker 1 of the current scale, i.e. the last brush color
            // applied.
            var color = coreRenderer.ColorScale.Markers[1].Color;
            return new DigitalPhosphorRenderer(displaySettings, new SolidColorBrush(color));
        }

        protected override void RenderGraphCore(PlotRenderArgs originalRenderArgs)
        {
            var traits = originalRenderArgs.RelativeData[2].Traits;
            // All named values are read from the traits of the third incoming buffer and cast
            // directly, so a missing or mistyped value throws.
            var rawIntensityData = (byte[])NamedValueTrait.GetNamedValue(traits, TraitScope.BufferScope, "RealData");
            var width = (int)NamedValueTrait.GetNamedValue(traits, TraitScope.BufferScope, "Width");
            var height = (int) NamedValueTrait.GetNamedValue(traits, TraitScope.BufferScope, "Height");
            var phosphorValue = (double)NamedValueTrait.GetNamedValue(traits, TraitScope.BufferScope, "PhosphorValue");

            // A size change discards the whole history rather than trying to map old pixels onto
            // the new grid.
            if (dataWithHistory == null || dataWithHistory.Length != (width*height))
            {
                dataWithHistory = new double[width * height];
            }

            int persistenceMilliseconds = MsoGraphFeatureController.MillisecondsForPersistenceDuration[displaySettings.PersistenceDuration.CurrentValue];
            renderTimer.Stop();

            double agingFactor = 0.0;
            // With a zero persistence duration no fading is applied, which also avoids dividing by
            // zero; e.g. 50 ms since the last render with a 1000 ms duration gives 0.05.
            if(persistenceMilliseconds != 0)
                agingFactor = renderTimer.ElapsedMilliseconds / (double) persistenceMilliseconds;

            // Saturating curve: a phosphor value of 10 gives 1 - e^-1, about 0.63, and larger
            // values approach 1 but never exceed it.
            double opacity = 1.0 - Math.Pow(Math.E, -phosphorValue*IntensityToOpacityBeta);

            UpdateDataWithHistory(rawIntensityData, agingFactor, opacity);
            var inverseWidthBuffer = CreatePixelXBuffer(traits, width, height);
            var inverseHeightBuffer = CreatePixelYBuffer(traits, height, originalRenderArgs.RenderTarget);

            // The third buffer carries the faded history instead of the raw bytes, alongside the
            // two coordinate buffers.
            var newData = NumericArrayBufferPool.CreateNumericArrayBuffer(dataWithHistory);
            var relativeData = new RelativeDataCollection(new [] {inverseWidthBuffer, inverseHeightBuffer, newData});
            var newRenderArgs = new PlotRenderArgs(originalRenderArgs.RenderTarget, originalRenderArgs.Plot, relativeData);

            coreRenderer.Render(newRenderArgs);
            // Restarting only after drawing means the next aging factor counts time from the end
            // of this render.
            renderTimer.Restart();
        }

        /// <summary>
        /// Shaped as a dependency-property change callback; it casts the sender and raises a
        /// visual-change invalidation.
        /// </summary>
        private static void OnDataChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var renderer = (DigitalPhosphorRenderer) o;
            renderer.OnInvalidated(RenderInvalidatedEventArgs.VisualChange);
        }

        private static void AddInverseSizeTrait(Buffer<double> buffer, double size)
        {
            // Stores 1/size as a buffer-scoped relative interval; e.g. width 4 at multiplier 2
            // gives 1/8.
            var inverseWidth = new RelativeInterval(1.0/size);
            var inverseWidthTrait = new RelativeIntervalTrait(TraitScope.BufferScope, inverseWidth);
            buffer.Traits.Add(inverseWidthTrait);
        }

        private void UpdateDataWithHistory(byte[] rawIntensityData, double agingFactor, double opacity)
        {
            bool persistenceEnabled = displaySettings.PersistenceEnabled.CurrentValue;
            // Combines byte normalisation and opacity: byte 255 at opacity 0.63 becomes 0.63.
            double multiplier = Divisor * opacity;

            // Want to divide the data into 8 chunks.  We'll process one on each of 8 threads.
            // Divide by 8 to give the # of elements each thread should iterate over.
            int numElementsPerThread = dataWithHistory.Length/8;
            // Persistence mode fades and merges; otherwise, or while a clear is requested, the
            // history is overwritten with the current frame.
            if (persistenceEnabled && !displaySettings.ClearPersistence.CurrentValue)
            {
                Parallel.For(0, 8, i =>
                                 {
                                     int startIndex = i*numElementsPerThread;
                                     // The last of the eight chunks also takes the remainder; e.g.
                                     // 1003 pixels give 125 per chunk, and chunk 7 covers 875 to
                                     // 1002.
                                     int endIndex = (i == 7) ? dataWithHistory.Length : (startIndex + numElementsPerThread);
                                     for (var j = startIndex; j < endIndex; ++j)
                                     {
                                         // Each pixel fades by the aging factor, then rises to the
                                         // new sample if that is brighter, so the brightest recent
                                         // hit wins.
                                         dataWithHistory[j] -= agingFactor;
                                         double val = (rawIntensityData[j])*multiplier;
                                         if (val > dataWithHistory[j]) dataWithHistory[j] = val;
                                     }
                                 });
            }

            else
            {
                Parallel.For(0, 8, i =>
                                 {
                                     int startIndex = i*numElementsPerThread;
                                     int endIndex = (i == 7) ? dataWithHistory.Length : (startIndex + numElementsPerThread);
                                     for (var j = startIndex; j < endIndex; ++j)
                                     {
                                         dataWithHistory[j] = (rawIntensityData[j])*multiplier;
                                     }
                                 });
            }
        }

        private Buffer<double> CreatePixelXBuffer(TraitSet traits, int width, int height)
        {
            double xOffset = (double)NamedValueTrait.GetNamedValue(traits, TraitScope.BufferScope, "HorizontalOffset");
            double xMultiplier = (double) NamedValueTrait.GetNamedValue(traits, TraitScope.BufferScope, "HorizontalMultiplier");

            // The arithmetic scales about the center 0.5: the start reduces to xOffset + 0.5 - 0.5
            // / xMultiplier with step 1 / (width * xMultiplier); e.g. multiplier 2, offset 0 and
            // width 4 start at 0.25 and step 0.125.
            double inverseWidth = 1.0 / width;
            double pixelWidth = inverseWidth / 2.0;
            pixelWidth -= 0.5;
            pixelWidth /= xMultiplier;
            pixelWidth += xOffset + 0.5;
            inverseWidth /= xMultiplier;
            pixelWidth -= inverseWidth * 0.5;

            Buffer<double> newBuffer = SequenceBufferPool.CreateIntervalBuffer(dataWithHistory.Length, Unit.None, pixelWidth, inverseWidth, height);
            AddInverseSizeTrait(newBuffer, width * xMultiplier);
            return newBuffer;
        }

        private Buffer<double> CreatePixelYBuffer(TraitSet traits, int height, IRenderTarget target)
        {
            // Hardware targets get one interval spanning every element; software targets get
            // per-row positions followed by constant padding.
            bool hardwareMode = target is IHardwareRenderTarget;
            double yOffset = (double) NamedValueTrait.GetNamedValue(traits, TraitScope.BufferScope, "VerticalOffset");
            double yMultiplier = (double)NamedValueTrait.GetNamedValue(traits, TraitScope.BufferScope, "VerticalMultiplier");
            // The step divides the range by the full element count in hardware mode and by the row
            // count otherwise.
            double dataHeight = 1.0 / (hardwareMode ? dataWithHistory.Length : height);
            double pixelHeight = (0.5 / dataWithHistory.Length);
            pixelHeight -= 0.5;
            pixelHeight /= yMultiplier;
            pixelHeight += yOffset + 0.5;
            dataHeight /= yMultiplier;
                    
            Buffer<double> newBuffer;
            if (hardwareMode)
                newBuffer = SequenceBufferPool.CreateIntervalBuffer(dataWithHistory.Length, Unit.None, pixelHeight, dataHeight, 1);
            else
            {
                var heightBuffer = SequenceBufferPool.CreateIntervalBuffer(height, Unit.None, pixelHeight, dataHeight, 1);
                // Pads with width * height - height copies of the position just past the last row,
                // so the joined buffer matches the history length.
                var extraBuffer = SequenceBufferPool.CreateConstantBuffer(dataWithHistory.Length - height, Unit.None, pixelHeight + (dataHeight * height));
                newBuffer = BufferPool.Join(new List<Buffer<double>> { heightBuffer, extraBuffer }, Unit.None);
            }

            AddInverseSizeTrait(newBuffer, height * yMultiplier);
            return newBuffer;
        }
	}
}
