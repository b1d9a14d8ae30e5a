/*
 * Overlays measurement marks on a graph. It keeps a list of indicators and draws all of them with
 * one channel brush. ClearIndicators and AddMeasurementIndicators change the list, and
 * UpdateRendererChannel changes the brush. Each of these calls invalidates the visual, so OnRender
 * redraws everything, scaling each indicator's relative coordinates by the element's current size.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.Controls
{
    /// <summary>
    /// Draws the indicators of a measurement (levels, instants, areas, points) over the plot area of a graph,
    /// in the color of the measured channel. Indicator positions are relative: 0 to 1 from the top left.
    /// </summary>
    public class MeasurementIndicatorRenderer : FrameworkElement
    {
        /// <summary>
        /// Grows with each AddMeasurementIndicators call until ClearIndicators runs; an indicator
        /// added twice is drawn twice.
        /// </summary>
        private readonly List<IMsoMeasurementIndicator> indicators = new List<IMsoMeasurementIndicator>();
        private Brush brush = Brushes.Gray;

        public MeasurementIndicatorRenderer()
        {
            // The overlay takes no mouse input, so clicks and drags reach the graph beneath it.
            IsHitTestVisible = false;
        }

        public bool Visible
        {
            get { return Visibility == Visibility.Visible; }
            set { Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public void ClearIndicators()
        {
            indicators.Clear();
            InvalidateVisual();
        }

        public void AddMeasurementIndicators(IEnumerable<IMsoMeasurementIndicator> newIndicators)
        {
            indicators.AddRange(newIndicators);
            InvalidateVisual();
        }

        /// <summary>Draws the indicators in the brush the resource <paramref name="colorKey"/> gives the channel.</summary>
        public void UpdateRendererChannel(Enum channel, string colorKey)
        {
            // A missing key, or a resource that is not a Brush, falls back to gray.
            brush = TryFindResource(colorKey) as Brush ?? Brushes.Gray;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double width = ActualWidth, height = ActualHeight;
            var pen = new Pen(brush, 1) { DashStyle = DashStyles.Dash };
            foreach (IMsoMeasurementIndicator indicator in indicators)
            {
                var horizontal = indicator as MsoMeasurementHorizontalLineIndicator;
                var vertical = indicator as MsoMeasurementVerticalLineIndicator;
                var area = indicator as MsoMeasurementAreaIndicator;
                var point = indicator as MsoMeasurementPointIndicator;
                // Each indicator is drawn only by the first branch whose type and coordinates
                // match, and a NaN coordinate skips it. For example, RelativeY 0.25 on a
                // 200-pixel-high area draws a line across the full width at y = 50.
                if (horizontal != null && !double.IsNaN(horizontal.RelativeY))
                {
                    drawingContext.DrawLine(pen, new Point(0, horizontal.RelativeY * height), new Point(width, horizontal.RelativeY * height));
                }
                else if (vertical != null && !double.IsNaN(vertical.RelativeX))
                {
                    drawingContext.DrawLine(pen, new Point(vertical.RelativeX * width, 0), new Point(vertical.RelativeX * width, height));
                }
                else if (area != null && !double.IsNaN(area.RelativeXOne + area.RelativeXTwo + area.RelativeYOne + area.RelativeYTwo))
                {
                    // Clone gives a changeable copy, so the 25% opacity applies only to the fill.
                    // It does not touch the outline pen or a frozen shared brush such as
                    // Brushes.Gray.
                    var fill = brush.Clone();
                    fill.Opacity = 0.25;
                    drawingContext.DrawRectangle(fill, pen, new Rect(new Point(area.RelativeXOne * width, area.RelativeYOne * height),
                        new Point(area.RelativeXTwo * width, area.RelativeYTwo * height)));
                }
                else if (point != null && !double.IsNaN(point.RelativeX + point.RelativeY))
                {
                    var center = new Point(point.RelativeX * width, point.RelativeY * height);
                    drawingContext.DrawEllipse(brush, null, center, 3, 3);
                    if (!string.IsNullOrEmpty(point.DisplayText))
                    {
                        var text = new FormattedText(point.DisplayText, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                            new Typeface("Segoe UI"), 11, brush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                        // The label sits above and to the right of the dot: for a center at (100,
                        // 50) and text 15 high, it starts at (104, 33).
                        drawingContext.DrawText(text, new Point(center.X + 4, center.Y - text.Height - 2));
                    }
                }
            }
        }
    }
}
