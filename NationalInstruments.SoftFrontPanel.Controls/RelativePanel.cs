/*
 * Lays out children along one row. Each child is measured against the full available size. It is
 * then centered horizontally at its attached relative position times the panel's width, and it
 * spans the panel's full height.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.SoftFrontPanel.Controls
{
    /// <summary>A panel that centers each child at a fraction of its width (e.g. a cursor mark on the thumbnail graph).</summary>
    public class RelativePanel : Panel
    {
        public static readonly DependencyProperty RelativeHorizontalPositionProperty = DependencyProperty.RegisterAttached(
            "RelativeHorizontalPosition", typeof(double), typeof(RelativePanel),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        /// <summary>Places <paramref name="element"/> at <paramref name="value"/> (0 left edge, 1 right edge).</summary>
        public static void SetRelativeHorizontalPosition(UIElement element, double value)
        {
            element.SetValue(RelativeHorizontalPositionProperty, value);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double height = 0;
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(availableSize);
                height = Math.Max(height, child.DesiredSize.Height);
            }
            // An unconstrained width would mean an infinite desired size, which layout does not
            // allow, so in that case the panel asks for no width.
            return new Size(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in InternalChildren)
            {
                // Position 0.5 in a 200-wide panel with a 20-wide child gives x = 90, centered at
                // 100. At 0 or 1, half the child lies outside the panel.
                double x = (double)child.GetValue(RelativeHorizontalPositionProperty) * finalSize.Width - child.DesiredSize.Width / 2;
                child.Arrange(new Rect(new Point(x, 0), new Size(child.DesiredSize.Width, finalSize.Height)));
            }
            return finalSize;
        }
    }
}
