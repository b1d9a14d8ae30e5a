using System;
using System.Windows;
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

        public Handle()
        {
            RenderTransform = translate;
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

        /// <summary>Position as a fraction of the parent, 0 at the top or left.</summary>
        public double RelativePosition
        {
            get
            {
                bool vertical = Orientation == LineRendererOrientation.Horizontal;
                switch (PositionMode)
                {
                    case HandlePositionMode.Free:
                        double size = vertical ? ParentSize.Height : ParentSize.Width;
                        return size > 0 ? position / size : 0;
                    case HandlePositionMode.Custom:
                        double divisions = DivisionInformation == null ? 1
                            : vertical ? DivisionInformation.VerticalDivisionsOnScreen : DivisionInformation.HorizontalDivisionsOnScreen;
                        return vertical ? 0.5 - position / divisions : 0.5 + position / divisions;
                    default:
                        return vertical ? 0.5 - position : 0.5 + position;
                }
            }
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
            double relative = RelativePosition;
            bool vertical = Orientation == LineRendererOrientation.Horizontal;
            double size = vertical ? ParentSize.Height : ParentSize.Width;
            double clamped = Math.Max(0, Math.Min(1, relative)) * size + Offset;
            if (vertical)
            {
                translate.Y = clamped - ActualHeight / 2;
            }
            else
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
            double oldPosition = position;
            Position += vertical && PositionMode != HandlePositionMode.Free ? -change : change;
            if (LockRangeEnds && (RelativePosition < 0 || RelativePosition > 1))
            {
                Position = oldPosition;
            }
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
