namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>How far a signal must leave the level before an edge counts again.</summary>
    public enum TriggerHysteresis
    {
        Low,
        Medium,
        High
    }
}
