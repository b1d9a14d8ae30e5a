namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>Why the data shown was acquired.</summary>
    public enum TriggerReason
    {
        Stopped,
        Waiting,
        Triggered,
        AutoTriggered,
        Forced
    }
}
