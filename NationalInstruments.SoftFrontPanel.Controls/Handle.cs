using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using NationalInstruments.Controls;

namespace NationalInstruments.SoftFrontPanel.Controls
{
    /// <summary>
    /// A marker at the edge of a graph that the user drags along one axis (channel offset, trigger level
    /// or position, cursors). It places itself with a translate transform inside its parent.
    /// </summary>
    public class Handle : ButtonBase
    {
        private readonly TranslateTransform translate = new TranslateTransform();
        private double position;
        private HandleOffScreenVisibility offScreen = HandleOffScreenVisibility.OnScreen;
        private Point lastMousePoint;
        private bool dragging;

        private static readonly ControlTemplate DefaultTemplate = CreateTemplate();

        public Handle()
        {
            RenderTransform = translate;
            Template = DefaultTemplate;
            // Placed from the parent's top left corner by the transform.
            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Top;
        }

        public event EventHandler ChangeStarted;

        public event EventHandler<ValueChangedEventArgs<double>> PositionChanged;

        public event EventHandler ChangeCompleted;

        public event EventHandler OffScreenChanged;

        /// <summary>Axis of the line the handle marks: a horizontal line's handle moves up and down.</summary>
        public LineRendererOrientation Orientation { get; set; }

        public HandlePositionMode PositionMode { get; set; }

        /// <summary>Side the handle's arrow points to.</summary>
        public ArrowDirection ArrowDirection { get; set; }

        /// <summary>Whether the position grows towards the left or bottom (the trigger position: a longer delay puts the trigger further left).</summary>
        public bool IsReversed { get; set; }

        /// <summary>Whether dragging stops at the ends of the parent instead of moving the handle off screen.</summary>
        public bool LockRangeEnds { get; set; }

        /// <summary>Needed in <see cref="HandlePositionMode.Custom"/>, where the position is in divisions from the center.</summary>
        public IDivisionInformation DivisionInformation { get; set; }

        public Brush Fill
        {
            get { return Background; }
            set { Background = value; }
        }

        public string Text
        {
            get { return Content as string; }
            set { Content = value; }
        }

        /// <summary>The value the handle stands for, shown while it is dragged.</summary>
        public string ValueText { get; set; }

        public string HandleTooltipTitle
        {
            get { return ToolTip as string; }
            set { ToolTip = value; }
        }

        /// <summary>Extra offset in pixels of the handle from its position.</summary>
        public double Offset { get; set; }

        /// <summary>
        /// Relative: fraction of the parent from its center (up or right is positive); Custom: divisions from the center;
        /// Free: pixels from the top or left.
        /// </summary>
        public double Position
        {
            get { return position; }
            set
            {
                if (position != value)
                {
                    double oldValue = position;
                    position = value;
                    UpdateTranslateTransform();
                    PositionChanged?.Invoke(this, new ValueChangedEventArgs<double>(oldValue, value, PropertyChangeSource.User));
                }
            }
        }

        /// <summary>Position as a fraction of the parent, 0 at the top or left (at the bottom or right if reversed).</summary>
        public double RelativePosition
        {
            get { return ToRelative(position); }
        }

        public HandleOffScreenVisibility OffScreen
        {
            get { return offScreen; }
        }

        /// <summary>Starts dragging the handle from a mouse press elsewhere (e.g. on the graph).</summary>
        public void StartDragging(MouseEventArgs e)
        {
            lastMousePoint = e.GetPosition(Parent as IInputElement ?? this);
            dragging = CaptureMouse();
            if (dragging)
            {
                ChangeStarted?.Invoke(this, EventArgs.Empty);
                e.Handled = true;
            }
        }

