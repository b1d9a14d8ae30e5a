namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The condition of one line in a pattern trigger.</summary>
    public enum DigitalPatternState
    {
        DontCare,
        ConstantZero,
        ConstantOne,
        Rising,
        Falling,
        EitherEdge
    }
}
