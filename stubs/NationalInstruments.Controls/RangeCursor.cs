// Stand-in for NI Measurement Studio's range cursor: a graph child marking a horizontal range; it draws nothing.
using System.Windows;

namespace NationalInstruments.Controls
{
    /// <summary>Marks a horizontal range of a graph.</summary>
    public class RangeCursor : FrameworkElement
    {
        /// <summary>The marked range, in the units of the horizontal axis.</summary>
        public Range<double> HorizontalRange { get; set; }

        /// <summary>Screen position of the start of the range.</summary>
        public Point GetScreenMinimumPosition()
        {
            return PointToScreen(new Point(0, 0));
        }

        /// <summary>Screen position of the end of the range.</summary>
        public Point GetScreenMaximumPosition()
        {
            return PointToScreen(new Point(ActualWidth, 0));
        }
    }
}
