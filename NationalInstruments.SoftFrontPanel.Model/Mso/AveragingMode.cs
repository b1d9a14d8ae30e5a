namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The number of acquisitions averaged; the value is that number.</summary>
    public enum AveragingMode
    {
        Average2 = 2,
        Average4 = 4,
        Average8 = 8,
        Average16 = 16,
        Average32 = 32,
        Average64 = 64,
        Average128 = 128,
        Average256 = 256
    }
}
