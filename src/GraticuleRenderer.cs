/*
 * Draws a measurement grid into a render target: full-length lines at each major division and
 * short ticks at minor divisions along the two centre lines, on both axes. Positions are computed
 * as fractions from 0 to 1, mirrored around the centre 0.5, then snapped to pixel centres, batched
 * into pooled buffers and drawn as one batch of rectangles per list. Changing the division counts
 * or LineColor raises Invalidated with VisualChange so the host redraws. The defaults are 10
 * horizontal and 8 vertical divisions, and the renderer reports multi-threaded rendering support.
 */
using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.DataInfrastructure;
using NationalInstruments.SoftFrontPanel.Controls;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Draws a graticule.
    /// </summary>
    internal sealed class GraticuleRenderer : FrameworkContentElement, IRenderable, IDivisionInformation
    {
        /// <summary>
        /// Each major division is split into five minor intervals, so every fifth step away from
        /// the centre is a major line.
        /// </summary>
        private const int TicksPerDivision = 5;
        private const int LineThickness = 1;
        /// <summary>
        /// Minor ticks are 7 pixels long and are drawn across the centre line of the other axis.
        /// </summary>
        private const int TickLength = 7;
        /// <summary>
        /// This is the brush instance found in application resources, and the LineColor setter
        /// changes that brush's Color directly.
        /// </summary>
        private readonly SolidColorBrush lineColor;
        private readonly RenderTargetOptions renderOptions;
        private double horizontalDivisionsOnScreen = 10;
        private double verticalDivisionsOnScreen = 8;

        /// <summary>
        /// Initializes a new instance of the <see cref="GraticuleRenderer"/> class.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        internal GraticuleRenderer()
            : base()
        {
            // FindResource throws when the key is not found, so construction needs a running
            // Application that defines GraticuleBrush.
            this.lineColor = (SolidColorBrush)Application.Current.FindResource("GraticuleBrush");
            LayeredGraph.SetPosition(this, GraphLayerPosition.Background);
            // The Brush property follows the resource dynamically, and renderOptions binds its
            // drawing brush to that property.
            this.SetResourceReference(BrushProperty, "GraticuleBrush");

            this.renderOptions = new RenderTargetOptions(
                this,
                RenderTargetOption.CreateBinding(RenderTargetOptionsProperty.Brush, BrushProperty),
                RenderTargetOption.CreateValue(RenderTargetOptionsProperty.ShapeStrokeThickness, 1.0));
        }

        /// <summary>
        /// Identifies the Brush dependency property.
        /// </summary>
        public static readonly DependencyProperty BrushProperty = DependencyProperty.Register(
            "Brush",
            typeof(Brush),
            typeof(GraticuleRenderer),
            new UIPropertyMetadata(Brushes.Transparent));

        /// <summary>
        /// Gets or sets the color of the lines.
        /// </summary>
        public Color LineColor
        {
            get
            {
                return this.lineColor.Color;
            }

            set
            {
                // Invalidated is raised only on an actual change, so setting the same colour does
                // not cause a redraw.
                if (this.lineColor.Color != value)
                {
                    this.lineColor.Color = value;
                    this.OnInvalidated();
                }
            }
        }

        /// <summary>
        /// Gets or sets the color of the background.
        /// </summary>
        public Brush Brush
        {
            get { return (Brush)this.GetValue(BrushProperty); }
            set { this.SetValue(BrushProperty, value); }
        }

        private float TargetWidth(RenderArgs renderArgs)
        {
            return (float)renderArgs.RenderTarget.Size.Width;
        }

        private float TargetHeight(RenderArgs renderArgs)
        {
            return (float)renderArgs.RenderTarget.Size.Height;
        }

        /// <summary>
        /// Snaps a fractional position down to a whole pixel and adds half a pixel, returning the
        /// result as a fraction again. For example, 0.3 on 400 pixels gives floor(120) = 120, then
        /// 120.5 / 400 = 0.30125, so a 1-pixel line sits in the middle of a pixel.
        /// </summary>
        private double CenterRelativeOffsetOnPixel(double relativeOffset, double targetSize)
        {
            double minimumSizePerDivision = Math.Floor(relativeOffset * targetSize);
            return (minimumSizePerDivision + 0.5) / targetSize;
        }

        private Size NewSize()
        {
            return new Size();
        }

        private Point NewPoint()
        {
            return new Point();
        }

        /// <inheritdoc/>
        public event EventHandler<RenderInvalidatedEventArgs> Invalidated;

        /// <inheritdoc />
        public double HorizontalDivisionsOnScreen
        {
            get
            {
                return this.horizontalDivisionsOnScreen;
            }

            set
            {
                if (this.horizontalDivisionsOnScreen != value)
                {
                    this.horizontalDivisionsOnScreen = value;
                    this.OnInvalidated();
                }
            }
        }

        /// <inheritdoc />
        public double VerticalDivisionsOnScreen
        {
            get
            {
                return this.verticalDivisionsOnScreen;
            }

            set
            {
                if (this.verticalDivisionsOnScreen != value)
                {
                    this.verticalDivisionsOnScreen = value;
                    this.OnInvalidated();
                }
            }
        }

        /// <summary>
        /// Reports multi-threaded rendering support to the rendering host.
        /// </summary>
        SupportedRenderModes IRenderable.SupportedRenderModes
        {
            get { return SupportedRenderModes.MultiThreaded; }
        }

        /// <inheritdoc />
        void IRenderable.Render(RenderArgs renderArgs)
        {
            IEnumerable<double> horizontalMajorDivisionRelativeOffsets;
            IEnumerable<double> horizontalMinorDivisionRelativeOffsets;
            GetDivisionRelativeOffsets(
                this.horizontalDivisionsOnScreen,
                TicksPerDivision,
                out horizontalMajorDivisionRelativeOffsets,
                out horizontalMinorDivisionRelativeOffsets);

            IEnumerable<double> verticalMajorDivisionRelativeOffsets;
            IEnumerable<double> verticalMinorDivisionRelativeOffsets;
            GetDivisionRelativeOffsets(
                this.verticalDivisionsOnScreen,
                TicksPerDivision,
                out verticalMajorDivisionRelativeOffsets,
                out verticalMinorDivisionRelativeOffsets);

            // Major lines are two LineThickness longer than the target dimension, one at each end;
            // horizontal offsets become vertical lines, which is why they use the height.
            float targetWidth = this.TargetWidth(renderArgs) + LineThickness + LineThickness;
            float targetHeight = this.TargetHeight(renderArgs) + LineThickness + LineThickness;

            // Vertical lines use the horizontal offsets, running full height for majors and
            // TickLength for minor ticks.
            this.DrawDivisions(renderArgs, horizontalMajorDivisionRelativeOffsets, targetHeight, true);
            this.DrawDivisions(renderArgs, horizontalMinorDivisionRelativeOffsets, TickLength, true);

            this.DrawDivisions(renderArgs, verticalMajorDivisionRelativeOffsets, targetWidth, false);
            this.DrawDivisions(renderArgs, verticalMinorDivisionRelativeOffsets, TickLength, false);
        }

        /// <summary>
        /// Produces major and minor positions as fractions of the axis, working outward from 0.5.
        /// With 10 divisions and 5 ticks each, the step is 1/50 = 0.02; steps 5, 10, 15 and 20 are
        /// major (0.4/0.6 through 0.1/0.9), giving 9 majors with the centre and 40 minors. At step
        /// 25 the ends reach 0.0 and 1.0, which are excluded, so the loop stops. With 0 divisions
        /// the step is infinite, leaving only the centre major.
        /// </summary>
        private static void GetDivisionRelativeOffsets(
            double numberOfMajorDivisions,
            int numberOfMinorDivisionsPerMajorDivision,
            out IEnumerable<double> majorDivisionRelativeOffsets,
            out IEnumerable<double> minorDivisionRelativeOffsets)
        {
            // Despite its name, this is the total number of minor intervals across the axis, for
            // example 10 × 5 = 50.
            double majorDivisionInterval = numberOfMajorDivisions * numberOfMinorDivisionsPerMajorDivision;

            // The collections are pre-allocated because because WritableBuffer<T>
            // has to be consecutive and .ToArray() for arbitrary IEnumerable<T> is slow.
            int majorOffsetCapacity = (int)Math.Ceiling(numberOfMajorDivisions);
            // Capacities are upper bounds; the edges are excluded, so 10 divisions fill 9 majors
            // and 40 minors out of 10 and 50.
            int minorOffsetCapacity = (int)Math.Ceiling(majorDivisionInterval);

            List<double> majorOffsets = new List<double>(majorOffsetCapacity);
            List<double> minorOffsets = new List<double>(minorOffsetCapacity);

            // The center offset is always added as a major division.
            majorOffsets.Add(0.5);

            // Generate half of all minor offsets because other half is generated by the same steps with reflection around center 0.5.
            double minorDivisionInterval = 1.0 / majorDivisionInterval;

            // Counts minor steps since the last major line and resets to zero at each major, so
            // every fifth step lands in majorOffsets.
            int numberOfMinorDivisionsAfterMajorDivision = 0;
            int step = 0;
            while (true)
            {
                step++;

                // Use multiplication instead of repetitive addition to minimize floating-point errors.
                double offset = step * minorDivisionInterval;

                double mirroredOffset = 0.5 - offset;
                double unmirroredOffset = 0.5 + offset;

                // The strict comparisons keep positions exactly at 0.0 and 1.0 out, so no line is
                // drawn on the outer edges.
                bool isMirroredOffsetValid = mirroredOffset > 0.0;
                bool isUnmirroredOffsetValid = unmirroredOffset < 1.0;

                if (!isMirroredOffsetValid && !isUnmirroredOffsetValid)
                {
                    break;
                }

                numberOfMinorDivisionsAfterMajorDivision++;

                // Reaching the per-division count sends this step's pair to the major list and
                // restarts the count.
                bool isNextDivisionMajor = numberOfMinorDivisionsAfterMajorDivision == numberOfMinorDivisionsPerMajorDivision;
                List<double> targetList = isNextDivisionMajor ? majorOffsets : minorOffsets;
                numberOfMinorDivisionsAfterMajorDivision = isNextDivisionMajor ? 0 : numberOfMinorDivisionsAfterMajorDivision;

                // Each side is checked on its own, so only the side still inside the axis is
                // added.
                if (isMirroredOffsetValid)
                {
                    targetList.Add(mirroredOffset);
                }

                if (isUnmirroredOffsetValid)
                {
                    targetList.Add(unmirroredOffset);
                }
            }

            majorDivisionRelativeOffsets = majorOffsets;
            minorDivisionRelativeOffsets = minorOffsets;
        }

        private void OnInvalidated()
        {
            // Nothing happens when no handler is attached.
            if (this.Invalidated != null)
            {
                this.Invalidated(this, RenderInvalidatedEventArgs.VisualChange);
            }
        }

        /// <summary>
        /// Turns fractional offsets into pixel-centred rectangle positions and draws them in one
        /// DrawShapes call. The moving coordinate comes from each offset, while the other
        /// coordinate is fixed at the snapped centre of the opposite axis, so minor ticks cross the
        /// centre line.
        /// </summary>
        private void DrawDivisions(RenderArgs renderArgs, IEnumerable<double> divisionOffsets, float lineLength, bool linesAreVertical)
        {
            float targetWidth = this.TargetWidth(renderArgs);
            float targetHeight = this.TargetHeight(renderArgs);

            List<double> offsetList = divisionOffsets.ToList();
            int count = offsetList.Count;

            // An empty list, such as the minor offsets when there are zero divisions, draws
            // nothing and skips buffer allocation.
            if (count == 0)
            {
                return;
            }

            Size size = this.NewSize();
            Point point = this.NewPoint();

            if (linesAreVertical)
            {
                size.Width = LineThickness;
                size.Height = lineLength;
                point.Y = this.CenterRelativeOffsetOnPixel(0.5, targetHeight);
            }
            else
            {
                size.Width = lineLength;
                size.Height = LineThickness;
                point.X = this.CenterRelativeOffsetOnPixel(0.5, targetWidth);
            }

            // Both buffers come from the shared pool and are sized exactly to the offset count;
            // the using blocks return them afterwards.
            using (WritableBuffer<double> xOffsetGenerator = BufferPool.Default.GetWritableBuffer<double>(count))
            using (WritableBuffer<double> yOffsetGenerator = BufferPool.Default.GetWritableBuffer<double>(count))
            {
                // The cast expects array-backed buffers, which is why offsets are written by index
                // instead of through an arbitrary sequence.
                WritableBuffer<double>.ArrayDataStoreIndexer xOffsetIndexer = (WritableBuffer<double>.ArrayDataStoreIndexer)xOffsetGenerator.TryGetArrayIndexer();
                WritableBuffer<double>.ArrayDataStoreIndexer yOffsetIndexer = (WritableBuffer<double>.ArrayDataStoreIndexer)yOffsetGenerator.TryGetArrayIndexer();
                int x = 0;

                foreach (double offset in offsetList)
                {
                    if (linesAreVertical)
                    {
                        point.X = this.CenterRelativeOffsetOnPixel(offset, targetWidth);
                    }
                    else
                    {
                        point.Y = this.CenterRelativeOffsetOnPixel(offset, targetHeight);
                    }

                    xOffsetIndexer[x] = point.X;
                    yOffsetIndexer[x] = point.Y;
                    x++;
                }

                using (Buffer<double> readableXOffsets = xOffsetGenerator.MakeReadable())
                using (Buffer<double> readableYOffsets = yOffsetGenerator.MakeReadable())
                {
                    // Every position in this list is drawn as a rectangle of the same size in a
                    // single call.
                    renderArgs.RenderTarget.DrawShapes(this.renderOptions, readableXOffsets, readableYOffsets, PointShape.Rectangle, size);
                }
            }
        }
    }
}
