/*
 * Describes the marks a measurement can draw on the graph. A measurement reports how many
 * indicators its last computation produced and hands them out by index. Each concrete indicator is
 * an immutable set of coordinates: a horizontal line at a voltage, a vertical line at a time, an
 * area between two corners, or a labelled point. Relative positions default to NaN when the
 * creator does not supply them.
 */
namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The marks a measurement draws on the graph (levels, edges) when its indicators are shown.</summary>
    public partial interface IMsoMeasurementIndicators
    {
        /// <summary>
        /// Whether the user asked to see the indicators; it does not depend on how many are
        /// available.
        /// </summary>
        IBooleanAttribute ShowIndicators { get; }

        /// <summary>Gets the number of indicators of the last computation.</summary>
        IIntegerAttribute AvailableIndicators { get; }

        /// <summary>
        /// Valid for indexes from 0 to one less than AvailableIndicators.
        /// </summary>
        IMsoMeasurementIndicator GetIndicator(int index);

        /// <summary>
        /// Stores the user's choice, changing the value through the attribute's update path.
        /// </summary>
        void UpdateShowIndicators(bool show);
    }

    /// <summary>A mark on the graph; times are in seconds from the trigger, relative positions 0..1 on the plot area.</summary>
    public interface IMsoMeasurementIndicator
    {
    }

    /// <summary>
    /// A horizontal line at AbsoluteVoltage; RelativeY stays NaN unless a plot position is passed
    /// in.
    /// </summary>
    public sealed class MsoMeasurementHorizontalLineIndicator : IMsoMeasurementIndicator
    {
        public MsoMeasurementHorizontalLineIndicator(double absoluteVoltage, double relativeY = double.NaN)
        {
            AbsoluteVoltage = absoluteVoltage;
            RelativeY = relativeY;
        }

        public double AbsoluteVoltage { get; }

        public double RelativeY { get; }
    }

    /// <summary>
    /// A vertical line at TimeInTBTicks; RelativeX stays NaN unless a plot position is passed in.
    /// </summary>
    public sealed class MsoMeasurementVerticalLineIndicator : IMsoMeasurementIndicator
    {
        public MsoMeasurementVerticalLineIndicator(double timeInTBTicks, double relativeX = double.NaN)
        {
            TimeInTBTicks = timeInTBTicks;
            RelativeX = relativeX;
        }

        public double TimeInTBTicks { get; }

        public double RelativeX { get; }
    }

    /// <summary>
    /// A rectangle spanning two times and two voltages; its four relative coordinates default to
    /// NaN.
    /// </summary>
    public sealed class MsoMeasurementAreaIndicator : IMsoMeasurementIndicator
    {
        public MsoMeasurementAreaIndicator(double timeInTBTicksOne, double timeInTBTicksTwo, double absoluteVoltageOne, double absoluteVoltageTwo,
            double relativeXOne = double.NaN, double relativeXTwo = double.NaN, double relativeYOne = double.NaN, double relativeYTwo = double.NaN)
        {
            TimeInTBTicksOne = timeInTBTicksOne;
            TimeInTBTicksTwo = timeInTBTicksTwo;
            AbsoluteVoltageOne = absoluteVoltageOne;
            AbsoluteVoltageTwo = absoluteVoltageTwo;
            RelativeXOne = relativeXOne;
            RelativeXTwo = relativeXTwo;
            RelativeYOne = relativeYOne;
            RelativeYTwo = relativeYTwo;
        }

        public double TimeInTBTicksOne { get; }

        public double TimeInTBTicksTwo { get; }

        public double AbsoluteVoltageOne { get; }

        public double AbsoluteVoltageTwo { get; }

        public double RelativeXOne { get; }

        public double RelativeXTwo { get; }

        public double RelativeYOne { get; }

        public double RelativeYTwo { get; }
    }

    /// <summary>
    /// A single labelled point; unlike the line and area indicators, all of its coordinates and its
    /// text are required.
    /// </summary>
    public sealed class MsoMeasurementPointIndicator : IMsoMeasurementIndicator
    {
        public MsoMeasurementPointIndicator(double timeInTBTicks, double absoluteVoltage, double relativeX, double relativeY, string displayText)
        {
            TimeInTBTicks = timeInTBTicks;
            AbsoluteVoltage = absoluteVoltage;
            RelativeX = relativeX;
            RelativeY = relativeY;
            DisplayText = displayText;
        }

        public double TimeInTBTicks { get; }

        public double AbsoluteVoltage { get; }

        public double RelativeX { get; }

        public double RelativeY { get; }

        public string DisplayText { get; }
    }
}
