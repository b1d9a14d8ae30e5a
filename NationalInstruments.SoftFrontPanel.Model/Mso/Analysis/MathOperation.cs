namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The operation of a math channel.</summary>
    public enum MathOperation
    {
        Add,
        Subtract,
        Multiply,
        Fft
    }
}
