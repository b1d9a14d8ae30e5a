/*
 * Draws the level band offset ± amplitude / 2 as a filled rectangle inside an outlined frame,
 * scaled so that FullRange fills the height with its maximum at the top; ToY and ToValue convert
 * between levels and pixels. A left press picks the part to drag and captures the mouse, each
 * mouse move then rewrites Amplitude and Offset and raises the matching events, and losing the
 * capture ends the interaction. The property setters only redraw, so the change events come only
 * from the user's drags. A right click toggles Linked.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using NationalInstruments.Controls;

namespace NationalInstruments.SoftFrontPanel.Controls
{
    /// <summary>
    /// Shows the band a signal spans (offset ± amplitude / 2) inside the full output range; the user drags
    /// its upper or lower edge to change the levels, or its middle to move the offset.
    /// </summary>
    public class AmplitudeOffsetControl : FrameworkElement
    {
        /// <summary>
        /// Distance in pixels from an edge within which a press grabs that edge instead of the
        /// middle.
        /// </summary>
        private const double EdgeGrip = 6;
        private double amplitude;
        private double offset;
        private bool linked;
        private Range<double> fullRange = new Range<double>(-1, 1);
        private int dragPart; // 1 upper edge, -1 lower edge, 0 middle
        private double dragStartY;
        private double dragStartOffset;

        public event EventHandler AmplitudeChanged;

        public event EventHandler OffsetChanged;

        public event EventHandler LinkedChanged;

        public Range<double> FullRange
        {
            get { return fullRange; }
            set { fullRange = value; InvalidateVisual(); }
        }

        public AmplitudeOffsetControlMode Mode { get; set; }

        public GeneralValueFormatter AmplitudeFormatter { get; set; }

        public GeneralValueFormatter OffsetFormatter { get; set; }

        /// <summary>Whether the user is dragging the levels.</summary>
        public bool IsInUserInteraction { get; private set; }

        /// <summary>Peak-to-peak amplitude.</summary>
        public double Amplitude
        {
            get { return amplitude; }
            set { amplitude = value; InvalidateVisual(); }
        }

        public double Offset
        {
            get { return offset; }
            set { offset = value; InvalidateVisual(); }
        }

        /// <summary>Whether amplitude and offset move together around the center (or high and low levels apart).</summary>
        public bool Linked
        {
            get { return linked; }
            set { linked = value; InvalidateVisual(); }
        }

        /// <summary>Limits <paramref name="amplitude"/> so the band around <paramref name="offset"/> fits in <paramref name="range"/>.</summary>
        public static double CoerceAmplitude(double amplitude, double offset, Range<double> range)
        {
            // The band may reach only as far as the nearer end of the range: with range -1..1 and
            // offset 0.6 the limit is 2 × 0.4 = 0.8; an offset outside the range gives a negative
            // limit and so 0.
            double maximum = 2 * Math.Min(range.Maximum - offset, offset - range.Minimum);
            return Math.Max(0, Math.Min(amplitude, maximum));
        }

        /// <summary>Limits <paramref name="offset"/> so the band of <paramref name="amplitude"/> fits in <paramref name="range"/>.</summary>
        public static double CoerceOffset(double amplitude, double offset, Range<double> range)
        {
            double half = amplitude / 2;
            double low = range.Minimum + half;
            double high = range.Maximum - half;
            // A band wider than the range cannot fit anywhere and is centred: amplitude 3 in -1..1
            // gives low 0.5 > high -0.5, so 0.
            return low > high ? (range.Minimum + range.Maximum) / 2 : Math.Max(low, Math.Min(high, offset));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var outline = new Pen(SystemColors.ControlDarkBrush, 1);
            drawingContext.DrawRectangle(Brushes.Transparent, outline, new Rect(RenderSize));
            double top = ToY(offset + amplitude / 2);
            double bottom = ToY(offset - amplitude / 2);
            // Rect rejects a negative height, which a negative amplitude would otherwise give.
            drawingContext.DrawRectangle(SystemColors.HighlightBrush, null, new Rect(0, top, RenderSize.Width, Math.Max(0, bottom - top)));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (Mode == AmplitudeOffsetControlMode.ReadOnly || !IsEnabled)
            {
                return;
            }
            double y = e.GetPosition(this).Y;
            // The upper edge is tested first, so when both edges lie within the grip (amplitude
            // near 0) the press takes the upper one.
            dragPart = Math.Abs(y - ToY(offset + amplitude / 2)) <= EdgeGrip ? 1 : Math.Abs(y - ToY(offset - amplitude / 2)) <= EdgeGrip ? -1 : 0;
            dragStartY = y;
            dragStartOffset = offset;
            // Only a successful capture starts the drag, so moves without it are ignored.
            IsInUserInteraction = CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!IsInUserInteraction)
            {
                return;
            }
            double level = ToValue(e.GetPosition(this).Y);
            if (dragPart == 0)
            {
                // The offset moves by the level change since the press, not since the last move:
                // in -1..1 at 200 px high, 50 px down is -0.5, so offset 0 becomes -0.5.
                Offset = CoerceOffset(amplitude, dragStartOffset + level - ToValue(dragStartY), FullRange);
                OffsetChanged?.Invoke(this, EventArgs.Empty);
                return;
            }
            // The edge not being dragged keeps its level.
            double high = dragPart > 0 ? level : offset + amplitude / 2;
            double low = dragPart < 0 ? level : offset - amplitude / 2;
            if (linked)
            {
                // Both edges move symmetrically around the offset, as far as the nearer end of the range allows.
                double half = CoerceAmplitude(2 * Math.Abs(level - offset), offset, FullRange) / 2;
                high = offset + half;
                low = offset - half;
            }
            // Low is held at or below high, so crossing the edges gives amplitude 0 rather than a
            // negative one.
            high = Math.Max(FullRange.Minimum, Math.Min(FullRange.Maximum, high));
            low = Math.Max(FullRange.Minimum, Math.Min(low, high));
            Amplitude = high - low;
            AmplitudeChanged?.Invoke(this, EventArgs.Empty);
            // A linked drag keeps the offset; an unlinked one recentres it between the new edges.
            if (!linked)
            {
                Offset = (high + low) / 2;
                OffsetChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (IsInUserInteraction)
            {
                // Releasing the capture runs OnLostMouseCapture, which ends the interaction.
                ReleaseMouseCapture();
            }
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            // Also ends a drag when the capture is taken away without a button release.
            IsInUserInteraction = false;
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            if (Mode != AmplitudeOffsetControlMode.ReadOnly && IsEnabled)
            {
                Linked = !linked;
                LinkedChanged?.Invoke(this, EventArgs.Empty);
                e.Handled = true;
            }
        }

        private double ToY(double level)
        {
            double span = FullRange.Maximum - FullRange.Minimum;
            // Range maximum maps to 0 and minimum to the height: in -1..1 at 200 px, level 0.5
            // gives 50; an empty or inverted range maps everything to 0.
            return span <= 0 ? 0 : (FullRange.Maximum - level) / span * RenderSize.Height;
        }

        private double ToValue(double y)
        {
            // At least 1 so an unmeasured element does not divide by zero.
            double height = Math.Max(1, RenderSize.Height);
            return FullRange.Maximum - y / height * (FullRange.Maximum - FullRange.Minimum);
        }
    }
}
