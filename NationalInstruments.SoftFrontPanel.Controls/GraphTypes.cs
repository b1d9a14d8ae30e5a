namespace NationalInstruments.SoftFrontPanel.Controls
{
    /// <summary>Where a handle lies when its position is outside the visible area.</summary>
    public enum HandleOffScreenVisibility
    {
        OnScreen,
        Above,
        Below,
        Up,
        Down,
        Top,
        Bottom,
        Left,
        Right,
        CollapseToBorder,
    }

    /// <summary>How a handle's position is measured.</summary>
    public enum HandlePositionMode
    {
        Relative,
        Free,
        Custom,
    }

    /// <summary>Direction of a line drawn on a graph.</summary>
    public enum LineRendererOrientation
    {
        Horizontal,
        Vertical,
    }

    /// <summary>How many graticule divisions the graph shows.</summary>
    public interface IDivisionInformation
    {
        double HorizontalDivisionsOnScreen { get; }

        double VerticalDivisionsOnScreen { get; }
    }

    /// <summary>How an <see cref="AmplitudeOffsetControl"/> shows and edits its levels.</summary>
    public enum AmplitudeOffsetControlMode
    {
        Balun,
        Diff,
        ReadOnly,
        ReadWrite,
    }

    /// <summary>Lets debug tools show the warnings of a <see cref="DigitPicker"/>.</summary>
    public interface IDigitPickerDebugTests
    {
        void ShowWarning(string message);
    }
}
