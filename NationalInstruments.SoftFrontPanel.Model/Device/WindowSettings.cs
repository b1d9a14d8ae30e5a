namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The place, size and state of the main window; saved with the application configuration.</summary>
    public sealed class WindowSettings
    {
        private readonly DoubleAttribute top = Create();
        private readonly DoubleAttribute left = Create();
        private readonly DoubleAttribute height = Create();
        private readonly DoubleAttribute width = Create();

        private readonly EnumAttribute<WindowState> state = new EnumAttribute<WindowState>(null, WindowState.Normal,
            (WindowState.Normal, "Normal"), (WindowState.Minimized, "Minimized"), (WindowState.Maximized, "Maximized"));

        private WindowSettings()
        {
        }

        public static WindowSettings Instance { get; } = new WindowSettings();

        /// <summary>Gets the top of the window; until known, as the other bounds, <see cref="double.MinValue"/>: off every screen, so the window is centered.</summary>
        public IDoubleAttribute Top => top;

        public IDoubleAttribute Left => left;

        public IDoubleAttribute Height => height;

        public IDoubleAttribute Width => width;

        public IEnumAttribute<WindowState> State => state;

        public void UpdateWindowSettings(double top, double left, double height, double width, WindowState state)
        {
            this.top.Update(top);
            this.left.Update(left);
            this.height.Update(height);
            this.width.Update(width);
            this.state.Update(state);
        }

        private static DoubleAttribute Create() => new DoubleAttribute(null, double.MinValue, double.MinValue, double.MaxValue);
    }
}
