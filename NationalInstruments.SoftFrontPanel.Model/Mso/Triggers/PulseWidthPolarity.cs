namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>Whether a pulse is above (positive) or below (negative) the level.</summary>
    public enum PulseWidthPolarity
    {
        Positive,
        Negative
    }
}
