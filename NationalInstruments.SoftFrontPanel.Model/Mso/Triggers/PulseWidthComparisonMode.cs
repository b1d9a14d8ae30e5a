namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>How a pulse width trigger compares the width with its limits.</summary>
    public enum PulseWidthComparisonMode
    {
        LessThan,
        GreaterThan,
        InsideRange,
        OutsideRange
    }
}