        /// <summary>Moves the handle to its position within the parent's current size.</summary>
        public void UpdateTranslateTransform()
        {
            double relative = ShownRelative(position);
            bool vertical = Orientation == LineRendererOrientation.Horizontal;
            Size parentSize = ParentSize;
            double size = vertical ? parentSize.Height : parentSize.Width;
            double clamped = Math.Max(0, Math.Min(1, relative)) * size + Offset;
            // Outside a parent (not yet shown) only the off-screen side is known.
            if (!parentSize.IsEmpty && vertical)
            {
                translate.Y = clamped - ActualHeight / 2;
            }
            else if (!parentSize.IsEmpty)
            {
                translate.X = clamped - ActualWidth / 2;
            }
            var newOffScreen = relative < 0 ? (vertical ? HandleOffScreenVisibility.Above : HandleOffScreenVisibility.Left)
                : relative > 1 ? (vertical ? HandleOffScreenVisibility.Below : HandleOffScreenVisibility.Right)
                : HandleOffScreenVisibility.OnScreen;
            if (newOffScreen != offScreen)
            {
                offScreen = newOffScreen;
                OffScreenChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.ClickCount == 1 && IsMouseCaptured)
            {
                lastMousePoint = e.GetPosition(Parent as IInputElement ?? this);
                dragging = true;
                ChangeStarted?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!dragging)
            {
                return;
            }
            Point point = e.GetPosition(Parent as IInputElement ?? this);
            bool vertical = Orientation == LineRendererOrientation.Horizontal;
            double pixels = vertical ? point.Y - lastMousePoint.Y : point.X - lastMousePoint.X;
            lastMousePoint = point;
            double size = Math.Max(1, vertical ? ParentSize.Height : ParentSize.Width);
            double divisions = DivisionInformation == null ? 1
                : vertical ? DivisionInformation.VerticalDivisionsOnScreen : DivisionInformation.HorizontalDivisionsOnScreen;
            double change = PositionMode == HandlePositionMode.Free ? pixels
                : PositionMode == HandlePositionMode.Custom ? pixels / size * divisions : pixels / size;
            double newPosition = position + ((vertical && PositionMode != HandlePositionMode.Free) != IsReversed ? -change : change);
            double relative = ShownRelative(newPosition);
            if (LockRangeEnds && (relative < 0 || relative > 1))
            {
                // Stop at the nearer end: the relative position is linear in the position.
                double atZero = ShownRelative(0), slope = ShownRelative(1) - atZero;
                newPosition = slope == 0 ? position : ((relative < 0 ? 0 : 1) - atZero) / slope;
            }
            Position = newPosition;
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            if (dragging)
            {
                dragging = false;
                ChangeCompleted?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            UpdateTranslateTransform();
        }

        /// <summary>Follows the size of the parent the handle is placed in.</summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            if (oldParent is FrameworkElement oldElement)
            {
                oldElement.SizeChanged -= OnParentSizeChanged;
            }
            if (VisualTreeHelper.GetParent(this) is FrameworkElement parent)
            {
                parent.SizeChanged += OnParentSizeChanged;
            }
        }

        private void OnParentSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateTranslateTransform();
        }

        private static ControlTemplate CreateTemplate()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.PaddingProperty, new Thickness(3, 1, 3, 1));
            border.SetValue(Border.CornerRadiusProperty, new CornerRadius(2));
            border.SetValue(MinWidthProperty, 10.0);
            border.SetValue(MinHeightProperty, 10.0);
            border.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            var template = new ControlTemplate(typeof(Handle)) { VisualTree = border };
            template.Seal();
            return template;
        }

        /// <summary>Fraction of the parent from the top or left where <paramref name="value"/> is shown.</summary>
        private double ShownRelative(double value)
        {
            return IsReversed ? 1 - ToRelative(value) : ToRelative(value);
        }

        /// <summary>Turns a <see cref="Position"/> value into a fraction of the parent from the top or left (from the bottom or right if reversed).</summary>
        private double ToRelative(double value)
        {
            bool vertical = Orientation == LineRendererOrientation.Horizontal;
            switch (PositionMode)
            {
                case HandlePositionMode.Free:
                    double size = vertical ? ParentSize.Height : ParentSize.Width;
                    return size > 0 ? value / size : 0;
                case HandlePositionMode.Custom:
                    double divisions = DivisionInformation == null ? 1
                        : vertical ? DivisionInformation.VerticalDivisionsOnScreen : DivisionInformation.HorizontalDivisionsOnScreen;
                    return vertical ? 0.5 - value / divisions : 0.5 + value / divisions;
                default:
                    return vertical ? 0.5 - value : 0.5 + value;
            }
        }

        private Size ParentSize
        {
            get
            {
                var parent = VisualTreeHelper.GetParent(this) as FrameworkElement;
                return parent == null ? Size.Empty : new Size(parent.ActualWidth, parent.ActualHeight);
            }
        }
    }
}
