namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>Whether readings are shown less the stored null reference value.</summary>
    public enum DmmNullOffset
    {
        Off,
        On
    }
}
