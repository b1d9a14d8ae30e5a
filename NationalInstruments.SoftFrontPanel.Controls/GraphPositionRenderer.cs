using System.Windows;
using System.Windows.Media;

namespace NationalInstruments.SoftFrontPanel.Controls
{
    /// <summary>
    /// A dashed line across the plot area of a graph (trigger level or position, cursor, XY origin): vertical at
    /// <see cref="RelativeX"/>, horizontal at <see cref="RelativeY"/>, both when both are set.
    /// </summary>
    public class GraphPositionRenderer : FrameworkElement
    {
        private static readonly DashStyle Dashes = new DashStyle(new double[] { 4, 4 }, 0);
        private double relativeX = double.NaN;
        private double relativeY = double.NaN;
        private Brush dashColor = Brushes.Gray;

        public GraphPositionRenderer()
        {
            IsHitTestVisible = false;
        }

        public bool Visible
        {
            get { return Visibility == Visibility.Visible; }
            set { Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>Position of the vertical line, 0 at the left edge and 1 at the right.</summary>
        public double RelativeX
        {
            get { return relativeX; }
            set { relativeX = value; InvalidateVisual(); }
        }

        /// <summary>Position of the horizontal line, 0 at the top edge and 1 at the bottom.</summary>
        public double RelativeY
        {
            get { return relativeY; }
            set { relativeY = value; InvalidateVisual(); }
        }

        public Brush DashColor
        {
            get { return dashColor; }
            set { dashColor = value; InvalidateVisual(); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var pen = new Pen(dashColor, 1) { DashStyle = Dashes };
            double width = ActualWidth, height = ActualHeight;
            if (!double.IsNaN(relativeX))
            {
                drawingContext.DrawLine(pen, new Point(relativeX * width, 0), new Point(relativeX * width, height));
            }
            if (!double.IsNaN(relativeY))
            {
                drawingContext.DrawLine(pen, new Point(0, relativeY * height), new Point(width, relativeY * height));
            }
        }
    }
}
